/*
 * Turns the game's screens, frames and buttons on and off through serialized references, updates
 * each player's image score and copies a player's icon to the end screen. A reload loads scene 0
 * afresh. A host disconnect stops the host and then reloads, while a client disconnect only stops
 * the client.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Mirror;

public class UIManager : MonoBehaviour
{
    public PlayerIcons playerIcons;

    [SerializeField] private NetworkManager networkManager;
    [SerializeField] private GameObject connectionScreen, setSelectionSection, setSelectionScreen, ssWaitScreen;
    [SerializeField] private GameObject whoStartsScreen, charSelectButtons, leftFrame, rightFrame;
    [SerializeField] private GameObject endScreen, orderGameComplete, playAgainButton;
    [SerializeField] private Transform endTurnButton, endTurnLeft;
    [SerializeField] private List<ImageScore> imageScores;
    [SerializeField] private Image endScreenIcon;

    public void TurnOffConnectionScreen()
    {
        connectionScreen.SetActive(false);
    }

    public void SetSelectionScreenOn()
    {
        setSelectionScreen.SetActive(true);
    }

    public void SetSelectionScreenOff()
    {
        setSelectionScreen.SetActive(false);
    }

    public void SSWaitScreenOn()
    {
        ssWaitScreen.SetActive(true);
    }

    public void SSWaitScreenOff()
    {
        ssWaitScreen.SetActive(false);
    }

    public void TurnSetSelectionSection(bool on)
    {
        setSelectionSection.SetActive(on);
    }

    public void PutEndTurnOnTheLeft()
    {
        // The button becomes a child of endTurnLeft, so from then on it is shown only while that
        // object and its parents are active.
        endTurnButton.SetParent(endTurnLeft);
    }

    public void TurnOffCharSelectButtons()
    {
        charSelectButtons.SetActive(false);
    }

    public void WhoStartsScreenOn()
    {
        whoStartsScreen.SetActive(true);
    }

    public void WhoStartsScreenOff()
    {
        whoStartsScreen.SetActive(false);
    }

    public void TurnLeftFrame(bool on)
    {
        leftFrame.SetActive(on);
    }

    public void TurnRightFrame(bool on)
    {
        rightFrame.SetActive(on);
    }

    public void UpdateImageScore(int player, int points)
    {
        // player indexes imageScores directly, so it must be a valid index into that list, or the
        // list throws ArgumentOutOfRangeException.
        imageScores[player].UpdateScore(points);
    }

    // 0 is the host's player, 1 the client's.
    public void SetEndScreenIcon(int player)
    {
        // Copies the sprite the icon shows at this moment, so a client icon chosen earlier through
        // SetupClientIcon also appears here.
        endScreenIcon.sprite = playerIcons.icons[player].sprite;
    }

    public void TurnOnEndScreen()
    {
        endScreen.SetActive(true);
    }

    public void TurnOrderGameComplete(bool on)
    {
        orderGameComplete.SetActive(on);
    }

    public void TurnPlayAgainButton(bool on)
    {
        playAgainButton.SetActive(on);
    }

    public void ClickReloadGame()
    {
        SceneManager.LoadScene(0);
    }

    public void DisconnectHost()
    {
        networkManager.StopHost();
        // The host is stopped first, so its connection is closed before the scene is rebuilt.
        ClickReloadGame();
    }

    public void DisconnectClient()
    {
        networkManager.StopClient();
    }
}
