/*
 * Checks three shared runtime pieces in turn: which levels a file GameLog writes and the format of
 * its lines, how DelegateMgr runs its update and late-update callbacks, and the call order and
 * warnings of CSEventDispatcher. Each test touches Env first so that Env's static setup has run.
 * That setup points the engine paths at a temp folder and sends every console line into the list
 * that Env.Logged searches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameLoader.Event;
using Xunit;

namespace GameLoader.Tests
{
    /// <summary>Log, frame callbacks, events.</summary>
    public class CoreTests
    {
        [Fact]
        public void GameLog_WritesAddedLevelsToTheDailyFile()
        {
            string dir = Env.NewDir();
            // A FILE logger rooted at a fresh folder, so its daily file at
            // RunResource/Log/log_yyyyMMdd.log under dir holds only this test's lines.
            GameLog log = new GameLog(LogOutputWay.FILE, dir);
            try
            {
                // The string overload knows only its own names: "WARIN" adds nothing.
                log.AddLevel("WARIN");
                log.Warin("dropped-1");
                // From here WARNING, EXCEPT and ERROR are on while DEBUG and INFO stay off, so no
                // line marked dropped below may reach the file.
                log.AddLevel("WARNING");
                log.AddLevel("EXCEPT");
                log.AddLevel(LogLevel.ERROR);
                log.Debug("dropped-2");
                log.Info("dropped-3");
                log.Warin("warn-1");
                log.Error("error-1");
                log.Except(new InvalidOperationException("boom-1"));
                // Write takes the level as an int; with an exception, the text is followed by a
                // new line and message: plus the exception's message, as a later check expects.
                log.Write((int)LogLevel.ERROR, "write-1", new Exception("boom-2"));
                log.Write((int)LogLevel.INFO, "dropped-4", null);
                // Unity's own errors come in through the engine's log callback, as SYS_ levels.
                UnityEngine.Debug.LogError("unity-error-1");
                UnityEngine.Debug.LogException(new ArgumentException("unity-except-1"));
                // Engine warnings are expected to stay out of the file even though WARNING was
                // added for the logger's own calls, and so are engine errors whose text starts
                // like the next one.
                UnityEngine.Debug.LogWarning("dropped-5");
                UnityEngine.Debug.LogError("Failed to get pixels of splat texture dropped-6");
                log.AddLevel("ALL");
                log.Debug("debug-1");
                // With isCloseReport set, engine errors stop reaching the file; after close, even
                // the logger's own calls write nothing.
                log.isCloseReport = true;
                UnityEngine.Debug.LogError("dropped-7");
                log.close();
                log.Error("dropped-8");

                // Built the way the logger is expected to name its file: today's local date as
                // yyyyMMdd.
                string file = Path.Combine(dir, "RunResource", "Log", "log_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
                string text = File.ReadAllText(file);
                Assert.DoesNotContain("dropped", text);
                string[] lines = File.ReadAllLines(file);
                // The first kept line shows the whole format: [LEVEL][yyyy-MM-dd
                // HH:mm:ss:fff][Namespace.Class-Method(): ] text, with this test method as the
                // caller.
                Assert.Matches(@"^\[WARNING\]\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d:\d{3}\]\[GameLoader\.Tests\.CoreTests-GameLog_WritesAddedLevelsToTheDailyFile\(\): \] warn-1$", lines[0]);
                Assert.StartsWith("[ERROR]", lines[1]);
                Assert.EndsWith("] error-1", lines[1]);
                Assert.Contains("[EXCEPT]", text);
                Assert.Contains("message:boom-1", text);
                Assert.Contains("write-1\nmessage:boom-2", text.Replace("\r", ""));
                Assert.Contains("[SYS_ERROR]", text);
                Assert.Contains("message:unity-error-1", text);
                Assert.Contains("[SYS_EXCEPT]", text);
                Assert.Contains("unity-except-1", text);
                Assert.Contains("] debug-1", text);
            }
            finally
            {
                // Closing again here means the file logger is closed even when an assert above
                // fails.
                log.isCloseReport = true;
                log.close();
            }
        }

        [Fact]
        public void DelegateMgr_RunsFrameCallbacks_AndSurvivesAThrowingOne()
        {
            // Called only so Env's static setup has run before the manager logs anything.
            Env.NewDir();
            DelegateMgr mgr = new DelegateMgr();
            int updates = 0;
            int lateUpdates = 0;
            UnityEngine.Events.UnityAction onUpdate = () => updates++;
            UnityEngine.Events.UnityAction onLate = () => lateUpdates++;
            UnityEngine.Events.UnityAction thrower = () => { throw new InvalidOperationException("frame-throw-1"); };
            mgr.RegisterUpdate(onUpdate);
            mgr.RegisterLateUpdate(onLate);
            mgr.Update();
            mgr.LateUpdate();
            Assert.Equal(1, updates);
            Assert.Equal(1, lateUpdates);

            // Registered after onUpdate, so the count still rises; the thrown exception is
            // expected to be caught and logged to the console rather than escape Update.
            mgr.RegisterUpdate(thrower);
            mgr.Update();
            Assert.Equal(2, updates);
            Assert.True(Env.Logged("frame-throw-1"));

            mgr.RemoveUpdate(thrower);
            mgr.RemoveUpdate(onUpdate);
            mgr.Update();
            Assert.Equal(2, updates);

            mgr.RegisterUpdate(onUpdate);
            // After the quit call no callback runs, including the one registered just before it,
            // so both counts stay where they were.
            mgr.OnApplicationQuit();
            mgr.Update();
            mgr.LateUpdate();
            Assert.Equal(2, updates);
            Assert.Equal(1, lateUpdates);
        }

        [Fact]
        public void CSEventDispatcher_CallsNewestListenerFirst_AndWarns()
        {
            Env.NewDir();
            CSEventDispatcher dispatcher = new CSEventDispatcher();
            List<string> calls = new List<string>();
            Action<string> first = arg => calls.Add("first:" + arg);
            Action<string> second = arg => calls.Add("second:" + arg);
            dispatcher.AddEventListener("Event_A", first);
            dispatcher.AddEventListener("Event_A", second);
            // The repeat logs a warning and keeps a single copy in its first place, so first still
            // runs after second below.
            dispatcher.AddEventListener("Event_A", first);
            Assert.True(Env.Logged("重复注册事件 eventName:Event_A!"));
            // An empty name and a null listener are both refused with a log line.
            dispatcher.AddEventListener("", first);
            dispatcher.AddEventListener("Event_B", null);
            Assert.True(Env.Logged("无法注册事件"));

            dispatcher.TriggerEvent("Event_A", "x");
            // Event_B has no listener because the null one was refused, so this call adds nothing.
            dispatcher.TriggerEvent("Event_B", "y");
            Assert.Equal(new[] { "second:x", "first:x" }, calls);

            calls.Clear();
            dispatcher.RemoveEventListener("Event_A", second);
            // A null name is rejected with a log line and removes nothing, so first still runs.
            dispatcher.RemoveEventListener(null, first);
            Assert.True(Env.Logged("event param error"));
            dispatcher.TriggerEvent("Event_A", "z");
            Assert.Equal(new[] { "first:z" }, calls);
        }
    }
}
