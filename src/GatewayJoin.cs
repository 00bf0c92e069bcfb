/*
 * Starts a join to a saved dedicated server from the main menu, and resets the join password
 * afterwards. Connect validates the server and sets the game's static join password through a
 * reflected setter. It then invokes the game's character-select join method, and if that method is
 * missing or throws, it falls back to SetServerToJoin plus JoinServer. Both reflected methods are
 * looked up once, when the class initialises, and each path warns in the log at most once. Two
 * Harmony postfixes set the password back to empty after the client handshake and after backing
 * out of character select.
 */
using System;
using System.Reflection;
using HarmonyLib;

namespace BifrostGateway
{
    internal static class JoinFactory
    {
        internal static ServerJoinData Dedicated(string address, int port)
        {
            // Trims the address and narrows the port to ushort; callers pass SafePort, which stays
            // within 1 to 65535, so the cast cannot wrap.
            return new ServerJoinData(new ServerJoinDataDedicated((address ?? "").Trim(), (ushort)port));
        }
    }
    internal static class GatewayJoin
    {
        /// <summary>
        /// Null on builds without this member; CanSupplyPassword and SupplyPassword both test for
        /// that.
        /// </summary>
        private static readonly MethodInfo SetServerPassword = AccessTools.Method(
            typeof(FejdStartup), "set_ServerPassword");

        private static readonly MethodInfo ProceedJoinRequest = AccessTools.Method(
            typeof(FejdStartup), "ProceedJoinRequest");

        private static bool s_passwordSetterWarned;
        private static bool s_proceedJoinWarned;

        internal static bool CanSupplyPassword { get { return SetServerPassword != null; } }
        internal static bool CanSelectCharacter { get { return ProceedJoinRequest != null; } }

        /// <summary>
        /// Reports through feedback, where the bool marks an error, and returns true once a join
        /// has been started, not once it succeeds. The null, validation and menu checks return
        /// false before any password is set.
        /// </summary>
        internal static bool Connect(GatewayServer server, Action<string, bool> feedback)
        {
            if (server == null) { if (feedback != null) feedback("No server selected.", true); return false; }
            string problem;
            if (!server.IsUsable(out problem)) { if (feedback != null) feedback(problem, true); return false; }

            var startup = FejdStartup.instance;
            if (startup == null) { if (feedback != null) feedback("Not at the main menu.", true); return false; }

            // Supply the password before the join is started.
            if (!SupplyPassword(server.Password) && feedback != null)
                feedback("Cannot set the join password on this build; the game will ask for it.", true);

            try
            {
                var join = JoinFactory.Dedicated(server.Address, server.SafePort);

                // Preferred path: the game's own character picker runs, then proceeds
                // to the join. JoinServer() skips the picker and joins directly.
                bool viaCharacterSelect = TryProceedWithCharacterSelect(startup, join);

                // Reached when the reflected method is missing or its invocation threw; the
                // password set above still applies to this direct join.
                if (!viaCharacterSelect)
                {
                    // Fallback when the character-select path is unavailable, so join
                    // keeps working after an API change.
                    startup.SetServerToJoin(join);
                    startup.JoinServer();
                }

                pendingEndpoint = server.Endpoint;

                if (feedback != null)
                {
                    // Mentions the password only when one is saved, e.g. "Connecting to Home with
                    // its saved password...".
                    string auth = string.IsNullOrEmpty(server.Password) ? "" : " with its saved password";
                    if (viaCharacterSelect) feedback("Select your character to join " + server.DisplayName + auth + "...", false);
                    else feedback("Connecting to " + server.DisplayName + auth + "...", false);
                }
                return true;
            }
            catch (Exception ex)
            {
                pendingEndpoint = null;
                if (feedback != null) feedback("Could not start the connection: " + ex.Message, true);
                BifrostGatewayPlugin.Log.LogError("Join failed for " + server.Endpoint + ": " + ex);
                return false;
            }
        }

        /// <summary>
        /// Returns false instead of throwing, so Connect can fall back; an exception raised inside
        /// the invoked method arrives wrapped by reflection and is caught here too.
        /// </summary>
        private static bool TryProceedWithCharacterSelect(FejdStartup startup, ServerJoinData join)
        {
            if (ProceedJoinRequest == null)
            {
                // One flag covers both the missing-method warning and the invoke-failure error, so
                // whichever happens first is the only one logged.
                if (!s_proceedJoinWarned)
                {
                    s_proceedJoinWarned = true;
                    BifrostGatewayPlugin.Log.LogWarning(
                        "FejdStartup.ProceedJoinRequest not found on this build. Rows will join immediately "
                        + "without the character-selection prompt. Re-run verify_api.ps1 after a game update.");
                }
                return false;
            }

            try
            {
                ProceedJoinRequest.Invoke(startup, new object[] { join });
                return true;
            }
            catch (Exception ex)
            {
                if (!s_proceedJoinWarned)
                {
                    s_proceedJoinWarned = true;
                    BifrostGatewayPlugin.Log.LogError("Could not invoke FejdStartup.ProceedJoinRequest: " + ex.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Invokes the setter statically with a null target and maps a null password to empty, so
        /// joining a server without a password overwrites any earlier value.
        /// </summary>
        private static bool SupplyPassword(string password)
        {
            if (SetServerPassword == null)
            {
                if (!s_passwordSetterWarned)
                {
                    s_passwordSetterWarned = true;
                    BifrostGatewayPlugin.Log.LogWarning(
                        "FejdStartup.set_ServerPassword not found. Saved passwords will not be applied "
                        + "automatically and the game will prompt. Re-run verify_api.ps1 after a game update.");
                }
                return false;
            }

            try
            {
                SetServerPassword.Invoke(null, new object[] { password ?? "" });
                return true;
            }
            catch (Exception ex)
            {
                if (!s_passwordSetterWarned)
                {
                    s_passwordSetterWarned = true;
                    BifrostGatewayPlugin.Log.LogError("Could not set the join password: " + ex.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Set after a join starts and reset to null if starting it threw; it is read through
        /// PendingEndpoint.
        /// </summary>
        private static string pendingEndpoint;
        internal static string PendingEndpoint { get { return pendingEndpoint; } }
    }

    [HarmonyPatch]
    internal static class PasswordCleanupPatch
    {
        // Clears the join password once the client handshake has run, so a saved password
        // stays scoped to its own attempt and does not leak into later connections.
        // The target is private, so it is resolved by name during PatchAll.
        private static MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(ZNet), "RPC_ClientHandshake");
        }

        /// <summary>
        /// Runs after every client handshake, not only gateway joins, so any password in the game's
        /// field is reset to empty; the setter is looked up again on each call, and a missing
        /// setter is skipped without a message.
        /// </summary>
        private static void Postfix()
        {
            try
            {
                var setter = AccessTools.Method(typeof(FejdStartup), "set_ServerPassword");
                if (setter != null) setter.Invoke(null, new object[] { "" });
            }
            catch (Exception ex)
            {
                BifrostGatewayPlugin.Log.LogWarning("Could not clear the saved join password: " + ex.Message);
            }
        }
    }

    // The character-select back path is separate from ZNet.RPC_ClientHandshake: if the player
    // cancels after we set FejdStartup.ServerPassword, that handshake clear never runs. Clear the
    // vanilla field here too, otherwise the next main-menu Join button can inherit a gateway password.
    [HarmonyPatch]
    internal static class CharacterSelectBackPatch
    {
        private static MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(FejdStartup), "OnSelelectCharacterBack");
        }

        /// <summary>
        /// Applies the same empty-password reset as PasswordCleanupPatch, so backing out of
        /// character select does not carry the password into the next join.
        /// </summary>
        private static void Postfix()
        {
            try
            {
                var setter = AccessTools.Method(typeof(FejdStartup), "set_ServerPassword");
                if (setter != null) setter.Invoke(null, new object[] { "" });
            }
            catch (Exception ex)
            {
                BifrostGatewayPlugin.Log.LogWarning("Could not clear the saved join password on character-select back: " + ex.Message);
            }
        }
    }
}
