using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Sfs2X;
using Sfs2X.Requests;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the host does, from a clean slate: engine reset, a fresh data folder, the game's
/// static state as at launch, the scenes registered, MainMenu loaded and run. The player's and the
/// game server's parts go through the host's own commands, each followed by the host's short run.
/// </summary>
public static class TestHost
{
    /// <summary>The keys ConnectionController.GetMyInfoAfterLoggedIn reads, for a player with 5,000 coins.</summary>
    public const string LoginJson = "{\"user\": {\"id\": 1, \"name\": \"18000123\"}, \"data\": {\"pnn\": \"Alice\", \"ps\": \"F\", "
        + "\"ppi\": \"avatar_red\", \"sv\": \"1.0\", \"ct\": 120, \"con\": 5000, \"rp\": 120, \"gre\": [10, 2, 3], "
        + "\"zl\": [\"1#NR1#Leisure#Leisure#0#10#N#T\", \"2#SR1#Ratio 100#Ratio 100#100#10#S#T\"]}}";

    /// <summary>The "ig" players: I am player 0 (Alice) against Ann; cell 8 (x 1, y 0) holds my Soldier,
    /// cell 16 (x 2, y 0) hers.</summary>
    public const string Players = "\"pid0\": \"18000123\", \"pnn0\": \"Alice\", \"pid1\": \"18000777\", \"pnn1\": \"Ann\", \"con18000777\": 3000, "
        + "\"ar\": [8,1,2,3,4,5,6,7,0,9,10,11,12,13,14,15,16,17,18,19,20,21,22,23,24,25,26,27,28,29,30,31]";

    /// <summary>Every request the game sent to the game server since the start.</summary>
    public static readonly List<IRequest> Sent = new List<IRequest>();

    static Dictionary<FieldInfo, object> launchStatics;

    /// <summary>A fresh launch: MainMenu up, connected, its LoginRequest sent.</summary>
    public static void Start()
    {
        Reset();
        SceneManager.LoadScene(GameUtil.SCENE_MAIN_MENU);
        Engine.RunFor(1f);
    }

    /// <summary>A fresh launch, then the login answered with <see cref="LoginJson"/>.</summary>
    public static void StartLoggedIn()
    {
        Start();
        Event("LOGIN", LoginJson);
    }

    /// <summary>
    /// Logged in (with <paramref name="login"/>, else <see cref="LoginJson"/>), then a quick match from the
    /// main menu's <paramref name="roomButton"/> up to the first turn, in room 12 "<paramref name="zone"/>_ab".
    /// </summary>
    public static GameController StartOnlineGame(string login = LoginJson, string roomButton = "BtnLeisureRoom1Clicked", string zone = "NR1")
    {
        Start();
        Event("LOGIN", login);
        Click("GUIMainMenu", roomButton);
        Reply("gr", "{\"con\": 5000}");
        Event("ROOM_JOIN", "{\"room\": {\"id\": 12, \"name\": \"" + zone + "_ab\"}}");
        Reply("ig", "{" + Players + "}");
        Reply("sg", "{}");
        return Find("Game").GetComponent<GameController>();
    }

    /// <summary>A fresh launch, then single play from the main menu in <paramref name="mode"/>, the
    /// single-play dialog's button: two players on one device, or against the AI.</summary>
    public static GameController StartLocalGame(string mode = "BtnVSPlayerClicked")
    {
        Start();
        Click("DialogSinglePlayer", "ShowDialog");
        Click("DialogSinglePlayer", mode);
        Click("GUIMainMenu", "BtnPlayLocallyClicked");
        return Find("Game").GetComponent<GameController>();
    }

    /// <summary>The opponent resigns: the end dialog shows.</summary>
    public static void OpponentResigns()
    {
        Reply("rs", "{\"pi\": 1}");
        Wait(1);
    }

    /// <summary>The app closed and opened again on the same data folder: MainMenu up, its login sent.</summary>
    public static void Restart()
    {
        string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
        Reset();
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        SceneManager.LoadScene(GameUtil.SCENE_MAIN_MENU);
        Engine.RunFor(1f);
    }

    /// <summary>Clears everything a previous run left: objects, clock, saved data, static state.</summary>
    public static void Reset()
    {
        if (launchStatics == null)
        {
            launchStatics = GameStatics().ToDictionary(f => f, f => f.GetValue(null));
            SmartFox.RequestSent += (client, request) => Sent.Add(request);
        }
        if (Commands.Paused)
        {
            Commands.Resume();
        }
        Engine.Reset();
        // Singletons go whatever ran first; the other statics (flags, caches) return to their values
        // as first seen.
        foreach (KeyValuePair<FieldInfo, object> pair in launchStatics)
        {
            pair.Key.SetValue(null, pair.Key.Name == "instance" ? null : pair.Value);
        }
        string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        SmartFox.ConnectSucceeds = true;
        Localization.language = "TraditionalChinese";
        Sent.Clear();
        Scenes.RegisterAll();
    }

    /// <summary>Every settable static field of the game's own classes (singleton instances, flags, caches).</summary>
    static IEnumerable<FieldInfo> GameStatics()
    {
        return typeof(GameUtil).Assembly.GetTypes()
            .Where(t => !t.ContainsGenericParameters && !t.Name.StartsWith("<"))
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(f => !f.IsLiteral && !f.IsInitOnly && !f.Name.StartsWith("<"));
    }

    /// <summary>Runs the game for the given simulated seconds.</summary>
    public static void Wait(float seconds)
    {
        Commands.Wait(seconds);
    }

    /// <summary>A host command line, e.g. "click GUIMainMenu BtnShopClicked".</summary>
    public static void Run(string line)
    {
        Commands.Run(line);
    }

    /// <summary>A tap: the public method on the named object's component, then the host's short run.</summary>
    public static void Click(string objectName, string method, params string[] args)
    {
        Commands.Click(objectName, method, args);
        Commands.Step();
    }

    /// <summary>Text typed into the named input (and submitted when the scene wires a submit).</summary>
    public static void Type(string objectName, string text)
    {
        Commands.Type(objectName, text);
        Commands.Step();
    }

    /// <summary>A game server event (LOGIN, ROOM_JOIN, CONNECTION_LOST, ...) with its JSON.</summary>
    public static void Event(string type, string json)
    {
        Commands.Event(type, json);
        Commands.Step();
    }

    /// <summary>The game server's EXTENSION_RESPONSE to a command, with its params as JSON.</summary>
    public static void Reply(string cmd, string paramsJson)
    {
        Commands.Reply(cmd, paramsJson);
        Commands.Step();
    }

    /// <summary>The player's answer to the native dialog on screen.</summary>
    public static void Answer(string button, string text = null)
    {
        Commands.Answer(button, text);
        Commands.Step();
    }

    /// <summary>The named object (a path such as "GUIMainMenu/lblCoins" works too), active or not.</summary>
    public static GameObject Find(string name)
    {
        return Commands.FindObject(name);
    }

    /// <summary>The text of the label on the named object.</summary>
    public static string Label(string name)
    {
        return Find(name).GetComponent<UILabel>().text;
    }

    /// <summary>The last extension request sent with this command, or null.</summary>
    public static ExtensionRequest LastSent(string cmd)
    {
        return Sent.OfType<ExtensionRequest>().LastOrDefault(r => r.Command == cmd);
    }

    /// <summary>How many extension requests were sent with this command.</summary>
    public static int SentCount(string cmd)
    {
        return Sent.OfType<ExtensionRequest>().Count(r => r.Command == cmd);
    }
}
