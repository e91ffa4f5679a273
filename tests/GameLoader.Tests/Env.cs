using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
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
            lock (logs)
            {
                return logs.Exists(l => l.Contains(part));
            }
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
