/*
 * Starts the plugin: it binds its settings, loads the saved server list once into a private list,
 * applies the Harmony patches in this assembly and logs which reflected join features were found.
 * On each IMGUI frame, OnGUI hands that same list to GatewayPanel.Draw, which edits it in place.
 * It only does so while the Enabled setting is on, no network session exists and the main menu or
 * the character-select screen is active.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace BifrostGateway
{
    [BepInPlugin(Guid, "Bifrost Gateway", Version)]
    [BepInProcess("valheim.exe")]
    public class BifrostGatewayPlugin : BaseUnityPlugin
    {
        public const string Guid = "com.elvotia.bifrostgateway";
        public const string Version = "1.0.1";

        internal static ManualLogSource Log;
        internal static BifrostGatewayPlugin Instance { get; private set; }

        internal GatewaySettings Settings { get; private set; }
        private readonly System.Collections.Generic.List<GatewayServer> _servers =
            new System.Collections.Generic.List<GatewayServer>();

        /// <summary>
        /// Set only after the load has finished, so OnGUI draws nothing if Awake threw before this
        /// point.
        /// </summary>
        private bool _loaded;

        private void Awake()
        {
            Log = Logger;
            Instance = this;

            Settings = new GatewaySettings(Config);

            string loadWarning;
            _servers.AddRange(GatewayStore.Load(out loadWarning));
            _loaded = true;

            if (loadWarning != null) Log.LogWarning(loadWarning);

            // Applies the [HarmonyPatch] classes in this assembly, including the two postfixes
            // that reset the join password after a handshake or after backing out of character
            // select.
            new Harmony(Guid).PatchAll(typeof(BifrostGatewayPlugin).Assembly);

            Log.LogInfo("Bifrost Gateway " + Version
                + " ready with " + _servers.Count + " server(s)."
                + " Automatic passwords: "
                + (GatewayJoin.CanSupplyPassword ? "available" : "UNAVAILABLE, the game will prompt") + "."
                + " Character-select flow: "
                + (GatewayJoin.CanSelectCharacter ? "available" : "unavailable, rows will join directly") + ".");

            if (!GatewayJoin.CanSupplyPassword)
                Log.LogWarning("FejdStartup.set_ServerPassword was not found on this build. Servers with a "
                    + "saved password will still connect, but the game will ask for it by hand.");
        }

        private void OnDestroy()
        {
            // Clears the static only if it still points here, so destroying an older instance
            // cannot null out a newer one.
            if (Instance == this) Instance = null;
        }

        private void OnGUI()
        {
            if (!_loaded || Settings == null || !Settings.Enabled.Value) return;

            var startup = FejdStartup.instance;
            if (startup == null) return;

            // Drawn only from the main menu, so the panel cannot float over the world.
            if (ZNet.instance != null) return;
            bool anyMenu = (startup.m_mainMenu != null && startup.m_mainMenu.activeSelf)
                || (startup.m_characterSelectScreen != null && startup.m_characterSelectScreen.activeSelf);
            if (!anyMenu) return;

            GatewayPanel.Draw(this, _servers);
        }
    }
}
