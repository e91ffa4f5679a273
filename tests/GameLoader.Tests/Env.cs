using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// GameLog.instance, DelegateMgr.instance, GameFileSys.Instance and FileAccessMgr's fields are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameLoader.Tests
{
    /// <summary>
    /// Engine paths in a temp folder, a console GameLog at every level, and the lines that reached
    /// the engine console (Debug.Log*), for the tests to look into.
    /// </summary>
    static class Env
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "gameloader-tests-" + Guid.NewGuid().ToString("N"));
        private static readonly List<string> logs = new List<string>();
        private static int dirNo;

        static Env()
        {
            Directory.CreateDirectory(Root);
            Application.persistentDataPath = Root;
            Application.dataPath = Root + "/Assets";
            Application.streamingAssetsPath = Root + "/Assets/StreamingAssets";
            Application.RegisterLogCallbackThreaded((message, stackTrace, type) =>
            {
                lock (logs)
                {
                    logs.Add(message);
                }
            });
            GameLog.instance = new GameLog(LogOutputWay.CONSLE, Root);
            GameLog.instance.AddLevel(LogLevel.ALL);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(Root, true);
        }

        /// <summary>A new empty folder under the temp root.</summary>
        public static string NewDir()
        {
            string dir = Path.Combine(Root, "d" + Interlocked.Increment(ref dirNo));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static bool Logged(string part)
        {
            return LoggedAt(part, 0) >= 0;
        }

        /// <summary>How many lines have reached the engine console so far.</summary>
        public static int LogCount
        {
            get
            {
                lock (logs)
                {
                    return logs.Count;
                }
            }
        }

        /// <summary>Where a console line holding part first came, at or after from; -1 when none did.</summary>
        public static int LoggedAt(string part, int from)
        {
            lock (logs)
            {
                return logs.FindIndex(from, l => l.Contains(part));
            }
        }

        /// <summary>
        /// A web server on a free loopback port (url: "http://127.0.0.1:port/"): answer fills each
        /// response on a background thread, until the server is closed.
        /// </summary>
        public static HttpListener Serve(out string url, Action<HttpListenerContext> answer)
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = server.GetContext();
                        answer(context);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // The server was closed.
                }
            }) { IsBackground = true }.Start();
            return server;
        }

        /// <summary>Runs step (a frame) until done or 5 s pass.</summary>
        public static bool WaitFor(Func<bool> done, Action step = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 5000)
            {
                if (step != null)
                {
                    step();
                }
                if (done())
                {
                    return true;
                }
                Thread.Sleep(10);
            }
            return done();
        }

        public static void Write(string dir, string name, string text)
        {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }
}
