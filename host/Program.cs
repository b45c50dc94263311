using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Sfs2X;
using Sfs2X.Requests;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The engine's part: registers the scenes, loads MainMenu, runs frames, and plays the player and the
/// game server from the commands read on standard input (one per line; '#' lines and blank lines are
/// skipped). Prints every request sent to the game server as "[sfs] ...".
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        SmartFox.RequestSent += (client, request) => Console.WriteLine("[sfs] " + request);
        Scenes.RegisterAll();
        SceneManager.LoadScene(GameUtil.SCENE_MAIN_MENU);
        Engine.RunFor(1f);

        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            try
            {
                Commands.Run(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("[host] " + e.Message);
            }
        }
        return 0;
    }
}

/// <summary>The host's commands; a test calls the same ones.</summary>
public static class Commands
{
    /// <summary>Simulated time run after each command.</summary>
    public const float StepSeconds = 0.5f;

    /// <summary>While the app is paused no frames run, as on a phone in the background.</summary>
    public static bool Paused { get; private set; }

    public static void Run(string line)
    {
        string[] parts = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
        string rest = parts.Length > 1 ? parts[1].Trim() : "";
        string[] words = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        switch (parts[0])
        {
            case "click":
                Click(words[0], words[1], words.Skip(2).ToArray());
                break;
            case "tap":
                Tap(words[0], float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                break;
            case "type":
                Type(words[0], rest.Substring(words[0].Length).Trim());
                break;
            case "reply":
                Reply(words[0], JsonOf(rest, words[0]));
                break;
            case "event":
                Event(words[0], JsonOf(rest, words[0]));
                break;
            case "answer":
                Answer(words[0], rest.Substring(words[0].Length).Trim());
                break;
            case "key":
                Input.ReleaseKey((KeyCode)Enum.Parse(typeof(KeyCode), words[0], true));
                break;
            case "wait":
                Wait(float.Parse(words[0], CultureInfo.InvariantCulture));
                return;
            case "pause":
                Pause();
                return;
            case "resume":
                Resume();
                break;
            case "quit":
                Application.Quit();
                return;
            case "show":
                Console.Write(Show());
                return;
            default:
                Console.WriteLine("[host] unknown command: " + parts[0]);
                return;
        }
        Step();
    }

    /// <summary>Runs frames for <see cref="StepSeconds"/>, unless the app is paused.</summary>
    public static void Step()
    {
        if (!Paused)
        {
            Engine.RunFor(StepSeconds);
        }
    }

    /// <summary>
    /// Runs the game for the given simulated seconds. While paused the time passes for real instead:
    /// MainController measures the time spent paused with the wall clock.
    /// </summary>
    public static void Wait(float seconds)
    {
        if (Paused)
        {
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
        }
        else
        {
            Engine.RunFor(seconds);
        }
    }

    public static void Pause()
    {
        Engine.Pause(true);
        Paused = true;
    }

    public static void Resume()
    {
        Paused = false;
        Engine.Pause(false);
    }

    /// <summary>
    /// A tap on a button: calls the public method on the first component of the named object that
    /// has one taking that many arguments, the arguments converted to its parameter types.
    /// </summary>
    public static object Click(string objectName, string method, params string[] args)
    {
        GameObject go = FindObject(objectName);
        foreach (Component c in go.GetComponentsInChildren<Component>(true).Where(c => c.gameObject == go))
        {
            MethodInfo m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
            if (m != null)
            {
                object[] values = m.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
                return m.Invoke(c, values);
            }
        }
        throw new ArgumentException("no public " + method + " with " + args.Length + " argument(s) on " + objectName);
    }

    /// <summary>
    /// A tap on the named object at world position (x, y): NGUI's last touch position is set, then the
    /// object's click listeners run.
    /// </summary>
    public static void Tap(string objectName, float x, float y)
    {
        UICamera.lastWorldPosition = new Vector3(x, y, 0);
        Own<UIEventListener>(FindObject(objectName))?.OnClick();
    }

    /// <summary>
    /// Text typed into the input on the named object (a label's text when it has only a label), then
    /// the input's submit: the OnSubmit of the component above it that the scene wires to it.
    /// </summary>
    public static void Type(string objectName, string text)
    {
        GameObject go = FindObject(objectName);
        UIInput input = go.GetComponentsInChildren<UIInput>(true).FirstOrDefault();
        if (input != null)
        {
            input.value = text;
        }
        else
        {
            go.GetComponentsInChildren<UILabel>(true).First().text = text;
        }
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            MonoBehaviour owner = t.gameObject.GetComponentsInChildren<MonoBehaviour>(true)
                .FirstOrDefault(b => b.gameObject == t.gameObject && b.GetType().GetMethod("OnSubmit", Type0) != null && !(b is UIInput));
            if (owner != null)
            {
                owner.GetType().GetMethod("OnSubmit", Type0).Invoke(owner, null);
                return;
            }
        }
    }

    static readonly System.Type[] Type0 = new System.Type[0];

    /// <summary>The game server's reply to an extension request: EXTENSION_RESPONSE with cmd and params.</summary>
    public static void Reply(string cmd, string paramsJson)
    {
        Event("EXTENSION_RESPONSE", "{\"cmd\": \"" + cmd + "\", \"params\": " + paramsJson + "}");
    }

    /// <summary>Any game server event (LOGIN, ROOM_JOIN, CONNECTION_LOST, ...), delivered at the next ProcessEvents.</summary>
    public static void Event(string type, string json)
    {
        if (SmartFox.Last == null)
        {
            throw new InvalidOperationException("no game server client yet");
        }
        SmartFox.Last.EnqueueFromJson(type, json);
    }

    /// <summary>The player's answer to the native dialog on screen.</summary>
    public static void Answer(string button, string text)
    {
        if (!NativeDialogs.Instance.Answer(button, text))
        {
            Console.WriteLine("[host] no dialog waits for " + button + " (" + (NativeDialogs.Instance.Pending ?? "none pending") + ")");
        }
    }

    /// <summary>
    /// The screen: the active root objects, the board in the Game scene, then one line per active
    /// object (pieces aside) with a label's text or a sprite's name, by its path.
    /// </summary>
    public static string Show()
    {
        StringBuilder sb = new StringBuilder();
        List<GameObject> active = Engine.AllObjects().Where(go => go.activeInHierarchy).ToList();
        sb.AppendLine("[screen] " + string.Join(", ", active.Where(go => go.transform.parent == null).Select(go => go.name)));
        if (GameObject.Find("Game") != null)
        {
            sb.Append(GameScene.Board());
        }
        foreach (GameObject go in active.Where(go => Own<Chess>(go) == null))
        {
            UILabel label = Own<UILabel>(go);
            UISprite sprite = Own<UISprite>(go);
            List<string> shown = new List<string>();
            if (label != null && !string.IsNullOrEmpty(label.text))
            {
                shown.Add("\"" + label.text + "\"");
            }
            if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName))
            {
                shown.Add("[" + sprite.spriteName + "]");
            }
            if (shown.Count > 0)
            {
                sb.AppendLine("  " + PathOf(go) + ": " + string.Join(" ", shown));
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// The named object, active or not, active ones first, as a button's wiring holds its target. A
    /// name with '/' is a path from an object of the first name.
    /// </summary>
    public static GameObject FindObject(string name)
    {
        string[] path = name.Split(new[] { '/' }, 2);
        GameObject found = Engine.AllObjects().Where(go => go.name == path[0])
            .Select(go => path.Length == 1 ? go : go.transform.Find(path[1])?.gameObject)
            .Where(go => go != null)
            .OrderBy(go => go.activeInHierarchy ? 0 : 1)
            .FirstOrDefault();
        if (found == null)
        {
            throw new ArgumentException("no object named " + name);
        }
        return found;
    }

    public static string PathOf(GameObject go)
    {
        string path = go.name;
        for (Transform t = go.transform.parent; t != null; t = t.parent)
        {
            path = t.name + "/" + path;
        }
        return path;
    }

    static T Own<T>(GameObject go) where T : Component
    {
        return go.GetComponentsInChildren<T>(true).FirstOrDefault(c => c.gameObject == go);
    }

    static string JsonOf(string rest, string first)
    {
        string json = rest.Substring(first.Length).Trim();
        return json.Length == 0 ? "{}" : json;
    }

    static object Convert(string arg, System.Type type)
    {
        if (type == typeof(GameObject))
        {
            return FindObject(arg);
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            return FindObject(arg).GetComponent(type);
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, arg, true);
        }
        return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
    }
}
