using UnityEngine;
using UnityEngine.UI;
using Mirror;

//net syncs the grid
public class NetworkSync : NetworkBehaviour
{
    /// <summary>
    /// Written only on the server by ChooseSet; clients read them to build the grid.
    /// </summary>
    [SyncVar] public int setChoice; //start as zero
    [SyncVar] public bool setChosen; //false by default

    public SyncListInt bufferList = new SyncListInt();
    public SyncListInt bufferListOrderGame = new SyncListInt();

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
