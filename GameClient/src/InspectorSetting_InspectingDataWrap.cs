/*
 * Binds InspectingData for Lua. A script can create a row with New and set its name and value, but
 * nothing here registers a way to read the fields back.
 */
using System;
using InspectorSetting;
using LuaInterface;

/// <summary>
/// Exposes InspectingData to Lua: New, and name and value to set, so a table's
/// UpdateInspectingDataList can make the rows it adds.
/// </summary>
public class InspectorSetting_InspectingDataWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(InspectingData), typeof(System.Object));
		L.RegFunction("New", _CreateInspectorSetting_InspectingData);
		// Only a setter is registered, so a script can write row.name but has no getter for it.
		L.RegVar("name", null, set_name);
		L.RegVar("value", null, set_value);
		L.EndClass();
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int _CreateInspectorSetting_InspectingData(IntPtr L)
	{
		try
		{
			int count = LuaDLL.lua_gettop(L);

			// Only a call with no arguments builds a row. Any argument makes New raise a Lua error
			// naming the constructor.
			if (count == 0)
			{
				InspectingData obj = new InspectingData();
				ToLua.PushObject(L, obj);
				return 1;
			}

			return LuaDLL.luaL_throw(L, "invalid arguments to ctor method: InspectorSetting.InspectingData.New");
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int set_name(IntPtr L)
	{
		try
		{
			// Index 1 is the row itself: a Lua assignment such as row.name = x reaches this setter
			// as (row, x).
			InspectingData obj = (InspectingData)ToLua.CheckObject(L, 1, typeof(InspectingData));
			obj.name = ToLua.CheckString(L, 2);
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int set_value(IntPtr L)
	{
		try
		{
			InspectingData obj = (InspectingData)ToLua.CheckObject(L, 1, typeof(InspectingData));
			// The string at stack index 2 becomes the value text the inspector shows.
			obj.value = ToLua.CheckString(L, 2);
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
}
