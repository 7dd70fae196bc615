/*
 * Bridges one player's local actions in a two-player networked memory game to the other machine
 * using Mirror. Every instance names itself from its net id. The instance this machine has
 * authority over then wires up scene objects, the opposing player and the set-selection UI, and
 * waits for the shared set choice before building the grid. Action methods share one pattern:
 * Player1 broadcasts a ClientRpc and Player2 sends a Command, and the receiving method guards on
 * isServer so the action is replayed only on the other side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using UnityEngine.UI;

public class NetworkPlayer : NetworkBehaviour
{
    /// <summary>
    /// Set in Start only on the object this machine has authority over, so it points at the local
    /// player.
    /// </summary>
    public static NetworkPlayer Instance { get; private set; }

    /// <summary>
    /// Linked only when the authority-holding Player2 runs SetupOtherPlayer, which also sets the
    /// back-link on Player1.
    /// </summary>
    public NetworkPlayer otherPlayer;

    private NetworkIdentity myNetIdentity;
    private MemoryGrid grid;
    private MemoryGame game;
    public MemoryGame Game => game;

    private NetworkSync netSync;
    private UIManager uiManager;
    [SerializeField] private OrderGamePlayer orderGamePart;

    // Start is called before the first frame update
    void Start()
    {
        // Scene objects are found by exact name; a renamed object makes Find return null and the
        // GetComponent call throws.
        netSync = GameObject.Find("NetworkSynchronizer").GetComponent<NetworkSync>();
        orderGamePart.SetNetSync(netSync);
        orderGamePart.SetOrderGame(GameObject.Find("OrderGame").GetComponent<OrderGame>());

        myNetIdentity = GetComponent<NetworkIdentity>();

        grid = GameObject.Find("Grid").GetComponent<MemoryGrid>();
        game = GameObject.Find("Memory").GetComponent<MemoryGame>();
        uiManager = GameObject.Find("UIManager").GetComponent<UIManager>();
        orderGamePart.SetUIManager(uiManager);

        // Runs for every instance, not just the local one, because the authority branch below and
        // every later method branch on the name.
        SetupNames();

        // Only the locally owned player runs the setup below; remote copies only get their name.
        if (hasAuthority)
        {
            Instance = this;

            SetupOtherPlayer();            
            SetupSetSelection();

            // Player2 reaching this point means the second player has joined, so it clears its own
            // connection screen and asks the server to clear the host's.
            if (name.Equals("Player2"))
            {
                uiManager.TurnOffConnectionScreen();
                CmdClientConnected();
            }

            // Started last so the grid waits for the host's set choice.
            StartCoroutine(SetupCoroutine());
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    public OrderGamePlayer OrderGamePart()
    {
        return orderGamePart;
    }

    /// <summary>
    /// Takes effect only on the server; the SyncVars then reach the clients, letting every
    /// SetupCoroutine leave its wait loop.
    /// </summary>
    public void ChooseSet(int choice)
    {
        if (isServer)
        {
            netSync.setChoice = choice;
            netSync.setChosen = true;
        }
    }

    /// <summary>
    /// Polls once per frame until setChosen turns true, then builds the grid from setChoice, turns
    /// the nodes off and hides the set-selection section.
    /// </summary>
    public IEnumerator SetupCoroutine()
    {
        while (!netSync.setChosen)
        {
            yield return null;
        }

        GridSetup(netSync.setChoice);
        game.TurnNodesOff();
        EnableStartGame();
        uiManager.TurnSetSelectionSection(false);
    }

    public void RequestOwnershipOnClick()
    {
        if (hasAuthority)
        {
        }
    }
    
    void SetupNames()
    {
        // The net id is reduced by one, so for example an object with netId 2 becomes Player1 and
        // netId 3 becomes Player2; the rest of the class depends on exactly these two names.
        gameObject.name = "Player" + (myNetIdentity.netId - 1);
    }

    //COMMANDS
    [Command]
    public void CmdRequestAuthority(NetworkIdentity otherId)
    {
        Debug.Log("Received request authority for " + 
            otherId.gameObject.name);
        // Runs on the server and hands authority over the given object to the connection of the
        // client that sent the command.
        otherId.AssignClientAuthority(connectionToClient);
    }

    //METHODS

    private void SetupOtherPlayer()
    {
        if (name.Equals("Player2"))
        {
            // Takes the object whose netId is one below this one's, which under the naming in
            // SetupNames is Player1.
            otherPlayer = NetworkIdentity.spawned[myNetIdentity.netId - 1].
                GetComponent<NetworkPlayer>();

            otherPlayer.otherPlayer = this;
        }
    }

    void GridSetup(int setIndex)
    {
        // Both sides build from the same set index; Player1 then calls SetupServer and Player2
        // SetupClient with the same synced buffer list.
        grid.Setup(setIndex);

        if (name.Equals("Player1"))
        {            
            grid.SetupServer(netSync.bufferList);

            Debug.Log(netSync.bufferList.Count);

            Debug.Log("Running code exclusive for player1.");
        }
        else
        {
            Debug.Log(netSync.bufferList.Count);
            grid.SetupClient(netSync.bufferList);
            Debug.Log("Running code exclusive for player2.");
        }

        grid.SetupNodes();
    }

    public void ClickNode(int index)
    {
        // Shared with EndTurn, SwitchOnNodes, UpdateScores and SecondCardFalse: only the authority
        // object sends, Player1 through a ClientRpc and Player2 through a Command.
        if (hasAuthority)
        {
            if (name.Equals("Player1"))
            {
                RpcClickNode(index);
            }
            else
            {
                CmdClickNode(index);
            }
        }
    }

    [ClientRpc]
    void RpcClickNode(int index)
    {
        // A ClientRpc also runs on the host, which is itself a client; this guard skips it there
        // so only the remote client replays the click.
        if (!isServer)
        {
            grid.ClickNodeByIndex(index);
        }
    }

    [Command]
    void CmdClickNode(int index)
    {
        // Commands execute on the server, so this check passes there and the click is replayed on
        // the host.
        if (isServer)
        {
            grid.ClickNodeByIndex(index);
        }
    }

    //END TURN
    public void EndTurn()
    {
        if (hasAuthority)
        {
            // Both machines end up with the same frames: Player1 ending shows the right frame and
            // Player2 ending shows the left. EndTurnGuts is called here only on the receiving
            // side.
            if (name.Equals("Player1"))
            {
                uiManager.TurnLeftFrame(false);
                uiManager.TurnRightFrame(true);
                RpcEndTurn();
            }
            else
            {
                uiManager.TurnLeftFrame(true);
                uiManager.TurnRightFrame(false);
                CmdEndTurn();
            }
        }
    }

    [ClientRpc]
    void RpcEndTurn()
    {
        if (!isServer)
        {
            uiManager.TurnLeftFrame(false);
            uiManager.TurnRightFrame(true);
            game.EndTurnGuts();
        }
    }

    [Command]
    void CmdEndTurn()
    {
        if (isServer)
        {
            uiManager.TurnLeftFrame(true);
            uiManager.TurnRightFrame(false);
            game.EndTurnGuts();
        }
    }
    //END TURN

    public void EnableStartGame()
    {
        if (hasAuthority)
        {
            // Only the host gets the start button and who-starts screen; a call from Player2 does
            // nothing.
            if (name.Equals("Player1"))
            {
                game.EnableStartGameButton();

                uiManager.playerIcons.TurnOnInfoText();
                uiManager.PutEndTurnOnTheLeft();
                uiManager.TurnOffCharSelectButtons();
                uiManager.WhoStartsScreenOn();
            }
        }
    }

    public void SwitchOnNodes()
    {
        if (hasAuthority)
        {
            if (name.Equals("Player1"))
            {
                RpcSwitchNodes();
            }
            else
            {
                CmdSwitchNodes();
            }
        }
    }

    [ClientRpc]
    void RpcSwitchNodes()
    {
        if (!isServer)
        {
            game.TurnNodesOn();
        }
    }

    [Command]
    void CmdSwitchNodes()
    {
        if (isServer)
        {
            game.TurnNodesOn();
        }
    }

    public void UpdateScores()
    {
        if (hasAuthority)
        {
            if (name.Equals("Player1"))
            {
                RpcUpdateScores();
            }
            else
            {
                CmdUpdateScores();
            }
        }
    }

    [ClientRpc]
    void RpcUpdateScores()
    {
        if (!isServer)
        {
            game.ScoreUpdate();
        }
    }

    [Command]
    void CmdUpdateScores()
    {
        if (isServer)
        {
            game.ScoreUpdate();
        }
    }

    public void SecondCardFalse()
    {
        if (hasAuthority)
        {
            if (name.Equals("Player1"))
            {
                RpcSecondCardFalse();
            }
            else
            {
                CmdSecondCardFalse();
            }
        }
    }

    [ClientRpc]
    void RpcSecondCardFalse()
    {
        if (!isServer)
        {
            game.secondCard = false;
        }
    }

    [Command]
    void CmdSecondCardFalse()
    {
        if (isServer)
        {
            game.secondCard = false;
        }
    }

    public void DisableClientStartScreen()
    {
        if (hasAuthority)
        {
            // Host-only with no Command path, as in HostStartsTheGame, RunStartLogicOnClient and
            // ReloadClient.
            if (name.Equals("Player1"))
            {
                RpcDisableClientStartScreen();
            }
        }
    }

    [ClientRpc]
    void RpcDisableClientStartScreen()
    {
        if (!isServer)
        {
            game.DisableStartScreen();
        }
    }

    public void SetupClientIcon(int index)
    {
        if (hasAuthority)
        {
            // Reverse of the host-only methods: only Player2 shows its wait prompt and sends its
            // icon index to the server.
            if (!name.Equals("Player1"))
            {
                game.EnableWaitPrompt();

                CmdSetupClientIcon(index);
            }
        }
    }

    [Command]
    void CmdSetupClientIcon(int index)
    {
        if (isServer)
        {
            uiManager.playerIcons.SetupClientIcon(index);
        }
    }

    public void HostStartsTheGame()
    {
        if (hasAuthority)
        {
            if (name.Equals("Player1"))
            {
                uiManager.TurnLeftFrame(true);
                uiManager.TurnRightFrame(false);

                RpcHostStartsTheGame();
            }
        }
    }

    [ClientRpc]
    void RpcHostStartsTheGame()
    {
        if (!isServer)
        {
            uiManager.TurnLeftFrame(true);
            uiManager.TurnRightFrame(false);
        }
    }

    public void RunStartLogicOnClient(int who)
    {
        if (hasAuthority)
        {
            if (name.Equals("Player1"))
            {
                // who is passed unchanged to the client's StartGameLogic, so both sides start from
                // the host's value.
                RpcRunStartLogicOnClient(who);
            }
        }
    }

    [ClientRpc]
    void RpcRunStartLogicOnClient(int who)
    {
        if (!isServer)
        {
            game.StartGameLogic(who);
        }
    }

    public void SetupSetSelection()
    {
        if (hasAuthority)
        {
            // Only the host picks a set; Player2 sees the wait screen until the choice syncs.
            if (name.Equals("Player1"))
            {
                uiManager.SetSelectionScreenOn();

                Debug.Log("switched set selection on");
                uiManager.SSWaitScreenOff();


            }
            else
            {
                uiManager.SetSelectionScreenOff();
                uiManager.SSWaitScreenOn();
            }
        }
    }

    [Command]
    void CmdClientConnected()
    {
        if (isServer)
        {
            uiManager.TurnOffConnectionScreen();
        }
    }

    //GAME END STUFF
    public void EnablePlayAgain()
    {
        if (hasAuthority)
        {
            // The play-again button ends up shown on the host either way: directly for Player1,
            // through a Command for Player2.
            if (name.Equals("Player1"))
            {
                uiManager.TurnPlayAgainButton(true);
            }
            else
            {
                CmdEnablePlayAgain();
            }
        }
    }

    [Command]
    void CmdEnablePlayAgain()
    {
        if (isServer)
        {
            uiManager.TurnPlayAgainButton(true);
        }
    }

    public void ReloadClient()
    {
        if (hasAuthority)
        {
            if (name.Equals("Player1"))
            {
                // The reload Rpc goes out first; once the host disconnects, no further Rpc can
                // reach the client.
                RpcReloadClient();
                uiManager.DisconnectHost();
            }
        }
    }

    [ClientRpc]
    void RpcReloadClient()
    {
        if (!isServer)
        {
            // The client reloads and then disconnects itself; the host skips this through the
            // guard.
            uiManager.ClickReloadGame();
            uiManager.DisconnectClient();
        }
    }
}
