/*
 * Runs the game end to end as two separate processes, a host and a client, and checks each job by
 * clicking object paths and polling the printed screens until an expected state appears. Connect
 * gives both peers the same free loopback port and joins them. ChooseSet, HostStarts,
 * HostPicksTwoCards and PlayToTheEnd each build on the step before, so every test starts from the
 * stage it needs. A screen is a list of lines, and Of returns the text after a path, such as "
 * [click]" or " sprite=back", or null when the object is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;
using static Peer;

// The jobs of ../shared/JOBS.md, played by a host and a client started with the start.
public class Jobs : IDisposable
{
    /// <summary>
    /// Grid prefixes the 24 card slots, numbered 0 to 23, and Tiles prefixes the 9 ordering tiles.
    /// EndTurn is the host's button on the left; PlayToTheEnd uses the client's button on the
    /// right.
    /// </summary>
    const string Grid = "Canvas/Grid/", EndTurn = "Canvas/EndTurnLeft/EndTurnButton", Tiles = "Canvas/OrderGame/OrderGrid/Tile", Prompt = "Canvas/OrderGame/OrderPrompt";
    /// <summary>
    /// Both stay null until Connect runs, and every test calls Connect first, directly or through a
    /// helper.
    /// </summary>
    Peer host, client;

    public void Dispose()
    {
        // The null checks cover a test that fails before Connect has created one or both peers.
        host?.Dispose();
        client?.Dispose();
    }

    void Connect()
    {
        // Binding port 0 makes the system choose a free port. The listener is then stopped so that
        // the host peer can take the port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = new Peer(port);
        client = new Peer(port);
        // The client joins only after the host shows Player1, so the host is already up when the
        // client tries to join.
        host.Click("Canvas/ConnectionScreen/HostButton");
        host.WaitFor(s => s.Contains("Player1"));
        client.Click("Canvas/ConnectionScreen/JoinButton");
        client.WaitFor(s => s.Contains("Player2") && Of(s, "Canvas/ConnectionScreen") == null);
        // The client's screen already passed this check on the line above, so the host's is the
        // only one still to wait for.
        host.WaitFor(s => Of(s, "Canvas/ConnectionScreen") == null);
    }

    /// <summary>
    /// Null marks a slot that has no line on the screen.
    /// </summary>
    static string[] Cards(List<string> screen) => Enumerable.Range(0, 24).Select(i => Of(screen, Grid + i)).ToArray();
    /// <summary>
    /// This is an exact match, so a line with any other text after the path does not count as
    /// clickable.
    /// </summary>
    static bool CanClick(List<string> screen, string path) => Of(screen, path) == " [click]";
    static bool Clickable(List<string> screen) => Enumerable.Range(0, 24).Any(i => CanClick(screen, Grid + i + "/Button"));

    void ChooseSet(int set)
    {
        Connect();
        host.Click("Canvas/SetSelectionSection/SetSelectionScreen/Set" + set);
        // Every one of the 24 slots showing its back means both peers have dealt the chosen set
        // face down.
        foreach (var peer in new[] { host, client }) peer.WaitFor(s => Cards(s).All(c => c == " sprite=back"));
    }

    [Fact]
    public void Job1ConnectNamesThePlayersAndShowsSetSelectionOrItsWaitScreen()
    {
        Connect();
        var hostScreen = host.Screen();
        var clientScreen = client.Screen();
        Assert.All(new[] { hostScreen, clientScreen }, s => Assert.True(s.Contains("Player1") && s.Contains("Player2")));
        Assert.True(CanClick(hostScreen, "Canvas/SetSelectionSection/SetSelectionScreen/Set0"));
        Assert.Null(Of(hostScreen, "Canvas/SetSelectionSection/SSWaitScreen"));
        Assert.NotNull(Of(clientScreen, "Canvas/SetSelectionSection/SSWaitScreen"));
        Assert.Null(Of(clientScreen, "Canvas/SetSelectionSection/SetSelectionScreen"));
    }

    [Fact]
    public void Job2ChosenSetBuildsLockedCardsAndTheHostsStartControls()
    {
        ChooseSet(3);
        var hostScreen = host.Screen();
        var clientScreen = client.Screen();
        Assert.All(new[] { hostScreen, clientScreen }, s => Assert.False(Clickable(s) || s.Contains("Canvas/SetSelectionSection")));
        Assert.True(CanClick(hostScreen, "Canvas/StartScreen/StartButton") && CanClick(hostScreen, "Canvas/WhoStartsScreen/HostStarts"));
        Assert.NotNull(Of(hostScreen, "Canvas/PlayerIcons/InfoText"));
        Assert.Null(Of(hostScreen, "Canvas/StartScreen/CharacterButtons"));
        Assert.Null(Of(clientScreen, "Canvas/StartScreen/StartButton"));
    }

    [Fact]
    public void Job3ClientsCharacterShowsOnTheHost()
    {
        ChooseSet(0);
        client.Click("Canvas/StartScreen/CharacterButtons/Character2");
        client.WaitFor(s => Of(s, "Canvas/StartScreen/WaitPrompt") != null);
        host.WaitFor(s => Of(s, "Canvas/PlayerIcons/ClientIcon") == " sprite=character2");
    }

    [Fact]
    public void Job4StartClosesTheStartScreenOnBoth()
    {
        ChooseSet(0);
        host.Click("Canvas/StartScreen/StartButton");
        foreach (var peer in new[] { host, client }) peer.WaitFor(s => Of(s, "Canvas/StartScreen") == null);
    }

    void HostStarts()
    {
        ChooseSet(1);
        host.Click("Canvas/WhoStartsScreen/HostStarts");
        host.WaitFor(Clickable);
    }

    [Fact]
    public void Job5OnlyTheStartersCardsCanBeClicked()
    {
        HostStarts();
        // LeftFrame marks the host's turn (Job7 expects RightFrame and no LeftFrame once the turn
        // passes). Waiting for it means the client has seen the turn start before its cards are
        // checked.
        client.WaitFor(s => Of(s, "Canvas/LeftFrame") != null);
        Assert.False(Clickable(client.Screen()));
    }

    // The host's first turn, cards 4 and 9: true when they are a pair.
    bool HostPicksTwoCards()
    {
        HostStarts();
        host.Click(Grid + "4/Button");
        // Once card 4 turns face up, its button must no longer be clickable, so the same card
        // cannot be picked twice.
        Assert.False(CanClick(host.WaitFor(s => Of(s, Grid + 4) != " sprite=back"), Grid + "4/Button"));
        host.Click(Grid + "9/Button");
        // The end-turn button becomes clickable only after the second card, so this waits for both
        // picks to land.
        var screen = host.WaitFor(s => CanClick(s, EndTurn));
        // Two cards are a pair when their sprite suffixes match.
        return Of(screen, Grid + 4) == Of(screen, Grid + 9);
    }

    [Fact]
    public void Job6TwoCardsShowOnBothAndAPairScores()
    {
        var pair = HostPicksTwoCards();
        var hostScreen = host.Screen();
        // The client may lag behind the host, so this waits until the second card shows on the
        // client too.
        var clientScreen = client.WaitFor(s => Of(s, Grid + 9) != " sprite=back");
        Assert.False(Clickable(hostScreen));
        Assert.Equal(Cards(hostScreen), Cards(clientScreen));
        Assert.All(new[] { hostScreen, clientScreen }, s =>
        {
            Assert.Equal(pair ? " text=\"1\"" : " text=\"0\"", Of(s, "Canvas/HostPoints"));
            // A score image appears only for a pair.
            Assert.Equal(pair, Of(s, "Canvas/HostImageScore/0") != null);
        });
    }

    [Fact]
    public void Job7EndTurnRetiresAPairOrHidesAMissAndPassesTheTurn()
    {
        var pair = HostPicksTwoCards();
        host.Click(EndTurn);
        var clientScreen = client.WaitFor(Clickable);
        // The end-turn button vanishing on the host shows that the host has also handled the end
        // of its turn.
        var hostScreen = host.WaitFor(s => Of(s, EndTurn) == null);
        Assert.All(new[] { hostScreen, clientScreen }, s =>
        {
            Assert.Equal(pair ? " sprite=done" : " sprite=back", Of(s, Grid + 4));
            Assert.True(Of(s, "Canvas/RightFrame") != null && Of(s, "Canvas/LeftFrame") == null);
        });
        Assert.False(Clickable(hostScreen));
    }

    // Both players remember every card they have seen; the client starts.
    void PlayToTheEnd()
    {
        ChooseSet(2);
        host.Click("Canvas/WhoStartsScreen/ClientStarts");
        // Maps a card index to the sprite suffix it showed. It is shared by both players and keeps
        // cards that were turned back after a miss.
        var seen = new Dictionary<int, string>();
        for (var player = client; ; player = player == host ? client : host)
        {
            var screen = player.WaitFor(Clickable);
            var left = Enumerable.Range(0, 24).Where(i => CanClick(screen, Grid + i + "/Button")).ToList();
            // Finds another clickable card whose known sprite equals the given card's, or -1 when
            // none is known. Both cards must already be in seen.
            int Match(int card) => left.FirstOrDefault(i => i != card && seen.ContainsKey(i) && seen.ContainsKey(card) && seen[i] == seen[card], -1);
            var pick = left.FirstOrDefault(i => Match(i) >= 0, -1);
            // With no known pair left, this opens the first unseen card. For example, on the
            // opening turn nothing is seen, so card 0 is picked.
            if (pick < 0) pick = left.First(i => !seen.ContainsKey(i));
            for (var card = 0; card < 2; card++)
            {
                // For the second card, a match for the first is used if one is now known.
                // Otherwise OrderBy(seen.ContainsKey) puts unseen cards (false) before seen ones
                // (true). On the opening turn that gives card 1.
                if (card == 1) pick = Match(pick) >= 0 ? Match(pick) : left.Where(i => i != pick).OrderBy(seen.ContainsKey).First();
                player.Click(Grid + pick + "/Button");
                // The sprite is recorded only after the card has turned face up on this player's
                // screen.
                seen[pick] = Of(player.WaitFor(s => Of(s, Grid + pick) != " sprite=back"), Grid + pick);
            }
            var endTurn = player == host ? EndTurn : "Canvas/EndTurnRight/EndTurnButton";
            player.WaitFor(s => CanClick(s, endTurn));
            player.Click(endTurn);
            // The game ends when an end screen appears after the turn closes. Otherwise the turn
            // goes to the other player.
            if (Of(player.WaitFor(s => Of(s, endTurn) == null), "Canvas/EndScreen") != null) return;
        }
    }

    [Fact]
    public void Job8AllPairsFoundShowTheWinnerOnBothAndPlayAgainOnTheHost()
    {
        PlayToTheEnd();
        var hostScreen = host.WaitFor(s => CanClick(s, "Canvas/PlayAgainButton"));
        var clientScreen = client.WaitFor(s => Of(s, "Canvas/EndScreen") != null);
        // Points lines look like ` text="7"`. Splitting on the quote gives " text=", "7" and "",
        // so index 1 holds the number.
        var points = new[] { "Host", "Client" }.Select(p => int.Parse(Of(hostScreen, $"Canvas/{p}Points").Split('"')[1])).ToArray();
        // 24 cards make 12 pairs, and each pair scores one point.
        Assert.Equal(12, points.Sum());
        Assert.Equal(Cards(hostScreen), Cards(clientScreen));
        Assert.Equal(Of(hostScreen, "Canvas/ClientPoints"), Of(clientScreen, "Canvas/ClientPoints"));
        // A host win shows the host sprite. A client win shows character0, since no character was
        // chosen in this flow. A tie expects an icon line with nothing after its path.
        var winner = points[0] > points[1] ? " sprite=host" : points[0] < points[1] ? " sprite=character0" : "";
        Assert.All(new[] { hostScreen, clientScreen }, s => Assert.Equal(winner, Of(s, "Canvas/EndScreen/WinnerIcon")));
        Assert.Null(Of(clientScreen, "Canvas/PlayAgainButton"));
    }

    [Fact]
    public void Job9PlayAgainBringsBothBackToAFreshConnectionScreen()
    {
        PlayToTheEnd();
        host.WaitFor(s => CanClick(s, "Canvas/PlayAgainButton"));
        host.Click("Canvas/PlayAgainButton");
        foreach (var peer in new[] { host, client })
        {
            // A fresh connection screen has a clickable host button, no Player1 name and no end
            // screen.
            peer.WaitFor(s => CanClick(s, "Canvas/ConnectionScreen/HostButton") && !s.Contains("Player1") && Of(s, "Canvas/EndScreen") == null);
        }
        host.Click("Canvas/ConnectionScreen/HostButton");
        host.WaitFor(s => s.Contains("Player1"));
        client.Click("Canvas/ConnectionScreen/JoinButton");
        client.WaitFor(s => s.Contains("Player2") && Of(s, "Canvas/SetSelectionSection/SSWaitScreen") != null);
    }

    static string[] Order(List<string> screen) => Enumerable.Range(0, 9).Select(i => Of(screen, Tiles + i)).ToArray();

    string[] OrderOnBoth()
    {
        // Only the client is polled until all 9 tiles have sprites. The host is then read once, so
        // it must already show the same order.
        var order = Order(client.WaitFor(s => Order(s).All(t => t.Contains("sprite="))));
        Assert.Equal(order, Order(host.Screen()));
        return order;
    }

    [Fact]
    public void Job10OrderingGameShowsTheSameShufflesOnBoth()
    {
        Connect();
        var first = OrderOnBoth();
        client.Click("Canvas/OrderGame/OrderStartScreen/OrderStartButton");
        foreach (var peer in new[] { host, client })
        {
            // Both peers must show the first prompt and close the start screen.
            peer.WaitFor(s => Of(s, Prompt) == " text=\"Zapamiętaj!\"" && Of(s, "Canvas/OrderGame/OrderStartScreen") == null);
        }
        foreach (var peer in new[] { host, client }) peer.WaitFor(s => Of(s, Prompt) == " text=\"Uporządkuj!\"");
        // After the shuffle the tiles must be the same, in any order, so both orders are sorted
        // before they are compared.
        Assert.Equal(first.OrderBy(t => t), OrderOnBoth().OrderBy(t => t));
    }

    [Fact]
    public void Job11SwapsCrossOnceAndTheFirstOrderCompletesTheGame()
    {
        Connect();
        var first = OrderOnBoth();
        // Clicking tile 0 and then tile 1 swaps them. The host sees tile 0 take the sprite that
        // tile 1 first had.
        client.Click(Tiles + 0);
        client.Click(Tiles + 1);
        host.WaitFor(s => Of(s, Tiles + 0) == first[1]);
        Assert.Equal(first[0], OrderOnBoth()[1]);

        // Swapping back restores the first order, which completes the game.
        host.Click(Tiles + 1);
        host.Click(Tiles + 0);
        foreach (var peer in new[] { host, client })
        {
            var screen = peer.WaitFor(s => Of(s, "Canvas/OrderGame/OrderComplete") != null);
            // Once the game is complete the tiles can no longer be clicked, so " [click]" is
            // stripped from the first order before comparing.
            Assert.Equal(first.Select(t => t.Replace(" [click]", "")), Order(screen));
        }
        host.WaitFor(s => CanClick(s, "Canvas/PlayAgainButton"));
    }

    [Fact]
    public void Job12LeavingTheOrderingGameClosesItOnBoth()
    {
        Connect();
        client.Click("Canvas/OrderGame/LeaveOrderGame");
        foreach (var peer in new[] { host, client }) peer.WaitFor(s => Of(s, "Canvas/OrderGame") == null);
    }
}
