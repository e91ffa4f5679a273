using UnityEngine;

namespace LuaFramework
{
    /// <summary>
    /// Start-up settings, also readable from Lua through its wrap. The defaults run the scripts
    /// straight from the Lua folder under the data path: debug mode on, no Lua bundles.
    /// </summary>
    public class AppConst
    {
        public const string AppName = "GameClient";
        public const string LuaTempDir = "Lua/";
        /// <summary>
        /// Extension of the packed bundles (LuaLoader strips it from bundle names).
        /// </summary>
        public const string ExtName = ".u";
        public const string AssetDir = "StreamingAssets";

        public static bool IsEditor = Application.isEditor;
        public static bool DebugMode = true;
        public static bool LuaByteMode = false;
        public static bool LuaBundleMode = false;
        public static string editorLuaOutputDir = string.Empty;
        /// <summary>
        /// "-1" selects the development pkg under Assets (PkgFileMgr.Setup).
        /// </summary>
        public static string isReleaseMode = "0";
        public static string luaCodePath;

        /// <summary>
        /// Set by LuaConst.ResetLuaResDir; read-only to Lua.
        /// </summary>
        public static string luaDir { get; internal set; }
        public static string FrameworkRoot { get; internal set; }
    }
}
