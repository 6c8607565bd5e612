/*
 * Handles the match lifecycle and its entities. MatchManager moves the client into a match by
 * setting GameData's state, building the players and choosing Ready or Playing; quitting clears
 * the players and can drop the match connection. MatchPlayerManager builds the player table from
 * the login reply's user list. MatchPlayer and Ball each keep only the latest movement or
 * animation event received, and MatchEventDispatcher reports match events by logging them.
 */
using System.Collections.Generic;
using Game;
using GNetwork;
using message;

public enum MatchStatus { Null, Ready, Playing }

public class MatchManager : Singleton<MatchManager>
{
    public MatchStatus currentStatus;

    public void StartMatch(m_login_toc get)
    {
        GameData.Instance.CurrentState = GameState.Match;
        MatchPlayerManager.Instance.CreatePlayers(get.user_list);
        // A state of 0 gives Ready, and any other value gives Playing.
        SwitchStatus(get.state != 0 ? MatchStatus.Playing : MatchStatus.Ready);
    }

    public void SwitchStatus(MatchStatus status)
    {
        Debuger.Log("MatchStatus " + status);
        currentStatus = status;
    }

    public void QuitMatch(bool disconnect)
    {
        Debuger.Log("QuitMatch");
        GameData.Instance.CurrentState = GameState.Null;
        currentStatus = MatchStatus.Null;
        // After this, GetPlayer returns null for every index until the next CreatePlayers.
        MatchPlayerManager.Instance.players.Clear();
        if (disconnect)
        {
            // Disconnect(false) closes the link without calling its close listener, so quitting
            // does not also look like a dropped connection.
            NetManager.Instance.Disconnect(false);
        }
    }
}

public enum MatchEventKey
{
    OwnerChange, Pass, Shoot, SlidingTackle, Dash, Camera_Action, SkillDribble, ShortOfEnergy,
    ShowThroughPassPoint, ShowLongPassPoint, SpeedBuff, KeepBalance, CurvedShoot, Boost, ShootStart,
    Cut_Finish, ActTip, AIManaged, NewPlayer, MiddleMatch, EndMatch
}

public class MatchEventData
{
    public int val0;
    public int val1;
    public string msg0;
}

public class MatchEventDispatcher : Singleton<MatchEventDispatcher>
{
    /// <summary>Nothing in the project listens yet, so the event is logged.</summary>
    public void TrigerEvent(MatchEventKey key, MatchEventData data)
    {
        if (data == null)
        {
            Debuger.Log("MatchEvent " + key);
        }
        else
        {
            // Unset fields print as 0, and a null msg0 prints as empty text.
            Debuger.Log("MatchEvent " + key + " " + data.val0 + " " + data.val1 + " " + data.msg0);
        }
    }
}

namespace Game
{
    public class MatchPlayerManager : Singleton<MatchPlayerManager>
    {
        /// <summary>Indexed by player_id.</summary>
        public List<MatchPlayer> players = new List<MatchPlayer>();

        public MatchPlayer GetPlayer(int index)
        {
            // An out-of-range index gives null instead of throwing; an index in range can also
            // give null where no user had that player_id.
            if (index < 0 || index >= players.Count)
            {
                return null;
            }
            return players[index];
        }

        public void CreatePlayers(List<p_user_info> users)
        {
            players.Clear();
            foreach (p_user_info info in users)
            {
                // Pads with nulls so that the list index equals player_id: users with ids 0 and 3
                // give [p0, null, null, p3]. If an id appears twice, the later user replaces the
                // earlier one.
                while (players.Count <= info.player_id)
                {
                    players.Add(null);
                }
                // Runs before SetInfo so that the generated name is the one copied into the
                // MatchPlayer.
                MatchUtil.GenerateNPCName(info);
                MatchPlayer player = new MatchPlayer();
                player.PlayerID = info.player_id;
                player.SetInfo(info.id, info.name, info.is_npc);
                players[info.player_id] = player;
            }
        }
    }

    public class MatchPlayer
    {
        public int PlayerID;
        public ulong Id;
        public string Name;
        public bool IsNpc;
        public MovementEvent movement;
        public AnimationEvent action;

        public void SetInfo(ulong id, string name, bool isNpc)
        {
            Id = id;
            Name = name;
            IsNpc = isNpc;
        }

        public void SetMovementEvent(MovementEvent e)
        {
            // Replaces the previous event; StopAllPlayer passes null to clear it.
            movement = e;
        }

        public void PlayAction(AnimationEvent e)
        {
            // Only the latest animation event is kept.
            action = e;
        }
    }

    public class MovementEvent
    {
        public p_movement_event movement;
        public int timestamp;

        public MovementEvent(p_movement_event movement, int timestamp)
        {
            this.movement = movement;
            this.timestamp = timestamp;
        }
    }

    public class AnimationEvent
    {
        public p_anim_event anim;
        public int timestamp;

        public AnimationEvent(p_anim_event anim, int timestamp)
        {
            this.anim = anim;
            this.timestamp = timestamp;
        }
    }

    public class BallMovementEvent
    {
        public p_ball_movement_event movement;
        public int timestamp;

        public BallMovementEvent(p_ball_movement_event movement, int timestamp)
        {
            this.movement = movement;
            this.timestamp = timestamp;
        }
    }

    public class Ball : Singleton<Ball>
    {
        public BallMovementEvent movement;

        public void SetMovementEvent(BallMovementEvent e)
        {
            movement = e;
        }
    }

    public class MatchTimer : Singleton<MatchTimer>
    {
        /// <summary>In ms.</summary>
        public int RealTime;
    }
}
