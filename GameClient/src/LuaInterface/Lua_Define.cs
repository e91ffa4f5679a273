/*
 * Declares the Lua C API's constants as C# enums, plus the delegate type for C# functions callable
 * from Lua, which receives the raw lua_State pointer and returns the number of values it pushed.
 */
namespace LuaInterface
{
    using LuaStateAddress = System.IntPtr;
    public delegate int LuaCSFunction(LuaStateAddress luaState);
    #region Enums

    public enum LuaTypes : int
    {
        LUA_TNONE = -1,
        LUA_TNIL = 0,
        LUA_TBOOLEAN = 1,
        LUA_TLIGHTUSERDATA = 2,
        LUA_TNUMBER = 3,
        LUA_TSTRING = 4,
        LUA_TTABLE = 5,
        LUA_TFUNCTION = 6,
        LUA_TUSERDATA = 7,
        LUA_TTHREAD = 8
    }

    //清除类型
    public enum LuaGCOptions
    {
        LUA_GCSTOP = 0,
        LUA_GCRESTART = 1,
        LUA_GCCOLLECT = 2,
        LUA_GCCOUNT = 3,
        LUA_GCCOUNTB = 4,
        LUA_GCSTEP = 5,
        LUA_GCSETPAUSE = 6,
        LUA_GCSETSTEPMUL = 7
    }

    //线程执行返回值
    public enum LuaThreadStatus
    {
        LUA_YIELD = 1,
        LUA_ERRRUN = 2,
        LUA_ERRSYNTAX = 3,
        LUA_ERRMEM = 4,
        LUA_ERRERR = 5
    }

    public static class ToLuaFlags
    {
        /// <summary>
        /// Single-bit values, so they can be OR-ed together.
        /// </summary>
        public const int INDEX_ERROR = 0x1;
        public const int USE_INT64 = 0x2;
    }
    
    public enum EventOp
    {
        /// <summary>
        /// Event operation kinds; None is zero, the enum default.
        /// </summary>
        None = 0,
        Add = 1,
        Sub = 2,
    }

    #endregion
}
