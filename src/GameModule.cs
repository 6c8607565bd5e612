/*
 * Drives the client's login chain and in-match networking as one singleton. StartLogin either
 * opens the agent SDK login, whose LoginComplete callback feeds Login_1, or calls Login_1
 * directly. Login_1 posts a signed HTTP form; its reply stores the account, password and
 * Login1Key, and RequestGWNetAddr then fetches a gateway address, connects and sends the gateway
 * login. Login_2 posts to the /login path, and its JSON reply supplies the match server address
 * and key, which are used once the match scene has loaded to connect NetManager and send
 * m_login_tos. Init must run first to register every handler, and Update must run every frame to
 * pump the gateway link, its heartbeat and the stall check. Match messages update MatchData,
 * players and the ball and raise MatchEventDispatcher events, while a coroutine pings the match
 * server every 0.2 s.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using GNetwork;
using Game;
using message;

using JsonObject = SimpleJson.JsonObject;

/// <summary>
/// The login steps share state through fields (forms, URLs, Login1Msg, login2Data, loginkey). A
/// retry callback can therefore resend exactly the request that failed.
/// </summary>
public class GameModule : Singleton<GameModule>
{
	/// <summary>
	/// Assigned only in FNSdkInit, and only in agent builds, so it stays null in every other build.
	/// </summary>
	FNSdkCallbackUnity mFNSdkCallbackUnity;

	/// <summary>
	/// Null until the first LoginComplete, which then replaces it with a fresh dictionary from
	/// ParseMsg.
	/// </summary>
	public Dictionary<string,string> FNSdkLoginDic{get;private set;}

	GameData mGameData;
	MatchData mMatchData;
	UIManager mUIMgr;
	NetManager netMgr;

	/// <summary>
	/// Any value other than Default makes onConnectedRet request GameMode.Tutorial, and it also
	/// stops onCut from playing the goal cutscene.
	/// </summary>
	public GameModeDetail gameModeDetail = GameModeDetail.Default;

	/// <summary>
	/// Caches whatever the GameData, UIManager, NetManager and MatchData instances return at the
	/// moment of construction.
	/// </summary>
	public GameModule ()
	{
		mGameData = GameData.Instance;
		mUIMgr = UIManager.instance;
		netMgr = NetManager.Instance;

		mMatchData = MatchData.Instance;
	}

	/// <summary>
	/// Registers the SDK callbacks by event name, and only in agent builds. Of these callbacks,
	/// only LoginComplete and LoginOutSuccess act on the message; the rest just log it.
	/// </summary>
	void FNSdkInit()
	{
		if(!GlobalCfg.IsAgent) return;

		Debuger.Log("FNSdkInit");

		mFNSdkCallbackUnity = FNSdkCallbackUnity.Instance;
		mFNSdkCallbackUnity.AddListener("FnSdkInitFailed",FnSdkInitFailed);
		
		mFNSdkCallbackUnity.AddListener("LoginError",LoginError);
		mFNSdkCallbackUnity.AddListener("LoginCancel",LoginCancel);

		mFNSdkCallbackUnity.AddListener("LoginComplete",LoginComplete);
		mFNSdkCallbackUnity.AddListener("LoginOutSuccess",LoginOutSuccess);
		
		mFNSdkCallbackUnity.AddListener("FnSdkNotNewVersion",FnSdkNotNewVersion);

		mFNSdkCallbackUnity.AddListener("FnSdkPaySuccess",FnSdkPaySuccess);
		mFNSdkCallbackUnity.AddListener("FnSdkInitSupprotFunction",FnSdkInitSupprotFunction);
	}

	void FNSdkUpdate()
	{	

	}

	void FNSdkQuit()
	{
		FNSdk.Instance().ReleaseSDKAndExitApp();
	}

	/// <summary>
	/// Agent builds defer to the SDK, whose success arrives in LoginComplete and continues to
	/// Login_1. Other builds go straight to Login_1 with the stored account and password.
	/// </summary>
	public void StartLogin()
	{
		if(GlobalCfg.IsAgent)
		{
			FNSdk.Instance().Login();
		}
		else
		{
			Login_1();
		}
	}

	/// <summary>
	/// Cuts everything after the last '}', splits on '@' when the text has one and on
	/// FNSdkCallbackUnity.SeparatorChar otherwise, then splits each piece on '='. Example:
	/// "name=bob@uid=42" gives name→"bob" and uid→"42"; "a=1@b={x}tail" is first cut to "a=1@b={x}"
	/// and gives b→"{x}".
	/// </summary>
	Dictionary<string,string> ParseMsg(string msg)
	{
		Dictionary<string,string> dic = new Dictionary<string,string>();

		int index = msg.LastIndexOf('}');

		if(index != -1)
		{
			// Index + 1 keeps the closing brace itself and drops only the text after it.
			msg = msg.Substring(0,index + 1);
		}

		string[] arr;

		if(msg.Contains("@"))
		{
		    arr = msg.Split('@');
        }
		else
		{
			arr = msg.Split(FNSdkCallbackUnity.SeparatorChar);
        }

		// Every piece must contain '=', and that includes an empty message, which splits into one
		// empty piece; otherwise temp[1] throws IndexOutOfRangeException. Any text after a second
		// '=' in a piece is dropped.
		for (int i = 0; i < arr.Length; i++)
		{
			string[] temp = arr[i].Split('=');
			string key = temp[0].Trim();
			string value = temp[1].Trim();

			// Assigning through the indexer means a repeated key keeps its last value instead of
			// throwing the way Add would.
			dic[key] = value;
		}

		return dic;
	}

	#region FNSdkListener

	void FnSdkInitFailed(string msg)
	{
		Debuger.Log("FnSdkInitFailed:" + msg);

	}

	/// <summary>
	/// Hides the float bar, then stores the parsed fields. The keys name, uid and ext must all be
	/// present, or the dictionary indexer throws KeyNotFoundException before Login_1 runs. Login_1
	/// sends these three values as form fields.
	/// </summary>
	void LoginComplete(string msg)
	{
		Debuger.Log("LoginComplete:" + msg);

		FNSdk.Instance().HideFloatBar();

		FNSdkLoginDic = ParseMsg(msg);

		mGameData.Agent_Uname = FNSdkLoginDic["name"];
		mGameData.Agent_UID = FNSdkLoginDic["uid"];
		mGameData.Agent_ext = FNSdkLoginDic["ext"];

		Login_1();
	}

	void LoginError(string msg)
	{
		Debuger.Log("LoginError:" + msg);
	}

	void LoginCancel(string msg)
	{
		  
		Debuger.Log("LoginCancel:" + msg);
	}

	/// <summary>
	/// Clears the stored credentials, so the next Login_1 posts an empty account and password.
	/// Agent builds reopen the SDK login straight away.
	/// </summary>
	void LoginOutSuccess(string msg)
	{
		Debuger.Log("LoginOutSuccess:" + msg);
		PlayerSetting.instance.Account = string.Empty;
		PlayerSetting.instance.Pwd = string.Empty;

		if(GlobalCfg.IsAgent)
		{
			FNSdk.Instance().Login();
		}
	}

	void FnSdkNotNewVersion(string msg)
	{
		
		Debuger.Log("FnSdkNotNewVersion:" + msg);
	}

	void FnSdkPaySuccess(string msg)
	{
		Debuger.Log("FnSdkPaySuccess:" + msg);
	}

	void FnSdkInitSupprotFunction(string msg)
	{
		Debuger.Log("FnSdkInitSupprotFunction:" + msg);	
	}
    #endregion 

	/// <summary>
	/// Wires the SDK listeners, then the NetManager handlers for login, match, ping and role
	/// center, then the gateway handlers. It must run before any server message arrives, or that
	/// message has no registered handler.
	/// </summary>
	public void Init()
	{
		FNSdkInit();

		InitLogin();
        InitMatch();
        InitSystem();
		InitRoleCenter();

        InitGWLoginNet();
	}
    /// <summary>
    /// Must be called once per frame: LostCheck adds up Time.deltaTime, and the heartbeat timing is
    /// only polled from here.
    /// </summary>
    public void Update()
	{
		NetUpdate();
	}

    #region 新网关登陆

    /// <summary>
    /// Gateway closes go to OnLostConnect, heartbeat replies refresh ReviceHeartTime, and the login
    /// reply fires the callback stored by SendReqGWLogin.
    /// </summary>
    void InitGWLoginNet()
    {
        NetReqGWLoginManager.Instance.ListenClose(OnLostConnect);
        NetReqGWLoginManager.Instance.RegHandler<GWHeartBeat>((int)MessageID.GWHeartBeat, OnGWHeratBeat);
        NetReqGWLoginManager.Instance.RegHandler<RetGWLoginToc>((int)MessageID.RetGWLoginToc, OnGWLogin);

    }

    /// <summary>
    /// Each frame pumps the gateway manager, then runs the stall check, then the heartbeat and
    /// silence check, in that order.
    /// </summary>
    void NetUpdate()
    {
        NetReqGWLoginManager.Instance.Update();
        LostCheck();
        SendHeartPack();

    }

    /// <summary>
    /// lastCheckTime starts as default(DateTime), so the first check, about one second in, measures
    /// a very large gap.
    /// </summary>
    DateTime lastCheckTime;
    float curTime;

    /// <summary>
    /// On resume with the gateway down, this only sets GameData.ReLogin; it does not reconnect.
    /// Going to the background only logs.
    /// </summary>
    public void OnApplicationPause(bool paused)
    {
        Debuger.Log("----******  OnApplicationPause RequestGWAddr " + paused, LogColor.Blue);

        if (paused)
        {
            //程序切到后台时，执行
            Debuger.Log("程序进入后台时 RequestGWAddr " + paused, LogColor.Green);
        }
        else
        {
            //程序回到前台时 
            if (!NetReqGWLoginManager.Instance.IsConnected)
            {
                Debuger.Log("**********  程序从后台进入前台时 网关已经断开****** " + paused, LogColor.Red);
                GameData.Instance.ReLogin = true;
                return;
            }
            else
            {
                Debuger.Log("**********  程序从后台进入前台时 网关-------Ok ****** ", LogColor.Green);
            }
        }
    }


    /// <summary>
    /// Compares the wall-clock gap between checks with SleepWaitTime (600 s), which catches frames
    /// that stopped, for example while the app was suspended; a gap that long only logs. Example at
    /// 60 fps: each check sees the deltaTime already added, so the sum first passes 1 s on about
    /// the 61st frame.
    /// </summary>
    private void LostCheck()
    {
        // The elapsed-time check runs about once per second of frame time. curTime accumulates
        // deltaTime and is reset together with lastCheckTime.
        if (curTime > 1)
        {
            TimeSpan timehasBeen = DateTime.Now - lastCheckTime;
            double times = timehasBeen.TotalSeconds;
            // LOGIN_OK - 1 uses enum arithmetic, so this test also admits the state whose value is
            // one below LOGIN_OK.
            if(NetReqGWLoginManager.Instance.IsConnected && NetReqGWLoginManager.CurrentGWState >= GWLoginState.LOGIN_OK - 1)
            {
                if (times > SleepWaitTime)
                {
                    Debuger.Log("LostCheck 程序从后台进入前台时 超过600 s  Destory  ", LogColor.Green);
                }
            }
          
            // Both values are reset together, so the next gap is measured from this check.
            lastCheckTime = DateTime.Now;
            curTime = 0;
        }
        curTime += Time.deltaTime;
    }
    #region 网关链路相关
    /// <summary>
    /// If the last heartbeat reply is older than five intervals, nothing more is sent; once
    /// SendHeartTime comes due, the gateway socket is dropped instead. Example: if HeartPackTime
    /// were 3, a silence of 15.1 s would lead to Disconnect on the next due frame.
    /// </summary>
    void SendHeartPack()
    {
        float diff = Time.realtimeSinceStartup - NetReqGWLoginManager.Instance.ReviceHeartTime;

        if (NetReqGWLoginManager.Instance.IsConnected && NetReqGWLoginManager.CurrentGWState >= GWLoginState.LOGIN_OK && diff <= NetReqGWLoginManager.HeartPackTime*5)
        {
            // Heartbeats go out only after the gateway login has succeeded, while the last reply is
            // at most five heartbeat intervals old, and only once SendHeartTime is reached.
            // SetSendHeartTime then schedules the next one. A longer silence falls to the else.
            if (Time.realtimeSinceStartup >= NetReqGWLoginManager.Instance.SendHeartTime)
            {
                SendGWHeratBeat();
                NetReqGWLoginManager.Instance.SetSendHeartTime();
            }
        }
        else
        {
            // The else branch is also reached when the gateway is not connected or not logged in,
            // so both conditions are tested again before anything is dropped.
            if (NetReqGWLoginManager.Instance.IsConnected && NetReqGWLoginManager.CurrentGWState >=GWLoginState.LOGIN_OK)
            {
                if (Time.realtimeSinceStartup >= NetReqGWLoginManager.Instance.SendHeartTime)
                {
                    if (diff >  NetReqGWLoginManager.HeartPackTime*5)
                    {
                        Debuger.Log("---->>发送心跳包  ********  RequestGWAddr  Time.realtimeSinceStartup  " + Time.realtimeSinceStartup + " NetReqGWLoginManager.Instance.SendHeartTime : " + NetReqGWLoginManager.Instance.SendHeartTime + "  diff  " + diff, LogColor.Red);
                        NetReqGWLoginManager.Instance.Disconnect(false);
                    }
                }
            }
        }
    }

   

    /// <summary>
    /// isLostConnect latches after more than 50 close callbacks while logged in. Only
    /// RequestGWNetAddr clears it again.
    /// </summary>
    bool isLostConnect = false;
    int LinkCount = 0;
    Action GetSeverTimeAction;
    /// <summary>
    /// While the latch is set, close callbacks are ignored. Example: the 51st callback at LOGIN_OK
    /// or higher sets the latch and resets LinkCount to 0; callbacks before login never count.
    /// </summary>
    void OnLostConnect()
    {
        if (isLostConnect)
        {
            return;
        }
        if (NetReqGWLoginManager.Instance.IsConnected)
        {
            NetReqGWLoginManager.Instance.Disconnect(false);
        }
        if (NetReqGWLoginManager.CurrentGWState >= GWLoginState.LOGIN_OK)
        {
            LinkCount++;
            if (LinkCount > 50)
            {
                Debuger.Log("当本地网络断开  OnLostConnect", LogColor.Blue);
                isLostConnect = true;
                LinkCount = 0;
            }
        }
    }


    /// <summary>
    /// The heartbeat carries no body, only its message id.
    /// </summary>
    public void SendGWHeratBeat()
    {
        NetReqGWLoginManager.Instance.Send((int)MessageID.GWHeartBeat, null);
    }

    int linkTotalTimes = 0;
    /// <summary>
    /// A one-shot callback, cleared once it has been invoked. A second SendReqGWLogin before the
    /// reply arrives replaces the earlier callback.
    /// </summary>
    Action onLoginOk;

    /// <summary>
    /// Sends the nickname and Login1Key, so it must follow a successful Login_1, which is where
    /// Login1Key is stored.
    /// </summary>
    public void SendReqGWLogin(Action loginOk)
    {
        ReqGWLoginTos msg = new ReqGWLoginTos();
        msg.Name = PlayerSetting.Instance.NickName;
        msg.Key = GameData.Instance.Login1Key;
        NetReqGWLoginManager.Instance.Send((int)MessageID.ReqGWLoginTos, msg);
        this.onLoginOk = loginOk;
    }
    /// <summary>
    /// The time stored here is what SendHeartPack measures silence against.
    /// </summary>
    void OnGWHeratBeat(GWHeartBeat get)
    {
        Debuger.Log("OnGWLoginHeratBeat " + Time.realtimeSinceStartup);
        NetReqGWLoginManager.Instance.ReviceHeartTime = Time.realtimeSinceStartup;
        linkTotalTimes = 0;

    }
    /// <summary>
    /// On a nonzero RetCode, onLoginOk stays set, so a later successful reply still fires it.
    /// </summary>
    void OnGWLogin(RetGWLoginToc get)
    {
        if (get.RetCode == 0)
        {
            if (onLoginOk != null)
            {
                onLoginOk();
                onLoginOk = null;
            }
        }
        else
        {
            Debuger.Log("OnGWLogin failure");
            UIManager.instance.ShowTip("OnGWLogin failure !!! " + get.RetCode);
        }
    }



    #endregion

    #endregion

    public SelectRole CurrentSelectRoleJob { get; private set;}
    /// <summary>
    /// onConnectedRet reads this value as select_role.
    /// </summary>
    public void SetSelectRoleJob(SelectRole e) { CurrentSelectRoleJob = e; }

    List<int> curSelectSkillList;
    /// <summary>
    /// With no list set, the getter returns a new empty list, so AddRange in onConnectedRet gets no
    /// items; otherwise it returns the very list passed to SetSelecSkillList. The setter discards
    /// its value.
    /// </summary>
    public List<int> CurrentSelectSkillList { get { if (curSelectSkillList == null) return new List<int>(); return curSelectSkillList; } private set { } }
    public void SetSelecSkillList(List<int> list) { curSelectSkillList = list; }

    #region 网络通讯

    protected void InitLogin()
    {
        // The match server's login reply goes to onLoginToc.
        netMgr.RegHandler<m_login_toc>((int)MessageID.M_LOGIN_TOC, onLoginToc);
    }


    #region login 1

    string MD5Key = "YOUR_SIGN_KEY";
    /// <summary>
    /// LOGIN0 is the path for Login_1, the gateway address request and both role-center requests;
    /// LOGIN1 is used only by Login_2.
    /// </summary>
    string LOGIN0 = "/msg";
    string LOGIN1 = "/login";

    /// <summary>
    /// Set when Login_2 had to restart the login chain. OnGWNetLoginOk consumes it and calls
    /// Login_2 again.
    /// </summary>
    bool ContinueLogin2;
    RetLoginMsg Login1Msg;
    /// <summary>
    /// Every HTTP error reply in this file is written into this one field, not only Login_1 errors.
    /// </summary>
    RetErrorMsg Login1Error;

    /// <summary>
    /// The number of seconds without a ping reply after which CheckNetConnection reports the match
    /// link lost.
    /// </summary>
    float NET_TIMEOUT = 15;
    /// <summary>
    /// Builds the first-stage form and posts it. The agent name, uid and ext are only filled by
    /// LoginComplete, so other builds send whatever GameData already holds.
    /// </summary>
    void Login_1()
    {
        Debuger.Log("自动登陆中:  ", LogColor.Green);
        string c = ((int)MessageID.M_LOGIN_TOC).ToString();
        string a = PlayerSetting.instance.Account;
        string p = PlayerSetting.instance.Pwd;
        string ver = "1";
        string dev = SystemInfo.deviceUniqueIdentifier;
        string device = MatchUtil.GetPlatform();
        string reconnt = "0";//是否重登陆

        // The sign input joins the parts with no separators, in exactly this order, and leaves out
        // the password; the server side is handed this sign together with the fields.
        string str = c + a + ver + dev + device + MD5Key;
        string sign = GameUtil.EnycptData(System.Text.Encoding.ASCII.GetBytes(str));//签名

        
        string debug = GlobalCfg.IsAgent ?  "0" : "1";      //0是正式服
        login_1_httpsrv = GlobalCfg.ServerIP + ":" + GlobalCfg.ServerPORT + LOGIN0;

        // Kept in fields so that H_Login_1 can repost the same form on retry.
        login_1_form = new WWWForm();
        login_1_form.AddField("c", c);
        login_1_form.AddField("a", a);
        login_1_form.AddField("p", p);
        login_1_form.AddField("ver", ver);
        login_1_form.AddField("dev", dev);
        login_1_form.AddField("device", device);
        login_1_form.AddField("r", reconnt);
        login_1_form.AddField("sign", sign);
        login_1_form.AddField("platform_id", GlobalCfg.AgentID);
        login_1_form.AddField("debug", debug);

        login_1_form.AddField("name"   , mGameData.Agent_Uname);
        login_1_form.AddField("uid"    , mGameData.Agent_UID);
        login_1_form.AddField("ext"    , mGameData.Agent_ext);

        H_Login_1();

    }


    /// <summary>
    /// Queues the request, starts HttpManager and shows the loading message. The form is posted as
    /// it stands.
    /// </summary>
    void H_Login_1()
    {
        HttpManager.Request rq = new HttpManager.Request(login_1_httpsrv, OnH_Login_1, OnLogin_1_Error, login_1_form);
		HttpManager.Instance.Push(rq);
		HttpManager.Instance.Excute();
		UIManager.Instance.MsgUI.ShowLoading("自动登陆中...");

    }
    /// <summary>
    /// The retry button reposts the unchanged form and can be pressed any number of times.
    /// </summary>
    void OnLogin_1_Error(string error)
    {
        Debuger.Log("*******  OnLogin_1TimeOutError ****** " + error, LogColor.Green);
        UIMessageBox.ShowBox("连接超时，请检查网络后重试!", "连接错误", () =>
        {
            Debuger.Log("**********  重试 *********** ");
            H_Login_1();
        }, null);
    }

    WWWForm login_1_form;
    string login_1_httpsrv;
    /// <summary>
    /// The reply header gives a command id and a body. RetErrorMsg shows a tip. RetLoginMsg
    /// overwrites the stored account and password with the server's values, stores Login1Key and
    /// the guide index, logs to the SDK, then asks for a gateway address. Any other id only logs.
    /// </summary>
    void OnH_Login_1(WWW www)
    {
        if (!string.IsNullOrEmpty(www.error))
        {
            Debuger.Log("***** _Login_1  登陆错误: " + www.error, LogColor.Red);
            return;
        }
        int c;
        byte[] bdata;
        NetUtil.ParseHeader(www.bytes, out c, out bdata);
        System.IO.MemoryStream stream = new System.IO.MemoryStream(bdata);
        if (c == (int)MessageID.RetErrorMsg)
        {
            Login1Error = ProtoBuf.Serializer.Deserialize<RetErrorMsg>(stream);
            Debuger.Log("Login1 ErrCode:" + Login1Error.RetCode);
            UIManager.instance.ShowTip("Login1 ErrCode:" + Login1Error.RetCode);
        }
        else if (c == (int)MessageID.RetLoginMsg)
        {
            Login1Msg = ProtoBuf.Serializer.Deserialize<RetLoginMsg>(stream);
            PlayerSetting.instance.Account = Login1Msg.Account;
            PlayerSetting.instance.Pwd = Login1Msg.Password;
            GameData.Instance.Login1Key = Login1Msg.Key;
            Debuger.Log(" *****  GameData.Instance.Login1Key :"+GameData.Instance.Login1Key, LogColor.Blue);
            GameData.Instance.NewGuideIndex=Login1Msg.guideId;
            Login_1EndLog();
            // The state restarts from CONNECT_NONE before the new connection; OnConnectedGWNetAddr
            // and OnGWNetLoginOk then move it to CONNECT_OK and LOGIN_OK.
            NetReqGWLoginManager.Instance.SetGWState(GWLoginState.CONNECT_NONE);
            RequestGWNetAddr();
        }
        else
        {
            Debuger.Log("UnKnown CMD:" + c);
        }
    }

    /// <summary>
    /// Agent builds only. Login1Msg.Account is passed as both role id and role name, and newbies
    /// also get a create-role event and level "1".
    /// </summary>
    private void Login_1EndLog()
    {
        if (GlobalCfg.IsAgent)
        {
            FNSdk.Instance().LogLoginFinish(mGameData.Agent_UID);
            string level = MatchData.Instance.level + "";
            string serverID = GameData.Instance.ServerID + "";
            string serverName = "server" + GameData.Instance.ServerID;

            FNSdk.Instance().LogSelectServer(level, GlobalCfg.AgentID.ToString(), serverID);
            FNSdk.Instance().LogEnterGame(Login1Msg.Account, Login1Msg.Account, level, serverID, "server" + serverID);
            if (Login1Msg.IsNewbie)
            {
                FNSdk.Instance().LogCreateRole(Login1Msg.Account, Login1Msg.Account, serverID, serverName);
                FNSdk.Instance().LogRoleLevel("1", serverID);
            }
        }
    }
    #endregion

    #region login 2

    
    /// <summary>
    /// With the gateway down, it shows the reconnect box. With no first-stage result or an empty
    /// account, it sets ContinueLogin2 and restarts the chain; OnGWNetLoginOk later calls this
    /// method again. Otherwise it posts the second stage.
    /// </summary>
    public void Login_2()
    {
        if (!NetReqGWLoginManager.Instance.IsConnected)
        {
            Debuger.Log("----->>>  !!!Login_2   !NetReqGWLoginManager.Instance.IsConnected******* ");
            ShowReLogin_1UI("网关断开,请重新连接!");
            return;
        }
        if (Login1Msg == null || string.IsNullOrEmpty(Login1Msg.Account) || !NetReqGWLoginManager.Instance.IsConnected)
        {
            ContinueLogin2 = true;
            StartLogin();
        }
        else
        {
            OnLogin_2();
        }

    }


    #region 登陆第二阶段
    /// <summary>
    /// The sign here leaves out the message id and uses "ios" or "android" by platform, where
    /// Login_1 uses MatchUtil.GetPlatform; the form also sends Login1Key and the system info added
    /// by GameUtil.
    /// </summary>
    void OnLogin_2()
    {


        string a = Login1Msg.Account;
        string p = Login1Msg.Password;
        string ver = "1";
        string dev = SystemInfo.deviceUniqueIdentifier;
        string device = Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android";
        string model = "0";
        string oid = string.Empty;
        string ticket = string.Empty;

        string str = a + ver + dev + device + MD5Key;
        string sign = GameUtil.EnycptData(System.Text.Encoding.ASCII.GetBytes(str));

        login_2_httpsrv = GlobalCfg.ServerIP + ":" + GlobalCfg.ServerPORT + LOGIN1;

        login_2_form = new WWWForm();
        login_2_form.AddField("a", a);
        login_2_form.AddField("p", p);
        login_2_form.AddField("ver", ver);
        login_2_form.AddField("dev", dev);
        login_2_form.AddField("device", device);
        login_2_form.AddField("model", model);
        login_2_form.AddField("oid", oid);
        login_2_form.AddField("ticket", ticket);
        login_2_form.AddField("sign", sign);
        login_2_form.AddField("key", GameData.Instance.Login1Key);
        GameUtil.AddSystemInfo(login_2_form);

        H_Login_2();
    }


    WWWForm login_2_form;
    string login_2_httpsrv;
    /// <summary>
    /// Posts login_2_form as stored, so the request it sends matches the form OnLogin_2 built.
    /// </summary>
    void H_Login_2()
    {
        HttpManager.Request rq = new HttpManager.Request(login_2_httpsrv, OnH_Login_2, OnH_Login_2_Error, login_2_form);
		HttpManager.Instance.Push(rq);
		HttpManager.Instance.Excute();
		UIManager.Instance.MsgUI.ShowLoading("连接比赛网关");
    }

    /// <summary>
    /// A JSON reply that has "Key" counts as success and moves on to loading the match scene; the
    /// log prints the first four values by position. Any other reply logs its first value and
    /// offers the reconnect box. A transport error returns without any message.
    /// </summary>
    void OnH_Login_2(WWW www)
    {
        if (!string.IsNullOrEmpty(www.error))
        {
            return;
        }

        login2Data = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(www.text);
        if (login2Data.ContainsKey("Key"))
        {
            Debuger.Log("Login2 Sucess:" + login2Data[0] + " " + login2Data[1] + " " + login2Data[2] + " " + login2Data[3]);
            GoMatchAndConnect();
        }
        else
        {
            Debuger.Log("Login2 ErrCode:" + login2Data[0], LogColor.Red);
            ShowReLogin_1UI("登陆错误,请重新连接!");
        }
    }

    /// <summary>
    /// The reconnect box restarts from Login_1.
    /// </summary>
    void OnH_Login_2_Error(string error)
    {
        Debuger.Log("登陆错误：" + error);
        ShowReLogin_1UI("房间登陆错误,请检查网络状态！");
    }


    #endregion

    #region 获取GW
    /// <summary>
    /// 获取网关服务器地址  获取后自动登陆
    /// </summary>
    public void RequestGWNetAddr()
    {
        // Drops any live gateway connection before asking for a new address. An empty Login1Key
        // stops here, since both this request and the later gateway login send that key.
        if (NetReqGWLoginManager.Instance.IsConnected)
        {
            NetReqGWLoginManager.Instance.Disconnect(false);
        }
        if (string.IsNullOrEmpty(GameData.Instance.Login1Key))
        {
            Debuger.Log("---->>!!!!!!!! ********  RequestGWAddr  获取网关服务器地址 Login1Key error   ", LogColor.Red);
            ShowReLogin_1UI("获取网关服务器地址错误，请重新连接!");
            return;
        }
        Debuger.Log("---->> ********  RequestGWAddr  获取网关服务器地址  ", LogColor.Green);
        Debuger.Log(" *****  GameData.Instance.Login1Key :"+ GameData.Instance.Login1Key, LogColor.Blue);
        // Clears the latch, so OnLostConnect responds again for the new connection.
        isLostConnect = false;
        string c = ((int)MessageID.ReqGWAddr).ToString();
        string a = PlayerSetting.instance.Account;
   
        gwnet_httpsrv = GlobalCfg.ServerIP + ":" + GlobalCfg.ServerPORT + LOGIN0;

        gwnet_form = new WWWForm();
        gwnet_form.AddField("c", c);
        gwnet_form.AddField("a", a);
        gwnet_form.AddField("key", GameData.Instance.Login1Key);
        H_RequestGWNetAddr();
    }

    /// <summary>
    /// 获取网关服务器地址
    /// </summary>
    WWWForm gwnet_form;
    string gwnet_httpsrv;
    IEnumerator GWCoroutine;
    /// <summary>
    /// Posts gwnet_form; the reply goes to OnH_GWNetAddr and a transport failure to
    /// OnH_GWNetAddr_Error.
    /// </summary>
    void H_RequestGWNetAddr()
    {
        HttpManager.Request rq = new HttpManager.Request(gwnet_httpsrv, OnH_GWNetAddr, OnH_GWNetAddr_Error, gwnet_form);
        HttpManager.Instance.Push(rq);
        HttpManager.Instance.Excute();
        UIManager.instance.MsgUI.ShowLoading("获取网关服务器地址...");
    }

    /// <summary>
    /// Resets connectGatewayTime, so each address received gets its own retry budget. An address
    /// without ':' returns with no message; otherwise "host:9000" gives IP "host" and port 9000,
    /// and the connect result goes to OnConnectedGWNetAddr.
    /// </summary>
    void OnH_GWNetAddr(WWW www)
    {
        if (!string.IsNullOrEmpty(www.error))
        {
            return;
        }
        int c;
        byte[] bdata;
        NetUtil.ParseHeader(www.bytes, out c, out bdata);
        System.IO.MemoryStream stream = new System.IO.MemoryStream(bdata);
        connectGatewayTime = 0;
        if (c == (int)MessageID.RetErrorMsg)
        {
            Login1Error = ProtoBuf.Serializer.Deserialize<RetErrorMsg>(stream);
            Debuger.Log("网关链接错误 RequestGWAddr ErrCode:" + Login1Error.RetCode, LogColor.Red);
            ShowReLogin_1UI("网关链接错误，请重新连接!");
        }
        else if (c == (int)MessageID.RetGWAddr)
        {
            RetGWAddr get = ProtoBuf.Serializer.Deserialize<RetGWAddr>(stream);
            string ad = get.Address;
            if (!ad.Contains(":"))
            {
                return;
            }
            // Only the first two parts are used, and int.Parse throws if the port is not numeric.
            string[] data = ad.Split(':');
            NetReqGWLoginManager.Instance.SetIp(data[0]);
            NetReqGWLoginManager.Instance.SetPort(int.Parse(data[1]));
            Debuger.Log("获取网关服务器地址 success ...ad " + ad + " Key  " + get.Key, LogColor.Blue);
            NetReqGWLoginManager.Instance.Connect(OnConnectedGWNetAddr);

        }

    }

    void OnH_GWNetAddr_Error(string error)
    {
        Debuger.Log("---->>!!!!!!!! ********  获取网关服务器错误 ", LogColor.Red);
        ShowReLogin_1UI("获取网关服务器地址错误,请检查网络状态！");
    }


    /// <summary>
    /// Counts connect failures in a row against the current address.
    /// </summary>
    int connectGatewayTime;
    /// <summary>
    /// Success marks CONNECT_OK and sends the gateway login. Failure retries at once: counts 1 to 5
    /// retry and count 6 shows the box, so one address gets at most six connect attempts.
    /// </summary>
    void OnConnectedGWNetAddr(bool isConnected)
    {
        if (isConnected)
        {
            Debuger.Log("连接网关服务器成功 .OnConnectedGWAddr..isConnected", LogColor.Blue);
            NetReqGWLoginManager.Instance.SetGWState(GWLoginState.CONNECT_OK);
            GameModule.Instance.SendReqGWLogin(OnGWNetLoginOk);
            connectGatewayTime = 0;
        }
        else
        {
            Debuger.Log("连接网关服务器失败.    ERROR..**********", LogColor.Red);
            connectGatewayTime++;
            if (connectGatewayTime <= 5)
            {
                Debuger.Log("连接网关服务器失败.    ERROR.. Reconnect ********** connectGatewayTime " + connectGatewayTime, LogColor.Red);
                NetReqGWLoginManager.Instance.Connect(OnConnectedGWNetAddr);
            }
            else
            {
                ShowReLogin_1UI("连接网关服务器超时");
            }
        }
    }

    /// <summary>
    /// Seeds ReviceHeartTime with the current time. Without that, SendHeartPack would find an old
    /// reply time, take the silence branch and drop the new link on the first due beat.
    /// </summary>
    void OnGWNetLoginOk()
    {
        Debuger.Log("连接网关服务器登录成功  OnGWLoginOk ", LogColor.Blue);
        UIManager.instance.MsgUI.HideLoading();
        NetReqGWLoginManager.Instance.SetGWState(GWLoginState.LOGIN_OK);
        NetReqGWLoginManager.Instance.ReviceHeartTime = Time.realtimeSinceStartup;
        if (ContinueLogin2)
        {
            ContinueLogin2 = false;
            Login_2();
        }
    }
    #endregion

    #region 进入比赛

    /// <summary>
    /// The scene callback is set before GoMatch, so it is already in place when loading finishes.
    /// </summary>
    public void GoMatchAndConnect()
    {
        SceneMgr.instance.onEnterMatchOK = EnterMatchSceneOK;
        SceneMgr.instance.GoMatch();
    }

    /// <summary>
    /// Reads the "Address" (host:port) and "Key" that OnH_Login_2 stored. loginkey is what
    /// onConnectedRet sends, so it must be set before the connect succeeds.
    /// </summary>
    public void EnterMatchSceneOK()
    {
        string[] adresses = login2Data["Address"].ToString().Split(':');

		if(login2Data.ContainsKey("Key"))
			loginkey = login2Data["Key"].ToString();

        MatchData.Instance.IP = login2Data["Address"].ToString();
        string ip = adresses[0];
        int port = int.Parse(adresses[1]);
        Debuger.Log("GameHost:" + ip + ":" + port);
        if(!GameModule.Instance.isWindow)
        {
            TsiU.TSingleton<NewGuideMgr>.Instance.CheckNewGuideFinish();
        }
      
        inConnentedRet = false;
        NetManager.Instance.Connect(ip, port, onConnectedRet);
        UIManager.Instance.MsgUI.ShowLoading("正在连接比赛服务器");
    }

    bool inConnentedRet = false;
    public bool isWindow = false;
    /// <summary>
    /// Chooses the mode from gameModeDetail, then sends m_login_tos under the M_LOGIN_TOC id, which
    /// is the same id whose reply goes to onLoginToc. A failed connect hides the loading message
    /// and offers a restart from Login_1.
    /// </summary>
    void onConnectedRet(bool isConnected)
    {
        inConnentedRet = isConnected;
        if (isConnected)
        {
            m_login_tos msg = new m_login_tos();
            msg.name = PlayerSetting.Instance.NickName;
            msg.key = loginkey;

            if(gameModeDetail!=GameModeDetail.Default)
            {
                Debug.LogWarning("教学模式:"+gameModeDetail);
                MatchData.CurrentMode = GameMode.Tutorial;
            }
            else
            {
                Debug.LogWarning("比赛模式:" + gameModeDetail);
                MatchData.CurrentMode = GameMode.Free3v3;
            }
            msg.game_mode = MatchData.CurrentMode;
            msg.game_mode_detail = gameModeDetail;
            msg.select_role = CurrentSelectRoleJob;
            msg.skill_list.AddRange(CurrentSelectSkillList);

            netMgr.Send((int)MessageID.M_LOGIN_TOC, msg);
            Debuger.Log("请求进入比赛", LogColor.Green);
        }
        else
        {
            UIManager.Instance.MsgUI.HideLoading();
            Debug.LogWarning("Connect Failed");
            ShowReLogin_1UI("进入比赛失败，请重试！");
        }
    }

    /// <summary>
    /// A nonzero reason only logs. On success it loads the match data, starts pinging, scales
    /// total_match_time by 1000 (180 becomes 180000), starts the match and opens UIMatch with
    /// count_down - 1 and state != 0.
    /// </summary>
    void onLoginToc(m_login_toc get)
    {
        if (get.reason != 0)
        {

            Debuger.Log(string.Format("onAuthKey Failed：{0}", get.reason), LogColor.Red);
            return;
        }

        //进入比赛的数据
        MatchData.Instance.InitData(get);

        StartPing();

        mGameData.MatchTotalTime = get.total_match_time * 1000;
        Game.MatchTimer.Instance.RealTime = get.cur_game_time;//进入比赛_收到登陆比赛信息，进入比赛后，目前的剩余比赛时间

        MatchManager.Instance.StartMatch(get);
        if(MatchData.CurrentMode!= GameMode.Tutorial)
            UIManager.instance.MsgUI.ShowTip("进入游戏服务器成功");

        UIManager.instance.MsgUI.HideLoading();
        UIManager.instance.OpenMain<UIMatch>();

        //开始倒计时
        UIManager.instance.GetMain<UIMatch>().StartMatch(get.count_down - 1, get.state != 0);
    }
    #endregion

    /// <summary>
    /// The reconnect button calls Login_1 directly, not StartLogin, so it reuses the stored
    /// credentials and does not reopen the SDK login.
    /// </summary>
    void ShowReLogin_1UI(string showTex)
    {
        UIManager.instance.MsgUI.HideLoading();
        UIMessageBox.ShowBox(showTex, "网络连接错误", "重新连接", "关闭", Login_1, null);
    }

    public string loginkey;
    /// <summary>
    /// Set by OnH_Login_2 and read by EnterMatchSceneOK once the scene has loaded.
    /// </summary>
    public JsonObject login2Data;
    #endregion

    #endregion

	/// <summary>
	/// Registers every in-match message on NetManager; none of them are handled until Init has run.
	/// </summary>
	protected void InitMatch()
    {
		netMgr.RegHandler<m_entity_synchronization_event_toc>((int)MessageID.M_ENTITY_SYNCHRONIZATION_EVENT_TOC, onEntitySynchronizationEventToc);
		netMgr.RegHandler<m_entity_anim_event_toc>((int)MessageID.M_ENTITY_ANIM_EVENT_TOC, onEntityAnimEventToc);
		netMgr.RegHandler<m_adduser_toc>((int)MessageID.M_ADDUSER_TOC, onAddUser);
		netMgr.RegHandler<m_removeuser_toc>((int)MessageID.M_REMOVEUSER_TOC, onRemoveUser);
		netMgr.RegHandler<m_midfielder_toc>((int)MessageID.M_MIDFIELDER_TOC, onMiddle);
		netMgr.RegHandler<m_match_end_toc>((int)MessageID.M_MATCH_END_TOC, onMatchEnd);
		netMgr.RegHandler<m_cutscenes_toc>((int)MessageID.M_CUTSCENES_TOC, onCut);
		netMgr.RegHandler<m_finish_cutscenes_toc>((int)MessageID.M_FINISH_CUTSCENES_TOC, onCutFinish);
		netMgr.RegHandler<m_triggering_event_toc>((int)MessageID.M_TRIGGERING_EVENT_TOC, onTrigger);
		netMgr.RegHandler<m_evaluation_event_toc>((int)MessageID.M_EVALUATION_EVENT_TOC, onEvaluation);
		netMgr.RegHandler<m_aimanaged_toc>((int)MessageID.M_AIMANAGED_TOC, onAIManaged);
        netMgr.RegHandler<m_system_broadcast_toc>((int)MessageID.M_SYSTEM_BROADCAST_TOC, onSystemBoardcast);
        netMgr.RegHandler<m_kicked_out_toc>((int)MessageID.M_KICKED_OUT_TOC, KickedOut);
	}

	/// <summary>
	/// Sets the match clock, then applies entry i of the movement list to player index i, updating
	/// energy first and then the movement. The first missing player returns early, which skips the
	/// rest of the list and the ball update.
	/// </summary>
	void onEntitySynchronizationEventToc(m_entity_synchronization_event_toc get)
	{
		Game.MatchTimer.Instance.RealTime = get.timestamp;
		int i = 0;
		foreach(var p in get.movement_event_list)
		{
			Game.MatchPlayer player = Game.MatchPlayerManager.Instance.GetPlayer(i);
			if(player == null)
			{
				return;
			}
            mMatchData.UpdateEnegry(i, p.energy);
			player.SetMovementEvent(new Game.MovementEvent(p, get.timestamp));
			i++;
		}
		Ball.instance.SetMovementEvent(new BallMovementEvent(get.ball_movement_event, get.timestamp));
	}

	/// <summary>
	/// Unlike synchronization, players are looked up by player_id; a missing player ends the loop
	/// and drops the events after it.
	/// </summary>
	void onEntityAnimEventToc(m_entity_anim_event_toc get)
	{
		foreach(var v in get.anim_event_list)
		{
			Game.MatchPlayer player = Game.MatchPlayerManager.Instance.GetPlayer(v.player_id);
			if(player == null)
			{
				return;
			}

			player.PlayAction(new Game.AnimationEvent(v, get.timestamp));
		}
	}

	/// <summary>
	/// Passes user_info through MatchUtil.GenerateNPCName before storing it, then tells listeners
	/// about the player who joined.
	/// </summary>
	void onAddUser(m_adduser_toc get)
	{
		MatchUtil.GenerateNPCName(get.user_info);
		MatchData.Instance.UpdateUserInfo(get.user_info);
        

        Game.MatchPlayer player = Game.MatchPlayerManager.Instance.GetPlayer(get.user_info.player_id);
		if(player == null)
			return;
		player.SetInfo(get.user_info.id, get.user_info.name, get.user_info.is_npc);

		MatchEventData data = new MatchEventData();
		data.val0 = 1;//加入
		data.val1 = get.user_info.player_id;
		data.msg0 = get.user_info.name;

		MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.NewPlayer, data);
	}

	/// <summary>
	/// Reads the old name and id before SetInfo overwrites them, so the event names the player who
	/// left, not the replacement; val0 = -1 tells it apart from a join on the same NewPlayer key.
	/// </summary>
	void onRemoveUser(m_removeuser_toc get)
	{
		MatchUtil.GenerateNPCName(get.user_info);
		MatchData.Instance.UpdateUserInfo(get.user_info);
        
		Game.MatchPlayer player = Game.MatchPlayerManager.Instance.GetPlayer(get.user_info.player_id);
		if(player == null)
			return;

        

		string name = player.Name;
        int id = player.PlayerID;

		player.SetInfo(get.user_info.id, get.user_info.name, get.user_info.is_npc);

		MatchEventData data = new MatchEventData();
		data.val0 = -1;//离开
		data.val1 = id;
		data.msg0 = name;

       

		MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.NewPlayer, data);
	}

	void onMiddle(m_midfielder_toc get)
	{
		MatchUtil.StopAllPlayer(true);
		// Puts the clock at half the total: 180000 becomes 90000.
		Game.MatchTimer.Instance.RealTime = mGameData.MatchTotalTime/2;

		MatchEventData data = new MatchEventData();
		data.val0 = (int)get.count_down;
		MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.MiddleMatch, data);
	}

	/// <summary>
	/// Stops the players, fixes the clock at full time, copies the rewards and statistics, then
	/// raises EndMatch and swaps the UI.
	/// </summary>
	void onMatchEnd(m_match_end_toc get)
	{
		MatchUtil.StopAllPlayer(true);
		Game.MatchTimer.Instance.RealTime = mGameData.MatchTotalTime;
		MatchData.instance.curExp = (int)get.cur_exp;
		MatchData.instance.matchEndrewardExp = get.reward_exp;
		// Must run before level is overwritten below, or the level-up test would always be false.
		if(get.level>MatchData.instance.level)
		{
			MatchData.instance.isLevelUP=true;
		}else
		{
			MatchData.instance.isLevelUP=false;
		}
		MatchData.instance.level = get.level;
		MatchData.instance.playerStatistic = get.statistic_list;
		MatchData.Instance.HomeTeam.teamStatistic = get.home_statistic;
		MatchData.Instance.AwayTeam.teamStatistic = get.away_statistic;
		MatchData.instance.mvpPlayerID=get.mvp_id;
		MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.EndMatch, null);
		UIManager.instance.OpenMain<UIMatchEnd>();
		UIManager.instance.CloseUI<UINewGuide>();

	}

	/// <summary>
	/// Replaced by each cutscene message and read by SkipCut; nothing in this file clears it.
	/// </summary>
	m_cutscenes_toc CurCutscene;
	/// <summary>
	/// A goal cutscene is always stored as lastgoal, but it is played only in Default mode.
	/// </summary>
	void onCut(m_cutscenes_toc get)
	{
		CurCutscene = get;
		if(get.type == (int)m_cutscenes_toc.CUTSCENE_TYPE.CT_GOAL)
		{
			MatchData.Instance.lastgoal = get;
			if(gameModeDetail == GameModeDetail.Default)
				OutMatchManager.Instance.PlayGoalCut(get);
		}
	}

	/// <summary>
	/// val0 always carries start_id. The pass-point, sprint, balance, curved-shoot and boost events
	/// also put end_id in val1, and dash, skill dribble and shoot start also raise Camera_Action
	/// for the local player. Any other event id dispatches nothing.
	/// </summary>
	void onTrigger(m_triggering_event_toc get)
	{
		MatchEventData data = new MatchEventData();
		data.val0 = get.start_id;//触发者id

		if(get.event_id == TriggerEventId.Dribble)//持球
		{
		    // Dribble is the only event that also changes the ball holder and the sector display.
		    MatchData.Instance.CurrentHolder = get.start_id;
		    MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.OwnerChange, data);
		    MatchScene.instance.UpdateSector(get.start_id);
		}
		else if(get.event_id == TriggerEventId.Pass)//传球
		{
		    MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.Pass, data);
		}
		else if(get.event_id == TriggerEventId.Shoot)//射门
		{
		    MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.Shoot, data);
		}
		else if(get.event_id == TriggerEventId.SlidingTackle)//铲球
		{
		    MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.SlidingTackle, data);
		}
		else if(get.event_id == TriggerEventId.Dash)//冲刺
		{
		    MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.Dash, data);
			if (MatchData.Instance.IsSelf(get.start_id))
			{
				MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.Camera_Action, data);
			}
		}
		else if (get.event_id == TriggerEventId.SkillDribble)//技巧盘带
		{
		    MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.SkillDribble, data);
			if (MatchData.Instance.IsSelf(get.start_id))
			{
				MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.Camera_Action, data);
			}
		}
		else if (get.event_id == TriggerEventId.ShortOfEnergy)//没有体力
        {
            MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.ShortOfEnergy, data);
        }
		else if (get.event_id == TriggerEventId.ShootStart)//射门开始
		{
		    MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.ShootStart, data);
			if (MatchData.Instance.IsSelf(get.start_id))
			{
				MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.Camera_Action, data);
			}
		}
		else if (get.event_id == TriggerEventId.ShowThroughPassPoint)//直塞球
        {
            data.val1 = get.end_id;//目标球员 或 TriggerEventDataType.Bool的值
            MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.ShowThroughPassPoint, data);
        }
        else if (get.event_id == TriggerEventId.ShowLongPassPoint)//长传
        {
            data.val1 = get.end_id;//目标球员 或 TriggerEventDataType.Bool的值
            MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.ShowLongPassPoint, data);
        }
        else if (get.event_id == TriggerEventId.SprintStart)//加速
        {
            data.val1 = get.end_id;//目标球员 或 TriggerEventDataType.Bool的值
            MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.SpeedBuff, data);
        }
        else if (get.event_id == TriggerEventId.KeepBalance)//维持平衡
        {
            data.val1 = get.end_id;//目标球员 或 TriggerEventDataType.Bool的值
            MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.KeepBalance, data);
        }
        else if (get.event_id == TriggerEventId.CurvedShoot)//弧线加速
        {
            data.val1 = get.end_id;//目标球员 或 TriggerEventDataType.Bool的值
            MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.CurvedShoot, data);
        }
        else if (get.event_id == TriggerEventId.InSprintMode)//冲刺中
        {
            data.val1 = get.end_id;//目标球员 或 TriggerEventDataType.Bool的值
            MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.Boost, data);
        }
		
	}

	/// <summary>
	/// Puts the match back into Playing, which is the state onAIManaged requires.
	/// </summary>
	void onCutFinish(m_finish_cutscenes_toc get)
	{
		Debuger.Log("cut finish");
		MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.Cut_Finish, null);
		MatchManager.Instance.SwitchStatus(MatchStatus.Playing);
	}

	void onEvaluation(m_evaluation_event_toc get)
	{
		Debuger.Log("onEvaluation");

		MatchEventData data = new MatchEventData();
		data.val0 = get.player_id;//球员id
		// val1 holds the raw event_result, which listeners read as a TriggerEventResult.
		data.val1 = get.event_result;//TriggerEventResult
		MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.ActTip, data);
	}

	/// <summary>
	/// Ignored outside Playing, so the AI-managed flag cannot change during cutscenes or before the
	/// match starts.
	/// </summary>
	void onAIManaged(m_aimanaged_toc get)
	{
		if(MatchManager.Instance.currentStatus != MatchStatus.Playing)
			return;

		mGameData.IsAIManaged = get.yes;
		MatchEventDispatcher.Instance.TrigerEvent(MatchEventKey.AIManaged, null);
	}
    /// <summary>
    /// Appends the broadcast text to MatchData's list, then opens the notice UI.
    /// </summary>
    void onSystemBoardcast(m_system_broadcast_toc arg)
    {
        MatchData.instance.broadcastList.Add(arg.content);
        UIManager.instance.OpenUI<UISystemNotice>();
    }
	/// <summary>
	/// Does nothing before the first cutscene message arrives. Otherwise it asks the server to
	/// finish the cutscene type that was last received.
	/// </summary>
	public void SkipCut()
	{
		if(CurCutscene == null)
			return;
		m_finish_cutscenes_tos tos = new m_finish_cutscenes_tos();
		tos.type = CurCutscene.type;
        netMgr.Send((int)MessageID.M_FINISH_CUTSCENES_TOC, tos);
	}
	/// <summary>
	/// Always asks for the goal type, whatever CurCutscene holds.
	/// </summary>
	public void SkipGoal()
	{
		m_finish_cutscenes_tos tos = new m_finish_cutscenes_tos();
		tos.type = (int)m_cutscenes_toc.CUTSCENE_TYPE.CT_GOAL;
        netMgr.Send((int)MessageID.M_FINISH_CUTSCENES_TOC, tos);
	}
    #region 挂机原因踢出比赛
    /// <summary>
    /// Quits the match first, then shows a box with no button callbacks.
    /// </summary>
    void KickedOut(m_kicked_out_toc get)
    {
        MatchManager.Instance.QuitMatch(true);
        Debuger.Log("----->>>  ****** 离开比赛时间过长，被踢出本场比赛。 ******* ", LogColor.Blue);
        UIMessageBox.ShowBox("离开比赛时间过长，被踢出本场比赛。", "挂机提醒", null, null, true);
    }
    #endregion


    #region 个人中心
    protected void InitRoleCenter()
    {
        // The same replies can also arrive over HTTP; both paths store them in the same fields.
        netMgr.RegHandler<m_view_role_list_toc>((int)MessageID.M_VIEW_ROLE_LIST_TOC, OnViewRoleListToc);
        netMgr.RegHandler<m_view_role_statistic_toc>((int)MessageID.M_VIEW_ROLE_STATISTIC_TOC, OnViewRoleStatisticToc);
    }

    /// <summary>
    /// Only stores the list; the HTTP path refreshes UIRoleCenter afterwards itself.
    /// </summary>
    void OnViewRoleListToc(m_view_role_list_toc get)
    {
        Debuger.Log("onLoginToc",LogColor.Green);

        m_viewRoleList = get;
    }

    void OnViewRoleStatisticToc(m_view_role_statistic_toc get)
    {
        m_viewRoleStatistic = get;
    }

    public m_view_role_list_toc m_viewRoleList;
    public m_view_role_statistic_toc m_viewRoleStatistic;


    #region HTTP 请求

    /// <summary>
    /// Asks over HTTP; the reply feeds OnViewRoleListToc and then refreshes UIRoleCenter.
    /// </summary>
    public void RequestInitUserCenter()
    {
        string c = ((int)MessageID.M_VIEW_ROLE_LIST_TOC).ToString();
        string a = PlayerSetting.instance.Account;

        user_init_httpsrv = GlobalCfg.ServerIP + ":" + GlobalCfg.ServerPORT + LOGIN0;
        user_init_form = new WWWForm();
        user_init_form.AddField("c", c);
        user_init_form.AddField("a", a);
        Debuger.Log("RequestInitGameCenter");
        H_RequestRoleCenterData();
    }

    void H_RequestRoleCenterData()
    {
        HttpManager.Request rq = new HttpManager.Request(user_init_httpsrv, OnFinishRequestRoleCenter, OnRoleCenter_Error, user_init_form);
        HttpManager.Instance.Push(rq);
        HttpManager.Instance.Excute();
    }
    /// <summary>
    /// The retry button reposts the stored form unchanged.
    /// </summary>
    void OnRoleCenter_Error(string error)
    {
        Debuger.Log("******个人数据  超时  ", LogColor.Green);
        UIMessageBox.SetTransDepth(-180);
        UIMessageBox.ShowBox("连接超时，请检查网络后重试!", "连接错误", () =>
        {
            Debuger.Log("**********  重试 *********** ");
            H_RequestRoleCenterData();
        }, null);
    }

    /// <summary>
    /// Error replies show a tip, and ids other than the role-list id are ignored.
    /// </summary>
    void OnFinishRequestRoleCenter(WWW www)
    {
        if (!string.IsNullOrEmpty(www.error))
        {
            UIManager.instance.ShowTip("请求错误：" + www.error);
            return;
        }
        int c;
        byte[] bdata;
        NetUtil.ParseHeader(www.bytes, out c, out bdata);
        System.IO.MemoryStream stream = new System.IO.MemoryStream(bdata);
        if (c == (int)MessageID.RetErrorMsg)
        {
            Login1Error = ProtoBuf.Serializer.Deserialize<RetErrorMsg>(stream);
            Debuger.Log("login1 errcode=" + Login1Error.RetCode);
            UIManager.instance.ShowTip("login1 errcode=" + Login1Error.RetCode);
        }
        else if (c == (int)MessageID.M_VIEW_ROLE_LIST_TOC)
        {
            m_view_role_list_toc e = ProtoBuf.Serializer.Deserialize<m_view_role_list_toc>(stream);
            Debuger.Log("login1 success.");
            OnViewRoleListToc(e);
            UIManager.Instance.GetMain<UIRoleCenter>().InfoUpdate(MsgType.ViewRoleList);
        }
    }

    /// <summary>
    /// roleid is sent as a decimal string.
    /// </summary>
    public void RequestViewRoleStatistic(ulong roleId)
    {
        string c = ((int)MessageID.M_VIEW_ROLE_STATISTIC_TOC).ToString();
        string a = PlayerSetting.instance.Account;
        string roleIdStr = roleId.ToString();

        user_statistic_httpsrv = GlobalCfg.ServerIP + ":" + GlobalCfg.ServerPORT + LOGIN0;
        user_statistic_form = new WWWForm();
        user_statistic_form.AddField("c", c);
        user_statistic_form.AddField("a", a);
        user_statistic_form.AddField("roleid", roleIdStr);
        Debuger.Log("RequestViewRoleStatistic");
        H_RequestRoleStatisticData();
    }

    void H_RequestRoleStatisticData()
    {
        HttpManager.Request rq = new HttpManager.Request(user_statistic_httpsrv, OnFinishRequestRoleStatistic, OnRoleStatistic_Error, user_statistic_form);
        HttpManager.Instance.Push(rq);
        HttpManager.Instance.Excute();
    }
    void OnRoleStatistic_Error(string error)
    {
        Debuger.Log("*******统计数据 超时 ", LogColor.Green);
        UIMessageBox.SetTransDepth(-180);
        UIMessageBox.ShowBox("连接超时，请检查网络后重试!", "连接错误", () =>
        {
            Debuger.Log("**********  重试 *********** ");
            H_RequestRoleStatisticData();
        }, null);
    }
    /// <summary>
    /// The same pattern as OnFinishRequestRoleCenter, for statistics, refreshing UIRoleCenter with
    /// ViewRoleStatistic.
    /// </summary>
    void OnFinishRequestRoleStatistic(WWW www)
    {
        if (!string.IsNullOrEmpty(www.error))
        {
            UIManager.instance.ShowTip("请求个人中心统计数据 错误：" + www.error);
            return;
        }
        int c;
        byte[] bdata;
        NetUtil.ParseHeader(www.bytes, out c, out bdata);
        System.IO.MemoryStream stream = new System.IO.MemoryStream(bdata);
        if (c == (int)MessageID.RetErrorMsg)
        {
            Login1Error = ProtoBuf.Serializer.Deserialize<RetErrorMsg>(stream);
            Debuger.Log("RoleStatistic errcode=" + Login1Error.RetCode);
            UIManager.instance.ShowTip("RoleStatistic errcode=" + Login1Error.RetCode);
        }
        else if (c == (int)MessageID.M_VIEW_ROLE_STATISTIC_TOC)
        {
            m_view_role_statistic_toc e = ProtoBuf.Serializer.Deserialize<m_view_role_statistic_toc>(stream);
            Debuger.Log("RoleStatistic success.");
            OnViewRoleStatisticToc(e);
            UIManager.Instance.GetMain<UIRoleCenter>().InfoUpdate(MsgType.ViewRoleStatistic);
        }
    }

    #endregion

    #endregion

    #region 系统消息

    /// <summary>
    /// Kept in fields so the error handlers' retry button can repost the same request.
    /// </summary>
    private string user_init_httpsrv;
    private WWWForm user_init_form;

    private string user_statistic_httpsrv;
    private WWWForm user_statistic_form;

    protected void InitSystem()
    {
        netMgr.RegHandler<m_server_ping_toc>((int)MessageID.M_SERVER_PING_TOC, onServerPing);
    }

    /// <summary>
    /// Set by StartPing and by each ping reply; CheckNetConnection measures silence from it.
    /// </summary>
    float LastPingTime;
    
    /// <summary>
    /// Scales seconds into an int: 12.5 s becomes 125000. Past about 214748 s since startup the
    /// product exceeds the int range.
    /// </summary>
    int PING_RATE = 10000;

    /// <summary>
    /// Stops the previous loop so only one runs, and seeds LastPingTime so the first check is not
    /// already timed out.
    /// </summary>
    public void StartPing()
    {
        StopPing();
        LastPingTime = Time.realtimeSinceStartup;
        PingLoop = ServerPingLoop();
        GameCenter.instance.StartCoroutine(PingLoop);
    }

    IEnumerator PingLoop;
    /// <summary>
    /// Does nothing until StartPing has run; PingLoop is not cleared after stopping.
    /// </summary>
    public void StopPing()
    {
        // The loop is stopped through the IEnumerator instance that StartPing started it from.
        if (PingLoop != null) GameCenter.instance.StopCoroutine(PingLoop);
    }



    /// <summary>
    /// The wall-clock gap, in seconds, that LostCheck logs.
    /// </summary>
    int SleepWaitTime = 600;

    /// <summary>
    /// Waits 0.2 s, then every 0.2 s sends a ping and checks the link, ending once the game state
    /// is Null. Example: after the last reply, checks pass for 15 s; the next failures show a tip
    /// each (outside tutorial), and the sixth one in a row shows the box and ends the loop.
    /// </summary>
    IEnumerator ServerPingLoop()
    {
        yield return new WaitForSeconds(0.2f); 

        while (true)
        {
            if (GameData.instance.CurrentState == GameState.Null) yield break;

            SendServerPing();
            if (CheckNetConnection())
            {
                LoseCnt = 0;
            }
            else
            {
                LoseCnt++;
                if (MatchData.CurrentMode != GameMode.Tutorial) mUIMgr.ShowTip("连接已断开");

                if (LoseCnt > MaxLoseCnt)
                {
                    UIMessageBox.ShowBox("与游戏服务器断开连接", "断线通知", LoseConnectionHandle, LoseConnectionHandle);

                    yield break;
                }
            }

            yield return new WaitForSeconds(0.2f);
        }
    }

    int LoseCnt = 0;
    int MaxLoseCnt = 5;
    /// <summary>
    /// Both buttons of the disconnect box call this.
    /// </summary>
    void LoseConnectionHandle()
    {
        MatchManager.Instance.QuitMatch(true);
    }

    /// <summary>
    /// False when the socket is down or no reply has come for NET_TIMEOUT seconds. Example: last
    /// reply at 100.0 gives true at 114.9 and false at 115.0.
    /// </summary>
    bool CheckNetConnection()
    {
        if (!netMgr.IsConnected)
        {
            return false;
        }

        float diff = Time.realtimeSinceStartup - LastPingTime;
        if (diff < NET_TIMEOUT)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Stamps the scaled send time into the message, for onServerPing to compare against.
    /// </summary>
    void SendServerPing()
    {
        m_server_ping_tos tos = new m_server_ping_tos();
        tos.server_ping = (int)(Time.realtimeSinceStartup * PING_RATE);
        netMgr.Send((int)MessageID.M_SERVER_PING_TOC, tos);
    }


    /// <summary>
    /// Built with a capacity of 10; ServerPing is set to the average of its contents.
    /// </summary>
    RingBuffer<int> PingBuffer = new RingBuffer<int>(10);
    /// <summary>
    /// Treats server_ping as the value this client sent. Sent at 12.0 s (120000) and received at
    /// 12.1 s (121000): 1000 / 10000 = 0.1 s round trip, halved to 0.05 s, stored as 50 ms.
    /// </summary>
    void onServerPing(m_server_ping_toc get)
    {
        LastPingTime = Time.realtimeSinceStartup;
        float ping = (Time.realtimeSinceStartup * PING_RATE - get.server_ping) / PING_RATE / 2;

        int ms = (int)(ping * 1000);
        PingBuffer.Add(ms);
        mGameData.ServerPing = NetUtil.GetAverage(PingBuffer.GetList());
    }
    #endregion
}
