// Replacement for tolua, a library no registry serves: the Lua C API of Debian's Lua 5.1
// (liblua5.1.so.0) through P/Invoke, with the lua-cjson and lua-socket openers.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LuaInterface
{
    /// <summary>Lua 5.1's pseudo-indices.</summary>
    public static class LuaIndexes
    {
        public const int LUA_REGISTRYINDEX = -10000;
        public const int LUA_GLOBALSINDEX = -10002;
    }

    /// <summary>Lua 5.1's lua_Debug record, named by LuaHook; nothing reads its fields, so it holds none.</summary>
    public struct Lua_Debug
    {
    }

    /// <summary>Marks a method that native Lua calls; kept for the wrap files, it changes nothing here.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }

    /// <summary>
    /// The Lua C API. A Lua error must never unwind through a managed frame (the process would
    /// abort), so the raising members are written here over the non-raising API: the checks
    /// throw a C# exception, and luaL_throw / toluaL_exception hand the message back to the Lua
    /// wrapper that LuaState puts around every C# function, which raises it.
    /// </summary>
    public static class LuaDLL
    {
        const string LUALIB = "liblua5.1.so.0";

        static LuaDLL()
        {
            // lua-cjson and lua-socket do not link liblua themselves: its symbols must be global.
            dlopen(LUALIB, 2 | 0x100);
        }

        [DllImport("libc.so.6")]
        static extern IntPtr dlopen(string fileName, int flags);

        [DllImport(LUALIB)] public static extern IntPtr luaL_newstate();
        [DllImport(LUALIB)] public static extern void luaL_openlibs(IntPtr L);
        [DllImport(LUALIB)] public static extern void lua_close(IntPtr L);
        [DllImport(LUALIB)] public static extern int lua_gettop(IntPtr L);
        [DllImport(LUALIB)] public static extern void lua_settop(IntPtr L, int idx);
        [DllImport(LUALIB)] public static extern void lua_pushvalue(IntPtr L, int idx);
        [DllImport(LUALIB)] public static extern void lua_remove(IntPtr L, int idx);
        [DllImport(LUALIB)] public static extern void lua_insert(IntPtr L, int idx);
        [DllImport(LUALIB)] public static extern void lua_xmove(IntPtr from, IntPtr to, int n);
        [DllImport(LUALIB)] public static extern LuaTypes lua_type(IntPtr L, int idx);
        [DllImport(LUALIB)] public static extern int lua_isnumber(IntPtr L, int idx);
        [DllImport(LUALIB)] public static extern double lua_tonumber(IntPtr L, int idx);
        [DllImport(LUALIB)] public static extern nint lua_tointeger(IntPtr L, int idx);
        [DllImport(LUALIB)] public static extern int lua_toboolean(IntPtr L, int idx);
        [DllImport(LUALIB)] public static extern IntPtr lua_tolstring(IntPtr L, int idx, out nuint len);
        [DllImport(LUALIB)] public static extern IntPtr lua_touserdata(IntPtr L, int idx);
        [DllImport(LUALIB)] public static extern IntPtr lua_topointer(IntPtr L, int idx);
        [DllImport(LUALIB)] public static extern int lua_rawequal(IntPtr L, int idx1, int idx2);
        [DllImport(LUALIB)] public static extern void lua_pushnil(IntPtr L);
        [DllImport(LUALIB)] public static extern void lua_pushnumber(IntPtr L, double n);
        [DllImport(LUALIB)] public static extern void lua_pushinteger(IntPtr L, nint n);
        [DllImport(LUALIB)] public static extern void lua_pushlstring(IntPtr L, byte[] s, nuint len);
        [DllImport(LUALIB)] public static extern void lua_pushcclosure(IntPtr L, IntPtr fn, int n);
        [DllImport(LUALIB)] public static extern void lua_pushboolean(IntPtr L, int b);
        [DllImport(LUALIB)] public static extern void lua_getfield(IntPtr L, int idx, string k);
        [DllImport(LUALIB)] public static extern void lua_setfield(IntPtr L, int idx, string k);
        [DllImport(LUALIB)] public static extern void lua_rawget(IntPtr L, int idx);
        [DllImport(LUALIB)] public static extern void lua_rawset(IntPtr L, int idx);
        [DllImport(LUALIB)] public static extern void lua_rawgeti(IntPtr L, int idx, int n);
        [DllImport(LUALIB)] public static extern void lua_rawseti(IntPtr L, int idx, int n);
        [DllImport(LUALIB)] public static extern IntPtr lua_newuserdata(IntPtr L, nuint size);
        [DllImport(LUALIB)] public static extern int lua_getmetatable(IntPtr L, int idx);
        [DllImport(LUALIB)] public static extern int lua_setmetatable(IntPtr L, int idx);
        [DllImport(LUALIB)] public static extern int lua_pcall(IntPtr L, int nargs, int nresults, int errfunc);
        [DllImport(LUALIB)] public static extern IntPtr lua_newthread(IntPtr L);
        [DllImport(LUALIB)] public static extern int lua_resume(IntPtr L, int narg);
        [DllImport(LUALIB)] public static extern int lua_gc(IntPtr L, int what, int data);
        [DllImport(LUALIB)] public static extern int luaL_loadbuffer(IntPtr L, byte[] buff, nuint size, string name);
        [DllImport(LUALIB)] public static extern int luaL_ref(IntPtr L, int t);
        [DllImport(LUALIB)] public static extern void luaL_unref(IntPtr L, int t, int reference);

        public static void lua_pushboolean(IntPtr L, bool b)
        {
            lua_pushboolean(L, b ? 1 : 0);
        }

        /// <summary>Pushes the string as UTF-8; null pushes nil.</summary>
        public static void lua_pushstring(IntPtr L, string s)
        {
            if (s == null)
            {
                lua_pushnil(L);
                return;
            }
            lua_pushbytes(L, Encoding.UTF8.GetBytes(s));
        }

        /// <summary>Pushes bytes as a Lua string, unchanged.</summary>
        public static void lua_pushbytes(IntPtr L, byte[] b)
        {
            lua_pushlstring(L, b, (nuint)b.Length);
        }

        /// <summary>The bytes of the string (or number) at idx, null for other values.</summary>
        public static byte[] lua_tobytes(IntPtr L, int idx)
        {
            nuint len;
            IntPtr p = lua_tolstring(L, idx, out len);
            if (p == IntPtr.Zero)
            {
                return null;
            }
            byte[] b = new byte[(int)len];
            Marshal.Copy(p, b, 0, b.Length);
            return b;
        }

        public static double luaL_checknumber(IntPtr L, int stackPos)
        {
            if (lua_isnumber(L, stackPos) == 0)
            {
                throw ArgError(L, stackPos, "number");
            }
            return lua_tonumber(L, stackPos);
        }

        public static bool luaL_checkboolean(IntPtr L, int stackPos)
        {
            if (lua_type(L, stackPos) != LuaTypes.LUA_TBOOLEAN)
            {
                throw ArgError(L, stackPos, "boolean");
            }
            return lua_toboolean(L, stackPos) != 0;
        }

        internal static LuaException ArgError(IntPtr L, int stackPos, string expected)
        {
            string got = lua_type(L, stackPos).ToString().Substring(5).ToLower();
            return new LuaException(string.Format("bad argument #{0} ({1} expected, got {2})", stackPos, expected, got));
        }

        /// <summary>
        /// Hands msg to the Lua wrapper of the running C# function, which raises it as a Lua error;
        /// the function returns what this returns.
        /// </summary>
        public static int luaL_throw(IntPtr L, string msg)
        {
            lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, "tolua.err");
            lua_pushstring(L, msg ?? "error");
            return 2;
        }

        public static int toluaL_exception(IntPtr L, Exception e, string msg = null)
        {
            return luaL_throw(L, msg ?? e.Message);
        }

        public static int luaopen_cjson(IntPtr L)
        {
            return OpenNative(L, "liblua5.1-cjson.so.0", "luaopen_cjson");
        }

        public static int luaopen_cjson_safe(IntPtr L)
        {
            return OpenNative(L, "liblua5.1-cjson.so.0", "luaopen_cjson_safe");
        }

        public static int luaopen_socket_core(IntPtr L)
        {
            return OpenNative(L, "liblua5.1-socket.so.2", "luaopen_socket_core");
        }

        public static int luaopen_mime_core(IntPtr L)
        {
            return OpenNative(L, "liblua5.1-mime.so.2", "luaopen_mime_core");
        }

        /// <summary>Runs a native opener under lua_pcall and leaves its module table on the stack.</summary>
        static int OpenNative(IntPtr L, string library, string name)
        {
            lua_pushcclosure(L, NativeLibrary.GetExport(NativeLibrary.Load(library), name), 0);
            if (lua_pcall(L, 0, 1, 0) != 0)
            {
                return luaL_throw(L, ToLua.ToString(L, -1));
            }
            return 1;
        }
    }
}
