// Replacement for tolua, a library no registry serves: references to Lua functions and tables,
// and the small value types the wrap files use.
using System;
using System.Reflection;

namespace LuaInterface
{
    /// <summary>A Lua value held in the registry until Dispose.</summary>
    public abstract class LuaBaseRef : IDisposable
    {
        internal int reference;
        internal LuaState state;

        internal LuaBaseRef(int reference, LuaState state)
        {
            this.reference = reference;
            this.state = state;
        }

        public void Dispose()
        {
            if (reference > 0 && state.L != IntPtr.Zero)
            {
                LuaDLL.luaL_unref(state.L, LuaIndexes.LUA_REGISTRYINDEX, reference);
            }
            reference = -1;
        }
    }

    public class LuaFunction : LuaBaseRef
    {
        int oldTop = -1;
        /// <summary>The Lua function's address: two references to one function have the same.</summary>
        internal readonly IntPtr pointer;

        internal LuaFunction(int reference, LuaState state) : base(reference, state)
        {
            LuaDLL.lua_rawgeti(state.L, LuaIndexes.LUA_REGISTRYINDEX, reference);
            pointer = LuaDLL.lua_topointer(state.L, -1);
            LuaDLL.lua_settop(state.L, -2);
        }

        /// <summary>Equal when both refer to the same Lua function (DelegateFactory keys on this).</summary>
        public override bool Equals(object obj)
        {
            LuaFunction other = obj as LuaFunction;
            return other != null && other.state == state && other.pointer == pointer;
        }

        public override int GetHashCode()
        {
            return pointer.GetHashCode();
        }

        /// <summary>Calls the function; a Lua error becomes a LuaException.</summary>
        public object[] Call(params object[] args)
        {
            BeginPCall();
            foreach (object arg in args ?? new object[0])
            {
                Push(arg);
            }
            return Invoke();
        }

        object[] Invoke()
        {
            int top = oldTop;
            oldTop = -1;
            return state.Call(LuaDLL.lua_gettop(state.L) - top - 1, top);
        }

        public void BeginPCall()
        {
            if (state.L == IntPtr.Zero)
            {
                throw new LuaException("the Lua state of this function has been disposed");
            }
            oldTop = LuaDLL.lua_gettop(state.L);
            LuaDLL.lua_rawgeti(state.L, LuaIndexes.LUA_REGISTRYINDEX, reference);
        }

        public void Push(object o)
        {
            ToLua.Push(state.L, o);
        }

        /// <summary>Calls with the pushed arguments; a Lua error is logged.</summary>
        public void PCall()
        {
            try
            {
                Invoke();
            }
            catch (LuaException e)
            {
                LuaState.LogError(e.Message);
            }
        }

        /// <summary>Nothing left to do: PCall has already put the stack back.</summary>
        public void EndPCall()
        {
        }
    }

    public class LuaTable : LuaBaseRef
    {
        internal LuaTable(int reference, LuaState state) : base(reference, state)
        {
        }

        /// <summary>The function at this[name], or null.</summary>
        public LuaFunction GetLuaFunction(string name)
        {
            return state.GetFunction(reference, name);
        }
    }

    /// <summary>Bytes that reach Lua as a string.</summary>
    public class LuaByteBuffer
    {
        public byte[] buffer;

        public LuaByteBuffer(byte[] buffer)
        {
            this.buffer = buffer;
        }
    }

    /// <summary>What "event + func" or "event - func" gives in Lua: the function and the operation.</summary>
    public class EventObject
    {
        public LuaFunction func;
        public EventOp op = EventOp.None;
    }

    /// <summary>A C# constructor handed to Lua: Call builds the object from the Lua arguments after itself.</summary>
    public class LuaConstructor
    {
        ConstructorInfo method;

        public LuaConstructor(ConstructorInfo method)
        {
            this.method = method;
        }

        public int Call(IntPtr L)
        {
            if (method == null)
            {
                throw new LuaException("the constructor has been destroyed");
            }
            ParameterInfo[] ps = method.GetParameters();
            ToLua.CheckArgsCount(L, ps.Length + 1);
            object[] args = ToLua.ToParamsObject(L, 2, ps.Length);
            for (int i = 0; i < ps.Length; i++)
            {
                if (args[i] is IConvertible && !ps[i].ParameterType.IsInstanceOfType(args[i]))
                {
                    args[i] = Convert.ChangeType(args[i], ps[i].ParameterType);
                }
            }
            ToLua.Push(L, method.Invoke(args));
            return 1;
        }

        public void Destroy()
        {
            method = null;
        }
    }
}
