/*
 * Forwards Unity lifecycle callbacks of a GameObject to same-named functions on a Lua table.
 * Create attaches the component and calls Init. Init stores the table, caches whichever of a fixed
 * set of function names the table defines, and calls __init__ with the component. If the object is
 * active, Init then also calls Awake and OnEnable. Each Unity callback then calls its cached
 * function with the table as first argument, so Lua receives it as self. OnDestroy runs
 * __destroy__ before disposing every cached function and the table.
 */
using LuaInterface;
using System.Collections.Generic;
using UnityEngine;

namespace LuaFramework
{
    public class LuaBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Holds only names the table actually defines, so a callback with no Lua counterpart costs
        /// one dictionary lookup and does nothing.
        /// </summary>
        private Dictionary<string, LuaFunction> _functionsCache = new Dictionary<string, LuaFunction>();
        private LuaTable _luaTable;

        public static void Create(GameObject go, LuaTable luaTable)
        {
            // AddComponent already runs Awake and OnEnable while the cache is still empty, so
            // those calls do nothing; Init repeats them once the table is set. On an inactive
            // object they wait for its activation, when the table is set.
            go.AddComponent<LuaBehaviour>().Init(luaTable);
        }

        /// <summary>
        /// Missing names are skipped without error; the table is pushed first so a Lua method
        /// declared with a colon sees it as self.
        /// </summary>
        protected void CallFunction(string funcName)
        {
            if (this._functionsCache.ContainsKey(funcName))
            {
                LuaFunction function = this._functionsCache[funcName];
                // Arguments must be pushed between BeginPCall and PCall, and EndPCall closes the
                // call.
                function.BeginPCall();
                function.Push(this._luaTable);
                function.PCall();
                function.EndPCall();
            }
        }

        protected void CallFunction(string funcName, object arg1)
        {
            if (this._functionsCache.ContainsKey(funcName))
            {
                LuaFunction function = this._functionsCache[funcName];
                function.BeginPCall();
                function.Push(this._luaTable);
                // For __init__ this extra argument is the LuaBehaviour itself, so Lua can keep a
                // handle to its component.
                function.Push(arg1);
                function.PCall();
                function.EndPCall();
            }
        }

        private void Init(LuaTable luaTable)
        {
            this._luaTable = luaTable;
            this.InitLuaFunctions();
            // __init__ runs before Awake so the Lua side has its component reference before any
            // lifecycle function is called.
            this.CallFunction("__init__", this);
            if (this.gameObject.activeInHierarchy)
            {
                this.CallFunction("Awake");
                this.CallFunction("OnEnable");
            }
        }

        private void InitLuaFunction(string funcName)
        {
            // A repeated name is ignored, and a name the table lacks is left out of the cache,
            // which makes CallFunction skip it.
            if (!this._functionsCache.ContainsKey(funcName))
            {
                LuaFunction luaFunction = this._luaTable.GetLuaFunction(funcName);
                if (luaFunction != null)
                {
                    this._functionsCache.Add(funcName, luaFunction);
                }
            }
        }

        private void InitLuaFunctions()
        {
            this.InitLuaFunction("__init__");
            this.InitLuaFunction("Awake");
            this.InitLuaFunction("Start");
            this.InitLuaFunction("Update");
            this.InitLuaFunction("LateUpdate");
            this.InitLuaFunction("FixedUpdate");
            this.InitLuaFunction("OnEnable");
            this.InitLuaFunction("OnDisable");
            this.InitLuaFunction("__destroy__");
        }

        protected void Awake()
        {
            this.CallFunction("Awake");
        }

        protected void FixedUpdate()
        {
            this.CallFunction("FixedUpdate");
        }

        protected void LateUpdate()
        {
            this.CallFunction("LateUpdate");
        }

        protected void OnDestroy()
        {
            // __destroy__ is called first, while the cached functions and the table are still
            // live.
            this.CallFunction("__destroy__");
            foreach (KeyValuePair<string, LuaFunction> current in this._functionsCache)
            {
                if (current.Value != null)
                {
                    current.Value.Dispose();
                }
            }
            this._functionsCache = null;
            if (this._luaTable != null)
            {
                this._luaTable.Dispose();
                this._luaTable = null;
            }
        }

        protected void OnDisable()
        {
            this.CallFunction("OnDisable");
        }

        protected void OnEnable()
        {
            this.CallFunction("OnEnable");
        }

        protected void Start()
        {
            this.CallFunction("Start");
        }

        protected void Update()
        {
            this.CallFunction("Update");
        }
    }
}
