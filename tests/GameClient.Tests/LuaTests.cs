/*
 * Tests of the Lua side of the client: EditorClient starts the client the way the editor does, in
 * a temp folder holding two small entry scripts, and Stop undoes what the start changed. Each test
 * first runs a Lua chunk through Run. That chunk either checks bindings itself with assert, or
 * defines globals that the C# side then calls through LuaManager.CallFunction and checks. Start
 * must come before Run and any CallFunction, because LuaManager.instance only exists once the
 * Driver has set up. Each test calls Stop in a finally block, so the next test starts from reset
 * statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameLoader;
using GameLoader.Event;
using GameLoader.FileSystem;
using GameLoader.FileSystem.Utils;
using GameLoader.Tests;
using InspectorSetting;
using LuaFramework;
using LuaInterface;
using UnityEngine;
using Xunit;

namespace GameClient.Tests
{
    /// <summary>
    /// The client started as the Player starts it in the editor (Driver → LuaManager.Setup →
    /// AniSystem/AniSystemDriver), in a temp folder holding the two editor entry scripts; Stop
    /// puts back the engine paths, the log and the statics the start changes.
    /// </summary>
    static class EditorClient
    {
        /// <summary>
        /// Set by each Start. Run writes scripts here, and tests add files beside them, such as a
        /// broken script or the debugger module.
        /// </summary>
        public static string LuaDir;
        /// <summary>
        /// The log from before Start. Stop closes the client's log and puts this one back.
        /// </summary>
        private static GameLog envLog;
        /// <summary>
        /// Saved by Start and put back by Stop, because the chunks in the tests change
        /// FileAccessMgr.runResourcePath.
        /// </summary>
        private static string envRunResourcePath;

        /// <summary>
        /// The folders, paths and flags are all set before the Driver is added, since adding it
        /// starts the client. It returns the static Driver.instance, which Stop sets back to null.
        /// </summary>
        public static Driver Start()
        {
            // A new folder per start keeps one test's scripts from being loaded by the next.
            string dir = Env.NewDir();
            LuaDir = dir + "/Assets/Lua";
            // The driver script requires GameClient/Game, so loading it also loads Game.lua.
            // SetupEditor only stores the GameObject it is given.
            Env.Write(LuaDir, "AniSystem/AniSystemDriver.lua", "require 'GameClient/Game'\nAniSystemDriver = {}\nfunction AniSystemDriver.SetupEditor(go) AniSystemDriver.go = go end");
            // TimerFrame.frames counts the Update calls; LateUpdate is an empty function.
            Env.Write(LuaDir, "GameClient/Game.lua", "Game = {}\nTimerFrame = { frames = 0 }\nfunction TimerFrame.Update() TimerFrame.frames = TimerFrame.frames + 1 end\nfunction TimerFrame.LateUpdate() end");
            envLog = GameLog.instance;
            envRunResourcePath = FileAccessMgr.runResourcePath;
            // With dataPath at dir/Assets, the Lua folder is dataPath + "/Lua". The first test
            // checks that AppConst.luaDir ends in /Assets/Lua.
            Application.dataPath = dir + "/Assets";
            Application.persistentDataPath = dir;
            // The editor finds its pkg four folders above the streaming assets: here, in dir.
            Application.streamingAssetsPath = dir + "/a/b/Assets/StreamingAssets";
            // Both flags are set together; Stop sets both back to false.
            Application.isEditor = AppConst.IsEditor = true;
            // This comes last: the Driver starts as soon as it is added, so the paths and scripts
            // above must already be in place.
            new GameObject("Driver").AddComponent<Driver>();
            return Driver.instance;
        }

        /// <summary>Runs a Lua chunk written to name.lua in the Lua folder, through LuaManager.DoFile.</summary>
        public static object[] Run(string name, string lua)
        {
            // The same name overwrites the earlier file, and DoFile takes the name without ".lua".
            Env.Write(LuaDir, name + ".lua", lua);
            return LuaManager.instance.DoFile(name);
        }

        /// <summary>
        /// Only the log and runResourcePath are put back to their saved values. The engine paths
        /// are reset to fixed Env.Root defaults instead.
        /// </summary>
        public static void Stop()
        {
            // Cleared first, so no later frame steps components of the stopped client.
            PlayerLoop.Clear();
            GameLog.instance.isCloseReport = true;
            GameLog.instance.close();
            GameLog.instance = envLog;
            Application.dataPath = Env.Root + "/Assets";
            Application.persistentDataPath = Env.Root;
            Application.streamingAssetsPath = Env.Root + "/Assets/StreamingAssets";
            Application.isEditor = AppConst.IsEditor = false;
            FileAccessMgr.runResourcePath = envRunResourcePath;
            // A new dispatcher drops every listener that Lua added.
            CSEventDispatcher.instance = new CSEventDispatcher();
            // The first test turns the socket modules on; this turns them off for the next start.
            LuaConst.openLuaSocket = false;
            Driver.instance = null;
        }
    }

    /// <summary>Lua VM, bindings, LuaBehaviour, inspector rows from Lua.</summary>
    public class LuaTests
    {
        /// <summary>
        /// One chunk checks many bindings with assert, then defines Probe functions that the C#
        /// side calls afterwards.
        /// </summary>
        [Fact]
        public void LuaManager_RunsEveryBoundClassFromLua()
        {
            // Set before Start, which creates the VM; the chunk then requires socket.core and
            // mime.core.
            LuaConst.openLuaSocket = true;
            EditorClient.Start();
            // The project's compressor packs a.txt containing "A" into files.zip. The chunk
            // unpacks it into outDir and reads it back.
            string src = Env.NewDir();
            string zip = Env.NewDir() + "/files.zip";
            string outDir = Env.NewDir();
            Env.Write(src, "a.txt", "A");
            PkgFileUtils.CompressDir(src, zip);
            // The PC touch strategy reads these values: with button 1 held at (5, 6), the chunk
            // expects touchX 5, touchY 6, phase 0 and fingerId -1.
            Input.mouseButtonsHeld.Add(1);
            Input.mousePosition = new Vector3(5, 6, 0);
            // The finally block undoes the statics this chunk writes: isUseFileSystem,
            // isReleaseMode and the held mouse button.
            try
            {
                // A failing assert ends the chunk with a LuaException naming its line.
                EditorClient.Run("bound", "local zip, out = '" + zip + "', '" + outDir + "'" + @"
                    local pack = GameLoader.NetPack.New()
                    pack:WriteInt(258) pack:WriteString('hé') pack:WriteBoolean(true)
                    local back = GameLoader.NetPack.New()
                    back:LoadBytes(pack:GetSendBytes())
                    assert(back:ReadInt() == 258 and back:ReadString() == 'hé' and back:ReadBoolean() == true)
                    assert(pack:HexString():sub(1, 8) == '00000102', pack:HexString())

                    local d, got = GameLoader.Event.CSEventDispatcher.instance, {}
                    local function f(s) got[#got + 1] = s end
                    -- One Lua function is one delegate: added once (the second add is warned), then removed.
                    d:AddEventListener('Ev', f)
                    d:AddEventListener('Ev', f)
                    d:TriggerEvent('Ev', 'a')
                    d:RemoveEventListener('Ev', f)
                    d:TriggerEvent('Ev', 'b')
                    assert(table.concat(got, ',') == 'a', table.concat(got, ','))

                    local F, calls, total = GameLoader.FileSystem.FileAccessMgr, 0, 0
                    F.isUseFileSystem = false
                    F.runResourcePath = out .. '/'
                    F.DecompressFile(zip, function(done, all) calls, total = calls + 1, all end)
                    assert(calls == 1 and total > 0 and F.LoadText('a.txt') == 'A' and F.IsFileExist('a.txt'))
                    local names = F.GetFileNamesByDir('')
                    assert(names.Length == 1 and names[0] == out .. '/a.txt', tostring(names[0]))

                    local A = LuaFramework.AppConst
                    assert(A.AppName == 'GameClient' and A.ExtName == '.u' and A.IsEditor == true and A.luaDir:find('/Assets/Lua$'))
                    A.isReleaseMode = '-1'
                    -- A read-only static raises and keeps its value.
                    assert(not pcall(function() A.luaDir = 'x' end) and A.luaDir:find('/Assets/Lua$'))

                    local cjson, safe = require 'cjson', require 'cjson.safe'
                    assert(cjson.encode({ 1, 'x' }) == '[1,""x""]' and cjson.decode('{""a"":[true]}').a[1] == true)
                    assert(safe.decode('{bad') == nil and not pcall(cjson.decode, '{bad'))
                    assert(require('socket.core').gettime() > 0 and require('mime.core') ~= nil)

                    assert(tostring(LuaHelper.GetType('LuaFramework.AppConst')) == 'LuaFramework.AppConst')
                    assert(LuaHelper.GetType('No.Such') == nil)
                    local ok, err = pcall(LuaHelper.GetType, {})
                    assert(not ok and err:find('bad argument #1 (string expected, got table)', 1, true), err)
                    ok, err = pcall(GameLoader.NetPack.New, 1)
                    assert(not ok and err:find('invalid arguments to ctor method: GameLoader.NetPack.New', 1, true), err)

                    local s = GameClient.Base.TouchSystem.PCTouchStrategy.New()
                    s:UpdateTouch(0)
                    assert(s.touchX == 5 and s.touchY == 6 and s.touchPhase == 0 and s.touchFingerId == -1 and not s:IsTouchingUp())
                    s.touchFingerId = 4
                    assert(s.touchFingerId == 4)

                    local Dir = UnityEngine.UI.Slider.Direction
                    assert(Dir.IntToEnum(2) == Dir.BottomToTop and Dir.IntToEnum(3) ~= Dir.BottomToTop)
                    assert(tostring(Dir.TopToBottom) == 'TopToBottom' and UnityEngine.UI.Slider.SliderEvent.New() ~= nil)
                    assert(LuaFramework.LuaManager.instance ~= nil)

                    Probe = { got = got }
                    function Probe.Add(a, b) return a + b end
                    function Probe.Fail() error('probe-fail-1') end
                    function Probe.Junk() local t = {} for i = 1, 100000 do t[i] = {} end return collectgarbage('count') end
                    function Probe.Count() return collectgarbage('count') end
                    function Probe.Refs() local n = 0 for _ in pairs(debug.getregistry()) do n = n + 1 end return n end
                    function Probe.Objects(e1, e2, ctor)
                        local f = function() end
                        local _, _ = e1 + f, e2 - f
                        local p = ctor:Call()
                        ctor:Destroy()
                        return p, pcall(ctor.Call, ctor)
                    end
                    function Probe.DebugIp() return DebugServerIp, require('mobdebug') end
                ");
                // This is the warning logged when the chunk adds the same function f to 'Ev' a
                // second time.
                Assert.True(Env.Logged("重复注册事件 eventName:Ev!"));
                // The chunk set this to false from Lua; the finally block sets it back to true.
                Assert.False(FileAccessMgr.isUseFileSystem);
                // The string '-1' written from Lua is stored in the C# static.
                Assert.Equal("-1", AppConst.isReleaseMode);

                LuaManager mgr = LuaManager.instance;
                // Lua numbers come back as double, so 2 + 3 returns 5.0.
                Assert.Equal(new object[] { 5.0 }, mgr.CallFunction("Probe.Add", 2, 3));
                // Calling a function by name again reuses its registry reference.
                object refs = mgr.CallFunction("Probe.Refs")[0];
                // If each call by name took a new registry reference, the count would grow by 100.
                for (int i = 0; i < 100; i++)
                {
                    mgr.CallFunction("Probe.Add", 2, 3);
                }
                Assert.Equal(refs, mgr.CallFunction("Probe.Refs")[0]);
                // Calling a function that does not exist returns null rather than throwing.
                Assert.Null(mgr.CallFunction("Probe.Nope"));
                // A Lua error() comes out as a LuaException whose message holds the error text.
                LuaException e = Assert.Throws<LuaException>(() => mgr.CallFunction("Probe.Fail"));
                Assert.Contains("probe-fail-1", e.Message);
                // Both a missing file and a chunk that fails to parse throw LuaException.
                Assert.Throws<LuaException>(() => mgr.DoFile("No/Such"));
                Env.Write(EditorClient.LuaDir, "bad.lua", "x = = 1");
                Assert.Throws<LuaException>(() => mgr.DoFile("bad"));

                // Junk fills a local table with 100000 tables and returns the heap size in KB
                // while they are still held. After LuaGC the heap must be under half that size.
                double full = (double)mgr.CallFunction("Probe.Junk")[0];
                mgr.LuaGC();
                Assert.True((double)mgr.CallFunction("Probe.Count")[0] < full / 2);

                // Lua's `e1 + f` and `e2 - f` on these EventObjects record Add and Sub, and the
                // added one keeps the function.
                EventObject added = new EventObject();
                EventObject removed = new EventObject();
                // The LuaConstructor wraps NetPack's parameterless constructor. Objects calls it
                // once, destroys it, then calls it again under pcall, so r[1] is pcall's false.
                object[] r = mgr.CallFunction("Probe.Objects", added, removed, new LuaConstructor(typeof(NetPack).GetConstructor(Type.EmptyTypes)));
                Assert.Equal(EventOp.Add, added.op);
                Assert.Equal(EventOp.Sub, removed.op);
                Assert.NotNull(added.func);
                Assert.IsType<NetPack>(r[0]);
                Assert.Equal(false, r[1]);

                // With no mobdebug.lua under LuaDir/zbsDir, this only logs that the debugger is
                // not installed.
                mgr.OpenZbsDebugger("127.0.0.1");
                Assert.True(Env.Logged("ZeroBraneStudio not install"));
                // A stub mobdebug module returning a table. After the second open, DebugServerIp
                // holds the address and the module can be required.
                Env.Write(EditorClient.LuaDir + "/" + LuaConst.zbsDir, "mobdebug.lua", "return { name = 'mobdebug' }");
                mgr.OpenZbsDebugger("127.0.0.1");
                r = mgr.CallFunction("Probe.DebugIp");
                Assert.Equal("127.0.0.1", r[0]);
                Assert.IsType<LuaTable>(r[1]);
            }
            finally
            {
                // These restore the values that the chunk and the setup above changed, before Stop
                // resets the rest.
                Input.mouseButtonsHeld.Clear();
                FileAccessMgr.isUseFileSystem = true;
                AppConst.isReleaseMode = "0";
                EditorClient.Stop();
            }
        }

        /// <summary>
        /// The chunk's table T records every lifecycle call by name; __init__ records whether comp
        /// was nil. Each method asserts it was called with T as self.
        /// </summary>
        [Fact]
        public void LuaBehaviour_ForwardsLifecycleToItsTable_AndInspectorAsksTheTable()
        {
            EditorClient.Start();
            try
            {
                // Once SetFail has set Fail, T's Update raises 'update-fail-1'. Insp adds two
                // rows, hp=hp1 and mp=mp1, to whatever list the inspector passes it.
                EditorClient.Run("behave", @"
                    Calls, T = {}, {}
                    function T:__init__(comp) Calls[#Calls + 1] = '__init__:' .. tostring(comp == nil) end
                    for _, n in ipairs({ 'Awake', 'Start', 'FixedUpdate', 'Update', 'LateUpdate', 'OnEnable', 'OnDisable', '__destroy__' }) do
                        T[n] = function(self)
                            assert(self == T)
                            Calls[#Calls + 1] = n
                            if n == 'Update' and Fail then error('update-fail-1') end
                        end
                    end
                    Insp = {}
                    function Insp:UpdateInspectingDataList(list)
                        assert(self == Insp)
                        for _, n in ipairs({ 'hp', 'mp' }) do
                            local row = InspectorSetting.InspectingData.New()
                            row.name, row.value = n, n .. '1'
                            list:Add(row)
                        end
                    end
                    local U = GameClient.Base.InspectorSetting.InspectingUtil
                    function Inspect(go) U.Inspect(Insp, go) end
                    function Clear(go) U.ClearInspectors(go) end
                    function Probe(go) LuaFramework.LuaBehaviour.Create(go, T) end
                    function Result() return table.concat(Calls, ' ') end
                    function SetFail() Fail = true end
                ");
                LuaManager mgr = LuaManager.instance;
                GameObject go = new GameObject("behaving");
                // Probe creates a LuaBehaviour on go that is bound to T.
                mgr.CallFunction("Probe", go);
                // By the end of this frame the record reads __init__:false Awake OnEnable Start
                // FixedUpdate Update LateUpdate.
                PlayerLoop.Step();
                // Deactivating and then reactivating adds OnDisable and then OnEnable.
                go.SetActive(false);
                go.SetActive(true);
                mgr.CallFunction("SetFail");
                // In this frame Update raises. The error is logged, and LateUpdate still runs
                // after it, as the expected record shows.
                PlayerLoop.Step();
                Assert.True(Env.Logged("update-fail-1"));
                // Destroying the object adds OnDisable and then __destroy__.
                UnityEngine.Object.Destroy(go);
                Assert.Equal("__init__:false Awake OnEnable Start FixedUpdate Update LateUpdate OnDisable OnEnable FixedUpdate Update LateUpdate OnDisable __destroy__", mgr.CallFunction("Result")[0]);
                // On an inactive object nothing but __init__ runs until it is activated.
                GameObject off = new GameObject("off");
                off.SetActive(false);
                mgr.CallFunction("Probe", off);
                // Only __init__ has run on the inactive object; Awake and OnEnable wait until it
                // is activated.
                Assert.EndsWith("__destroy__ __init__:false", (string)mgr.CallFunction("Result")[0]);
                off.SetActive(true);
                Assert.EndsWith("__init__:false Awake OnEnable", (string)mgr.CallFunction("Result")[0]);

                // Lua hands a table to the inspector, whose rows are what the table's
                // UpdateInspectingDataList(self, list) adds.
                GameObject inspected = new GameObject("inspected");
                // Inspect adds a BeInspectedBehaviour to the object, and its rows come from
                // Insp:UpdateInspectingDataList.
                mgr.CallFunction("Inspect", inspected);
                List<InspectingData> rows = inspected.GetComponent<BeInspectedBehaviour>().GetInspectingData();
                Assert.Equal(new[] { "hp=hp1", "mp=mp1" }, rows.ConvertAll(r => r.name + "=" + r.value));
                // ClearInspectors removes the component again.
                mgr.CallFunction("Clear", inspected);
                Assert.Null(inspected.GetComponent<BeInspectedBehaviour>());
                // Outside the editor, Inspect adds no component at all.
                Application.isEditor = false;
                mgr.CallFunction("Inspect", inspected);
                Assert.Null(inspected.GetComponent<BeInspectedBehaviour>());
            }
            finally
            {
                EditorClient.Stop();
            }
        }
    }
}
