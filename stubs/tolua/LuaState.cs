// Replacement for tolua, a library no registry serves: the Lua VM (Debian's Lua 5.1), the class
// tables that the wrap files register, file loading through LuaFileUtils.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace LuaInterface
{
    /// <summary>A Lua error, with Lua's message.</summary>
    public class LuaException : Exception
    {
        /// <summary>
        /// Only Lua's message is kept here. tolua's LuaException also accepts an inner exception
        /// and a frame skip count, and it builds its own stack trace.
        /// </summary>
        public LuaException(string msg) : base(msg)
        {
        }
    }

    public class LuaState : IDisposable
    {
        /// <summary>
        /// Lua side of the binding, run once per state. C# functions are called through wrap(), which
        /// raises the error a C# function reports (sentinel S, message); classes are tables that serve
        /// as the metatable of their objects, with methods, ".get"/".set" accessors and ".bases" (the
        /// C# base type names, looked up in classes when used).
        /// </summary>
        const string Boot = @"
local gc, tostr, loader, length, item = ...
local rawget, rawset, rawequal, type, error, gmatch = rawget, rawset, rawequal, type, error, string.gmatch
local G, S, classes, reg = _G, {}, {}, debug.getregistry()
-- error level 3: the wrapper's caller (check is a tail call, which counts as a level)
local function check(a, ...)
    if rawequal(a, S) then error((...), 3) end
    return a, ...
end
local function wrap(f)
    return function(...) return check(f(...)) end
end
gc, tostr, loader, length, item = wrap(gc), wrap(tostr), wrap(loader), wrap(length), wrap(item)
local function lookup(c, k, part)
    local bases = rawget(c, '.bases')
    for i = 0, #bases do
        local b = i == 0 and c or classes[bases[i]]
        if b then
            local v = rawget(part and rawget(b, part) or b, k)
            if v ~= nil then return v end
        end
    end
end
local function ensure(path)
    local t = G
    for name in gmatch(path, '[^%.]+') do
        local n = rawget(t, name)
        if n == nil then n = {} rawset(t, name, n) end
        t = n
    end
    return t
end
local function class(key, path, ...)
    local c = path and ensure(path) or {}
    rawset(c, '.bases', {...})
    rawset(c, '.get', {})
    rawset(c, '.set', {})
    rawset(c, '__gc', gc)
    rawset(c, '__tostring', tostr)
    rawset(c, '__index', function(o, k)
        local v = lookup(c, k)
        if v ~= nil then return v end
        local get = lookup(c, k, '.get')
        if get then return get(o) end
    end)
    rawset(c, '__newindex', function(o, k, v)
        local set = lookup(c, k, '.set')
        if not set then error('field or property ' .. tostring(k) .. ' does not exist or is read-only', 2) end
        set(o, v)
    end)
    setmetatable(c, {
        __index = function(t, k)
            local get = lookup(c, k, '.get')
            if get then return get(t) end
            return lookup(c, k)
        end,
        __newindex = function(t, k, v)
            local set = lookup(c, k, '.set')
            if set then set(t, v)
            elseif lookup(c, k, '.get') then error('field or property ' .. tostring(k) .. ' is read-only', 2)
            else rawset(t, k, v) end
        end,
        __call = function(t, ...)
            local new = lookup(c, 'New')
            if not new then error((path or key) .. ' has no constructor', 2) end
            return new(...)
        end,
    })
    classes[key] = c
    return c
end
local function path(t, name)
    for k in gmatch(name, '[^%.]+') do
        if type(t) ~= 'table' and type(t) ~= 'userdata' then return nil end
        t = t[k]
    end
    return t
end
-- print writes to C's stdout: line-buffered, its lines keep their place among the C# log lines when piped
io.stdout:setvbuf('line')
class('System.Object')
-- a C# array: Length, and arr[i] is element i counted from 0 as in C#
local array = class('System.Array', nil, 'System.Object')
local index = rawget(array, '__index')
rawget(array, '.get').Length = length
rawset(array, '__index', function(o, k) if type(k) == 'number' then return item(o, k) end return index(o, k) end)
reg['tolua.err'] = S
reg['tolua.classes'] = classes
reg['tolua.ubox'] = setmetatable({}, { __mode = 'v' })
reg['tolua'] = {
    wrap = wrap, class = class, ensure = ensure, path = path, traceback = debug.traceback,
    start = function() table.insert(package.loaders, 2, loader) end,
}
";

        static readonly List<LuaState> states = new List<LuaState>();
        static readonly List<LuaCSFunction> functions = new List<LuaCSFunction>();
        static readonly Dictionary<LuaCSFunction, int> functionIds = new Dictionary<LuaCSFunction, int>();
        /// <summary>The one function native Lua calls; upvalue 1 picks the C# function.</summary>
        static readonly LuaCSFunction dispatch = Dispatch;
        static readonly IntPtr dispatchPtr = Marshal.GetFunctionPointerForDelegate(dispatch);

        internal IntPtr L;
        /// <summary>GetFunction's references by name, given again while the name holds the same function.</summary>
        readonly Dictionary<string, LuaFunction> funcs = new Dictionary<string, LuaFunction>();

        public LuaState()
        {
            L = LuaDLL.luaL_newstate();
            LuaDLL.luaL_openlibs(L);
            lock (states)
            {
                LuaDLL.lua_pushinteger(L, states.Count);
                states.Add(this);
            }
            LuaDLL.lua_setfield(L, LuaIndexes.LUA_REGISTRYINDEX, "tolua.state");
            byte[] boot = Encoding.UTF8.GetBytes(Boot);
            Check(LuaDLL.luaL_loadbuffer(L, boot, (nuint)boot.Length, "=tolua"));
            PushClosure(L, ToLua.Release);
            PushClosure(L, ToLua.op_ToString);
            PushClosure(L, Loader);
            PushClosure(L, ToLua.ArrayLength);
            PushClosure(L, ToLua.ArrayItem);
            Check(LuaDLL.lua_pcall(L, 5, 0, 0));
        }

        /// <summary>The LuaState that owns L, which may be one of its coroutines.</summary>
        internal static LuaState Get(IntPtr L)
        {
            LuaDLL.lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, "tolua.state");
            int id = (int)LuaDLL.lua_tointeger(L, -1);
            LuaDLL.lua_settop(L, -2);
            lock (states)
            {
                return states[id];
            }
        }

        static int Dispatch(IntPtr L)
        {
            try
            {
                LuaCSFunction f;
                lock (functions)
                {
                    f = functions[(int)LuaDLL.lua_tointeger(L, LuaIndexes.LUA_GLOBALSINDEX - 1)];
                }
                return f(L);
            }
            catch (Exception e)
            {
                return LuaDLL.toluaL_exception(L, e);
            }
        }

        static void PushClosure(IntPtr L, LuaCSFunction f)
        {
            lock (functions)
            {
                int id;
                if (!functionIds.TryGetValue(f, out id))
                {
                    id = functions.Count;
                    functions.Add(f);
                    functionIds.Add(f, id);
                }
                LuaDLL.lua_pushinteger(L, id);
            }
            LuaDLL.lua_pushcclosure(L, dispatchPtr, 1);
        }

        /// <summary>Pushes f as a Lua function that raises the errors f reports.</summary>
        internal void PushFunction(LuaCSFunction f)
        {
            PushHelper("wrap");
            PushClosure(L, f);
            Check(LuaDLL.lua_pcall(L, 1, 1, 0));
        }

        void PushHelper(string name)
        {
            LuaDLL.lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, "tolua");
            LuaDLL.lua_getfield(L, -1, name);
            LuaDLL.lua_remove(L, -2);
        }

        /// <summary>Throws the error message on the stack top (popped) when status is not 0.</summary>
        void Check(int status)
        {
            if (status != 0)
            {
                string msg = ToLua.ToString(L, -1);
                LuaDLL.lua_settop(L, -2);
                throw new LuaException(msg);
            }
        }

        /// <summary>
        /// Calls the function under its nargs arguments on the stack top, with a traceback on error;
        /// returns its results and leaves the stack at oldTop.
        /// </summary>
        internal object[] Call(int nargs, int oldTop)
        {
            int func = LuaDLL.lua_gettop(L) - nargs;
            PushHelper("traceback");
            LuaDLL.lua_insert(L, func);
            if (LuaDLL.lua_pcall(L, nargs, -1, func) != 0)
            {
                string msg = ToLua.ToString(L, -1);
                LuaDLL.lua_settop(L, oldTop);
                throw new LuaException(msg);
            }
            object[] results = ToLua.ToParamsObject(L, func + 1, LuaDLL.lua_gettop(L) - func);
            LuaDLL.lua_settop(L, oldTop);
            return results;
        }

        object[] Run(byte[] chunk, string chunkName)
        {
            int oldTop = LuaDLL.lua_gettop(L);
            Check(LuaDLL.luaL_loadbuffer(L, chunk, (nuint)chunk.Length, chunkName));
            return Call(0, oldTop);
        }

        internal static void LogError(string msg)
        {
            if (GameLoader.GameLog.instance != null)
            {
                GameLoader.GameLog.instance.Error(msg);
            }
            else
            {
                UnityEngine.Debug.LogError(msg);
            }
        }

        /// <summary>require's searcher: a module's file through LuaFileUtils, "a.b" read as "a/b.lua".</summary>
        static int Loader(IntPtr L)
        {
            string name = ToLua.CheckString(L, 1);
            string fileName = name.Replace('.', '/') + ".lua";
            byte[] chunk = LuaFileUtils.instance.ReadFile(fileName);
            if (chunk == null)
            {
                LuaDLL.lua_pushstring(L, "\n\tno file '" + fileName + "' in the search paths");
                return 1;
            }
            if (LuaDLL.luaL_loadbuffer(L, chunk, (nuint)chunk.Length, "@" + fileName) != 0)
            {
                return LuaDLL.luaL_throw(L, ToLua.ToString(L, -1));
            }
            return 1;
        }

        public void LuaSetTop(int newTop)
        {
            LuaDLL.lua_settop(L, newTop);
        }

        public void LuaGetField(int index, string key)
        {
            LuaDLL.lua_getfield(L, index, key);
        }

        public void LuaSetField(int index, string key)
        {
            LuaDLL.lua_setfield(L, index, key);
        }

        public int LuaGC(LuaGCOptions what, int data = 0)
        {
            return LuaDLL.lua_gc(L, (int)what, data);
        }

        /// <summary>Runs a C opener and leaves the module table it returns on the stack.</summary>
        public void OpenLibs(LuaCSFunction open)
        {
            PushFunction(open);
            Check(LuaDLL.lua_pcall(L, 0, 1, 0));
        }

        public void AddSearchPath(string fullPath)
        {
            // The path goes to LuaFileUtils exactly as given, and a relative path is accepted.
            // tolua instead throws a LuaException for a path that is not rooted, and it turns the
            // path into its "?.lua" search pattern before adding it.
            LuaFileUtils.instance.AddSearchPath(fullPath);
        }

        /// <summary>From here on require finds Lua files through LuaFileUtils.</summary>
        public void Start()
        {
            // Only the require searcher is installed here. tolua's Start also loads its base Lua
            // libraries, such as tolua.lua.
            PushHelper("start");
            Check(LuaDLL.lua_pcall(L, 0, 0, 0));
        }

        public object[] LuaDoString(string chunk, string chunkName = "LuaDoString")
        {
            return Run(Encoding.UTF8.GetBytes(chunk), chunkName);
        }

        public object[] DoFile(string fileName)
        {
            if (!fileName.EndsWith(".lua"))
            {
                fileName += ".lua";
            }
            byte[] chunk = LuaFileUtils.instance.ReadFile(fileName);
            if (chunk == null)
            {
                throw new LuaException(string.Format("cannot open {0}: not found in the search paths", fileName));
            }
            return Run(chunk, "@" + fileName);
        }

        /// <summary>The function at a dotted name ("A.B") under the globals, or null.</summary>
        public LuaFunction GetFunction(string name, bool beLogMiss = true)
        {
            LuaFunction func = L == IntPtr.Zero ? null : GetFunction(LuaIndexes.LUA_GLOBALSINDEX, name);
            if (func == null && beLogMiss)
            {
                UnityEngine.Debug.LogWarning("Lua function " + name + " does not exist");
            }
            return func;
        }

        internal LuaFunction GetFunction(int table, string name)
        {
            int oldTop = LuaDLL.lua_gettop(L);
            PushHelper("path");
            if (table == LuaIndexes.LUA_GLOBALSINDEX)
            {
                LuaDLL.lua_pushvalue(L, table);
            }
            else
            {
                LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, table);
            }
            LuaDLL.lua_pushstring(L, name);
            LuaFunction func = null;
            if (LuaDLL.lua_pcall(L, 2, 1, 0) == 0 && LuaDLL.lua_type(L, -1) == LuaTypes.LUA_TFUNCTION)
            {
                bool global = table == LuaIndexes.LUA_GLOBALSINDEX;
                // A live reference keeps its function alive, so the same address is the same function.
                if (!global || !funcs.TryGetValue(name, out func) || func.reference <= 0 || func.pointer != LuaDLL.lua_topointer(L, -1))
                {
                    func = new LuaFunction(LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX), this);
                    if (global)
                    {
                        funcs[name] = func;
                    }
                }
            }
            LuaDLL.lua_settop(L, oldTop);
            return func;
        }

        /// <summary>Sets a global to a C# function, without metamethods.</summary>
        internal void RegGlobal(string name, LuaCSFunction f)
        {
            LuaDLL.lua_pushstring(L, name);
            PushFunction(f);
            LuaDLL.lua_rawset(L, LuaIndexes.LUA_GLOBALSINDEX);
        }

        public void BeginPreLoad()
        {
            LuaDLL.lua_getfield(L, LuaIndexes.LUA_GLOBALSINDEX, "package");
            LuaDLL.lua_getfield(L, -1, "preload");
            LuaDLL.lua_remove(L, -2);
        }

        public void EndPreLoad()
        {
            LuaDLL.lua_settop(L, -2);
        }

        /// <summary>
        /// Starts the class table of t, reachable by its full name ("A.B+C" as A.B.C) or by name,
        /// leaving it on the stack for RegFunction and RegVar.
        /// </summary>
        public void BeginClass(Type t, Type baseType, string name = null)
        {
            PushHelper("class");
            LuaDLL.lua_pushstring(L, t.FullName);
            LuaDLL.lua_pushstring(L, name ?? t.FullName.Replace('+', '.'));
            int n = 2;
            for (Type b = baseType; b != null; b = b.BaseType)
            {
                LuaDLL.lua_pushstring(L, b.FullName);
                n++;
            }
            Check(LuaDLL.lua_pcall(L, n, 1, 0));
        }

        public void EndClass()
        {
            LuaDLL.lua_settop(L, -2);
        }

        public void BeginEnum(Type t)
        {
            BeginClass(t, null);
            RegFunction("__eq", ToLua.op_Equality);
        }

        public void EndEnum()
        {
            EndClass();
        }

        public void BeginStaticLibs(string name)
        {
            PushHelper("ensure");
            LuaDLL.lua_pushstring(L, name);
            Check(LuaDLL.lua_pcall(L, 1, 1, 0));
        }

        public void EndStaticLibs()
        {
            EndClass();
        }

        public void RegFunction(string name, LuaCSFunction func)
        {
            LuaDLL.lua_pushstring(L, name);
            PushFunction(func);
            LuaDLL.lua_rawset(L, -3);
        }

        /// <summary>A field or property: get(obj) pushes its value, set(obj, value) stores it; a null set makes it read-only.</summary>
        public void RegVar(string name, LuaCSFunction get, LuaCSFunction set)
        {
            RegAccessor(".get", name, get);
            RegAccessor(".set", name, set);
        }

        void RegAccessor(string part, string name, LuaCSFunction func)
        {
            if (func == null)
            {
                return;
            }
            LuaDLL.lua_pushstring(L, part);
            LuaDLL.lua_rawget(L, -2);
            RegFunction(name, func);
            LuaDLL.lua_settop(L, -2);
        }

        public void Dispose()
        {
            if (L != IntPtr.Zero)
            {
                foreach (LuaFunction func in funcs.Values)
                {
                    func.Dispose();
                }
                funcs.Clear();
                LuaDLL.lua_close(L);
                L = IntPtr.Zero;
            }
        }
    }
}
