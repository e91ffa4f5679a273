// Replacement for tolua, a library no registry serves: the per-frame calls into Lua and Lua
// coroutines run on a MonoBehaviour.
using System;
using System.Collections;
using UnityEngine;

namespace LuaInterface
{
    /// <summary>Calls the Lua globals Update(deltaTime), LateUpdate() and FixedUpdate() each frame when they exist.</summary>
    public class LuaLooper : MonoBehaviour
    {
        public LuaState luaState = null;

        void Update()
        {
            CallGlobal("Update", Time.deltaTime);
        }

        void LateUpdate()
        {
            CallGlobal("LateUpdate");
        }

        void FixedUpdate()
        {
            CallGlobal("FixedUpdate");
        }

        void CallGlobal(string name, params object[] args)
        {
            LuaFunction func = luaState == null ? null : luaState.GetFunction(name, false);
            if (func != null)
            {
                func.BeginPCall();
                foreach (object arg in args)
                {
                    func.Push(arg);
                }
                func.PCall();
                func.EndPCall();
            }
        }

        /// <summary>Stops the calls and removes the looper from its game object.</summary>
        public void Destroy()
        {
            luaState = null;
            Destroy(this);
        }
    }

    public static class LuaCoroutine
    {
        /// <summary>
        /// Gives Lua StartCoroutine(func, ...): func runs as a Lua coroutine on behaviour, resumed
        /// once a frame until it ends.
        /// </summary>
        public static void Register(LuaState state, MonoBehaviour behaviour)
        {
            state.RegGlobal("StartCoroutine", L =>
            {
                if (LuaDLL.lua_type(L, 1) != LuaTypes.LUA_TFUNCTION)
                {
                    throw LuaDLL.ArgError(L, 1, "function");
                }
                int n = LuaDLL.lua_gettop(L);
                IntPtr co = LuaDLL.lua_newthread(L);
                int reference = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
                LuaDLL.lua_xmove(L, co, n);
                behaviour.StartCoroutine(Resume(state, co, reference, n - 1));
                return 0;
            });
        }

        static IEnumerator Resume(LuaState state, IntPtr co, int reference, int nargs)
        {
            while (state.L != IntPtr.Zero)
            {
                int status = LuaDLL.lua_resume(co, nargs);
                nargs = 0;
                if (status != (int)LuaThreadStatus.LUA_YIELD)
                {
                    if (status != 0)
                    {
                        LuaState.LogError(ToLua.ToString(co, -1));
                    }
                    LuaDLL.luaL_unref(co, LuaIndexes.LUA_REGISTRYINDEX, reference);
                    yield break;
                }
                LuaDLL.lua_settop(co, 0);
                yield return null;
            }
        }
    }
}
