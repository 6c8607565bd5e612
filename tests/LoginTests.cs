/*
 * Tests the client's login step against SilentServer, which records each posted form body and
 * never replies. They check three things. An agent SDK login callback must fill GameData and post
 * the SDK's name, uid and ext. The callback text must split as described and logout must clear the
 * saved account. After a timeout, the retry must post the identical form.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Web;
using UnityEngine;
using Xunit;

/// <summary>Stands for the login server: keeps each posted form and never answers.</summary>
class SilentServer : IDisposable
{
    public int Port;
    HttpListener listener = new HttpListener();
    BlockingCollection<string> forms = new BlockingCollection<string>();

    public SilentServer()
    {
        Port = TestGame.FreePort();
        listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
        listener.Start();
        // Accept is async void and returns at its first await, so the constructor does not block;
        // closing the listener makes GetContextAsync throw, which ends the loop quietly.
        Accept();
    }

    async void Accept()
    {
        try
        {
            while (true)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                // The context is never answered, so the client's request stays pending.
                forms.Add(new StreamReader(context.Request.InputStream).ReadToEnd());
            }
        }
        catch (Exception)
        {
        }
    }

    public string NextForm()
    {
        string form;
        // Waits up to 5000 ms for a posted form; if none arrives, the test fails with that
        // message.
        Assert.True(forms.TryTake(out form, 5000), "no form posted");
        return form;
    }

    public void Dispose()
    {
        listener.Close();
    }
}

public class LoginTests
{
    [Fact]
    public void AgentSdkLoginPostsItsIdentity()
    {
        using (SilentServer server = new SilentServer())
        {
            TestGame.Fresh(server.Port);
            GlobalCfg.IsAgent = true;
            Engine.Frame(0.02f);
            // Callback hands the text to the listener the client registered for LoginComplete, the
            // same route the native SDK's answers take.
            FNSdkCallbackUnity.Instance.Callback("LoginComplete", "name=Ann@uid=42@ext=x");

            Assert.Equal("Ann", GameData.Instance.Agent_Uname);
            Assert.Equal("42", GameData.Instance.Agent_UID);
            Assert.Equal("x", GameData.Instance.Agent_ext);
            NameValueCollection form = HttpUtility.ParseQueryString(server.NextForm());
            Assert.Equal("Ann", form["name"]);
            Assert.Equal("42", form["uid"]);
            Assert.Equal("x", form["ext"]);
        }
    }

    [Fact]
    public void SdkMessageParseRulesAndLogout()
    {
        using (SilentServer server = new SilentServer())
        {
            TestGame.Fresh(server.Port);
            GlobalCfg.IsAgent = true;
            Engine.Frame(0.02f);

            // '@' wins over SeparatorChar, a repeated key keeps its last value, spaces are trimmed.
            FNSdkCallbackUnity.Instance.Callback("LoginComplete", " name = Ann&x @uid=1@uid=2@ext=e");
            Assert.Equal("Ann&x", GameModule.Instance.FNSdkLoginDic["name"]);
            Assert.Equal("2", GameModule.Instance.FNSdkLoginDic["uid"]);

            // Without '@' the pairs split on SeparatorChar; the text after the last '}' is dropped.
            FNSdkCallbackUnity.Instance.Callback("LoginComplete", "name=Bob" + FNSdkCallbackUnity.SeparatorChar + "uid=7" + FNSdkCallbackUnity.SeparatorChar + "ext={a}rest");
            Assert.Equal("Bob", GameData.Instance.Agent_Uname);
            Assert.Equal("7", GameData.Instance.Agent_UID);
            Assert.Equal("{a}", GameData.Instance.Agent_ext);

            PlayerSetting.Instance.Account = "acc";
            PlayerSetting.Instance.Pwd = "pwd";
            FNSdkCallbackUnity.Instance.Callback("LoginOutSuccess", "");
            Assert.Equal("", PlayerSetting.Instance.Account);
            Assert.Equal("", PlayerSetting.Instance.Pwd);
        }
    }

    [Fact]
    public void LoginTimeoutOffersRetryWithTheSameForm()
    {
        using (SilentServer server = new SilentServer())
        {
            TestGame.Fresh(server.Port);
            Engine.Frame(0.02f);
            string first = server.NextForm();
            // Eleven one-second frames move the stub clock 11 seconds forward while the server
            // stays silent, and the timeout message must be logged by then.
            for (int i = 0; i < 11; i++)
            {
                Engine.Frame(1);
            }

            Assert.True(TestGame.Logged("连接超时，请检查网络后重试!"));
            // OK runs the callback of the latest message box, and the next posted form must match
            // the first one exactly.
            UIMessageBox.OnClickOk();
            Assert.Equal(first, server.NextForm());
        }
    }
}
