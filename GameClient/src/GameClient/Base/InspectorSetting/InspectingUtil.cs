/*
 * Static helpers that attach a Lua-backed inspector to a GameObject and remove every inspector
 * component from one.
 */
using InspectorSetting;
using LuaInterface;
using System;
using UnityEngine;

namespace GameClient.Base.InspectorSetting
{
    public static class InspectingUtil
    {
        public static void Inspect(LuaTable table, GameObject gameObject)
        {
            InspectingTool.Inspect(new InspectingToLua(table), gameObject);
        }
        /// <summary>
        /// 移除自身挂载的检查器
        /// </summary>
        /// <param name="gameObject"></param>
        public static void ClearInspectors(GameObject gameObject)
        {
            // Outside the editor nothing is removed. Destroy takes effect at the end of the frame,
            // so the components remain until then.
            if (Application.isEditor)
            {
                BeInspectedBehaviour[] inspectorComps = gameObject.GetComponents<BeInspectedBehaviour>();
                for (int i = 0; i < inspectorComps.Length; i++)
                {
                    UnityEngine.Object.Destroy(inspectorComps[i]);
                    inspectorComps[i] = null;
                }
            }
        }
    }
}
