// The start: builds the scene that the scripts in src/ expect (engine scenes are not written as Unity files here),
// runs the frame loop at about 60 frames a second and reads typed lines: "click PATH" presses the button at that
// object path, as a player could, and "show" prints what the screen shows now. The first argument is the port.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        // Without an argument the port is 7777; an argument that is not a whole number makes
        // int.Parse throw before anything is built.
        var port = args.Length > 0 ? int.Parse(args[0]) : 7777;
        // LoadScene only sets a flag. At the end of that frame, PlayerLoop.Step clears all objects
        // and coroutines and calls this, which rebuilds the same scene on the same port.
        SceneManager.load = () => BuildScene(port);
        BuildScene(port);

        var typed = new ConcurrentQueue<string>();
        // Console.ReadLine blocks, so lines are read and queued on a background thread while the
        // frame loop keeps running. The thread queues null when input ends, and as a background
        // thread it does not keep the process alive.
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) typed.Enqueue(line);
            typed.Enqueue(null);
        }) { IsBackground = true }.Start();

        // The clock restarts after each Step, so each frame's delta time is the real time since
        // the previous Step, the sleep and command handling included.
        for (var clock = Stopwatch.StartNew(); ; Thread.Sleep(16))
        {
            while (typed.TryDequeue(out var line))
            {
                if (line == null) return;
                // Commands run on the loop's thread between frames, never on the reading thread,
                // so clicks touch the scene only while no frame is running.
                if (line.Trim() == "show") Show();
                else if (line.StartsWith("click ")) Click(line.Substring(6).Trim());
                else Console.WriteLine("commands: click PATH, show");
            }
            PlayerLoop.Step((float)clock.Elapsed.TotalSeconds);
            clock.Restart();
        }
    }

    // Only a button that is shown and can be pressed takes a click.
    static void Click(string path)
    {
        var button = Find(path)?.GetComponent<Button>();
        // A button under an inactive parent is refused too. The listeners run through
        // PlayerLoop.Invoke, so an exception in them is logged and the loop goes on.
        if (button != null && button.gameObject.activeInHierarchy && button.interactable) PlayerLoop.Invoke(button.onClick.Invoke);
        else Console.WriteLine("cannot click " + path);
    }

    // Each shown object on a line: its path, sprite, text and [click] where it can be pressed; an empty line ends it.
    static void Show()
    {
        var roots = Roots();
        roots.ForEach(root => Show(root, Part(root, roots)));
        Console.WriteLine();
    }

    static void Show(Transform shown, string path)
    {
        // An inactive object is skipped with its whole subtree, so hidden screens and everything
        // on them are left out.
        if (!shown.gameObject.activeSelf) return;
        var sprite = shown.GetComponent<Image>()?.sprite;
        var text = shown.GetComponent<TextMeshProUGUI>();
        var button = shown.GetComponent<Button>();
        Console.WriteLine(path + (sprite != null ? " sprite=" + sprite.name : "") + (text != null ? $" text=\"{text.text}\"" : "")
            + (button != null && button.interactable ? " [click]" : ""));
        // Child paths use the same Part rule as Find, so a printed path can be typed back after
        // click.
        shown.children.ForEach(child => Show(child, path + "/" + Part(child, shown.children)));
    }

    static GameObject Find(string path)
    {
        var level = Roots();
        Transform found = null;
        foreach (var part in path.Split('/'))
        {
            // Each part is matched only among the current level, so a path starts at a root and
            // names every step down. Unlike Show, Find also walks inactive objects, and Click then
            // refuses them.
            found = level.FirstOrDefault(t => Part(t, level) == part);
            if (found == null) return null;
            level = found.children;
        }
        return found.gameObject;
    }

    /// <summary>
    /// GameObject.all keeps creation order, which fixes the order in which Show prints roots and
    /// the indexes Part gives to roots that share a name.
    /// </summary>
    static List<Transform> Roots() => GameObject.all.Where(g => g.transform.parent == null).Select(g => g.transform).ToList();

    // A path part is the object's name, or its index where siblings share the name.
    static string Part(Transform t, List<Transform> siblings) =>
        siblings.Count(s => s.name == t.name) > 1 ? siblings.IndexOf(t).ToString() : t.name;

    public static void BuildScene(int port)
    {
        var networkManager = Make("NetworkManager", null).AddComponent<NetworkManager>();
        // This is the only active object given a NetworkIdentity, so on hosting or joining it is
        // numbered 1, the host's player 2 and the client's player 3.
        var synchronizer = Make("NetworkSynchronizer", null);
        synchronizer.AddComponent<NetworkIdentity>();
        synchronizer.AddComponent<NetworkSync>();
        var game = Make("Memory", null).AddComponent<MemoryGame>();
        var ui = Make("UIManager", null).AddComponent<UIManager>();

        // Prefabs is inactive, so the templates under it get no Start or Update and are not
        // numbered as scene objects; their top-level copies made with Instantiate are active.
        var prefabs = Make("Prefabs", null, false).transform;
        var player = Make("Player", prefabs);
        player.AddComponent<NetworkIdentity>();
        // Wire puts this OrderGamePlayer into NetworkPlayer's orderGamePart field. When the player
        // is instantiated, that reference is repointed to the copy's own component.
        Wire(player.AddComponent<NetworkPlayer>(), ("orderGamePart", player.AddComponent<OrderGamePlayer>()));
        networkManager.playerPrefab = player;
        networkManager.port = port;

        var back = new Sprite { name = "back" };
        var node = Make("Node", prefabs);
        node.AddComponent<Image>().sprite = back;
        var memoryNode = node.AddComponent<MemoryNode>();
        // The node's button calls GetClickedNetwork on this MemoryNode; each clone of the node has
        // the listener rebound to its own MemoryNode.
        Wire(memoryNode, ("flippedSprite", back), ("doneSprite", new Sprite { name = "done" }),
            ("button", MakeButton("Button", node.transform, memoryNode.GetClickedNetwork)));

        var canvas = Make("Canvas", null).transform;
        var connectionScreen = Make("ConnectionScreen", canvas);
        MakeButton("HostButton", connectionScreen.transform, networkManager.StartHost);
        MakeButton("JoinButton", connectionScreen.transform, networkManager.StartClient);

        var setSection = Make("SetSelectionSection", canvas);
        var setScreen = Make("SetSelectionScreen", setSection.transform, false);
        foreach (var set in Enumerable.Range(0, 5))
        {
            // foreach gives each pass a fresh set variable, so each button's lambda keeps its own
            // number, 0 to 4.
            MakeButton("Set" + set, setScreen.transform, () => game.ClickGameAuthoritySetup(set));
        }
        var ssWaitScreen = Make("SSWaitScreen", setSection.transform, false);

        var startScreen = Make("StartScreen", canvas);
        var startButton = MakeButton("StartButton", startScreen.transform, game.ClickStartGame, false);
        var charButtons = Make("CharacterButtons", startScreen.transform);
        foreach (var character in Enumerable.Range(0, 4))
        {
            // NetworkPlayer.Instance is read when the button is pressed, not now, so it only has
            // to exist by then.
            MakeButton("Character" + character, charButtons.transform, () => NetworkPlayer.Instance.SetupClientIcon(character));
        }
        var waitPrompt = Make("WaitPrompt", startScreen.transform, false);

        var whoStarts = Make("WhoStartsScreen", canvas, false);
        MakeButton("HostStarts", whoStarts.transform, () => game.ClickChooseStartingPlayer(true));
        MakeButton("ClientStarts", whoStarts.transform, () => game.ClickChooseStartingPlayer(false));

        var grid = Make("Grid", canvas).AddComponent<MemoryGrid>();
        Wire(grid, ("nodePrefab", node));
        foreach (var set in Enumerable.Range(0, 5))
        {
            // Example: nodeSet1 gets set0card0 to set0card11, and nodeSet5 gets set4card0 to
            // set4card11.
            Wire(grid, ("nodeSet" + (set + 1), Icons($"set{set}card", 12)));
        }

        var icons = Make("PlayerIcons", canvas);
        var characters = Icons("character", 4).Select(c => c.icon).ToList();
        ui.playerIcons = icons.AddComponent<PlayerIcons>();
        // Index 0 is the host's icon and 1 the client's, which starts as the first character
        // sprite until SetupClientIcon replaces it.
        ui.playerIcons.icons = new List<Image> { MakeImage("HostIcon", icons.transform, new Sprite { name = "host" }), MakeImage("ClientIcon", icons.transform, characters[0]) };
        Wire(ui.playerIcons, ("clientIcons", characters), ("infoText", MakeText("InfoText", icons.transform, "Choose who starts", false)));

        var pointTexts = new List<GameObject> { MakeText("HostPoints", canvas, "0"), MakeText("ClientPoints", canvas, "0") };
        var imageScores = new List<ImageScore>();
        foreach (var side in new[] { "HostImageScore", "ClientImageScore" })
        {
            var score = Make(side, canvas);
            for (var i = 0; i < 12; i++) MakeImage("Point", score.transform, new Sprite { name = "point" });
            imageScores.Add(score.AddComponent<ImageScore>());
        }
        var endTurnRight = Make("EndTurnRight", canvas).transform;
        var endTurnLeft = Make("EndTurnLeft", canvas).transform;
        // End turn starts hidden under EndTurnRight; UIManager.PutEndTurnOnTheLeft reparents it
        // under EndTurnLeft.
        var endTurn = MakeButton("EndTurnButton", endTurnRight, game.EndTurnNetwork, false);
        var endScreen = Make("EndScreen", canvas, false);
        var playAgain = MakeButton("PlayAgainButton", canvas, () => NetworkPlayer.Instance.ReloadClient(), false);

        var orderGame = Make("OrderGame", canvas);
        var order = orderGame.AddComponent<OrderGame>();
        // OrderStartScreen and OrderPrompt are the names OrderGamePlayer.Start looks up with
        // GameObject.Find, and both start active, as that lookup needs.
        MakeButton("OrderStartButton", Make("OrderStartScreen", orderGame.transform).transform, order.ClickStartGame);
        MakeText("OrderPrompt", orderGame.transform, "");
        var tiles = Make("OrderGrid", orderGame.transform);
        foreach (var tile in Enumerable.Range(0, 9))
        {
            // Each of the nine tiles is a button with an Image that calls ClickNode with its own
            // index, 0 to 8.
            MakeButton("Tile" + tile, tiles.transform, () => order.ClickNode(tile)).AddComponent<Image>();
        }
        var orderComplete = Make("OrderComplete", orderGame.transform, false);
        MakeButton("LeaveOrderGame", orderGame.transform, order.ClickDisableOrderGame);
        Wire(order, ("possibleNodes", Icons("order", 9)), ("grid", tiles), ("uiManager", ui));

        Wire(ui, ("networkManager", networkManager), ("connectionScreen", connectionScreen), ("setSelectionSection", setSection),
            ("setSelectionScreen", setScreen), ("ssWaitScreen", ssWaitScreen), ("whoStartsScreen", whoStarts),
            ("charSelectButtons", charButtons), ("leftFrame", Make("LeftFrame", canvas, false)), ("rightFrame", Make("RightFrame", canvas, false)),
            ("endScreen", endScreen), ("orderGameComplete", orderComplete), ("playAgainButton", playAgain),
            ("endTurnButton", endTurn.transform), ("endTurnLeft", endTurnLeft), ("imageScores", imageScores),
            ("endScreenIcon", MakeImage("WinnerIcon", endScreen.transform, null)));
        Wire(game, ("endTurnButton", endTurn), ("memoryGrid", grid), ("playerPointTexts", pointTexts),
            ("nowPlayingText", MakeText("NowPlayingText", canvas, "")), ("networkManager", networkManager),
            ("startGameButton", startButton), ("waitPrompt", waitPrompt), ("startGameScreen", startScreen), ("uiManager", ui));
    }

    static GameObject Make(string name, Transform parent, bool active = true)
    {
        var made = new GameObject(name, parent);
        made.SetActive(active);
        return made;
    }

    static GameObject MakeButton(string name, Transform parent, Action onClick, bool active = true)
    {
        var made = Make(name, parent, active);
        made.AddComponent<Button>().onClick.AddListener(onClick);
        return made;
    }

    static Image MakeImage(string name, Transform parent, Sprite sprite)
    {
        var image = Make(name, parent).AddComponent<Image>();
        image.sprite = sprite;
        return image;
    }

    static GameObject MakeText(string name, Transform parent, string text, bool active = true)
    {
        var made = Make(name, parent, active);
        made.AddComponent<TextMeshProUGUI>().text = text;
        return made;
    }

    // Icon entities with blank placeholder sprites of the same names.
    static List<IconEntity> Icons(string prefix, int count) =>
        Enumerable.Range(0, count).Select(i => new IconEntity { entityName = prefix + i, icon = new Sprite { name = prefix + i } }).ToList();

    // Sets serialized fields by name, as the scene file would.
    static void Wire(object target, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields)
        {
            // Private fields declared in a base class are not found. A missing field makes
            // SetValue throw NullReferenceException, and a value of the wrong type makes it throw
            // ArgumentException.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
