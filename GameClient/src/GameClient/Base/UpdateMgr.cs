using System;
using System.Data;
using System.IO;
using LitJson;
using GameLoader;
using GameLoader.Download;
using GameLoader.FileSystem;
using GameClient.PlatformSdk;
using LuaFramework;

namespace GameClient.Base
{
    /// <summary>
    /// The loader's update check, run before Lua starts: SDK init, then the pkg file, then the
    /// configs, each watched by an UpLoadLog timeout. What it reads is handed to the Lua
    /// SystemConfig.Setup.
    /// </summary>
    class UpdateMgr
    {
        /// <summary>
        /// Files read from the pkg store. The local config is a JSON object whose serverCfgUrlKey
        /// and serverCommonUrlKey give the two server addresses; the lang file is a JSON array of
        /// the loader's strings.
        /// </summary>
        internal const string localCfgFile = "config/local_cfg.json";
        internal const string globalCfgFile = "config/global_cfg.json";
        internal const string langFile = "config/lang.json";
        internal const string serverCfgUrlKey = "serverCfgUrl";
        internal const string serverCommonUrlKey = "serverCommonUrl";
        /// <summary>
        /// configSavePath is this folder under the run-resource path; the version file is kept in it.
        /// </summary>
        internal const string configDir = "config/";
        internal const string verFileName = "version.xml";

        public static UpdateMgr instance = new UpdateMgr();

        internal bool isUsePlatformSdk;
        internal bool isIosCheckState = false;
        internal string configSavePath;
        internal string localCfgFileStr;
        internal string localGlobalFileStr;
        internal string serverCfgFileStr;
        internal string serverCommonFileStr;
        //PlatformSdkMgr reads entries 1, 12, 17 and 18
        internal string[] langList;
        internal DataSet sdcardLocalVerXML;

        private Action callback;

        public void Check(Action callback)
        {
            this.callback = callback;
            ProgressBar.instance = new ProgressBar();
            ConfirmBox.instance = new ConfirmBox();
            ProgressBar.instance.LoadProgressBarBg();
            // Off a device InitSDK answers false at once.
            UpLoadLog.instance.RegisterCheckTimeout((int)UpLoadLogType.initSDK, null);
            PlatformSdkMgr.instance.InitSDK(OnInitSDK);
        }

        private void OnInitSDK(bool isSuccess)
        {
            UpLoadLog.instance.RemoveCheckTimeout();
            isUsePlatformSdk = isSuccess;
            UpLoadLog.instance.RegisterCheckTimeout((int)UpLoadLogType.pkg, null);
            PkgFileMgr.instance.LoadPkgFile(OnLoadPkgFile, PlatformSdkMgr.instance.GetSDKID());
        }

        private void OnLoadPkgFile()
        {
            UpLoadLog.instance.RemoveCheckTimeout();
            UpLoadLog.instance.RegisterCheckTimeout((int)UpLoadLogType.cfg, null);
            string serverCfgUrl = null;
            string serverCommonUrl = null;
            configSavePath = FileAccessMgr.runResourcePath + configDir;
            localGlobalFileStr = Read(globalCfgFile, () => PkgFileMgr.instance.GetTextFromFileSystem(globalCfgFile));
            langList = Read(langFile, () =>
            {
                string langStr = PkgFileMgr.instance.GetTextFromFileSystem(langFile);
                return string.IsNullOrEmpty(langStr) ? null : JsonMapper.ToObject<string[]>(langStr);
            });
            localCfgFileStr = Read(localCfgFile, () =>
            {
                string localCfgStr = PkgFileMgr.instance.GetTextFromFileSystem(localCfgFile);
                if (!string.IsNullOrEmpty(localCfgStr))
                {
                    JsonData localCfg = JsonMapper.ToObject(localCfgStr);
                    serverCfgUrl = GetString(localCfg, serverCfgUrlKey);
                    serverCommonUrl = GetString(localCfg, serverCommonUrlKey);
                }
                return localCfgStr;
            });
            sdcardLocalVerXML = Read(verFileName, () =>
            {
                // Lua saves its config files here, and cannot create the folder itself.
                Directory.CreateDirectory(configSavePath);
                DataSet verXML = new DataSet();
                if (File.Exists(configSavePath + verFileName))
                {
                    verXML.ReadXml(configSavePath + verFileName);
                }
                return verXML;
            }) ?? new DataSet();
            DownloadString(serverCfgUrl, serverCfg =>
            {
                serverCfgFileStr = serverCfg;
                DownloadString(serverCommonUrl, serverCommon =>
                {
                    serverCommonFileStr = serverCommon;
                    UpLoadLog.instance.RemoveCheckTimeout();
                    if (callback != null)
                        callback();
                });
            });
        }

        /// <summary>
        /// What read gives, or null (logged) when the file fails to read or parse, so one bad file
        /// loses only its own value and the check goes on.
        /// </summary>
        private T Read<T>(string file, Func<T> read) where T : class
        {
            try
            {
                return read();
            }
            catch (Exception ex)
            {
                GameLog.instance.Error(string.Format("[UpdateMgr.OnLoadPkgFile] file={0} message={1},trace={2}", file, ex.Message, ex.StackTrace));
                return null;
            }
        }

        /// <summary>
        /// A missing key or a value that is not a string gives null.
        /// </summary>
        private string GetString(JsonData data, string key)
        {
            JsonData value = data.ContainsKey(key) ? data[key] : null;
            return (value != null && value.IsString) ? (string)value : null;
        }

        /// <summary>
        /// onDone gets the text, or null when there is no address or the fetch failed; it runs on a
        /// LateUpdate (WebClientDownload), or at once without an address.
        /// </summary>
        private void DownloadString(string url, Action<string> onDone)
        {
            if (string.IsNullOrEmpty(url))
            {
                onDone(null);
                return;
            }
            WebClientDownload download = new WebClientDownload();
            download.AsyncDownloadString(url, (int code, string text) =>
            {
                download.Dispose();
                if (code != 0)
                {
                    GameLog.instance.Warin(string.Format("[UpdateMgr.DownloadString] url={0} failed code={1}", url, code));
                }
                onDone(code == 0 ? text : null);
            });
        }

        /// <summary>
        /// The SDK has copied its logo background (or failed to); the bar loads its background
        /// again.
        /// </summary>
        internal void OnLoadLogoBgFromSDK(string code)
        {
            GameLog.instance.Info("[UpdateMgr.OnLoadLogoBgFromSDK] code=" + code);
            ProgressBar.instance.LoadProgressBarBg();
        }
    }
}
