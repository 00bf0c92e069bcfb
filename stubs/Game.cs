// Stand-in for the game that loads the plug-in, which cannot be had here: its start-up menu, its
// network client, join data and matchmaking backend, in the global namespace as the game has them,
// with only the members that the plug-in, the example and the tests call. Joining prints what the
// game would send instead of connecting.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class FejdStartup : MonoBehaviour
{
    public static FejdStartup instance;

    public GameObject m_mainMenu;
    public GameObject m_characterSelectScreen;

    private ServerJoinData m_queuedJoinServer;

    /// <summary>The password that the game sends with the next handshake.</summary>
    public static string ServerPassword { get; private set; }

    private void Awake()
    {
        instance = this;
        m_mainMenu = new GameObject("MainMenu");
        m_characterSelectScreen = new GameObject("CharacterSelection");
        m_characterSelectScreen.SetActive(false);
    }

    public void SetServerToJoin(ServerJoinData join)
    {
        m_queuedJoinServer = join;
    }

    /// <summary>Joins the kept server: the network client is made and runs its handshake.</summary>
    public void JoinServer()
    {
        if (m_queuedJoinServer == null) { Console.WriteLine("No server to join."); return; }
        Console.WriteLine("Joining " + m_queuedJoinServer);
        ZNet.instance = new ZNet(m_queuedJoinServer);
    }

    private void ProceedJoinRequest(ServerJoinData join)
    {
        m_queuedJoinServer = join;
        m_mainMenu.SetActive(false);
        m_characterSelectScreen.SetActive(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSelelectCharacterBack()
    {
        m_queuedJoinServer = null;
        m_characterSelectScreen.SetActive(false);
        m_mainMenu.SetActive(true);
    }
}

public class ZNet
{
    public static ZNet instance;

    private readonly ServerJoinData m_join;

    internal ZNet(ServerJoinData join)
    {
        m_join = join;
        RPC_ClientHandshake();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_ClientHandshake()
    {
        Console.WriteLine(string.IsNullOrEmpty(FejdStartup.ServerPassword)
            ? "Handshake with " + m_join + ": no password sent"
            : "Handshake with " + m_join + ": password \"" + FejdStartup.ServerPassword + "\" sent");
    }
}

public class ServerJoinDataDedicated
{
    internal readonly string m_host;
    internal readonly ushort m_port;

    public ServerJoinDataDedicated(string host, ushort port)
    {
        m_host = host;
        m_port = port;
    }
}

public class ServerJoinData
{
    private readonly ServerJoinDataDedicated m_dedicated;

    public ServerJoinData(ServerJoinDataDedicated dedicated)
    {
        m_dedicated = dedicated;
    }

    public bool IsValid
    {
        get
        {
            string host = m_dedicated.m_host;
            return !string.IsNullOrEmpty(host) && !host.Any(char.IsWhiteSpace) && m_dedicated.m_port > 0;
        }
    }

    public override string ToString()
    {
        return m_dedicated.m_host + ":" + m_dedicated.m_port;
    }
}

public enum OnlineStatus { Unknown, Online, Offline }

public static class OnlineStatusExtensions
{
    public static bool IsOnline(this OnlineStatus status)
    {
        return status == OnlineStatus.Online;
    }
}

public class GameVersion
{
    public int m_major;
    public int m_minor;
    public int m_patch;

    public GameVersion(int major, int minor, int patch)
    {
        m_major = major;
        m_minor = minor;
        m_patch = patch;
    }

    public bool IsValid()
    {
        return m_major != 0 || m_minor != 0 || m_patch != 0;
    }

    public override string ToString()
    {
        return m_major + "." + m_minor + "." + m_patch;
    }
}

public static class Version
{
    /// <summary>The game build's own version; the host may set it.</summary>
    public static GameVersion CurrentVersion = new GameVersion(1, 0, 0);
}

/// <summary>What the backend knows of one server; an entry it does not hold is not valid.</summary>
public class ServerMatchmakingData
{
    public bool IsValid { get; set; }
    public OnlineStatus m_onlineStatus;
    public uint m_playerCount;
    public uint m_playerLimit;
    public bool m_isPasswordProtected;
    public string m_serverName;
    public GameVersion m_gameVersion;
}

public class MultiBackendMatchmaking
{
    /// <summary>Null until the host brings matchmaking up.</summary>
    public static MultiBackendMatchmaking Instance;

    private readonly Dictionary<string, ServerMatchmakingData> m_servers =
        new Dictionary<string, ServerMatchmakingData>();

    /// <summary>What the backend reports for that server from now on.</summary>
    public void SetServerData(ServerJoinData join, ServerMatchmakingData data)
    {
        m_servers[join.ToString()] = data;
    }

    public static ServerMatchmakingData GetServerMatchmakingData(ServerJoinData join, DateTime time)
    {
        ServerMatchmakingData data;
        if (Instance != null && Instance.m_servers.TryGetValue(join.ToString(), out data)) return data;
        return new ServerMatchmakingData();
    }
}
