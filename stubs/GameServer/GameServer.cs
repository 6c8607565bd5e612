// Stand-in for the game's servers (the HTTP login server, the gateway and the match server): plain,
// state in memory, on loopback only. It answers what the client asks and sends typed pushes; it plays
// no match of its own.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;
using GNetwork;
using message;

public class GameServer
{
    class Account
    {
        public string Name;
        public string Password;
        public string Key;
        public string MatchKey;
        public string NickName;
        public ulong RoleId;
        public int GuideId = 1;
        public int Level = 1;
        public int MatchCount;
    }

    /// <summary>The same text as MD5Key in GameModule.cs.</summary>
    const string SignKey = "YOUR_SIGN_KEY";

    int httpPort;
    int gatewayPort;
    int matchPort;
    HttpListener http = new HttpListener();
    TcpListener gateway;
    TcpListener match;
    object sync = new object();
    Dictionary<string, Account> accounts = new Dictionary<string, Account>();
    List<TcpClient> gatewayClients = new List<TcpClient>();
    List<TcpClient> matchClients = new List<TcpClient>();

    public GameServer(int httpPort, int gatewayPort, int matchPort)
    {
        this.httpPort = httpPort;
        this.gatewayPort = gatewayPort;
        this.matchPort = matchPort;
    }

    static void Main(string[] args)
    {
        GameServer server = args.Length == 3
            ? new GameServer(int.Parse(args[0]), int.Parse(args[1]), int.Parse(args[2]))
            : new GameServer(8000, 8001, 8002);
        server.Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length > 0)
            {
                server.Push(line.Trim());
            }
        }
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
        http.Start();
        gateway = new TcpListener(IPAddress.Loopback, gatewayPort);
        gateway.Start();
        match = new TcpListener(IPAddress.Loopback, matchPort);
        match.Start();
        Run(ServeHttp);
        Run(() => Accept(gateway, gatewayClients));
        Run(() => Accept(match, matchClients));
        Log("listening: http " + httpPort + ", gateway " + gatewayPort + ", match " + matchPort);
    }

    public void Stop()
    {
        http.Close();
        gateway.Stop();
        match.Stop();
        lock (sync)
        {
            gatewayClients.ForEach(c => c.Close());
            matchClients.ForEach(c => c.Close());
        }
    }

    /// <summary>A typed line "message_class {json}", sent to every match client under the id of the same name.</summary>
    public void Push(string line)
    {
        string[] parts = line.Split(' ', 2);
        Type type = typeof(MessageID).Assembly.GetType("message." + parts[0]);
        MessageID id;
        if (type == null || !Enum.TryParse(parts[0], true, out id))
        {
            Log("unknown message " + parts[0]);
            return;
        }
        object msg = JsonSerializer.Deserialize(parts.Length > 1 ? parts[1] : "{}", type, new JsonSerializerOptions { IncludeFields = true });
        lock (sync)
        {
            foreach (TcpClient client in matchClients)
            {
                Send(client, msg);
            }
            Log("pushed " + parts[0] + " to " + matchClients.Count + " match client(s)");
        }
    }

    static void Run(ThreadStart body)
    {
        Thread thread = new Thread(body);
        thread.IsBackground = true;
        thread.Start();
    }

    static void Log(string text)
    {
        Console.WriteLine("[server] " + text);
    }

    static string NewKey()
    {
        return Guid.NewGuid().ToString("N");
    }

    static bool Signed(NameValueCollection f, string head)
    {
        string text = head + f["a"] + f["ver"] + f["dev"] + f["device"] + SignKey;
        return GameUtil.EnycptData(Encoding.ASCII.GetBytes(text)) == f["sign"];
    }

    /// <summary>A message goes under the id of its class's name.</summary>
    static int IdOf(object msg)
    {
        return (int)Enum.Parse(typeof(MessageID), msg.GetType().Name, true);
    }

    static byte[] Reply(object msg)
    {
        byte[] packet = NetUtil.Pack(IdOf(msg), msg);
        return new ArraySegment<byte>(packet, 4, packet.Length - 4).ToArray();
    }

    static byte[] Error(int code)
    {
        RetErrorMsg msg = new RetErrorMsg();
        msg.RetCode = code;
        return Reply(msg);
    }

    void ServeHttp()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = http.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
            byte[] reply;
            lock (sync)
            {
                reply = context.Request.Url.AbsolutePath == "/login" ? Login2(form) : Msg(form);
            }
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }
    }

    byte[] Msg(NameValueCollection f)
    {
        MessageID c = (MessageID)int.Parse(f["c"]);
        string a = f["a"];
        Account account;
        accounts.TryGetValue(a, out account);
        if (c == MessageID.M_LOGIN_TOC)
        {
            return Login1(f, account);
        }
        if (c == MessageID.ReqGWAddr)
        {
            bool ok = account != null && account.Key == f["key"];
            Log("ReqGWAddr from " + a + ": key " + (ok ? "ok" : "wrong"));
            if (!ok)
            {
                return Error(3);
            }
            RetGWAddr addr = new RetGWAddr();
            addr.Address = "127.0.0.1:" + gatewayPort;
            addr.Key = account.Key;
            return Reply(addr);
        }
        if (c == MessageID.M_VIEW_ROLE_STATISTIC_TOC)
        {
            account = null;
            foreach (Account each in accounts.Values)
            {
                if (each.RoleId.ToString() == f["roleid"])
                {
                    account = each;
                }
            }
        }
        Log(c + " from " + a + (f["roleid"] == null ? "" : ": role " + f["roleid"]) + (account == null ? ", unknown" : ""));
        if (account == null)
        {
            return Error(4);
        }
        if (c == MessageID.M_VIEW_ROLE_LIST_TOC)
        {
            m_view_role_list_toc list = new m_view_role_list_toc();
            p_role_info role = new p_role_info();
            role.role_id = account.RoleId;
            role.name = string.IsNullOrEmpty(account.NickName) ? account.Name : account.NickName;
            role.level = account.Level;
            list.role_list.Add(role);
            return Reply(list);
        }
        m_view_role_statistic_toc stat = new m_view_role_statistic_toc();
        stat.role_id = account.RoleId;
        stat.match_count = account.MatchCount;
        return Reply(stat);
    }

    byte[] Login1(NameValueCollection f, Account account)
    {
        string a = f["a"];
        if (!Signed(f, f["c"]))
        {
            Log("login from " + a + ": bad sign");
            return Error(1);
        }
        bool newbie = account == null;
        if (account != null && account.Password != f["p"])
        {
            Log("login from " + a + ": wrong password");
            return Error(2);
        }
        if (account == null)
        {
            // An empty account asks for a new one; an unknown one (the server was restarted) is registered as given.
            account = new Account();
            account.Name = string.IsNullOrEmpty(a) ? "u" + NewKey().Substring(0, 8) : a;
            account.Password = string.IsNullOrEmpty(a) ? NewKey().Substring(0, 8) : f["p"];
            account.RoleId = (ulong)(10001 + accounts.Count);
            accounts[account.Name] = account;
        }
        account.Key = NewKey();
        Log("login from " + a + ": account " + account.Name + ", newbie " + newbie + ", guideId " + account.GuideId);
        RetLoginMsg msg = new RetLoginMsg();
        msg.Account = account.Name;
        msg.Password = account.Password;
        msg.Key = account.Key;
        msg.guideId = account.GuideId;
        msg.IsNewbie = newbie;
        return Reply(msg);
    }

    byte[] Login2(NameValueCollection f)
    {
        Account account;
        accounts.TryGetValue(f["a"], out account);
        int code = !Signed(f, "") ? 1 : account == null || account.Key != f["key"] ? 3 : 0;
        Log("login2 from " + f["a"] + ": RetCode " + code);
        Dictionary<string, object> reply = new Dictionary<string, object>();
        reply["RetCode"] = code;
        if (code == 0)
        {
            account.MatchKey = NewKey();
            reply["Account"] = account.Name;
            reply["Key"] = account.MatchKey;
            reply["Address"] = "127.0.0.1:" + matchPort;
        }
        return Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply));
    }

    void Accept(TcpListener listener, List<TcpClient> clients)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = listener.AcceptTcpClient();
            }
            catch (Exception)
            {
                return;
            }
            lock (sync)
            {
                clients.Add(client);
            }
            Run(() => Serve(client, clients));
        }
    }

    void Serve(TcpClient client, List<TcpClient> clients)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            byte[] head = new byte[4];
            while (true)
            {
                stream.ReadExactly(head);
                byte[] packet = new byte[NetUtil.ReadInt(head, 0)];
                stream.ReadExactly(packet);
                int id;
                byte[] body;
                NetUtil.ParseHeader(packet, out id, out body);
                lock (sync)
                {
                    Send(client, clients == matchClients ? OnMatch((MessageID)id, new MemoryStream(body)) : OnGateway((MessageID)id, new MemoryStream(body)));
                }
            }
        }
        catch (Exception)
        {
        }
        lock (sync)
        {
            clients.Remove(client);
        }
        client.Close();
    }

    static void Send(TcpClient client, object msg)
    {
        byte[] packet = NetUtil.Pack(IdOf(msg), msg);
        client.GetStream().Write(packet, 0, packet.Length);
    }

    Account FindByKey(string key, bool matchKey)
    {
        foreach (Account account in accounts.Values)
        {
            if (!string.IsNullOrEmpty(key) && key == (matchKey ? account.MatchKey : account.Key))
            {
                return account;
            }
        }
        return null;
    }

    object OnGateway(MessageID id, Stream body)
    {
        if (id == MessageID.GWHeartBeat)
        {
            Log("GWHeartBeat");
            return new GWHeartBeat();
        }
        ReqGWLoginTos req = ProtoBuf.Serializer.Deserialize<ReqGWLoginTos>(body);
        Account account = FindByKey(req.Key, false);
        Log("ReqGWLoginTos from " + (account == null ? "unknown key" : account.Name) + ", name " + req.Name);
        RetGWLoginToc ret = new RetGWLoginToc();
        ret.RetCode = account == null ? 1 : 0;
        if (account != null)
        {
            account.NickName = req.Name;
        }
        return ret;
    }

    object OnMatch(MessageID id, Stream body)
    {
        if (id == MessageID.M_SERVER_PING_TOC)
        {
            m_server_ping_toc pong = new m_server_ping_toc();
            pong.server_ping = ProtoBuf.Serializer.Deserialize<m_server_ping_tos>(body).server_ping;
            Log("m_server_ping_tos " + pong.server_ping);
            return pong;
        }
        if (id == MessageID.M_FINISH_CUTSCENES_TOC)
        {
            m_finish_cutscenes_toc done = new m_finish_cutscenes_toc();
            done.type = ProtoBuf.Serializer.Deserialize<m_finish_cutscenes_tos>(body).type;
            Log("m_finish_cutscenes_tos type " + done.type);
            return done;
        }
        m_login_tos req = ProtoBuf.Serializer.Deserialize<m_login_tos>(body);
        Account account = FindByKey(req.key, true);
        Log("m_login_tos from " + (account == null ? "unknown key" : account.Name) + ": mode " + req.game_mode + ", detail "
            + req.game_mode_detail + ", role " + req.select_role + ", skills " + string.Join(",", req.skill_list));
        m_login_toc toc = new m_login_toc();
        if (account == null)
        {
            toc.reason = 1;
            return toc;
        }
        account.MatchCount++;
        if (req.game_mode == GameMode.Tutorial)
        {
            account.GuideId = 0;
        }
        toc.total_match_time = 180;
        toc.count_down = 3;
        for (int i = 0; i < 6; i++)
        {
            p_user_info user = new p_user_info();
            user.player_id = i;
            user.id = i == 0 ? account.RoleId : (ulong)i;
            user.name = i == 0 ? req.name : "";
            user.is_npc = i > 0;
            toc.user_list.Add(user);
        }
        return toc;
    }
}
