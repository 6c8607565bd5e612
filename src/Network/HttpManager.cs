/*
 * Queues HTTP requests and runs them one at a time in a coroutine on GameCenter.instance. Push
 * only adds to the queue; Excute starts the coroutine unless it is already running. The coroutine
 * also drains requests pushed while it runs, so a Push during a run needs no further Excute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GNetwork
{
    /// <summary>Sends queued HTTP requests one after another, from a routine on GameCenter.</summary>
    public class HttpManager : Singleton<HttpManager>
    {
        public class Request
        {
            public string url;
            public Action<WWW> onOk;
            public Action<string> onError;
            public WWWForm form;

            public Request(string url, Action<WWW> onOk, Action<string> onError, WWWForm form)
            {
                this.url = url;
                this.onOk = onOk;
                this.onError = onError;
                this.form = form;
            }
        }

        const float TimeOut = 10;
        Queue<Request> queue = new Queue<Request>();
        bool running;

        public void Push(Request rq)
        {
            queue.Enqueue(rq);
        }

        public void Excute()
        {
            if (running)
            {
                return;
            }
            // Set before the coroutine starts, so a second Excute in the same frame does not start
            // another one; it is cleared once the queue is empty.
            running = true;
            GameCenter.instance.StartCoroutine(Run());
        }

        IEnumerator Run()
        {
            while (queue.Count > 0)
            {
                Request rq = queue.Dequeue();
                WWW www = new WWW(rq.url, rq.form);
                float start = Time.realtimeSinceStartup;
                // Waits at most 10 seconds of real time, which Time.timeScale does not affect; a
                // slower request goes to onError and is not waited on any longer.
                while (!www.isDone && Time.realtimeSinceStartup - start < TimeOut)
                {
                    yield return null;
                }
                // A finished request goes to onOk, failed or not: the callers check www.error.
                if (www.isDone)
                {
                    rq.onOk(www);
                }
                else
                {
                    rq.onError("timeout: " + rq.url);
                }
            }
            running = false;
        }
    }
}
