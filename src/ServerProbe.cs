using System;
using UnityEngine;

namespace BifrostGateway
{
    /// <summary>
    /// Live status for one configured host, read from the game's matchmaking backend.
    /// </summary>
    internal struct ServerStatus
    {
        /// <summary>False until a backend entry has been read.</summary>
        internal bool Probed;
        /// <summary>
        /// Only true when the backend entry is valid and its status reports online.
        /// </summary>
        internal bool Online;
        internal uint Players;
        internal uint Limit;
        internal bool PasswordProtected;
        internal string ServerName;
        internal string Version;
        /// <summary>Server is on a different game version, so joining will fail.</summary>
        internal bool VersionMismatch;
        /// <summary>
        /// Reason text for anything short of a clean online reading; it stays null for an online
        /// server.
        /// </summary>
        internal string Detail;
    }

    /// <summary>
    /// Queries the game's own matchmaking backend about one configured host. Fully fail-open:
    /// nothing here may throw into the game.
    /// </summary>
    internal static class ServerProbe
    {
        /// <summary>
        /// Asks the native backend about one server and returns what it reports.
        /// </summary>
        internal static ServerStatus Probe(GatewayServer server)
        {
            // Starts as all defaults: Probed false, Online false, zero counts.
            ServerStatus status = default(ServerStatus);
            if (server == null)
            {
                // Each early exit leaves Probed false and puts the reason in Detail.
                status.Detail = "no server";
                return status;
            }

            string reason;
            if (!server.IsUsable(out reason))
            {
                status.Detail = reason;
                return status;
            }

            // Probing before the game has brought matchmaking up is an init order problem,
            // not a server one, so report it.
            if (MultiBackendMatchmaking.Instance == null)
            {
                status.Detail = "matchmaking not ready";
                return status;
            }

            try
            {
                // SafePort is passed in place of the raw Port property.
                ServerJoinData probeData = JoinFactory.Dedicated(server.Address, server.SafePort);
                if (!probeData.IsValid)
                {
                    status.Detail = "address not accepted";
                    return status;
                }

                // DateTime.MinValue is passed as the time argument instead of a real timestamp.
                ServerMatchmakingData entry =
                    MultiBackendMatchmaking.GetServerMatchmakingData(probeData, DateTime.MinValue);

                // Probed is set as soon as the backend has answered, even if the entry is invalid,
                // so callers can tell "no entry" apart from "not asked".
                status.Probed = true;
                status.Online = entry.IsValid && entry.m_onlineStatus.IsOnline();
                status.Players = entry.m_playerCount;
                status.Limit = entry.m_playerLimit;
                status.PasswordProtected = entry.m_isPasswordProtected;
                status.ServerName = entry.m_serverName;

                GameVersion remoteVersion = entry.m_gameVersion;
                GameVersion localVersion = Version.CurrentVersion;
                status.Version = remoteVersion == null ? null : remoteVersion.ToString();
                // Only major, minor and patch are compared; a missing or invalid remote version
                // never counts as a mismatch.
                status.VersionMismatch = remoteVersion != null && localVersion != null
                    && remoteVersion.IsValid()
                    && (remoteVersion.m_major != localVersion.m_major
                        || remoteVersion.m_minor != localVersion.m_minor
                        || remoteVersion.m_patch != localVersion.m_patch);

                // "offline" is only reported for a valid entry; an invalid one leaves Detail null
                // with Online false.
                if (entry.IsValid && !status.Online)
                {
                    status.Detail = "offline";
                }

                return status;
            }
            catch (Exception exception)
            {
                // Any exception gives an unprobed status with the message as its reason, so it
                // never reaches the game.
                status.Probed = false;
                status.Detail = exception.Message;
                return status;
            }
        }
    }
}
