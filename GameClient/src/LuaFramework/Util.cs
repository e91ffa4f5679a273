using GameLoader;
using GameLoader.FileSystem;

namespace LuaFramework
{
    public static class Util
    {
        /// <summary>
        /// The run-resource folder, ending with "/" (set by PkgFileMgr).
        /// </summary>
        public static string DataPath
        {
            get { return FileAccessMgr.runResourcePath; }
        }

        /// <summary>
        /// Calls a Lua function by its full name; does nothing before the Lua manager exists.
        /// </summary>
        public static void CallMethod2(string funcName, params object[] args)
        {
            if (LuaManager.instance != null)
            {
                LuaManager.instance.CallFunction(funcName, args);
            }
        }

        public static void LogWarin(string log)
        {
            GameLog.instance.Warin(log);
        }
    }
}
