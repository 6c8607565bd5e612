/*
 * Drives the client through match scenarios against the in-process GameServer that ServerTest
 * starts for each test. Each test logs in, enters a match with EnterMatch, then pushes server
 * lines with Push and runs frames until a condition holds. It checks the captured console log, the
 * game singletons and the open screens. Push clears the log first, so a Logged check after a push
 * only sees output written from that push on.
 */
using System;
using Game;
using GNetwork;
using message;
using UnityEngine;
using Xunit;

public class MatchTests : ServerTest
{
    /// <summary>
    /// Wraps a log check as a condition for RunUntil or Push, so a test waits for the text to
    /// appear instead of checking once.
    /// </summary>
    static Func<bool> Logged(string text)
    {
        return () => TestGame.Logged(text);
    }

    [Fact]
    public void FirstMatchIsTheTutorialThenFree3v3()
    {
        Assert.True(TestGame.RunUntil(LoggedIn));
        // The role and skills chosen before entering are expected to appear in the logged tutorial
        // setup line.
        GameModule.Instance.SetSelectRoleJob(SelectRole.Midfielder);
        GameModule.Instance.SetSelecSkillList(new System.Collections.Generic.List<int> { 1, 2 });
        EnterMatch();
        Assert.True(TestGame.Logged("mode Tutorial, detail NewGuide, role Midfielder, skills 1,2"));
        Assert.True(TestGame.Logged("[Open] UINewGuide"));
        // Unlike the second match, the tutorial is expected not to show the game-server success
        // tip.
        Assert.False(TestGame.Logged("进入游戏服务器成功"));
        Assert.Equal(GameState.Match, GameData.Instance.CurrentState);
        Assert.Equal(MatchStatus.Ready, MatchManager.Instance.currentStatus);
        Assert.Equal("NPC5", MatchPlayerManager.Instance.GetPlayer(5).Name);
        Assert.True(TestGame.Logged("UIMatch: countdown 2"));

        // Only the client is rebuilt and the server object is kept, so this second entry is
        // expected to get Free3v3 instead of the tutorial.
        TestGame.Fresh(ports[0]);
        EnterMatch();
        Assert.Equal(GameMode.Free3v3, MatchData.CurrentMode);
        Assert.True(TestGame.Logged("[Tip] 进入游戏服务器成功"));
    }

    [Fact]
    public void RefusedMatchLoginOnlyLogs()
    {
        Assert.True(TestGame.RunUntil(LoggedIn));
        GameModule.Instance.Login_2();
        Assert.True(TestGame.RunUntil(Logged("GameHost:")));
        // The key is changed after the game host is logged and before its check, so the server
        // rejects it. The client should only log the failure, stay in state Null and open no
        // UIMatch.
        GameModule.Instance.loginkey = "wrong";
        Assert.True(TestGame.RunUntil(Logged("onAuthKey Failed")));
        Assert.Equal(GameState.Null, GameData.Instance.CurrentState);
        Assert.Null(UIManager.instance.GetMain<UIMatch>());
    }

    [Fact]
    public void PingMeasuresTheLinkAndSixFailedChecksQuitTheMatch()
    {
        EnterMatch();
        // Waits for a positive ServerPing, so at least one echo has been measured before the
        // timeout checks.
        Assert.True(TestGame.RunUntil(() => GameData.Instance.ServerPing > 0));
        MatchData.CurrentMode = GameMode.Free3v3;

        // A silent link fails the check after NET_TIMEOUT; the next echo makes it pass again.
        TestGame.Log.GetStringBuilder().Clear();
        // A single 16 s frame is long enough to pass NET_TIMEOUT, so one failed check and one
        // disconnect tip are expected.
        Engine.Frame(16);
        Assert.True(TestGame.Logged("[Tip] 连接已断开"));
        // Half a second of real-time frames lets an echo return so the check passes again.
        float until = Time.realtimeSinceStartup + 0.5f;
        TestGame.RunUntil(() => Time.realtimeSinceStartup > until);

        // With the link closed, no echo comes back. Five 0.21 s frames give five tips, counted by
        // splitting the log, and only the sixth failure opens the quit message box.
        NetManager.Instance.Disconnect(false);
        TestGame.Log.GetStringBuilder().Clear();
        for (int i = 0; i < 5; i++)
        {
            Engine.Frame(0.21f);
        }
        Assert.Equal(5, TestGame.Log.ToString().Split("[Tip] 连接已断开").Length - 1);
        Assert.False(TestGame.Logged("与游戏服务器断开连接"));
        Engine.Frame(0.21f);
        Assert.True(TestGame.Logged("与游戏服务器断开连接"));
        UIMessageBox.OnClickCancel();
        Assert.Equal(GameState.Null, GameData.Instance.CurrentState);
    }

    [Fact]
    public void PlayersFollowTheServer()
    {
        EnterMatch();
        // The second list entry lands on player 1, with x 3 and energies[1] 60, so list position
        // is the player index. Push waits for the timestamp 5000 to become RealTime.
        Push("m_entity_synchronization_event_toc {\"timestamp\":5000,\"movement_event_list\":[{\"x\":1,\"energy\":50},{\"x\":3,\"energy\":60}],\"ball_movement_event\":{\"x\":7}}",
            () => MatchTimer.Instance.RealTime == 5000);
        Assert.Equal(3, MatchPlayerManager.Instance.GetPlayer(1).movement.movement.x);
        Assert.Equal(60, MatchData.Instance.energies[1]);
        Assert.Equal(7, Ball.instance.movement.movement.x);

        Push("m_entity_anim_event_toc {\"anim_event_list\":[{\"player_id\":2,\"anim_id\":9}]}", () => MatchPlayerManager.Instance.GetPlayer(2).action != null);
        Assert.Equal(9, MatchPlayerManager.Instance.GetPlayer(2).action.anim.anim_id);

        Push("m_adduser_toc {\"user_info\":{\"player_id\":3,\"id\":77,\"is_npc\":true}}", Logged("MatchEvent NewPlayer 1 3 NPC3"));
        Assert.Equal(77ul, MatchPlayerManager.Instance.GetPlayer(3).Id);
        // Removal logs NewPlayer with -1 where adding logged 1, and the name sent with the removal
        // ends up in users[3].
        Push("m_removeuser_toc {\"user_info\":{\"player_id\":3,\"name\":\"Bob\"}}", Logged("MatchEvent NewPlayer -1 3 NPC3"));
        Assert.Equal("Bob", MatchData.Instance.users[3].name);

        // A midfielder push with countdown 5 is expected to set match time to 90000 and clear
        // player and ball movement.
        Push("m_midfielder_toc {\"count_down\":5}", Logged("MatchEvent MiddleMatch 5"));
        Assert.Equal(90000, MatchTimer.Instance.RealTime);
        Assert.Null(MatchPlayerManager.Instance.GetPlayer(1).movement);
        Assert.Null(Ball.instance.movement);
    }

    [Fact]
    public void MatchMessagesReachTheScreens()
    {
        EnterMatch();
        Push("m_evaluation_event_toc {\"player_id\":2,\"event_result\":1}", Logged("MatchEvent ActTip 2 1"));
        Push("m_system_broadcast_toc {\"content\":\"hello\"}", Logged("UISystemNotice: hello"));
        // A broadcast goes straight to the notice screen and is not queued in broadcastList.
        Assert.Empty(MatchData.Instance.broadcastList);

        // From cur_exp 10, reward_exp 5 and level 2, the screen line shows LEVEL UP, MVP 1, and
        // goals 2:1 from the home and away statistics.
        Push("m_match_end_toc {\"cur_exp\":10,\"reward_exp\":5,\"level\":2,\"mvp_id\":1,\"home_statistic\":{\"goal\":2},\"away_statistic\":{\"goal\":1}}",
            Logged("UIMatchEnd: level 2 exp 10 +5 LEVEL UP MVP 1 goals 2:1"));
        Assert.True(TestGame.Logged("MatchEvent EndMatch"));
        Assert.True(TestGame.Logged("[Close] UINewGuide"));
        // The level-up compares against the level held before.
        Push("m_match_end_toc {\"level\":2}", Logged("MatchEvent EndMatch"));
        Assert.False(MatchData.Instance.isLevelUP);

        // Being kicked is expected to show its message, drop the state to Null and close the
        // connection.
        Push("m_kicked_out_toc {}", Logged("挂机提醒"));
        Assert.Equal(GameState.Null, GameData.Instance.CurrentState);
        Assert.False(NetManager.Instance.IsConnected);
    }

    [Fact]
    public void SkipCutAndSkipGoalFinishTheCut()
    {
        EnterMatch();
        Push("m_cutscenes_toc {\"type\":2}", () => true);
        // The evaluation push follows, so its logged ActTip shows the client has read past the
        // cutscene push.
        Push("m_evaluation_event_toc {}", Logged("MatchEvent ActTip"));
        GameModule.Instance.SkipCut();
        Assert.True(TestGame.RunUntil(Logged("MatchEvent Cut_Finish")));
        Assert.True(TestGame.Logged("m_finish_cutscenes_tos type 2"));
        Assert.Equal(MatchStatus.Playing, MatchManager.Instance.currentStatus);
        GameModule.Instance.SkipGoal();
        Assert.True(TestGame.RunUntil(Logged("m_finish_cutscenes_tos type 1")));
    }

    [Fact]
    public void TriggersMapToTheirEvents()
    {
        EnterMatch();
        string[] keys = { "OwnerChange", "Pass", "Shoot", "SlidingTackle", "Dash", "SkillDribble", "ShortOfEnergy", "ShootStart",
            "ShowThroughPassPoint", "ShowLongPassPoint", "SpeedBuff", "KeepBalance", "CurvedShoot", "Boost" };
        for (int id = 0; id < keys.Length; id++)
        {
            // Ids from ShowThroughPassPoint onward log end_id 4 as their second value, and earlier
            // ids log 0. For example, id 0 gives "OwnerChange 0 0". The keys array must follow
            // TriggerEventId order.
            string val1 = id >= (int)TriggerEventId.ShowThroughPassPoint ? "4" : "0";
            Push("m_triggering_event_toc {\"event_id\":" + id + ",\"start_id\":0,\"end_id\":4}", Logged("MatchEvent " + keys[id] + " 0 " + val1));
            // Push clears the log, so each camera check covers one event. Only Dash, SkillDribble
            // and ShootStart expect Camera_Action.
            bool camera = id == (int)TriggerEventId.Dash || id == (int)TriggerEventId.SkillDribble || id == (int)TriggerEventId.ShootStart;
            Assert.Equal(camera, TestGame.Logged("MatchEvent Camera_Action"));
        }
        Assert.Equal(0, MatchData.Instance.CurrentHolder);
        // ShootStart from start_id 1, while the holder is 0, is expected to log no camera action.
        Push("m_triggering_event_toc {\"event_id\":7,\"start_id\":1}", Logged("MatchEvent ShootStart 1 0"));
        Assert.False(TestGame.Logged("MatchEvent Camera_Action"));
    }

    [Fact]
    public void AIManagedOnlyWhilePlayingAndGoalCutOnlyInDefaultMode()
    {
        EnterMatch();
        // In the tutorial and before Playing, both AI management and the goal cut are expected to
        // be ignored. The cut push is waited on through lastgoal.
        Push("m_aimanaged_toc {\"yes\":true}", () => true);
        Push("m_cutscenes_toc {\"type\":1}", () => MatchData.Instance.lastgoal != null);
        Assert.False(GameData.Instance.IsAIManaged);
        Assert.False(TestGame.Logged("PlayGoalCut"));

        // Default detail and Playing status are both set before the same pushes are expected to
        // take effect.
        GameModule.Instance.gameModeDetail = GameModeDetail.Default;
        MatchManager.Instance.SwitchStatus(MatchStatus.Playing);
        Push("m_cutscenes_toc {\"type\":1}", Logged("PlayGoalCut 1"));
        Push("m_aimanaged_toc {\"yes\":true}", Logged("MatchEvent AIManaged"));
        Assert.True(GameData.Instance.IsAIManaged);
    }
}
