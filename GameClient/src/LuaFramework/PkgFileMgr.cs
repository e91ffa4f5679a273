/*
 * Picks where the packed resource file and its run-resource folder live, depending on editor or
 * device, platform and build mode, and opens that file for reads. Every path ends up in the shared
 * static state `FileAccessMgr.runResourcePath` and `GameFileSys.Instance.fullFileName`. On a
 * device, `SetRunResourcesPath` must run before `LoadPkgFile`, because the default and install
 * paths come from it. `LoadPkgFile` sets those paths, copies the file out of streaming assets on a
 * mobile device when it is not yet installed, and then calls the callback. The text and byte
 * readers open the file system lazily from the chosen path.
 */
using GameClient.Base.Utils;
using GameClient.Base;
using GameLoader;
using GameLoader.Event;
using GameLoader.FileSystem;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace LuaFramework
{
    /// <summary>
    /// Single instance that decides where the packed resource file lives and opens it for reads.
    /// </summary>
    class PkgFileMgr
    {
        private const string pkg = "pkg";
        private const string runResource = "/RunResource/";
        /// <summary>
        /// Both fields stay null until `SetRunResourcesPath` runs. `SetDefaultPath` and the mobile
        /// install check in `LoadPkgFile` rely on them.
        /// </summary>
        private string runResourcePath;
        private string pkgPersistentDataPath;
        private PkgFileMgr() { }
        /// <summary>
        /// Created eagerly when the type is first used; the private constructor makes this the one
        /// instance.
        /// </summary>
        public static PkgFileMgr instance = new PkgFileMgr();
        public void SetRunResourcesPath(string persistentDataPath)
        {
            // Example: "C:\Data" gives "C:/Data/RunResource/" and a pkg path of
            // "C:/Data/RunResource/pkg".
            runResourcePath = persistentDataPath.Replace(@"\", "/") + runResource;
            pkgPersistentDataPath = runResourcePath + pkg;
        }
        /// <summary>
        /// Runs from `LuaManager.Setup`, and again from `LoadPkgFile` in the editor. Calling it
        /// twice sets the same values.
        /// </summary>
        public void Setup()
        {
            if (!AppConst.LuaBundleMode)
            {
                // Acts only in non-bundle mode with isReleaseMode "-1"; otherwise the paths are
                // left untouched.
                if (AppConst.isReleaseMode == "-1")
                {
                    // Example: "X/Assets/Resources/lua" gives "X/Assets/pkg".
                    var pkgDir = AppConst.luaCodePath.Replace("Resources/lua", string.Empty);
                    // `instance` is this same object, so this simply calls `SetDefaultPath` on
                    // itself with an explicit path.
                    instance.SetDefaultPath(pkgDir + pkg);
                    GameLog.instance.Info("[Setup] ===== pkgDir=" + pkgDir);
                }
            }
        }
        public void SetDefaultPath(string pkgPath = null)
        {
            // Every call turns on the packed file system and overwrites the run-resource path,
            // including any value set earlier by `LoadPkgFile`.
            FileAccessMgr.isUseFileSystem = true;
            FileAccessMgr.runResourcePath = this.runResourcePath;
            // An empty pkgPath falls back to the path from SetRunResourcesPath, which must have
            // run first.
            GameFileSys.Instance.fullFileName = string.IsNullOrEmpty(pkgPath) ? pkgPersistentDataPath : pkgPath;
        }
        /// <summary>
        /// `callback` continues startup once the paths are ready. `resPrefix` only matters on
        /// Android.
        /// </summary>
        internal void LoadPkgFile(Action callback, string resPrefix)
        {
            try
            {
                if (Application.isEditor)
                {
                    Setup();
                    // Same condition as in `Setup`, so in this branch the development paths
                    // `Setup` just set are kept.
                    if (!AppConst.LuaBundleMode && AppConst.isReleaseMode == "-1")
                    {
                        GameLog.instance.Info("新人开放模式");
                    } else
                    {
                        string streamingAssetsPathStr = Application.streamingAssetsPath.Replace(@"\", "/");
                        string filePath = streamingAssetsPathStr + @"/" + pkg;
                        // A pkg placed directly in streaming assets wins; otherwise the path falls
                        // back to a `RunResource` folder beside the project.
                        if (File.Exists(filePath))
                        {
                            FileAccessMgr.runResourcePath = streamingAssetsPathStr + "/";
                            GameFileSys.Instance.fullFileName = filePath;
                            GameLog.instance.Info(string.Format("{0} pkgPath={1}", (AppConst.IsEditor ? "[编辑工具模式]" : "[模拟真机环境]"), GameFileSys.Instance.fullFileName));
                        } else
                        {
                            var streamingAssetsDir = new DirectoryInfo(streamingAssetsPathStr);
                            // Four levels up from the editor's streaming assets folder:
                            // "/w/x/Proj/Assets/StreamingAssets" gives "/w/RunResource/".
                            filePath = streamingAssetsDir.Parent.Parent.Parent.Parent.FullName.Replace(@"\", "/") + runResource;
                            FileAccessMgr.runResourcePath = filePath;
                            GameFileSys.Instance.fullFileName = filePath + pkg;
                            GameLog.instance.Info("[模拟真机环境] pkgPath=" + GameFileSys.Instance.fullFileName);
                        }
                    }

                    // In the editor the callback runs synchronously, before `LoadPkgFile` returns.
                    if (callback != null)
                        callback();
                } else
                {
                    // Device builds start from the persistent-data path and may override it below.
                    this.SetDefaultPath();
                    string pkgName = pkg;
                    int offsetPrefix = 0;
                    // With no prefix, or on other platforms, the name stays "pkg" and the offset
                    // stays 0.
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        if (!string.IsNullOrEmpty(resPrefix))
                        {
                            pkgName = resPrefix + "_" + pkg;
                            // On Android a prefix selects "<prefix>_pkg", and the prefix's byte
                            // length is passed to the installer.
                            offsetPrefix = AniSystemUtils.GetBytesLength(resPrefix);
                        }
                    }
                    // Only the source path uses the prefixed name. The installed copy always goes
                    // to `pkgPersistentDataPath`, without the prefix.
                    string pkgStreamingAssetsPath = GameLoader.Utils.StringUtils.GetStreamingAssetsPath(pkgName); // 注意 resPrefix 的使用
                    GameLog.instance.Info(string.Format("[真机环境] resPrefix={0},pkgName={1}", resPrefix, pkgName));
                    // The Windows player ignores `pkgName` and the prefix, and reads the plain pkg
                    // directly without copying it. It replaces the default path set above.
                    if (Application.platform == RuntimePlatform.WindowsPlayer)
                    {
                        string streamingAssetsPathStr = Application.streamingAssetsPath.Replace(@"\", "/");
                        string filePath = streamingAssetsPathStr + @"/" + pkg;
                        if (File.Exists(filePath))
                        {
                            FileAccessMgr.runResourcePath = streamingAssetsPathStr + "/";
                            GameFileSys.Instance.fullFileName = filePath;
                            GameLog.instance.Info("[PC-真机环境] 真机路径 pkgPath=" + GameFileSys.Instance.fullFileName);
                        } else
                        {
                            var streamingAssetsDir = new DirectoryInfo(streamingAssetsPathStr);
                            // Three levels up from the player's streaming assets folder:
                            // "D:/g/bin/Game_Data/StreamingAssets" gives "D:/g/RunResource/".
                            filePath = streamingAssetsDir.Parent.Parent.Parent.FullName.Replace(@"\", "/") + runResource;
                            FileAccessMgr.runResourcePath = filePath;
                            GameFileSys.Instance.fullFileName = filePath + pkg;
                            GameLog.instance.Info("[PC-真机环境] 指定路径 pkgPath=" + GameFileSys.Instance.fullFileName);
                        }
                        // As in the editor, this callback runs synchronously.
                        if (callback != null)
                            callback();
                    } else
                    {
                        // An already installed pkg is used as is; otherwise it is first copied out
                        // of streaming assets.
                        if (File.Exists(pkgPersistentDataPath))
                        {
                            // Here `fullFileName` is still the persistent-data path from
                            // `SetDefaultPath`, which is the same file checked just above.
                            GameLog.instance.Info("[Android|ios真机环境] SDCard fullFileName=" + GameFileSys.Instance.fullFileName);
                            if (callback != null)
                                callback();
                        } else
                        {
                            // Timestamp for measuring how long the copy out of streaming assets
                            // takes.
                            int beginTime = Environment.TickCount;
                            GameLog.instance.Info("[Android|ios真机环境] InstallPack pkgStreamingAssetsPath=" + pkgStreamingAssetsPath);
                            GameLog.instance.Info("[Android|ios真机环境] InstallPack pkgPersistentDataPath=" + pkgPersistentDataPath);
                            GameLog.instance.Info("[Android|ios真机环境] InstallPack fullFileName=" + GameFileSys.Instance.fullFileName);
                            GameLog.instance.Info("[Android|ios真机环境] InstallPack offsetPrefix=" + offsetPrefix);
                            // The copy target equals `GameFileSys.Instance.fullFileName`, so later
                            // reads open the installed copy. This branch calls the callback
                            // asynchronously, from the copy's completion.
                            HttpUtils.LoadToSaveAbsPathPKG(pkgStreamingAssetsPath, pkgPersistentDataPath, (string url, string localAbsPath, bool result) => {
                                // The callback runs whatever the copy's result.
                                int cost = Environment.TickCount - beginTime;
                                GameLog.instance.Info(string.Format("[Android|ios真机环境] InstallPack pkgPath={0},export cost={1}ms", GameFileSys.Instance.fullFileName, cost));
                                if (callback != null)
                                    callback();
                            }, offsetPrefix);
                        }
                    }
                }
            } catch (System.Exception ex)
            {
                // Errors are only logged; the callback is not invoked in that case.
                GameLog.instance.Error(string.Format("[LoadPkgFile] message={0},trace={1}", ex.Message, ex.StackTrace));
            }
        }
        /// <summary>
        /// Returns the file's text from inside the packed file, or null when the file is absent. It
        /// opens the packed file first if it is closed.
        /// </summary>
        public string GetTextFromFileSystem(string filePath)
        {
            OpenGameFileSys();
            if (FileAccessMgr.IsFileExist(filePath))
            {
                string txt = FileAccessMgr.LoadText(filePath);
                // In the editor the file is closed after each read; on a device it stays open.
                if (AppConst.IsEditor)
                    CloseGameFileSys();
                return txt;
            } else
            {
                // A missing file is logged, and the method returns null.
                GameLog.instance.Error(string.Format("[GetTextFromFileSystem] File={0} Not Found", filePath));
            }
            // Reached only when the file was missing; the editor still closes the packed file
            // before returning null.
            if (AppConst.IsEditor)
                CloseGameFileSys();
            return null;
        }
        /// <summary>
        /// Same flow as `GetTextFromFileSystem`, but returns raw bytes.
        /// </summary>
        public byte[] GetBytesFromFileSystem(string filePath)
        {
            OpenGameFileSys();
            if (FileAccessMgr.IsFileExist(filePath))
            {
                byte[] bytes = FileAccessMgr.LoadBytes(filePath);
                if (AppConst.IsEditor)
                    CloseGameFileSys();
                return bytes;
            } else
            {
                GameLog.instance.Error(string.Format("[GetBytesFromFileSystem] File={0} Not Found", filePath));
            }
            if (AppConst.IsEditor)
                CloseGameFileSys();
            return null;
        }
        private void OpenGameFileSys()
        {
            // Opens lazily, using the path chosen by LoadPkgFile or SetDefaultPath.
            if (GameFileSys.Instance.IsClosed)
            {
                // `Init` uses whatever path was set last, so `LoadPkgFile` or `SetDefaultPath`
                // must have chosen it before the first read.
                GameFileSys.Instance.Init(GameFileSys.Instance.fullFileName);
            }
        }
        /// <summary>
        /// After closing, the next `GetTextFromFileSystem` or `GetBytesFromFileSystem` call reopens
        /// the file through `OpenGameFileSys`, because `IsClosed` is then true.
        /// </summary>
        internal void CloseGameFileSys()
        {
            GameFileSys.Instance.Close();
        }
    }
}
