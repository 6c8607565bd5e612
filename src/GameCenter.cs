/*
 * Awake publishes the instance that HttpManager starts its coroutines on, and Start sets up
 * GameModule and begins login. Each Update drains the match socket before GameModule.Update runs,
 * so this frame's messages are already handled by then.
 */
using GNetwork;
using UnityEngine;

/// <summary>The start: the behaviour that Unity runs, which drives GameModule.</summary>
public class GameCenter : MonoBehaviour
{
    public static GameCenter instance;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        GameModule.Instance.Init();
        GameModule.Instance.StartLogin();
    }

    void Update()
    {
        NetManager.Instance.Update();
        GameModule.Instance.Update();
    }

    void OnApplicationPause(bool paused)
    {
        GameModule.Instance.OnApplicationPause(paused);
    }
}
