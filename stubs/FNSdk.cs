// Stand-in for the FN login/analytics SDK's Unity bridge, a sign-in service that is not rebuilt here:
// each call only writes a line, and nobody is signed in. The native SDK's answers arrive through
// FNSdkCallbackUnity.Callback, which the host calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FNSdk
{
    static FNSdk instance = new FNSdk();

    public static FNSdk Instance()
    {
        return instance;
    }

    public void Login() { Debug.Log("FNSdk Login"); }
    public void HideFloatBar() { Debug.Log("FNSdk HideFloatBar"); }
    public void ReleaseSDKAndExitApp() { Debug.Log("FNSdk ReleaseSDKAndExitApp"); }
    public void LogLoginFinish(string uid) { Debug.Log("FNSdk LogLoginFinish " + uid); }

    public void LogSelectServer(string level, string agentId, string serverId)
    {
        Debug.Log("FNSdk LogSelectServer " + level + " " + agentId + " " + serverId);
    }

    public void LogEnterGame(string roleId, string roleName, string level, string serverId, string serverName)
    {
        Debug.Log("FNSdk LogEnterGame " + roleId + " " + roleName + " " + level + " " + serverId + " " + serverName);
    }

    public void LogCreateRole(string roleId, string roleName, string serverId, string serverName)
    {
        Debug.Log("FNSdk LogCreateRole " + roleId + " " + roleName + " " + serverId + " " + serverName);
    }

    public void LogRoleLevel(string level, string serverId)
    {
        Debug.Log("FNSdk LogRoleLevel " + level + " " + serverId);
    }
}

public class FNSdkCallbackUnity
{
    public const char SeparatorChar = '&';
    public static readonly FNSdkCallbackUnity Instance = new FNSdkCallbackUnity();

    Dictionary<string, Action<string>> listeners = new Dictionary<string, Action<string>>();

    public void AddListener(string name, Action<string> listener)
    {
        listeners[name] = listener;
    }

    /// <summary>What the native SDK calls: hands msg to the listener of name.</summary>
    public void Callback(string name, string msg)
    {
        Action<string> listener;
        if (listeners.TryGetValue(name, out listener))
        {
            listener(msg);
        }
    }
}
