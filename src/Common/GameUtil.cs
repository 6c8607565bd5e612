/*
 * Small static helpers used around requests and the match: a hex MD5 signature of request bytes,
 * an OS field for forms, a platform tag, a default name for nameless NPCs, and clearing the
 * pending movement of every player and, on request, of the ball.
 */
using System.Security.Cryptography;
using Game;
using message;
using UnityEngine;

public static class GameUtil
{
    /// <summary>The request signature: the lowercase hex MD5 of data.</summary>
    public static string EnycptData(byte[] data)
    {
        // MD5 gives 16 bytes, so the result is always 32 characters, two per byte.
        return System.Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
    }

    public static void AddSystemInfo(WWWForm form)
    {
        form.AddField("os", SystemInfo.operatingSystem);
    }
}

public static class MatchUtil
{
    public static string GetPlatform()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return "ios";
        }
        if (Application.platform == RuntimePlatform.Android)
        {
            return "android";
        }
        return "pc";
    }

    public static void GenerateNPCName(p_user_info info)
    {
        if (info.is_npc && string.IsNullOrEmpty(info.name))
        {
            // An NPC with player_id 4 and no name becomes "NPC4"; a named NPC or a human player
            // keeps its name.
            info.name = "NPC" + info.player_id;
        }
    }

    public static void StopAllPlayer(bool withBall)
    {
        foreach (MatchPlayer player in MatchPlayerManager.Instance.players)
        {
            if (player != null)
            {
                player.SetMovementEvent(null);
            }
        }
        if (withBall)
        {
            Ball.instance.SetMovementEvent(null);
        }
    }
}
