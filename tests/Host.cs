/*
 * Stands in for the game host so tests can drive the gateway plug-in: the constructor points the
 * loader paths at a fresh temp folder, replaces the game singletons and sends console output into
 * a buffer. Start then creates the plug-in component. Report feeds matchmaking results in, while
 * Frame, Click and Type each set Event.current and send OnGUI to the plug-in object, reading back
 * what GUI.Drawn recorded. Start must run before any of those, since Send uses the object it
 * creates. Dispose restores the console and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BifrostGateway;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BifrostGateway.Tests
{
    /// <summary>
    /// The host's part in a test: a fresh main menu, matchmaking and folders, the plug-in made as the
    /// loader makes it, and frames sent as the engine sends them, with the console as the log.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        /// <summary>
        /// A unique folder per Host keeps one test's server and settings files from leaking into
        /// the next.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "bifrost-" + System.Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the constructor redirects Console.Out, so Dispose can put it back.
        /// </summary>
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _log = new StringWriter();
        private GameObject _pluginObject;

        internal Host()
        {
            Paths.PluginPath = Path.Combine(_root, "plugins");
            Paths.ConfigPath = Path.Combine(_root, "config");
            // These are process-wide statics, so each Host replaces whatever an earlier test left,
            // which is also why test parallelization is disabled.
            ZNet.instance = null;
            new GameObject("FejdStartup").AddComponent<FejdStartup>();
            MultiBackendMatchmaking.Instance = new MultiBackendMatchmaking();
            Console.SetOut(_log);
        }

        internal string ServersFile { get { return GatewayStore.FilePath; } }
        internal string SettingsFile { get { return Path.Combine(Paths.ConfigPath, BifrostGatewayPlugin.Guid + ".cfg"); } }
        internal string Log { get { return _log.ToString(); } }

        internal void WriteServers(string json)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ServersFile));
            File.WriteAllText(ServersFile, json);
        }

        internal void WriteSettings(string text)
        {
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllText(SettingsFile, text);
        }

        internal List<GatewayServer> SavedServers()
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<GatewayFile>(File.ReadAllText(ServersFile)).Servers;
        }

        internal void Start()
        {
            _pluginObject = new GameObject("BepInEx_Manager");
            _pluginObject.AddComponent<BifrostGatewayPlugin>();
        }

        internal void Report(string endpoint, OnlineStatus status, uint players = 0, uint limit = 0, GameVersion version = null)
        {
            string[] parts = endpoint.Split(':');
            MultiBackendMatchmaking.Instance.SetServerData(
                new ServerJoinData(new ServerJoinDataDedicated(parts[0], ushort.Parse(parts[1]))),
                new ServerMatchmakingData { IsValid = true, m_onlineStatus = status, m_playerCount = players,
                    m_playerLimit = limit, m_gameVersion = version });
        }

        /// <summary>One Repaint frame: what it drew.</summary>
        internal List<DrawnControl> Frame()
        {
            // Cleared first so the returned list holds only this frame's controls.
            GUI.Drawn.Clear();
            // The mouse sits above and left of the origin, away from the drawn controls.
            Send(EventType.Repaint, new Vector2(-1f, -1f), '\0');
            return GUI.Drawn.ToList();
        }

        internal string[] Texts()
        {
            return Frame().Select(d => d.Text).ToArray();
        }

        /// <summary>A mouse click at the middle of the nth control that shows this text.</summary>
        internal void Click(string text, int nth = 0)
        {
            // A fresh frame supplies the current layout's rectangles; ElementAt throws if fewer
            // than nth+1 controls show the text.
            Send(EventType.MouseDown, Middle(Frame().Where(d => d.Text == text).ElementAt(nth).Rect), '\0');
        }

        /// <summary>The text of the nth field replaced through key events.</summary>
        internal void Type(int field, string text)
        {
            DrawnControl drawn = Frame().Where(d => d.Kind == "field").ElementAt(field);
            // One backspace per existing character empties the field before typing: a field
            // showing "abc" given "xy" gets five KeyDown events, \b \b \b x y.
            foreach (char key in new string('\b', drawn.Text.Length) + text)
                Send(EventType.KeyDown, Middle(drawn.Rect), key);
        }

        private static Vector2 Middle(Rect rect)
        {
            return new Vector2(rect.x + rect.width / 2f, rect.y + rect.height / 2f);
        }

        private void Send(EventType type, Vector2 mouse, char character)
        {
            Event.current = new Event { type = type, mousePosition = mouse, character = character };
            _pluginObject.SendMessage("OnGUI");
        }

        public void Dispose()
        {
            Console.SetOut(_console);
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }
    }
}
