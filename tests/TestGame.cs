/*
 * Builds a fresh client game for each test and gives tests ways to drive and observe it. Fresh
 * closes both network managers, clears Engine's behaviours and nulls every Singleton<> instance by
 * reflection, then resets static settings, redirects Console into Log and creates a GameCenter.
 * RunUntil steps Engine frames, and Logged searches the captured text. ServerTest starts a
 * GameServer on three free ports for each test and stops it in Dispose. All of this state is
 * static, so tests run one at a time.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using GNetwork;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A new game for each test: the singletons dropped, one GameCenter, the log captured.</summary>
static class TestGame
{
    /// <summary>
    /// Holds console output since the last Fresh, or since a test or Push cleared it.
    /// </summary>
    public static StringWriter Log;

    public static void Fresh(int serverPort)
    {
        NetManager.Instance.Disconnect(false);
        NetReqGWLoginManager.Instance.Disconnect(false);
        ((IList)typeof(Engine).GetField("behaviours", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        foreach (Type t in typeof(GameModule).Assembly.GetTypes())
        {
            // Each closed Singleton<T> has its own static s_instance, so the field is cleared once
            // per subclass's base type.
            if (!t.IsGenericTypeDefinition && t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(Singleton<>))
            {
                t.BaseType.GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }
        NetManager.Instance = new NetManager();
        NetReqGWLoginManager.Instance = new NetReqGWLoginManager();
        NetReqGWLoginManager.CurrentGWState = GWLoginState.CONNECT_NONE;
        MatchData.CurrentMode = message.GameMode.Free3v3;
        GlobalCfg.IsAgent = false;
        GlobalCfg.ServerPORT = serverPort;
        Log = new StringWriter();
        // From here on, console output goes to Log for Logged to search.
        Console.SetOut(Log);
        // Created last, so it starts against the reset singletons and settings.
        new GameCenter();
    }

    public static int FreePort()
    {
        // Port 0 lets the system pick a free port. The listener is stopped so GameServer can bind
        // that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>Runs frames of 0.02 s, about as fast as real time, until the condition holds (false after 10 s).</summary>
    public static bool RunUntil(Func<bool> condition)
    {
        Stopwatch clock = Stopwatch.StartNew();
        // The condition is checked before any frame, so one that already holds returns true
        // without stepping.
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > 10)
            {
                return false;
            }
            Engine.Frame(0.02f);
            // Sleeping keeps real time close to frame time for code that reads
            // Time.realtimeSinceStartup.
            Thread.Sleep(15);
        }
        return true;
    }

    public static bool Logged(string text)
    {
        return Log.ToString().Contains(text);
    }
}

/// <summary>The stand-in game server in-process, the client's settings pointed at it.</summary>
public abstract class ServerTest : IDisposable
{
    /// <summary>
    /// The first port is also the client's ServerPORT through Fresh.
    /// </summary>
    protected int[] ports = { TestGame.FreePort(), TestGame.FreePort(), TestGame.FreePort() };
    protected GameServer server;

    public ServerTest()
    {
        server = new GameServer(ports[0], ports[1], ports[2]);
        server.Start();
        TestGame.Fresh(ports[0]);
        PlayerSetting.Instance.Account = "";
        PlayerSetting.Instance.Pwd = "";
    }

    public void Dispose()
    {
        server.Stop();
    }

    protected static bool LoggedIn()
    {
        return TestGame.Logged("连接网关服务器登录成功");
    }

    protected static void EnterMatch()
    {
        Assert.True(TestGame.RunUntil(LoggedIn));
        GameModule.Instance.Login_2();
        Assert.True(TestGame.RunUntil(() => UIManager.instance.GetMain<UIMatch>() != null));
    }

    /// <summary>Sends a push as a line typed into the server, then runs frames until it is handled.</summary>
    protected void Push(string line, Func<bool> handled)
    {
        // Clears the log so the handled condition matches only output caused by this push. The
        // line becomes the assertion message on timeout.
        TestGame.Log.GetStringBuilder().Clear();
        server.Push(line);
        Assert.True(TestGame.RunUntil(handled), line);
    }
}
