// The host's part, done by hand: the game's main menu and matchmaking come up, the mod loader makes
// the plug-in, and each line of standard input becomes a frame of mouse or keys, or something the
// game does; after each one the screen (what one Repaint frame drew) is printed.
using System;
using System.Globalization;
using System.Linq;
using BifrostGateway;
using UnityEngine;

internal static class Program
{
    private const string Commands = "Commands: show | click X Y | type X Y TEXT | "
        + "server HOST:PORT online PLAYERS LIMIT VERSION | server HOST:PORT offline | start | back | quit";

    private static GameObject s_pluginObject;

    private static void Main()
    {
        new GameObject("FejdStartup").AddComponent<FejdStartup>();
        MultiBackendMatchmaking.Instance = new MultiBackendMatchmaking();
        s_pluginObject = new GameObject("BepInEx_Manager");
        s_pluginObject.AddComponent<BifrostGatewayPlugin>();
        PrintScreen();

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : "";
            try
            {
                if (command == "show" && words.Length == 1) { }
                else if (command == "click" && words.Length == 3)
                    Frame(EventType.MouseDown, Point(words[1], words[2]), '\0');
                else if (command == "type" && words.Length >= 3)
                    Type(Point(words[1], words[2]), line.Trim().Split(new[] { ' ' }, 4).ElementAtOrDefault(3) ?? "");
                else if (command == "server" && (words.Length == 3 && words[2] == "offline" || words.Length == 6 && words[2] == "online"))
                    Report(words);
                else if (command == "start" && words.Length == 1)
                {
                    FejdStartup.instance.JoinServer();
                    Console.WriteLine("ServerPassword: \"" + FejdStartup.ServerPassword + "\"");
                }
                else if (command == "back" && words.Length == 1)
                {
                    FejdStartup.instance.OnSelelectCharacterBack();
                    Console.WriteLine("ServerPassword: \"" + FejdStartup.ServerPassword + "\"");
                }
                else { Console.WriteLine(Commands); continue; }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is IndexOutOfRangeException)
            {
                Console.WriteLine(Commands);
                continue;
            }
            PrintScreen();
        }
    }

    private static Vector2 Point(string x, string y)
    {
        return new Vector2(float.Parse(x, CultureInfo.InvariantCulture), float.Parse(y, CultureInfo.InvariantCulture));
    }

    private static void Frame(EventType type, Vector2 mouse, char character)
    {
        Event.current = new Event { type = type, mousePosition = mouse, character = character };
        s_pluginObject.SendMessage("OnGUI");
    }

    /// <summary>Replaces the text of the field at the point: backspaces over what it holds, then the keys of the new text.</summary>
    private static void Type(Vector2 point, string text)
    {
        GUI.Drawn.Clear();
        Frame(EventType.Repaint, point, '\0');
        DrawnControl field = GUI.Drawn.FirstOrDefault(d => d.Kind == "field" && d.Rect.Contains(point));
        if (field.Kind == null) { Console.WriteLine("No field at that point."); return; }
        foreach (char key in new string('\b', field.Text.Length) + text) Frame(EventType.KeyDown, point, key);
    }

    /// <summary>server HOST:PORT online PLAYERS LIMIT VERSION, or server HOST:PORT offline.</summary>
    private static void Report(string[] words)
    {
        string endpoint = words[1];
        int colon = endpoint.LastIndexOf(':');
        var join = new ServerJoinData(new ServerJoinDataDedicated(endpoint.Substring(0, colon),
            ushort.Parse(endpoint.Substring(colon + 1), CultureInfo.InvariantCulture)));
        var data = new ServerMatchmakingData { IsValid = true, m_onlineStatus = OnlineStatus.Offline };
        if (words[2] == "online")
        {
            int[] version = words[5].Split('.').Select(int.Parse).ToArray();
            data.m_onlineStatus = OnlineStatus.Online;
            data.m_playerCount = uint.Parse(words[3], CultureInfo.InvariantCulture);
            data.m_playerLimit = uint.Parse(words[4], CultureInfo.InvariantCulture);
            data.m_gameVersion = new GameVersion(version[0], version[1], version[2]);
        }
        MultiBackendMatchmaking.Instance.SetServerData(join, data);
    }

    private static void PrintScreen()
    {
        GUI.Drawn.Clear();
        Frame(EventType.Repaint, new Vector2(-1f, -1f), '\0');
        foreach (DrawnControl d in GUI.Drawn)
        {
            Color c = d.Color;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0,-6} {1,7:0.#} {2,7:0.#} {3,7:0.#} {4,6:0.#}  #{5:X2}{6:X2}{7:X2}  {8}",
                d.Kind, d.Rect.x, d.Rect.y, d.Rect.width, d.Rect.height,
                (int)Math.Round(c.r * 255f), (int)Math.Round(c.g * 255f), (int)Math.Round(c.b * 255f), d.Text));
        }
        Console.WriteLine("--");
    }
}
