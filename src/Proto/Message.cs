// The client's protocol: protobuf messages, sent as [int32 big-endian id][body] (after a length on TCP).
using System.Collections.Generic;
using ProtoBuf;

namespace message
{
    /// <summary>
    /// Each value is the int32 id that NetUtil.Pack writes after the length and that
    /// NetClient.Update uses to look up a handler. Client and server must agree on these values,
    /// and an id with no registered handler is only logged.
    /// </summary>
    public enum MessageID
    {
        RetErrorMsg = 1,
        RetLoginMsg = 2,
        ReqGWAddr = 3,
        RetGWAddr = 4,
        ReqGWLoginTos = 5,
        RetGWLoginToc = 6,
        GWHeartBeat = 7,
        M_LOGIN_TOC = 101,
        M_SERVER_PING_TOC = 102,
        M_ENTITY_SYNCHRONIZATION_EVENT_TOC = 103,
        M_ENTITY_ANIM_EVENT_TOC = 104,
        M_ADDUSER_TOC = 105,
        M_REMOVEUSER_TOC = 106,
        M_MIDFIELDER_TOC = 107,
        M_MATCH_END_TOC = 108,
        M_CUTSCENES_TOC = 109,
        M_FINISH_CUTSCENES_TOC = 110,
        M_TRIGGERING_EVENT_TOC = 111,
        M_EVALUATION_EVENT_TOC = 112,
        M_AIMANAGED_TOC = 113,
        M_SYSTEM_BROADCAST_TOC = 114,
        M_KICKED_OUT_TOC = 115,
        M_VIEW_ROLE_LIST_TOC = 201,
        M_VIEW_ROLE_STATISTIC_TOC = 202,
    }

    /// <summary>
    /// Enum members without explicit values are numbered from 0 in declaration order, and protobuf
    /// sends that number, so reordering members changes what is sent; SelectRole 1 is Midfielder.
    /// </summary>
    public enum GameMode { Free3v3, Tutorial }
    public enum GameModeDetail { Default, NewGuide }
    public enum SelectRole { Forward, Midfielder, Defender }

    /// <summary>
    /// The same numbering applies: Dribble is 0 and InSprintMode is 13, and inserting a member
    /// shifts every later value.
    /// </summary>
    public enum TriggerEventId
    {
        Dribble, Pass, Shoot, SlidingTackle, Dash, SkillDribble, ShortOfEnergy, ShootStart,
        ShowThroughPassPoint, ShowLongPassPoint, SprintStart, KeepBalance, CurvedShoot, InSprintMode
    }

    /// <summary>
    /// The numbers in ProtoMember are the field tags on the wire: renaming a field changes nothing
    /// sent, but changing a tag breaks agreement with peers that use the old one.
    /// </summary>
    [ProtoContract] public class RetErrorMsg { [ProtoMember(1)] public int RetCode; }

    [ProtoContract]
    public class RetLoginMsg
    {
        [ProtoMember(1)] public string Account;
        [ProtoMember(2)] public string Password;
        [ProtoMember(3)] public string Key;
        [ProtoMember(4)] public int guideId;
        [ProtoMember(5)] public bool IsNewbie;
    }

    [ProtoContract] public class RetGWAddr { [ProtoMember(1)] public string Address; [ProtoMember(2)] public string Key; }
    [ProtoContract] public class ReqGWLoginTos { [ProtoMember(1)] public string Name; [ProtoMember(2)] public string Key; }
    [ProtoContract] public class RetGWLoginToc { [ProtoMember(1)] public int RetCode; }
    /// <summary>
    /// Has no fields, so its packet body is empty: 8 bytes in all, with a length of 4.
    /// </summary>
    [ProtoContract] public class GWHeartBeat { }

    [ProtoContract]
    public class p_user_info
    {
        /// <summary>
        /// Used as the index into MatchPlayerManager.players and the key of MatchData.users, and
        /// compared by IsSelf with the player_id of the login reply.
        /// </summary>
        [ProtoMember(1)] public int player_id;
        [ProtoMember(2)] public ulong id;
        /// <summary>
        /// May be empty for an NPC, in which case MatchUtil.GenerateNPCName fills it in.
        /// </summary>
        [ProtoMember(3)] public string name;
        [ProtoMember(4)] public bool is_npc;
    }

    [ProtoContract]
    public class m_login_tos
    {
        [ProtoMember(1)] public string name;
        [ProtoMember(2)] public string key;
        [ProtoMember(3)] public GameMode game_mode;
        [ProtoMember(4)] public GameModeDetail game_mode_detail;
        [ProtoMember(5)] public SelectRole select_role;
        /// <summary>
        /// Created up front, so a new message always has a list to add skills to; an empty list
        /// sends no field at all.
        /// </summary>
        [ProtoMember(6)] public List<int> skill_list = new List<int>();
    }

    [ProtoContract]
    public class m_login_toc
    {
        [ProtoMember(1)] public int reason;
        [ProtoMember(2)] public int player_id;
        [ProtoMember(3)] public int total_match_time;
        [ProtoMember(4)] public int cur_game_time;
        [ProtoMember(5)] public int count_down;
        /// <summary>
        /// MatchManager.StartMatch treats 0 as Ready and any other value as Playing.
        /// </summary>
        [ProtoMember(6)] public int state;
        /// <summary>
        /// Read both by MatchData.InitData and, through StartMatch, by
        /// MatchPlayerManager.CreatePlayers.
        /// </summary>
        [ProtoMember(7)] public List<p_user_info> user_list = new List<p_user_info>();
    }

    [ProtoContract] public class m_server_ping_tos { [ProtoMember(1)] public int server_ping; }
    [ProtoContract] public class m_server_ping_toc { [ProtoMember(1)] public int server_ping; }

    [ProtoContract]
    public class p_movement_event
    {
        [ProtoMember(1)] public float x;
        [ProtoMember(2)] public float y;
        [ProtoMember(3)] public int energy;
    }

    [ProtoContract] public class p_ball_movement_event { [ProtoMember(1)] public float x; [ProtoMember(2)] public float y; }

    [ProtoContract]
    public class m_entity_synchronization_event_toc
    {
        [ProtoMember(1)] public int timestamp;
        [ProtoMember(2)] public List<p_movement_event> movement_event_list = new List<p_movement_event>();
        /// <summary>
        /// Left null when the message carries no ball movement, because protobuf leaves absent
        /// message fields unset.
        /// </summary>
        [ProtoMember(3)] public p_ball_movement_event ball_movement_event;
    }

    [ProtoContract] public class p_anim_event { [ProtoMember(1)] public int player_id; [ProtoMember(2)] public int anim_id; }

    [ProtoContract]
    public class m_entity_anim_event_toc
    {
        [ProtoMember(1)] public int timestamp;
        [ProtoMember(2)] public List<p_anim_event> anim_event_list = new List<p_anim_event>();
    }

    [ProtoContract] public class m_adduser_toc { [ProtoMember(1)] public p_user_info user_info; }
    [ProtoContract] public class m_removeuser_toc { [ProtoMember(1)] public p_user_info user_info; }
    [ProtoContract] public class m_midfielder_toc { [ProtoMember(1)] public uint count_down; }
    [ProtoContract] public class p_player_statistic { [ProtoMember(1)] public int player_id; [ProtoMember(2)] public int goal; }
    [ProtoContract] public class p_team_statistic { [ProtoMember(1)] public int goal; }

    [ProtoContract]
    public class m_match_end_toc
    {
        [ProtoMember(1)] public uint cur_exp;
        [ProtoMember(2)] public uint reward_exp;
        [ProtoMember(3)] public int level;
        [ProtoMember(4)] public List<p_player_statistic> statistic_list = new List<p_player_statistic>();
        /// <summary>
        /// Either team statistic may be absent; UIMatchEnd's Goal counts a missing one as 0 goals.
        /// </summary>
        [ProtoMember(5)] public p_team_statistic home_statistic;
        [ProtoMember(6)] public p_team_statistic away_statistic;
        [ProtoMember(7)] public int mvp_id;
    }

    [ProtoContract]
    public class m_cutscenes_toc
    {
        /// <summary>
        /// type is a plain int and not this enum, so any number still deserialises, and PlayGoalCut
        /// only logs it.
        /// </summary>
        public enum CUTSCENE_TYPE { CT_GOAL = 1 }

        [ProtoMember(1)] public int type;
    }

    [ProtoContract] public class m_finish_cutscenes_tos { [ProtoMember(1)] public int type; }
    [ProtoContract] public class m_finish_cutscenes_toc { [ProtoMember(1)] public int type; }

    [ProtoContract]
    public class m_triggering_event_toc
    {
        [ProtoMember(1)] public TriggerEventId event_id;
        [ProtoMember(2)] public int start_id;
        [ProtoMember(3)] public int end_id;
    }

    [ProtoContract] public class m_evaluation_event_toc { [ProtoMember(1)] public int player_id; [ProtoMember(2)] public int event_result; }
    [ProtoContract] public class m_aimanaged_toc { [ProtoMember(1)] public bool yes; }
    [ProtoContract] public class m_system_broadcast_toc { [ProtoMember(1)] public string content; }
    /// <summary>
    /// The body is empty, so the id alone carries the message.
    /// </summary>
    [ProtoContract] public class m_kicked_out_toc { }

    [ProtoContract]
    public class p_role_info
    {
        /// <summary>
        /// A ulong, like p_user_info.id and the value the host parses for
        /// GameModule.RequestViewRoleStatistic.
        /// </summary>
        [ProtoMember(1)] public ulong role_id;
        [ProtoMember(2)] public string name;
        [ProtoMember(3)] public int level;
    }

    [ProtoContract] public class m_view_role_list_toc { [ProtoMember(1)] public List<p_role_info> role_list = new List<p_role_info>(); }
    [ProtoContract] public class m_view_role_statistic_toc { [ProtoMember(1)] public ulong role_id; [ProtoMember(2)] public int match_count; }
}
