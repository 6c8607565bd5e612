/*
 * Client state held in shared singletons: player settings kept through PlayerPrefs, session values
 * for login and the match, and MatchData, which stores the current match's users by player id,
 * their energy and the end-of-match results. MatchData.InitData resets the per-match parts from a
 * login reply, so it must run before IsSelf or the user table can answer for a new match.
 */
using System.Collections.Generic;
using message;
using UnityEngine;

/// <summary>The player's settings, kept in PlayerPrefs.</summary>
public class PlayerSetting : Singleton<PlayerSetting>
{
    public string Account
    {
        // Every read goes back to PlayerPrefs, so nothing is cached here, and a key that was never
        // set reads as the default given.
        get { return PlayerPrefs.GetString("Account", ""); }
        set { PlayerPrefs.SetString("Account", value); }
    }

    public string Pwd
    {
        get { return PlayerPrefs.GetString("Pwd", ""); }
        set { PlayerPrefs.SetString("Pwd", value); }
    }

    public string NickName
    {
        get { return PlayerPrefs.GetString("NickName", ""); }
        set { PlayerPrefs.SetString("NickName", value); }
    }
}

public enum GameState { Null, Match }

public class GameData : Singleton<GameData>
{
    public string Agent_Uname = "";
    public string Agent_UID = "";
    public string Agent_ext = "";
    public string Login1Key;
    public bool ReLogin;
    public int NewGuideIndex;
    public int ServerID;
    public bool IsAIManaged;
    /// <summary>In ms.</summary>
    public int MatchTotalTime;
    /// <summary>In ms.</summary>
    public int ServerPing;
    public GameState CurrentState;
}

public class TeamData
{
    public p_team_statistic teamStatistic;
}

public class MatchData : Singleton<MatchData>
{
    /// <summary>
    /// Static, unlike the other fields, so it belongs to the type and not to MatchData.Instance.
    /// </summary>
    public static GameMode CurrentMode;

    public string IP;
    public int level;
    public int curExp;
    public uint matchEndrewardExp;
    public bool isLevelUP;
    public List<p_player_statistic> playerStatistic;
    public TeamData HomeTeam = new TeamData();
    public TeamData AwayTeam = new TeamData();
    public int mvpPlayerID;
    public m_cutscenes_toc lastgoal;
    /// <summary>
    /// -1 means no holder; InitData sets it back to -1.
    /// </summary>
    public int CurrentHolder = -1;
    public List<string> broadcastList = new List<string>();

    /// <summary>
    /// Set only by InitData, so until then it is 0 and IsSelf(0) returns true.
    /// </summary>
    int selfPlayerId;
    public Dictionary<int, p_user_info> users = new Dictionary<int, p_user_info>();
    public Dictionary<int, int> energies = new Dictionary<int, int>();

    public void InitData(m_login_toc get)
    {
        selfPlayerId = get.player_id;
        users.Clear();
        // UpdateUserInfo overwrites by player_id, so if an id appears twice in the list, the later
        // entry is kept.
        foreach (p_user_info info in get.user_list)
        {
            UpdateUserInfo(info);
        }
        energies.Clear();
        CurrentHolder = -1;
        lastgoal = null;
    }

    public bool IsSelf(int playerId)
    {
        return playerId == selfPlayerId;
    }

    public void UpdateUserInfo(p_user_info info)
    {
        users[info.player_id] = info;
    }

    public void UpdateEnegry(int playerIndex, int energy)
    {
        energies[playerIndex] = energy;
    }
}
