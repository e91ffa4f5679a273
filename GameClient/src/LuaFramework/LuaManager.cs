/*
 * Owns the Lua virtual machine and drives game startup. Awake creates the loader and the Lua
 * state, then binds the C# wrappers and coroutine support. Setup must be called afterwards: it
 * prepares package files, sets search paths, starts the VM and attaches a LuaLooper. In the editor
 * startup continues straight to OnSystemConfigOK. On a device it first runs the SystemConfig
 * script and waits for the "Event_SystemConfig_OK" event. OnSystemConfigOK opens cjson and any
 * optional socket or debugger libraries, then loads the game's entry script and calls its setup
 * function.
 */
using System;
using System.IO;
using UnityEngine;
using LuaInterface;
using GameClient.Base;
using GameLoader;
using GameLoader.Event;
using GameLoader.FileSystem;

namespace LuaFramework {
    public class LuaManager : MonoBehaviour {
        /// <summary>
        /// Reset before each timed step; the logged cost is the TickCount difference in
        /// milliseconds.
        /// </summary>
        int beginTime;
        /// <summary>
        /// Assigned in Awake, so the most recently awoken LuaManager is the one reachable here.
        /// </summary>
        public static LuaManager instance = null;

        LuaLoader loader;
        LuaState lua;
        LuaLooper looper = null;
        // Use this for initialization
        void Awake() {
            beginTime = Environment.TickCount;
            instance = this;
            // Created before the LuaState, so the loader is already the shared file-utils instance
            // when the state is built.
            loader = new LuaLoader();
            lua = new LuaState();
            // Clears the Lua stack before bindings are registered.
            lua.LuaSetTop(0);
            LuaBinder.Bind(lua);
            LuaCoroutine.Register(lua, this);
            GameLog.instance.Info(string.Format("[LuaManager.Awake] cost={0}ms", (Environment.TickCount - beginTime)));
        }

        /// <summary>
        /// The Lua state is disposed last, after the loader and the looper that use it.
        /// </summary>
        void OnDestroy() {
            if (loader != null) loader.Dispose();
            if (looper != null)
                looper.Destroy();
            if (lua != null) lua.Dispose();
            GameLog.instance.Info("has destory LuaManager");
        }

        /// <summary>
        /// 初始化加载第三方库
        /// </summary>
        public void Setup() {
            beginTime = Environment.TickCount;
            PkgFileMgr.instance.Setup();
            InitLuaPath();
            StartLuaVM();
        }

        /// <summary>
        /// 关闭资源包
        /// </summary>
        public void UnloadBundle(string filePath) {
            if (loader != null)
                loader.Unload(loader.GetBundleName(filePath));
        }

        /// <summary>
        /// 显式地添加一个AssetBundle
        /// </summary>
        /// <param name="bundle">AssetBundle</param>
        public void AddBundle(AssetBundle bundle, string filePath) {
            if (loader != null)
                loader.AddBundle(bundle, filePath);
        }

        /// <summary>
        /// 加载Lua文件
        /// </summary>
        public object[] DoFile(string filename) {
            return lua.DoFile(filename);
        }

        /// <summary>
        /// 调用Lua方法
        /// </summary>
        /// <param name="funcName">方法名</param>
        public object[] CallFunction(string funcName, params object[] args) {
            // Returns null both when the state is gone and when no function by that name is found.
            if (lua == null) return null;
            LuaFunction func = lua.GetFunction(funcName, true);
            if (func != null)
                return func.Call(args);
            return null;
        }

        /// <summary>
        /// 执行Lua垃圾回收
        /// </summary>
        public void LuaGC() {
            // LUA_GCCOLLECT runs a full collection cycle.
            if (lua != null)
                lua.LuaGC(LuaGCOptions.LUA_GCCOLLECT);
        }

        //注册循环
        void StartLooper() {
            // The looper sits on the same GameObject and pumps the given state each frame.
            looper = gameObject.AddComponent<LuaLooper>();
            looper.luaState = lua;
        }

		/// <summary>
		/// 初始化cjson
		/// </summary>
		void OpenCJson() {
			// Pushes the registry's _LOADED table; each opener leaves its module table on top, and
			// LuaSetField(-2, ...) stores it there, so require("cjson") and require("cjson.safe")
			// return these modules.
			lua.LuaGetField(LuaIndexes.LUA_REGISTRYINDEX, "_LOADED");
			lua.OpenLibs(LuaDLL.luaopen_cjson);
			lua.LuaSetField(-2, "cjson");

			lua.OpenLibs(LuaDLL.luaopen_cjson_safe);
            lua.LuaSetField(-2, "cjson.safe");
		}

        void OpenLibs()
        {
            OpenCJson();

            // The ZeroBrane debugger needs LuaSocket, so sockets are opened first.
            if (LuaConst.openZbsDebugger)
            {
                OpenLuaSocket();
                OpenZbsDebugger("localhost");
            }

            if (AppConst.DebugMode && LuaConst.openLuaSocket)
            {
                OpenLuaSocket();
            }
        }

        public void OpenZbsDebugger(string ip = "localhost")
        {
            // The debugger directory lies under the Lua source folder; if it is absent, a warning
            // is logged and nothing else happens.
            string zbsDir = AppConst.luaDir + "/" + LuaConst.zbsDir;
            if (!Directory.Exists(zbsDir))
            {
                Util.LogWarin("ZeroBraneStudio not install or LuaConst.zbsDir not right");
                return;
            }

            if (!LuaConst.openLuaSocket)
            {
                OpenLuaSocket();
            }

            if (!string.IsNullOrEmpty(zbsDir))
                lua.AddSearchPath(zbsDir);

            // Defines the Lua global DebugServerIp, e.g. ip "localhost" runs DebugServerIp =
            // 'localhost'.
            lua.LuaDoString(string.Format("DebugServerIp = '{0}'", ip), "LuaStatePtr.cs");
        }

        protected void OpenLuaSocket() {
            // Registers the native openers as preload entries, so require("socket.core") or
            // require("mime.core") calls them on first use.
            LuaConst.openLuaSocket = true;
            lua.BeginPreLoad();
            lua.RegFunction("socket.core", LuaOpen_Socket_Core);
            lua.RegFunction("mime.core", LuaOpen_Mime_Core);
            lua.EndPreLoad();
        }

        /// <summary>
        /// Native code calls these statics back, so they carry MonoPInvokeCallback for
        /// ahead-of-time compiled platforms.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int LuaOpen_Socket_Core(IntPtr L) {
            return LuaDLL.luaopen_socket_core(L);
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int LuaOpen_Mime_Core(IntPtr L) {
            return LuaDLL.luaopen_mime_core(L);
        }

        /// <summary>
        /// 初始化Lua代码加载路径
        /// </summary>
        void InitLuaPath() {
            // In debug mode Lua is read from the source folders, both the project's Lua directory
            // and ToLua's Lua folder; otherwise from "lua" under Util.DataPath.
            if (AppConst.DebugMode)
            {
                var frameworkRoot = AppConst.FrameworkRoot;
                Debug.Log("---- AppConst.luaDir=" + AppConst.luaDir);
                lua.AddSearchPath(AppConst.luaDir);
                lua.AddSearchPath(frameworkRoot + "/ToLua/Lua");
            } else
            {
                lua.AddSearchPath(Util.DataPath + "lua");
            }
        }

        /// <summary>
        /// 启动LuaVM
        /// </summary>
        void StartLuaVM() {
            beginTime = Environment.TickCount;
            // The looper is attached right after the VM starts, so per-frame Lua updates begin at
            // once.
            lua.Start();    //启动LUAVM
            StartLooper();
            GameLog.instance.Info(string.Format("[OnSetupFinished] Lua.Start() cost={0}ms", (Environment.TickCount - beginTime)));
            // The editor skips the version and config check and goes directly to game startup.
            if (AppConst.IsEditor)
            {
                OnSystemConfigOK(null);
            } else
            {
                // The listener is registered before CheckVersion so a completion event raised
                // during the check is not missed.
                CSEventDispatcher.instance.AddEventListener("Event_SystemConfig_OK", new Action<string>(OnSystemConfigOK));
                CheckVersion();
            }
        }

        private void CheckVersion()
        {
            GameLog.instance.Info("CheckVersion SystemConfig Start");
            DoFile("GameLoader/SystemConfig");
            // These values are passed by position, so their order must match the parameters of
            // SystemConfig.Setup in Lua.
            Util.CallMethod2("SystemConfig.Setup", new object[] {
                            gameObject,
                            ConfirmBox.instance.prefab,
                            ProgressBar.instance.prefab,
                            UpdateMgr.instance.configSavePath,
                            UpdateMgr.instance.localCfgFileStr,
                            UpdateMgr.instance.serverCfgFileStr,
                            UpdateMgr.instance.serverCommonFileStr,
                            UpdateMgr.instance.sdcardLocalVerXML.GetXml(),
                            UpdateMgr.instance.langList,
                            0, UpdateMgr.instance.isIosCheckState,
                            UpdateMgr.instance.localGlobalFileStr
                            });
        }

        void OnSystemConfigOK(string result)
        {
            // The result is only logged; on the editor path it is null.
            GameLog.instance.Info("OnSystemConfigOK result=" + result);
            OpenLibs();
            if (AppConst.IsEditor)
            {
                DoFile("AniSystem/AniSystemDriver");
                Driver.instance.initGame = true;
                Util.CallMethod2("AniSystemDriver.SetupEditor", new object[] { gameObject });
            } else
            {
                GameLog.instance.Info("OnSystemConfigOK GameClient/Game Start");
                // Logs go to console and file when running inside the Unity editor, and to console
                // only on a device.
                GameLog.instance.outputWay = Application.isEditor ? LogOutputWay.CONSLE | LogOutputWay.FILE : LogOutputWay.CONSLE;
                DoFile("GameClient/Game");
                Driver.instance.initGame = true;
                // initGame is set before the Lua Setup call, and the default font goes in
                // alongside the GameObject.
                Util.CallMethod2("Game.Setup", new object[] { gameObject, FontRebuildTracker.DefaultFont });
            }
        }
    }
}
