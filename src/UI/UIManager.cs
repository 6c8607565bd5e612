/*
 * Stands in for the game's screens without drawing anything: each screen action becomes a log line
 * through Debuger. UIManager keeps one main screen and a list of popups, and passes tips to its
 * MsgUI. UIMessageBox keeps the callbacks of a single box in static fields until a click runs one
 * of them.
 */
using System;
using System.Collections.Generic;

/// <summary>A screen. There is no renderer: a screen shows what it would draw as a log line.</summary>
public class UIBase
{
    public virtual void OnOpen()
    {
    }
}

public class MsgUI
{
    public void ShowLoading(string text)
    {
        Debuger.Log("[Loading] " + text);
    }

    public void HideLoading()
    {
        Debuger.Log("[Loading hidden]");
    }

    public void ShowTip(string text)
    {
        Debuger.Log("[Tip] " + text);
    }
}

public class UIManager : Singleton<UIManager>
{
    public MsgUI MsgUI = new MsgUI();
    UIBase main;
    List<UIBase> popups = new List<UIBase>();

    public void ShowTip(string text)
    {
        MsgUI.ShowTip(text);
    }

    /// <summary>The one main screen; a new one replaces it.</summary>
    public void OpenMain<T>() where T : UIBase, new()
    {
        Debuger.Log("[Open] " + typeof(T).Name);
        // The previous main screen is dropped without any call on it, since UIBase has only
        // OnOpen.
        main = new T();
        main.OnOpen();
    }

    public T GetMain<T>() where T : UIBase
    {
        return main as T;
    }

    public void OpenUI<T>() where T : UIBase, new()
    {
        // Closing first means that opening the same popup type twice leaves a single entry in the
        // list.
        CloseUI<T>();
        Debuger.Log("[Open] " + typeof(T).Name);
        T ui = new T();
        popups.Add(ui);
        ui.OnOpen();
    }

    public void CloseUI<T>() where T : UIBase
    {
        // RemoveAll matches with is, so a popup of a type derived from T closes too; the line is
        // logged only when something was removed.
        if (popups.RemoveAll(ui => ui is T) > 0)
        {
            Debuger.Log("[Close] " + typeof(T).Name);
        }
    }
}

public static class UIMessageBox
{
    static Action onOk;
    static Action onCancel;
    static int depth;

    public static void ShowBox(string text, string title, Action ok, Action cancel)
    {
        ShowBox(text, title, "确定", "取消", ok, cancel);
    }

    public static void ShowBox(string text, string title, Action ok, Action cancel, bool onlyOk)
    {
        ShowBox(text, title, "确定", onlyOk ? null : "取消", ok, cancel);
    }

    public static void ShowBox(string text, string title, string okText, string cancelText, Action ok, Action cancel)
    {
        // The depth from SetTransDepth appears in this one line and is then reset to 0, so it must
        // be set again before each box that needs it.
        Debuger.Log("[MessageBox " + depth + "] " + title + ": " + text + " [" + okText + "]" + (cancelText == null ? "" : " [" + cancelText + "]"));
        onOk = ok;
        onCancel = cancel;
        depth = 0;
    }

    public static void OnClickOk()
    {
        Close(onOk);
    }

    public static void OnClickCancel()
    {
        Close(onCancel);
    }

    static void Close(Action action)
    {
        // Both callbacks are cleared before the chosen one runs, so a repeated click does nothing,
        // and a callback that opens a new box keeps that box's callbacks.
        onOk = null;
        onCancel = null;
        if (action != null)
        {
            action();
        }
    }

    public static void SetTransDepth(int depth)
    {
        UIMessageBox.depth = depth;
    }
}
