using UnityEngine;
using LuaFramework;

/// <summary>
/// Lua start-up switches and the Lua folders, which can only be set once the engine lets code read
/// the Application paths.
/// </summary>
public static class LuaConst
{
    public static bool openLuaSocket = false;
    public static bool openZbsDebugger = false;
    /// <summary>
    /// The ZeroBrane debugger's folder (it holds mobdebug.lua), relative to AppConst.luaDir.
    /// </summary>
    public static string zbsDir = "ZeroBraneStudio/lualibs/mobdebug";

    /// <summary>
    /// Called from Driver.Awake. Example: a data path "X/Assets" gives luaDir "X/Assets/Lua" and
    /// luaCodePath "X/Assets/Resources/lua".
    /// </summary>
    public static void ResetLuaResDir()
    {
        AppConst.luaDir = Application.dataPath + "/Lua";
        AppConst.FrameworkRoot = Application.dataPath;
        AppConst.luaCodePath = Application.dataPath + "/Resources/lua";
    }
}
