/*
 * Runs the ordering game's screen changes, prompts, shuffles and tile clicks on both peers. Each
 * public action goes out from the host as a ClientRpc, or from the client as a Command whose body
 * runs on the host and ends in that same ClientRpc, so the change reaches both sides. Only the
 * host shuffles, and it sends the resulting order to both peers. Setup waits for the network sync
 * reference from SetNetSync, then passes its order-game list to the order game.
 */
using System.Collections;
using UnityEngine;
using Mirror;
using TMPro;

//the ordering game's part of the player
public class OrderGamePlayer : NetworkBehaviour
{
    // Set while a click from the other peer is played here, so that it is not sent back.
    private static bool clickArrived;

    private NetworkSync netSync;
    private OrderGame orderGame;
    private UIManager uiManager;
    private GameObject orderStartScreen;
    private TextMeshProUGUI promptText;

    void Start()
    {
        // GameObject.Find returns only active objects, so both objects must be active when Start
        // runs.
        orderStartScreen = GameObject.Find("OrderStartScreen");
        promptText = GameObject.Find("OrderPrompt").GetComponent<TextMeshProUGUI>();

        if (hasAuthority)
        {
            StartCoroutine(SetupCoroutine());
        }
    }

    public void SetNetSync(NetworkSync netSync)
    {
        this.netSync = netSync;
    }

    public void SetOrderGame(OrderGame orderGame)
    {
        this.orderGame = orderGame;
    }

    public void SetUIManager(UIManager uiManager)
    {
        this.uiManager = uiManager;
    }

    // Both peers show the host's shuffle: the client waits until the host's list has reached it.
    IEnumerator SetupCoroutine()
    {
        // Read as netSync == null || (!isServer && empty list): the host goes on once netSync is
        // set, while the client also waits for the host's list to arrive in bufferListOrderGame.
        while (netSync == null || !isServer && netSync.bufferListOrderGame.Count == 0)
        {
            yield return null;
        }

        if (isServer)
        {
            orderGame.SetupServer(netSync.bufferListOrderGame);
        }
        else
        {
            orderGame.SetupClient(netSync.bufferListOrderGame);
        }
    }

    public void TurnOffStartScreen()
    {
        if (isServer)
        {
            RpcTurnOffStartScreen();
        }
        else
        {
            CmdTurnOffStartScreen();
        }
    }

    [ClientRpc]
    void RpcTurnOffStartScreen()
    {
        orderStartScreen.SetActive(false);
    }

    [Command]
    void CmdTurnOffStartScreen()
    {
        RpcTurnOffStartScreen();
    }

    public void TurnOffOrderGame()
    {
        if (isServer)
        {
            RpcTurnOffOrderGame();
        }
        else
        {
            CmdTurnOffOrderGame();
        }
    }

    [ClientRpc]
    void RpcTurnOffOrderGame()
    {
        orderGame.gameObject.SetActive(false);
    }

    [Command]
    void CmdTurnOffOrderGame()
    {
        RpcTurnOffOrderGame();
    }

    public void SetPromptText(string text)
    {
        if (isServer)
        {
            RpcSetPromptText(text);
        }
        else
        {
            CmdSetPromptText(text);
        }
    }

    [ClientRpc]
    void RpcSetPromptText(string text)
    {
        promptText.text = text;
    }

    [Command]
    void CmdSetPromptText(string text)
    {
        RpcSetPromptText(text);
    }

    //only the host shuffles; the client shows the order it gets
    public void OrderGameShuffleOrSynchronize()
    {
        if (isServer)
        {
            // The host's shuffled order travels as the argument, so both peers apply and display
            // the same order.
            RpcSynchronizeOrder(orderGame.ShuffleCurrentSet());
        }
        else
        {
            CmdShuffleOrder();
        }
    }

    [ClientRpc]
    void RpcSynchronizeOrder(int[] order)
    {
        orderGame.SynchronizeCurrentSet(order);
        orderGame.DisplayCurrentSet();
    }

    [Command]
    void CmdShuffleOrder()
    {
        OrderGameShuffleOrSynchronize();
    }

    public void ClickOrderNode(int number)
    {
        if (clickArrived)
        {
            return;
        }

        if (isServer)
        {
            RpcClickOrderNode(number);
        }
        else
        {
            CmdClickOrderNode(number);
        }
    }

    [ClientRpc]
    void RpcClickOrderNode(int number)
    {
        // The click was made on the host, so the RPC body is skipped there and the click is not
        // played a second time.
        if (!isServer)
        {
            PlayArrivedClick(number);
        }
    }

    [Command]
    void CmdClickOrderNode(int number)
    {
        PlayArrivedClick(number);
    }

    void PlayArrivedClick(int number)
    {
        // The flag is static, so while ClickNode runs it blocks ClickOrderNode on every
        // OrderGamePlayer, not only on this one.
        clickArrived = true;
        orderGame.ClickNode(number);
        clickArrived = false;
    }
}
