/*
 * Runs a memorize-then-reorder puzzle on the Image and Button children of a grid. The server
 * shuffles the configured icons and writes their indices into a Mirror SyncListInt. Clients
 * rebuild the same order from that list, and both sides keep it as correctSet. currentSet starts
 * as a copy, is scrambled through index arrays into possibleNodes, and is drawn by
 * DisplayCurrentSet. Players swap two tiles by clicking them in turn, and each swap is checked
 * against correctSet. A setup method must run first, because gameNodes, correctSet and currentSet
 * are only created there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OrderGame : MonoBehaviour
{
    #region Unity-Callbacks

    void Start()
    {
    }

    void Update()
    {
    }

    #endregion

    #region Public-Methods

    /// <summary>
    /// Starts the timed reveal-and-shuffle sequence and hides the start screen through the local
    /// network player's order-game part.
    /// </summary>
    public void ClickStartGame()
    {
        StartCoroutine(StartupCoroutine());
        NetworkPlayer.Instance.OrderGamePart().TurnOffStartScreen();
    }

    public void ClickDisableOrderGame()
    {
        NetworkPlayer.Instance.OrderGamePart().TurnOffOrderGame();
    }


    /// <summary>
    /// Collects grid children in hierarchy order, shuffles a copy of possibleNodes and appends
    /// every icon's index to buffer. The first gameNodes.Count icons become the correct order, so
    /// possibleNodes needs at least as many entries as the grid has children. Example: four icons
    /// shuffled to C,A,D,B put 2,0,3,1 into buffer.
    /// </summary>
    public void SetupServer(Mirror.SyncListInt buffer){
        gameNodes = new List<GameObject>();

        for (int i = 0; i < grid.transform.childCount; i++)
        {
            gameNodes.Add(grid.transform.GetChild(i).gameObject);
        }


        var choosenIconsTab = new List<IconEntity>(possibleNodes);
        choosenIconsTab.Shuffle();

        foreach (var icon in choosenIconsTab)
        {
            // IndexOf returns the first match, so duplicate entries in possibleNodes would all be
            // written as the same index.
            buffer.Add(possibleNodes.IndexOf(icon));
        }

        correctSet = new List<IconEntity>();

        for (int i = 0; i < gameNodes.Count; i++)
        {
            gameNodes[i].GetComponent<Image>().sprite = choosenIconsTab[i].icon;
            correctSet.Add(choosenIconsTab[i]);
        }

        SetupCurrentSet();
        DisplayCurrentSet();
    }

    /// <summary>
    /// Rebuilds the icon order from the indices the server wrote into buffer, skipping out-of-range
    /// values, so both sides end with the same correctSet. If fewer icons remain than grid nodes,
    /// indexing choosenIconsTab throws.
    /// </summary>
    public void SetupClient(Mirror.SyncListInt buffer){
        
        gameNodes = new List<GameObject>();

        for (int i = 0; i < grid.transform.childCount; i++)
        {
            gameNodes.Add(grid.transform.GetChild(i).gameObject);
        }

        var choosenIconsTab = new List<IconEntity>();

        Debug.Log(buffer.Count);

        foreach (var x in buffer)
        {
            if (x < 0 || x >= possibleNodes.Count) continue;
            choosenIconsTab.Add(possibleNodes[x]);
        }

        correctSet = new List<IconEntity>();

        for (int i = 0; i < gameNodes.Count; i++)
        {
            Debug.Log(i + ": " + choosenIconsTab.Count);
            gameNodes[i].GetComponent<Image>().sprite = choosenIconsTab[i].icon;
            correctSet.Add(choosenIconsTab[i]);
        }

        SetupCurrentSet();
        DisplayCurrentSet();
    }

    /// <summary>
    /// A separate list with the same entries, so reordering it leaves correctSet intact as the
    /// answer key.
    /// </summary>
    public void SetupCurrentSet()
    {
        currentSet = new List<IconEntity>();

        foreach (IconEntity icon in correctSet)
        {
            currentSet.Add(icon);
        }
    }

    /// <summary>
    /// Shuffles currentSet in place and returns it as indices into possibleNodes, the form
    /// SynchronizeCurrentSet accepts. It does not repaint the grid.
    /// </summary>
    public int[] ShuffleCurrentSet()
    {
        currentSet.Shuffle();

        int[] inputTab = new int[currentSet.Count];
        int j = 0;
        foreach (IconEntity icon in currentSet)
        {
            inputTab[j++] = possibleNodes.IndexOf(icon);
        }
        return inputTab;
    }

    /// <summary>
    /// The whole array is ignored if it is null, longer than currentSet, or holds any out-of-range
    /// index. A shorter array overwrites only the leading entries; for example, {2,0} on a
    /// four-entry set replaces positions 0 and 1.
    /// </summary>
    public void SynchronizeCurrentSet(int[] inputTab)
    {
        if (inputTab == null || inputTab.Length > currentSet.Count) return;
        foreach (int i in inputTab)
        {
            if (i < 0 || i >= possibleNodes.Count) return;
        }

        int j = 0;

        foreach (int i in inputTab)
        {
            currentSet[j++] = possibleNodes[i];
        }
    }

    public void DisplayCurrentSet()
    {
        for (int i = 0; i < gameNodes.Count; i++)
        {
            gameNodes[i].GetComponent<Image>().sprite = currentSet[i].icon;
        }
    }

    /// <summary>
    /// Time is summed from Time.deltaTime, so the 5-second look and the three 0.5-second gaps
    /// depend on frames running and on the time scale.
    /// </summary>
    IEnumerator StartupCoroutine()
    {
        NetworkPlayer.Instance.OrderGamePart().SetPromptText("Zapamiętaj!");
        float look_time = 5;
        float current_time = 0;
        while (current_time < look_time)
        {
            current_time += Time.deltaTime;
            yield return null;
        }

        NetworkPlayer.Instance.OrderGamePart().OrderGameShuffleOrSynchronize();
        NetworkPlayer.Instance.OrderGamePart().SetPromptText("");

        for (int i = 0; i < 3; i++)
        {
            float quick_look_time = 0.5f;
            current_time = 0;
            while (current_time < quick_look_time)
            {
                current_time += Time.deltaTime;
                yield return null;
            }

            NetworkPlayer.Instance.OrderGamePart().OrderGameShuffleOrSynchronize();
        }

        NetworkPlayer.Instance.OrderGamePart().SetPromptText("Uporządkuj!");
    }


    /// <summary>
    /// Iterates over currentSet.Count, so correctSet must be at least as long.
    /// </summary>
    public bool CheckCorrectness()
    {
        for (var i = 0; i < currentSet.Count; i++)
        {
            if (!correctSet[i].Equals(currentSet[i])) return false;
        }

        return true;
    }

    public void TurnOffNodes()
    {
        foreach (var current_node in gameNodes)
        {
            current_node.GetComponent<Button>().interactable = false;
        }
    }

    /// <summary>
    /// The first valid click stores the tile, and the second swaps sprites and currentSet entries
    /// between the two positions. Clicking the same tile twice changes nothing. Every in-range
    /// click, first or second, is forwarded to ClickOrderNode.
    /// </summary>
    public void ClickNode(int number)
    {
        if (number < 0 || number >= currentSet.Count || number >= gameNodes.Count) return;

        if (!clickedOne)
        {
            clickedNode = currentSet[number];
            clickedOne = true;
            clickedIndex = number;
        }
        else
        {
            // The first position's sprite is overwritten before the second's is set from
            // clickedNode, which was saved on the first click.
            gameNodes[clickedIndex].GetComponent<Image>().sprite = gameNodes[number].GetComponent<Image>().sprite;
            gameNodes[number].GetComponent<Image>().sprite = clickedNode.icon;

            currentSet[clickedIndex] = currentSet[number];
            currentSet[number] = clickedNode;
            
            if (CheckCorrectness())
            {
                uiManager.TurnOrderGameComplete(true);
                TurnOffNodes();
                NetworkPlayer.Instance.EnablePlayAgain();
            }
            
            // The selection resets whether or not the puzzle was solved.
            clickedOne = false;
            clickedIndex = -1;
            clickedNode = null;
        }

        NetworkPlayer.Instance.OrderGamePart().ClickOrderNode(number);
    }

    #endregion

    #region Serialize

    /// <summary>
    /// Indices into this list are the shared format of buffer and the shuffle arrays, so every peer
    /// needs it in the same order.
    /// </summary>
    [SerializeField] List<IconEntity> possibleNodes;
    [SerializeField] GameObject grid;
    [SerializeField] UIManager uiManager;

    #endregion

    #region Public-Members

    #endregion

    #region Private-Members

    List<GameObject> gameNodes;
    List<IconEntity> correctSet;
    List<IconEntity> currentSet;

    /// <summary>
    /// These three fields together hold the pending first click between two ClickNode calls.
    /// </summary>
    IconEntity clickedNode = null;
    int clickedIndex = -1;
    bool clickedOne = false;

    #endregion
}
