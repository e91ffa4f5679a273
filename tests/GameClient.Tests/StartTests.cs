/*
 * Tests of the client's start, its update check and where it finds its pkg store, run against the
 * repository's own Lua scripts. The constructor saves each engine path, flag and singleton through
 * Keep, sets a fresh value, and records how to put the old one back. Dispose closes the web server
 * and file store, then restores everything in reverse order. Helpers build pkg stores with the
 * project's packer, serve config files over loopback HTTP, run Lua in the game's VM, and find log
 * lines written since the test began. StartDriver and Check run frames until the code under test
 * calls back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using GameClient.Base;
using GameClient.Base.Utils;
using GameClient.PlatformSdk;
using GameLoader;
using GameLoader.Event;
using GameLoader.FileSystem;
using GameLoader.FileSystem.Utils;
using GameLoader.Tests;
using LuaFramework;
using UnityEngine;
using Xunit;

namespace GameClient.Tests
{
    /// <summary>
    /// The start through Driver, the update check, the pkg location. Each test gets fresh
    /// singletons and engine settings and gives the old ones back.
    /// </summary>
    public class StartTests : IDisposable
    {
        /// <summary>
        /// Computed once per run. dataPath points at the repository's GameClient/Assets, so the
        /// start runs the real SystemConfig and Game scripts.
        /// </summary>
        private static readonly string repo = FindRepo();

        /// <summary>
        /// One undo action per Keep. Dispose runs them last to first, so a value kept twice ends at
        /// its first saved value.
        /// </summary>
        private readonly List<Action> restore = new List<Action>();
        /// <summary>
        /// Backslashes are turned into '/' so these paths compare equal to the forward-slash paths
        /// the code builds.
        /// </summary>
        private readonly string data = Env.NewDir().Replace('\\', '/');
        private readonly string sa = Env.NewDir().Replace('\\', '/');
        /// <summary>
        /// The log count when this test began; At only searches lines written after it.
        /// </summary>
        private readonly int mark;
        private HttpListener server;

        public StartTests()
        {
            // Each Keep saves the current value and then sets the given one. Where the current
            // value is passed in again, as for luaCodePath, nothing changes now, but whatever the
            // test sets is undone later.
            Keep(() => Application.dataPath, v => Application.dataPath = v, repo + "/GameClient/Assets");
            Keep(() => Application.persistentDataPath, v => Application.persistentDataPath = v, data);
            Keep(() => Application.streamingAssetsPath, v => Application.streamingAssetsPath = v, sa);
            Keep(() => Application.platform, v => Application.platform = v, RuntimePlatform.LinuxPlayer);
            Keep(() => Application.isEditor, v => Application.isEditor = v, false);
            Keep(() => AppConst.IsEditor, v => AppConst.IsEditor = v, false);
            Keep(() => AppConst.isReleaseMode, v => AppConst.isReleaseMode = v, "0");
            Keep(() => AppConst.luaCodePath, v => AppConst.luaCodePath = v, AppConst.luaCodePath);
            Keep(() => AppConst.luaDir, v => AppConst.luaDir = v, AppConst.luaDir);
            Keep(() => AppConst.FrameworkRoot, v => AppConst.FrameworkRoot = v, AppConst.FrameworkRoot);
            Keep(() => FileAccessMgr.isUseFileSystem, v => FileAccessMgr.isUseFileSystem = v, true);
            Keep(() => FileAccessMgr.isCancelDecompress, v => FileAccessMgr.isCancelDecompress = v, false);
            Keep(() => FileAccessMgr.runResourcePath, v => FileAccessMgr.runResourcePath = v, string.Empty);
            Keep(() => GameLog.instance, v => GameLog.instance = v, GameLog.instance);
            Keep(() => CSEventDispatcher.instance, v => CSEventDispatcher.instance = v, new CSEventDispatcher());
            Keep(() => DelegateMgr.instance, v => DelegateMgr.instance = v, new DelegateMgr());
            Keep(() => GameFileSys.Instance, v => GameFileSys.Instance = v, new GameFileSys());
            // Passing true lets CreateInstance call PkgFileMgr's non-public constructor.
            Keep(() => PkgFileMgr.instance, v => PkgFileMgr.instance = v, (PkgFileMgr)Activator.CreateInstance(typeof(PkgFileMgr), true));
            Keep(() => UpdateMgr.instance, v => UpdateMgr.instance = v, new UpdateMgr());
            Keep(() => UpLoadLog.instance, v => UpLoadLog.instance = v, new UpLoadLog());
            Keep(() => Driver.instance, v => Driver.instance = v, null);
            Keep(() => LuaManager.instance, v => LuaManager.instance = v, null);
            Keep(() => PlatformSdkMgr.instance, v => PlatformSdkMgr.instance = v, PlatformSdkMgr.instance);
            Keep(() => ProgressBar.instance, v => ProgressBar.instance = v, ProgressBar.instance);
            Keep(() => ConfirmBox.instance, v => ConfirmBox.instance = v, ConfirmBox.instance);
            Keep(() => NetSocket.mono, v => NetSocket.mono = v, NetSocket.mono);
            Keep(() => HttpUtils.mono, v => HttpUtils.mono = v, HttpUtils.mono);
            mark = Env.LogCount;
        }

        /// <summary>
        /// The server and the file store are closed while the test's instances are still installed,
        /// before restore swaps in the old ones.
        /// </summary>
        public void Dispose()
        {
            if (server != null)
            {
                server.Close();
            }
            PlayerLoop.Clear();
            GameFileSys.Instance.Close();
            for (int i = restore.Count - 1; i >= 0; i--)
            {
                restore[i]();
            }
        }

        /// <summary>
        /// The getter runs before set, so the undo action captures the value from before this test.
        /// </summary>
        private void Keep<T>(Func<T> get, Action<T> set, T value)
        {
            T old = get();
            restore.Add(() => set(old));
            set(value);
        }

        /// <summary>
        /// Climbs from the test binary's folder until it finds the one holding Game.slnx.
        /// </summary>
        private static string FindRepo()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Game.slnx")))
            {
                dir = dir.Parent;
            }
            return dir.FullName.Replace('\\', '/');
        }

        /// <summary>Where a console line holding part first came in this test, or -1.</summary>
        private int At(string part)
        {
            return Env.LoggedAt(part, mark);
        }

        /// <summary>A pkg store at path holding the files (name, text, ...), packed and unpacked by the project's own code.</summary>
        private static void Store(string path, params string[] files)
        {
            // files alternates name and text. For example, ("a.txt", "A") writes one file called
            // a.txt containing A.
            string src = Env.NewDir();
            for (int i = 0; i < files.Length; i += 2)
            {
                Env.Write(src, files[i], files[i + 1]);
            }
            string zip = Path.Combine(Env.NewDir(), "pkg.zip");
            PkgFileUtils.CompressDir(src, zip);
            // DecompressToFile writes to GameFileSys.Instance.fullFileName. A throwaway instance
            // aimed at path is swapped in, and the test's own instance is put back afterwards.
            GameFileSys keep = GameFileSys.Instance;
            GameFileSys.Instance = new GameFileSys();
            GameFileSys.Instance.fullFileName = path;
            PkgFileUtils.DecompressToFile(zip);
            GameFileSys.Instance = keep;
        }

        /// <summary>Runs a chunk in the game's Lua VM and returns its first result.</summary>
        private object Lua(string chunk)
        {
            // The chunk is written to probe.lua in the data folder, which each call overwrites.
            // DoFile takes the full path here.
            string file = data + "/probe.lua";
            File.WriteAllText(file, chunk);
            object[] results = LuaManager.instance.DoFile(file);
            // A chunk that returns nothing gives null.
            return results != null && results.Length > 0 ? results[0] : null;
        }

        /// <summary>Adds Driver to "Driver" as the engine does and runs frames until the game is set up.</summary>
        private static Driver StartDriver()
        {
            Driver driver = new GameObject("Driver").AddComponent<Driver>();
            // WaitFor steps frames until initGame is true; the assert fails if it never becomes
            // true.
            Assert.True(Env.WaitFor(() => driver.initGame, PlayerLoop.Step));
            return driver;
        }

        // ---- the start ----

        [Fact]
        public void Driver_DevicePath_SystemConfigThenOkThenGame_FramesPauseQuit()
        {
            // The streaming pkg holds only an empty local config, "{}".
            Store(sa + "/pkg", UpdateMgr.localCfgFile, "{}");
            Driver driver = StartDriver();

            int setup = At("CheckVersion SystemConfig Start");
            int ok = At("OnSystemConfigOK result=ok");
            int game = At("OnSystemConfigOK GameClient/Game Start");
            // The log shows the order: the version check starts, the config is accepted, and only
            // then does Game start.
            Assert.True(setup >= 0 && setup < ok && ok < game);
            Assert.Equal("{}", Lua("return SystemConfig.localCfgFileStr"));
            Assert.Same(driver.gameObject, Lua("return SystemConfig.driver"));
            Assert.Same(driver.gameObject, Lua("return Game.gameObject"));

            // The lateFrames counter is read next; both counters must rise by exactly one per
            // stepped frame.
            double frames = (double)Lua("return TimerFrame.frames");
            double lateFrames = (double)Lua("return TimerFrame.lateFrames");
            PlayerLoop.Step();
            PlayerLoop.Step();
            Assert.Equal(frames + 2, Lua("return TimerFrame.frames"));
            Assert.Equal(lateFrames + 2, Lua("return TimerFrame.lateFrames"));

            // The pause is passed through to Lua's Game as Game.paused.
            PlayerLoop.Broadcast("OnApplicationPause", true);
            Assert.Equal(true, Lua("return Game.paused"));

            // The quit handlers are wrapped to record that they ran; the originals still run.
            Lua("Quits = '' local s, g = SystemConfig.OnApplicationQuit, Game.OnApplicationQuit "
                + "SystemConfig.OnApplicationQuit = function() Quits = Quits .. 'SystemConfig ' s() end "
                + "Game.OnApplicationQuit = function() Quits = Quits .. 'Game' g() end");
            Assert.False(GameFileSys.Instance.IsClosed);
            // Log lines go to a file from here on. After the quit closes the log, the later line
            // must not reach the file.
            GameLog.instance.outputWay = LogOutputWay.FILE;
            GameLog.instance.Info("line before quit");
            PlayerLoop.Broadcast("OnApplicationQuit");
            GameLog.instance.Info("line after quit");
            Assert.Equal("SystemConfig Game", Lua("return Quits"));
            Assert.True(GameFileSys.Instance.IsClosed);
            // The quit path also asks the application to quit.
            Assert.True(Application.isQuitRequested);
            // The log file is named by the current day in yyyyMMdd form.
            string logFile = data + "/RunResource/Log/log_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            string logText = File.ReadAllText(logFile);
            Assert.Contains("line before quit", logText);
            Assert.DoesNotContain("line after quit", logText);
        }

        [Fact]
        public void Driver_EditorPath_RunsAniSystemDriverInsteadOfSystemConfigAndGame()
        {
            AppConst.IsEditor = true;
            Application.isEditor = true;
            Application.platform = RuntimePlatform.LinuxEditor;
            // The editor looks for its pkg four folders above StreamingAssets, which is sa here,
            // and no pkg is stored there.
            Application.streamingAssetsPath = sa + "/x/Proj/Assets/StreamingAssets";
            Driver driver = StartDriver();

            // OnSystemConfigOK still logs a result, but the version check and SystemConfig never
            // run.
            Assert.True(At("OnSystemConfigOK result=") >= 0);
            Assert.Equal(-1, At("CheckVersion SystemConfig Start"));
            // SystemConfig and Game.gameObject stay nil, and AniSystemDriver gets the Driver's
            // GameObject instead.
            Assert.Null(Lua("return SystemConfig"));
            Assert.Null(Lua("return Game.gameObject"));
            Assert.Same(driver.gameObject, Lua("return AniSystemDriver.gameObject"));
            double frames = (double)Lua("return TimerFrame.frames");
            PlayerLoop.Step();
            Assert.Equal(frames + 1, Lua("return TimerFrame.frames"));
        }

        // ---- the update check ----

        /// <summary>A loopback web server: "/missing" answers 404, any other path "name-cfg".</summary>
        private string Serve()
        {
            string url;
            server = Env.Serve(out url, context =>
            {
                string path = context.Request.Url.AbsolutePath;
                byte[] body = Encoding.UTF8.GetBytes(path.Substring(1) + "-cfg");
                context.Response.StatusCode = path == "/missing" ? 404 : 200;
                context.Response.OutputStream.Write(body, 0, body.Length);
            });
            return url;
        }

        /// <summary>
        /// Runs UpdateMgr.Check with the pkg already installed and returns how often it called back;
        /// checks that no timeout watch is left once it is done.
        /// </summary>
        private int Check()
        {
            // PlatformSdkMgr is added on an object named "Driver" before the check, which then
            // runs on UpdateMgr's singletons.
            new GameObject("Driver").AddComponent<PlatformSdkMgr>();
            PkgFileMgr.instance.SetRunResourcesPath(data);
            int calls = 0;
            UpdateMgr.instance.Check(() => calls++);
            // Only DelegateMgr.LateUpdate is stepped while waiting for the callback.
            Assert.True(Env.WaitFor(() => calls > 0, DelegateMgr.instance.LateUpdate));
            // With a zero timeout a watch still registered would fire on the next LateUpdate.
            UpLoadLog.instance.timeout = 0;
            // Three more frames give a watch that is still registered the chance to fire and log
            // its timeout.
            for (int i = 0; i < 3; i++)
            {
                DelegateMgr.instance.LateUpdate();
            }
            Assert.Equal(-1, At("UpLoadLog-OnTimeout"));
            return calls;
        }

        [Fact]
        public void UpdateCheck_FillsWhatSystemConfigReceives()
        {
            // The local config points serverCfgUrl at url/server and serverCommonUrl at
            // url/common, so the fetches return "server-cfg" and "common-cfg".
            string url = Serve();
            Store(data + "/RunResource/pkg",
                UpdateMgr.localCfgFile, "{\"serverCfgUrl\":\"" + url + "server\",\"serverCommonUrl\":\"" + url + "common\"}",
                UpdateMgr.globalCfgFile, "{\"global\":1}",
                UpdateMgr.langFile, "[\"a\",\"b\"]");
            // The version file goes under RunResource/config, which is the configSavePath that is
            // checked below.
            Env.Write(data + "/RunResource/config", UpdateMgr.verFileName, "<version><file name=\"a.u\" /></version>");

            // Exactly one callback, after every fetch and file has been handled.
            Assert.Equal(1, Check());
            UpdateMgr update = UpdateMgr.instance;
            Assert.Equal(data + "/RunResource/config/", update.configSavePath);
            Assert.Contains(url + "common", update.localCfgFileStr);
            Assert.Equal("{\"global\":1}", update.localGlobalFileStr);
            Assert.Equal(new[] { "a", "b" }, update.langList);
            Assert.Equal("server-cfg", update.serverCfgFileStr);
            Assert.Equal("common-cfg", update.serverCommonFileStr);
            Assert.Equal("a.u", update.sdcardLocalVerXML.Tables["file"].Rows[0]["name"]);
        }

        [Fact]
        public void UpdateCheck_AFailedFetchOrBadFileLeavesOnlyItsValueNull_AndStillCallsBackOnce()
        {
            // For example, url/missing answers 404, the common URL is the number 1, no global file
            // is stored, and the lang list is cut off mid-array.
            string url = Serve();
            // A server address that is not a string counts as none; a malformed lang file loses only the list.
            Store(data + "/RunResource/pkg", UpdateMgr.localCfgFile, "{\"serverCfgUrl\":\"" + url + "missing\",\"serverCommonUrl\":1}",
                UpdateMgr.langFile, "[\"a\",");
            Env.Write(data + "/RunResource/config", UpdateMgr.verFileName, "<version><file name=\"a.u\" /></version>");

            // Even with these failures, there is still exactly one callback.
            Assert.Equal(1, Check());
            UpdateMgr update = UpdateMgr.instance;
            // The local config itself was read, so only the values that depend on the failed parts
            // are null.
            Assert.NotNull(update.localCfgFileStr);
            Assert.Null(update.serverCfgFileStr);
            Assert.Null(update.serverCommonFileStr);
            Assert.Null(update.localGlobalFileStr);
            Assert.Null(update.langList);
            // The failed fetch is logged with its URL and status code.
            Assert.True(At(url + "missing failed code=") >= 0);
            // The lang file's parse error names the file.
            Assert.True(At("file=" + UpdateMgr.langFile) >= 0);
            Assert.Equal("a.u", update.sdcardLocalVerXML.Tables["file"].Rows[0]["name"]);
        }

        // ---- the pkg location ----

        private class Host : MonoBehaviour
        {
        }

        [Fact]
        public void DevicePath_CopiesStreamingPkgPastItsPrefixOnce_ThenReusesIt()
        {
            // On Android the pkg is copied from streaming assets to RunResource/pkg.
            Application.platform = RuntimePlatform.Android;
            HttpUtils.mono = new GameObject("Host").AddComponent<Host>();
            PkgFileMgr.instance.SetRunResourcesPath(data);
            // The prefix is skipped by its UTF-8 byte count.
            string prefix = "sdk渠道";
            // The prefix is 5 characters but 9 UTF-8 bytes (3 ASCII + 2 × 3). The copy must skip 9
            // bytes to leave exactly "store bytes".
            File.WriteAllText(sa + "/" + prefix + "_pkg", prefix + "store bytes");
            int calls = 0;
            PkgFileMgr.instance.LoadPkgFile(() => calls++, prefix);
            Assert.True(Env.WaitFor(() => calls == 1, PlayerLoop.Step));
            string pkg = data + "/RunResource/pkg";
            Assert.Equal("store bytes", File.ReadAllText(pkg));
            Assert.Equal(pkg, GameFileSys.Instance.fullFileName);
            Assert.Equal(data + "/RunResource/", FileAccessMgr.runResourcePath);

            // Once a copy exists, the new file in streaming assets is ignored. This callback comes
            // without any frame being stepped, which is why calls is already 2.
            File.WriteAllText(sa + "/" + prefix + "_pkg", prefix + "a newer build");
            PkgFileMgr.instance.LoadPkgFile(() => calls++, prefix);
            Assert.Equal(2, calls);
            Assert.Equal("store bytes", File.ReadAllText(pkg));
        }

        [Fact]
        public void DevicePath_NoPkgToCopy_StillCallsBack()
        {
            HttpUtils.mono = new GameObject("Host").AddComponent<Host>();
            PkgFileMgr.instance.SetRunResourcesPath(data);
            int calls = 0;
            PkgFileMgr.instance.LoadPkgFile(() => calls++, null);
            Assert.True(Env.WaitFor(() => calls == 1, PlayerLoop.Step));
            Assert.False(File.Exists(data + "/RunResource/pkg"));
            Assert.True(At("[LoadToSaveAbsPathPKG] url=file://" + sa + "/pkg") >= 0);
        }

        /// <summary>
        /// Both layouts put RunResource in sa when there is no pkg beside StreamingAssets:
        /// bin/Game_Data/StreamingAssets for a Windows player, and x/Proj/Assets/StreamingAssets
        /// for the editor.
        /// </summary>
        [Theory]
        [InlineData(false, "/bin/Game_Data/StreamingAssets")]
        [InlineData(true, "/x/Proj/Assets/StreamingAssets")]
        public void WindowsPlayerAndEditor_PkgBesideStreamingAssets_ElseRunResourceAbove(bool editor, string streamingAssets)
        {
            Application.platform = editor ? RuntimePlatform.LinuxEditor : RuntimePlatform.WindowsPlayer;
            Application.isEditor = editor;
            AppConst.IsEditor = editor;
            Application.streamingAssetsPath = sa + streamingAssets;
            PkgFileMgr.instance.SetRunResourcesPath(data);
            int calls = 0;
            PkgFileMgr.instance.LoadPkgFile(() => calls++, null);
            Assert.Equal(sa + "/RunResource/pkg", GameFileSys.Instance.fullFileName);
            Assert.Equal(sa + "/RunResource/", FileAccessMgr.runResourcePath);

            // Once a pkg sits beside StreamingAssets it is used, and runResourcePath becomes the
            // StreamingAssets folder itself.
            Store(Application.streamingAssetsPath + "/pkg", "config/a.txt", "beside");
            PkgFileMgr.instance.LoadPkgFile(() => calls++, null);
            Assert.Equal(Application.streamingAssetsPath + "/", FileAccessMgr.runResourcePath);
            Assert.Equal("beside", PkgFileMgr.instance.GetTextFromFileSystem("config/a.txt"));
            // Both loads called back without any frame being stepped.
            Assert.Equal(2, calls);
        }

        /// <summary>
        /// With isReleaseMode "-1" in the editor, the pkg comes from the Assets folder above
        /// luaCodePath. For example, sa/Assets/Resources/lua gives sa/Assets/pkg. runResourcePath
        /// stays data/RunResource/ and isUseFileSystem is turned back on.
        /// </summary>
        [Fact]
        public void EditorPath_ReleaseModeMinus1_TakesTheDevelopmentPkgUnderAssets()
        {
            Application.isEditor = true;
            AppConst.IsEditor = true;
            AppConst.isReleaseMode = "-1";
            AppConst.luaCodePath = sa + "/Assets/Resources/lua";
            FileAccessMgr.isUseFileSystem = false;
            PkgFileMgr.instance.SetRunResourcesPath(data);
            int calls = 0;
            PkgFileMgr.instance.LoadPkgFile(() => calls++, null);
            Assert.Equal(sa + "/Assets/pkg", GameFileSys.Instance.fullFileName);
            Assert.Equal(data + "/RunResource/", FileAccessMgr.runResourcePath);
            Assert.True(FileAccessMgr.isUseFileSystem);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void GetFromFileSystem_PresentAndMissing_EditorClosesTheStoreAfterEachRead()
        {
            PkgFileMgr.instance.SetRunResourcesPath(data);
            PkgFileMgr.instance.SetDefaultPath();
            // The bytes 1 and 2 are stored as text and read back as the two-byte array {1, 2}.
            Store(data + "/RunResource/pkg", "config/a.txt", "text", "data/b.bin", "\u0001\u0002");
            PkgFileMgr files = PkgFileMgr.instance;

            Assert.Equal("text", files.GetTextFromFileSystem("config/a.txt"));
            Assert.False(GameFileSys.Instance.IsClosed);
            Assert.Equal(new byte[] { 1, 2 }, files.GetBytesFromFileSystem("data/b.bin"));
            // A missing name gives null and a "Not Found" line naming the file, and the store
            // stays open.
            Assert.Null(files.GetTextFromFileSystem("config/none.txt"));
            Assert.Null(files.GetBytesFromFileSystem("data/none.bin"));
            Assert.True(At("[GetTextFromFileSystem] File=config/none.txt Not Found") >= 0);
            Assert.True(At("[GetBytesFromFileSystem] File=data/none.bin Not Found") >= 0);
            Assert.False(GameFileSys.Instance.IsClosed);

            // In the editor the store is closed after every read, whether the file was found or
            // not.
            AppConst.IsEditor = true;
            Assert.Equal("text", files.GetTextFromFileSystem("config/a.txt"));
            Assert.True(GameFileSys.Instance.IsClosed);
            Assert.Equal(new byte[] { 1, 2 }, files.GetBytesFromFileSystem("data/b.bin"));
            Assert.True(GameFileSys.Instance.IsClosed);
            Assert.Null(files.GetTextFromFileSystem("config/none.txt"));
            Assert.True(GameFileSys.Instance.IsClosed);
        }
    }
}
