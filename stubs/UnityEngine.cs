// Stand-in for the Unity engine: only the members the client calls, with a small player loop (Engine).
// There is no renderer: what the game would draw is written to the console.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        class Routine
        {
            public IEnumerator body;
            public float resumeAt;
            public int frame;
        }

        internal bool started;
        List<Routine> routines = new List<Routine>();

        public MonoBehaviour()
        {
            Engine.behaviours.Add(this);
        }

        public void StartCoroutine(IEnumerator routine)
        {
            Routine r = new Routine();
            r.body = routine;
            routines.Add(r);
            Step(r);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            routines.RemoveAll(r => r.body == routine);
        }

        void Step(Routine r)
        {
            if (!r.body.MoveNext())
            {
                routines.Remove(r);
                return;
            }
            // Only WaitForSeconds delays a routine here; any other yielded value, including a
            // nested IEnumerator, resumes it on the next frame, while Unity waits for a nested
            // routine to finish.
            WaitForSeconds wait = r.body.Current as WaitForSeconds;
            // The wait is measured on realtimeSinceStartup, which in this stub moves only by
            // Frame's deltaTime, whereas Unity's WaitForSeconds uses scaled game time.
            r.resumeAt = wait == null ? 0 : Time.realtimeSinceStartup + wait.seconds;
            r.frame = Engine.frameCount;
        }

        internal void StepRoutines()
        {
            foreach (Routine r in routines.ToArray())
            {
                if (routines.Contains(r) && r.frame < Engine.frameCount && Time.realtimeSinceStartup >= r.resumeAt)
                {
                    Step(r);
                }
            }
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    /// <summary>The player loop: the host calls Frame once a frame.</summary>
    public static class Engine
    {
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static int frameCount;

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            frameCount++;
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.started)
                {
                    b.started = true;
                    // A new behaviour gets Awake and Start together at the next Frame, not Awake
                    // at creation as in Unity.
                    Call(b, "Awake");
                    Call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                Call(b, "Update");
            }
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                b.StepRoutines();
            }
        }

        public static void Send(string method, params object[] args)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                Call(b, method, args);
            }
        }

        static void Call(MonoBehaviour b, string method, params object[] args)
        {
            MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null)
            {
                m.Invoke(b, args);
            }
        }
    }

    public class WWWForm
    {
        internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value == null ? "" : value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }
    }

    public class WWW
    {
        static HttpClient client = new HttpClient();
        Task task;

        public string error;
        public byte[] bytes;

        public WWW(string url, WWWForm form)
        {
            task = Post(url, form);
        }

        async Task Post(string url, WWWForm form)
        {
            try
            {
                HttpResponseMessage res = await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                bytes = await res.Content.ReadAsByteArrayAsync();
                if (!res.IsSuccessStatusCode)
                {
                    error = (int)res.StatusCode + " " + res.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public bool isDone { get { return task.IsCompleted; } }
        public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }
    }

    public enum RuntimePlatform { IPhonePlayer, Android, LinuxPlayer }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer here, whatever the host; Unity reports the platform it actually runs
        /// on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("[warning] " + message);
        }
    }

    /// <summary>Kept as key=value lines in a file beside the program's binaries.</summary>
    public static class PlayerPrefs
    {
        static string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        static Dictionary<string, string> values;

        public static string GetString(string key, string defaultValue)
        {
            Load();
            string value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Load();
            values[key] = value;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in values)
            {
                lines.Add(pair.Key + "=" + pair.Value);
            }
            // Every SetString rewrites the whole file at once, while Unity writes prefs to disk
            // only on Save or quit.
            File.WriteAllLines(path, lines);
        }

        static void Load()
        {
            if (values != null)
            {
                return;
            }
            values = new Dictionary<string, string>();
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int i = line.IndexOf('=');
                    if (i > 0)
                    {
                        values[line.Substring(0, i)] = line.Substring(i + 1);
                    }
                }
            }
        }
    }
}
