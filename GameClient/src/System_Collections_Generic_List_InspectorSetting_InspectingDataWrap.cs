/*
 * Registers a Lua class for List<InspectingData> whose one method, Add, requires exactly two
 * arguments, reads the list and the row from the Lua stack by type, appends the row and returns
 * nothing to Lua; any exception goes to LuaDLL.toluaL_exception.
 */
using System;
using System.Collections.Generic;
using InspectorSetting;
using LuaInterface;

/// <summary>
/// Exposes the inspector's List&lt;InspectingData&gt; to Lua with only Add: the list a table's
/// UpdateInspectingDataList(self, list) fills.
/// </summary>
public class System_Collections_Generic_List_InspectorSetting_InspectingDataWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(List<InspectingData>), typeof(System.Object), "System.Collections.Generic.List_InspectorSetting_InspectingData");
		L.RegFunction("Add", Add);
		L.EndClass();
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Add(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			List<InspectingData> obj = (List<InspectingData>)ToLua.CheckObject(L, 1, typeof(List<InspectingData>));
			InspectingData arg0 = (InspectingData)ToLua.CheckObject(L, 2, typeof(InspectingData));
			obj.Add(arg0);
			// Zero tells Lua the call pushed no results.
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
}
