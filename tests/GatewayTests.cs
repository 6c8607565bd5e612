/*
 * Drives the client against GameServer through ServerTest and TestGame, and judges the outcome by
 * client state and by logged lines. Each test first runs frames until the client is logged in or
 * has logged a heartbeat line. It then probes one path: reuse of the saved account, heartbeat
 * replies, dropping a silent gateway, reconnecting after the server stops, the role list and
 * statistic, and refused requests.
 */
using System;
using GNetwork;
using UnityEngine;
using Xunit;

public class GatewayTests : ServerTest
{
    [Fact]
    public void AutoLoginMakesAnAccountThatTheNextLaunchReuses()
    {
        Assert.True(TestGame.RunUntil(LoggedIn));
        Assert.True(NetReqGWLoginManager.Instance.IsConnected);
        Assert.Equal(GWLoginState.LOGIN_OK, NetReqGWLoginManager.CurrentGWState);
        string account = PlayerSetting.Instance.Account;
        Assert.NotEqual("", account);

        // The second launch must log in as the same account, and GameServer's log line says newbie
        // False because that account already exists.
        TestGame.Fresh(ports[0]);
        Assert.True(TestGame.RunUntil(LoggedIn));
        Assert.Equal(account, PlayerSetting.Instance.Account);
        Assert.True(TestGame.Logged("account " + account + ", newbie False"));
    }

    [Fact]
    public void HeartbeatRepliesRefreshTheReceiveTime()
    {
        Assert.True(TestGame.RunUntil(LoggedIn));
        float loginTime = NetReqGWLoginManager.Instance.ReviceHeartTime;
        Assert.True(TestGame.RunUntil(() => NetReqGWLoginManager.Instance.ReviceHeartTime > loginTime + NetReqGWLoginManager.HeartPackTime));
    }

    [Fact]
    public void SilentGatewayIsDropped()
    {
        Assert.True(TestGame.RunUntil(() => TestGame.Logged("OnGWLoginHeratBeat")));
        // A single frame longer than five heartbeat periods gives the server no chance to reply in
        // between, and the gateway must end up disconnected.
        Engine.Frame(NetReqGWLoginManager.HeartPackTime * 5 + 1);
        Assert.False(NetReqGWLoginManager.Instance.IsConnected);
    }

    [Fact]
    public void LostGatewayOnResumeThenReconnect()
    {
        Assert.True(TestGame.RunUntil(LoggedIn));
        server.Stop();
        Assert.True(TestGame.RunUntil(() => !NetReqGWLoginManager.Instance.IsConnected));
        Engine.Send("OnApplicationPause", true);
        Engine.Send("OnApplicationPause", false);
        Assert.True(GameData.Instance.ReLogin);
        GameModule.Instance.Login_2();
        Assert.True(TestGame.Logged("网关断开,请重新连接!"));

        // A new server on the same ports takes the place of the stopped one, and clearing the
        // captured log keeps lines from the first login out of the checks that follow.
        server = new GameServer(ports[0], ports[1], ports[2]);
        server.Start();
        TestGame.Log.GetStringBuilder().Clear();
        UIMessageBox.OnClickOk();
        Assert.True(TestGame.RunUntil(LoggedIn));
    }

    [Fact]
    public void RoleCenterShowsTheRoleAndItsStatistic()
    {
        Assert.True(TestGame.RunUntil(LoggedIn));
        UIManager.instance.OpenMain<UIRoleCenter>();
        Assert.True(TestGame.RunUntil(() => GameModule.Instance.m_viewRoleList != null));
        ulong roleId = GameModule.Instance.m_viewRoleList.role_list[0].role_id;
        GameModule.Instance.RequestViewRoleStatistic(roleId);
        Assert.True(TestGame.RunUntil(() => TestGame.Logged("UIRoleCenter: role " + roleId + " matches 0")));
    }

    [Fact]
    public void RefusedLoginAndUnknownRole()
    {
        Assert.True(TestGame.RunUntil(LoggedIn));
        // No account has role id 1, since GameServer numbers roles from 10001, so the statistic
        // request gets error 4.
        GameModule.Instance.RequestViewRoleStatistic(1);
        Assert.True(TestGame.RunUntil(() => TestGame.Logged("[Tip] RoleStatistic errcode=4")));

        // With a wrong saved password, login is refused with error 2, and one more frame must pass
        // without any request for the gateway address.
        PlayerSetting.Instance.Pwd = "wrong";
        TestGame.Fresh(ports[0]);
        Assert.True(TestGame.RunUntil(() => TestGame.Logged("[Tip] Login1 ErrCode:2")));
        Engine.Frame(1);
        Assert.False(TestGame.Logged("RequestGWAddr"));
        Assert.False(NetReqGWLoginManager.Instance.IsConnected);
    }
}
