/*
 * Sends log messages to a remote URL through a coroutine and runs a single timeout watchdog.
 * RegisterCheckTimeout stores a type, callback and start tick and hooks OnTimeout into late
 * update; OnTimeout fires once the elapsed ticks reach timeout, uploads and logs a message,
 * unhooks itself, then calls the callback with the type and elapsed milliseconds. Only one check
 * can be pending, since registering clears the previous one.
 */
using System.Collections;
using System;
namespace GameClient.Base
{
    class UpLoadLog
    {
        private int curType;
        private int beginTime;
        private Action<int, int> callback;

        public static UpLoadLog instance = new UpLoadLog();

        //check timeout (ms)
        internal int timeout = 15000;
        //upload url
        private string uploadUrl = "http://logs.example/api/client_info.php?type={0}&msg={1}&date={2}";

        public void Upload(int type, string msg)
        {
            int tick = Environment.TickCount;
            // The URL's date field carries Environment.TickCount, milliseconds since system start,
            // and msg is inserted as given.
            string sUrl = string.Format(this.uploadUrl, type, msg, tick);
			// The request runs as a coroutine on Driver.instance; its response is never read.
			Driver.instance.StartCoroutine(this.SendLog(sUrl));
        }

        IEnumerator SendLog(string url)
        {
            UnityEngine.WWW info = new UnityEngine.WWW(url);
            yield return info;
        }


        public void RegisterCheckTimeout(int type, Action<int, int> callback)
        {
            // Clears any earlier check first, so a new registration replaces it and OnTimeout is
            // not hooked twice.
            this.RemoveCheckTimeout();
            this.curType = type;
            this.callback = callback;

            this.beginTime = Environment.TickCount;
            GameLoader.DelegateMgr.instance.RegisterLateUpdate(this.OnTimeout);
        }

        public void RemoveCheckTimeout()
        {
            this.curType = 0;
            this.callback = null;

            GameLoader.DelegateMgr.instance.RemoveLateUpdate(this.OnTimeout);
        }

        void OnTimeout()
        {
            try
            {
                int tick = Environment.TickCount;
                // E.g. beginTime 1000 and tick 16000 give 15000, which equals the default timeout
                // and fires.
                if (tick - this.beginTime >= this.timeout)
                {
                    int type = this.curType;
                    string desc = this.GetTypeDesc(type);
                    int elapsed = tick - this.beginTime;
                    instance.Upload(type, string.Format("{0} timeout{1}ms", desc, elapsed));

                    GameLoader.GameLog.instance.Info(string.Format("[UpLoadLog-OnTimeout()] {0} type={1},timeout={2}ms", desc, type, elapsed));

                    Action<int, int> cb = this.callback;
                    // Unhooked before the callback runs, so the callback can register a new check
                    // without having it removed right after.
                    this.RemoveCheckTimeout();

                    if (cb != null)
                    {
                        cb(type, elapsed);
                    }
                }
            }
            catch (Exception ex)
            {
                GameLoader.GameLog.instance.Error("[UpLoadLog-OnTimeout()] message=" + ex.Message + ",reason=" + ex.StackTrace);
            }
        }

        public string GetTypeDesc(int type)
        {
            if (type == (int)UpLoadLogType.pkg)
            {
                return "loadPkg";
            }
            else if (type == (int)UpLoadLogType.cfg)
            {
                return "loadCfg";
            }
            else if (type == (int)UpLoadLogType.initSDK)
            {
                return "initSDK";
            }

            // Unknown types give an empty description.
            return string.Empty;
        }
    }
}
