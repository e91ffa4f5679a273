/*
 * Lets a Lua table act as an inspected object. When inspection data is requested, it clears the
 * base class list and has the table's UpdateInspectingDataList function fill it.
 */
using InspectorSetting;
using System.Collections.Generic;
using UnityEngine;

namespace GameClient.Base.InspectorSetting
{
    public class InspectingToLua : BeInspectedObject
    {
        private LuaInterface.LuaTable _luaInspecting;

        public InspectingToLua(LuaInterface.LuaTable luaInspecting)
        {
            _luaInspecting = luaInspecting;
        }

        /// <summary>
        /// 获取检查的信息
        /// </summary>
        /// <returns></returns>
        public override List<InspectingData> GetInspectingData()
        {
            // The list is cleared so Lua fills it from scratch; if the table has no such function,
            // the list is returned empty.
            List<InspectingData> list = GetInspectingDataList();
            list.Clear();
            CallLuaFunction("UpdateInspectingDataList", new object[] { list });
            return list;
        }

        /// <summary>
        /// 调用lua方法
        /// </summary>
        private void CallLuaFunction(string funcname, params object[] args)
        {
            LuaInterface.LuaFunction luaFunc = _luaInspecting.GetLuaFunction(funcname);
            if (luaFunc != null)
            {
                luaFunc.BeginPCall();
                // The table itself is pushed first, as the self argument of a Lua method declared
                // with a colon, followed by args in order.
                luaFunc.Push(_luaInspecting);
                foreach (var v in args)
                {
                    luaFunc.Push(v);
                }
                luaFunc.PCall();
                luaFunc.EndPCall();
                // The function handle is looked up and released on every call.
                luaFunc.Dispose();
                luaFunc = null;
            }
        }
    }
}
