/*
 * Tracks one memory-game player's name, points and the two cards picked in a turn. StartTurn
 * clears the picks; after that the first PickupCard call stores the first card, and every later
 * call until the next StartTurn is treated as the second card.
 */
using UnityEngine;

public class Player
{
    private bool firstCardPickedUp;
    private MemoryGame game;

    public MemoryNode FirstCard { get; private set; }
    public MemoryNode SecondCard { get; set; }    

    public int Points { get; private set; } //start scores at 0

    public string PlayerName { get; private set; }

    public Player(MemoryGame game, string playerName)
    {
        this.game = game;
        PlayerName = playerName;
    }

    public void StartTurn()
    {
        FirstCard = null;
        SecondCard = null;
        firstCardPickedUp = false;
    }

    private void PickupFirstCard(MemoryNode card)
    {
        FirstCard = card;
    }

    
    private void PickupSecondCard(MemoryNode card)
    {
        SecondCard = card;

        // A match is decided by MemoryNode.Equals; on a match the point and the game flag are set
        // before the score update runs.
        if (FirstCard.Equals(SecondCard))
        {
            Points++;
            game.recentlyCorrect = true;
        }

        game.secondCard = true;
        game.ScoreUpdate();
    }

    //ensures first card comes before second card
    public void PickupCard(MemoryNode card)
    {
        if (!firstCardPickedUp)
        {
            PickupFirstCard(card);
            firstCardPickedUp = true;
        }
        else
        {
            PickupSecondCard(card);
        }
    }
}
