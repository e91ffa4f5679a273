/*
 * Binds the InspectingUtil helpers to Lua. Each entry point checks its arguments on the Lua stack,
 * calls the C# helper and returns 0, so the script gets no return values.
 */
using System;
using GameClient.Base.InspectorSetting;
using LuaInterface;
using UnityEngine;

/// <summary>
/// Registered as a static library: scripts call InspectingUtil.Inspect(table, gameObject) and
/// InspectingUtil.ClearInspectors(gameObject) with no instance.
/// </summary>
public class GameClient_Base_InspectorSetting_InspectingUtilWrap
{
	public static void Register(LuaState L)
	{
		L.BeginStaticLibs("GameClient.Base.InspectorSetting.InspectingUtil");
		L.RegFunction("Inspect", Inspect);
		L.RegFunction("ClearInspectors", ClearInspectors);
		L.EndStaticLibs();
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Inspect(IntPtr L)
	{
		try
		{
			// The call must have exactly two arguments: the table at stack index 1 and a
			// GameObject at index 2. A wrong count or type throws, and the catch below handles it.
			ToLua.CheckArgsCount(L, 2);
			LuaTable arg0 = ToLua.CheckLuaTable(L, 1);
			GameObject arg1 = (GameObject)ToLua.CheckUnityObject(L, 2, typeof(GameObject));
			InspectingUtil.Inspect(arg0, arg1);
			return 0;
		}
		catch (Exception e)
		{
			// Any exception from the checks or from the helper is handed back to the script as a
			// Lua error instead of leaving this callback.
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int ClearInspectors(IntPtr L)
	{
		try
		{
			// Takes one argument, the GameObject whose inspectors are cleared.
			ToLua.CheckArgsCount(L, 1);
			GameObject arg0 = (GameObject)ToLua.CheckUnityObject(L, 1, typeof(GameObject));
			InspectingUtil.ClearInspectors(arg0);
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
}
