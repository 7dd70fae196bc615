/*
 * Runs a two-player turn loop for a memory card game and mirrors each step to the peer through
 * NetworkPlayer.Instance. StartGameLogic picks who moves first. EndTurnGuts either completes a
 * matched pair and drops it from the MemoryGrid or flips both cards back, then passes the turn.
 * The static currentPlayer is shared with MemoryNode clicks. The game ends once the points total
 * 12.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using TMPro;

public class MemoryGame : MonoBehaviour
{
  [SerializeField]
  int playersNumber = 2;
  List<Player> players;

  public static Player currentPlayer {get; private set;}

  int currentPlayerIndex = 1;

  [SerializeField]
  GameObject endTurnButton;

  [SerializeField]
  MemoryGrid memoryGrid;

  [SerializeField]
  List<GameObject> playerPointTexts;

  [SerializeField]
  GameObject nowPlayingText;

  [SerializeField]
  NetworkManager networkManager;

  [SerializeField]
  GameObject startGameButton;

  [SerializeField]
  GameObject waitPrompt;

  [SerializeField]
  GameObject startGameScreen;

  [SerializeField]
  UIManager uiManager;

  public bool recentlyCorrect, secondCard;

  void OnSceneLoaded() {
    if(networkManager == null) {
      networkManager = GameObject.Find("NetworkManager").GetComponent<NetworkManager>();
    }
  }

  // Start is called before the first frame update
  void Start() {
    players = new List<Player>() { new Player(this, "Madam Vera"), new Player(this, "Luna") };
  }

  // Update is called once per frame
  void Update() {

  }

  void NextPlayer() {
    var numberOfPlayers = players.Count;
    // With two players, index 1 wraps to 0 and index 0 becomes 1.
    currentPlayerIndex = (currentPlayerIndex + 1) % numberOfPlayers;
    currentPlayer = players[currentPlayerIndex];
  }

  /// <summary>
  /// Changes the turn locally first, then tells the peer to do the same.
  /// </summary>
  public void EndTurnNetwork() {
    EndTurnGuts();
    NetworkPlayer.Instance.EndTurn();
    NetworkPlayer.Instance.SwitchOnNodes();
  }

  public void EndTurnGuts() {
    if(recentlyCorrect) {

      currentPlayer.FirstCard.Complete();
      currentPlayer.SecondCard.Complete();

      memoryGrid.ExcludeFromNodes(currentPlayer.FirstCard.NodeID);
      // Excluding the first card renumbers the NodeIDs, so this reads the second card's shifted
      // ID: cards 3 and 7 remove index 3, then index 6.
      memoryGrid.ExcludeFromNodes(currentPlayer.SecondCard.NodeID);

      recentlyCorrect = false;

    } else {
      // A miss turns both revealed cards face-down again, because Flip toggles.
      currentPlayer.FirstCard.Flip();
      currentPlayer.SecondCard.Flip();
    }

    NextPlayer();

    currentPlayer.StartTurn();
    endTurnButton.SetActive(false);

    // 12 is the number of pairs among the 24 nodes that MemoryGrid.Setup creates.
    if(GetPointsTotal() == 12) {
      DecideWinner();
      uiManager.TurnOnEndScreen();
      NetworkPlayer.Instance.EnablePlayAgain();
    }
  }

  /// <summary>
  /// Index 0 wins with more points and index 1 with fewer; a tie sets no icon.
  /// </summary>
  void DecideWinner() {
    if (players[0].Points> players[1].Points) {
      uiManager.SetEndScreenIcon(0);
    }
    else if (players[0].Points < players[1].Points) {
      uiManager.SetEndScreenIcon(1);
    }
  }

  int GetPointsTotal() {
    int result = 0;
    foreach(Player player in players) {
      result += player.Points;
    }
    return result;
  }

  public void EnableEndTurnButton() {
    // Disabling the node buttons stops a third card being picked before the turn ends.
    memoryGrid.TurnNodeButtons(false);
    endTurnButton.SetActive(true);
    playerPointTexts[currentPlayerIndex].GetComponent<TextMeshProUGUI>().text = $"{currentPlayer.Points}";
  }

  public void ScoreUpdate() {
    memoryGrid.TurnNodeButtons(false);
    playerPointTexts[currentPlayerIndex].GetComponent<TextMeshProUGUI>().text = $"{currentPlayer.Points}";
    uiManager.UpdateImageScore(currentPlayerIndex, currentPlayer.Points);
  }
  public void TurnNodesOff() {
    memoryGrid.TurnNodeButtons(false);
  }

  public void TurnNodesOn() {
    memoryGrid.TurnNodeButtons(true);
  }

  public void EnableStartGameButton() {
    startGameButton.SetActive(true);
  }

  public void EnableWaitPrompt() {
    waitPrompt.SetActive(true);
  }

  public void DisableStartScreen() {
    startGameScreen.SetActive(false);
  }

  public void ClickStartGame() {
    startGameButton.SetActive(false);
    DisableStartScreen();
    NetworkPlayer.Instance.DisableClientStartScreen();
  }

  /// <summary>
  /// serverStarts maps to player index 0 and otherwise to 1; both sides then run the start logic
  /// with that same index.
  /// </summary>
  public void ClickChooseStartingPlayer(bool serverStarts) {
    int whoStarts;
    if (serverStarts) {
      TurnNodesOn();
      NetworkPlayer.Instance.HostStartsTheGame();

      whoStarts = 0;
    }
    else {
      NetworkPlayer.Instance.SwitchOnNodes();

      whoStarts = 1;
    }

    uiManager.WhoStartsScreenOff();
    StartGameLogic(whoStarts);
    NetworkPlayer.Instance.RunStartLogicOnClient(whoStarts);
  }

  /// <summary>
  /// Must run before any node click, since MemoryNode reads currentPlayer.
  /// </summary>
  public void StartGameLogic(int who) {
    currentPlayerIndex = who;
    currentPlayer = players[currentPlayerIndex];
    currentPlayer.StartTurn();
  }

  public void ClickGameAuthoritySetup(int index) {
    NetworkPlayer.Instance.ChooseSet(index);
  }

  /// <summary>
  /// Pairs texts with players by position, so there must be no more texts than players.
  /// </summary>
  void EnablePlayerPointsTexts() {
    var index = 0;
    foreach (GameObject text in playerPointTexts) {
      text.SetActive(true);
      text.GetComponent<TextMeshProUGUI>().text = $"{players[index].PlayerName}: {players[index].Points}";
      index++;
    }
  }
}
