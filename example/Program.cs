// The host's part: what Unity and the player do. It makes the GameCenter, runs the player loop about
// 30 times a second, and reads typed lines, each a tap on a screen or a call from the OS or native SDK.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

class Program
{
    static void Main()
    {
        new GameCenter();
        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        // Console.ReadLine blocks, so input is read on its own thread and handed over through a
        // concurrent queue; every command then runs on the main loop between frames.
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Enqueue(line);
            }
            // End of input turns into a quit command, so closing stdin ends Main once the earlier
            // lines have run.
            lines.Enqueue("quit");
        });
        // A background thread, so a reader still blocked in ReadLine does not keep the process
        // alive after Main returns.
        reader.IsBackground = true;
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        float last = 0;
        bool paused = false;
        while (true)
        {
            string line;
            while (lines.TryDequeue(out line))
            {
                // Split into at most three words so that the rest of an sdk line keeps its spaces:
                // "sdk login a b" gives "sdk", "login" and "a b". An unknown first word matches no
                // case and is ignored.
                string[] words = line.Trim().Split(' ', 3);
                switch (words[0])
                {
                    case "login2": GameModule.Instance.Login_2(); break;
                    // The number is cast straight to the enum, so "role 1" selects Midfielder.
                    case "role": GameModule.Instance.SetSelectRoleJob((message.SelectRole)int.Parse(words[1])); break;
                    // "skills 3,5,8" gives the list [3, 5, 8].
                    case "skills": GameModule.Instance.SetSelecSkillList(new List<int>(Array.ConvertAll(words[1].Split(','), int.Parse))); break;
                    case "skipcut": GameModule.Instance.SkipCut(); break;
                    case "skipgoal": GameModule.Instance.SkipGoal(); break;
                    case "rolecenter": UIManager.instance.OpenMain<UIRoleCenter>(); break;
                    case "stats": GameModule.Instance.RequestViewRoleStatistic(ulong.Parse(words[1])); break;
                    case "ok": UIMessageBox.OnClickOk(); break;
                    case "cancel": UIMessageBox.OnClickCancel(); break;
                    case "pause": Engine.Send("OnApplicationPause", true); paused = true; break;
                    // last is not advanced while paused, so the first frame after a 10-second
                    // pause gets a delta of about 10 seconds.
                    case "resume": paused = false; Engine.Send("OnApplicationPause", false); break;
                    case "sdk": FNSdkCallbackUnity.Instance.Callback(words[1], words.Length > 2 ? words[2] : ""); break;
                    case "quit": return;
                }
            }
            float now = (float)clock.Elapsed.TotalSeconds;
            if (!paused)
            {
                // Passes the seconds since the last frame, about 0.033 from the 33 ms sleep plus
                // the loop's own work.
                Engine.Frame(now - last);
                last = now;
            }
            Thread.Sleep(33);
        }
    }
}
