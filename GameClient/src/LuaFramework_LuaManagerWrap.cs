/*
 * Binds LuaManager to Lua as a MonoBehaviour subclass, with instance methods, a static instance
 * slot, equality and string conversion. Each LuaManager method binding except CallFunction checks
 * an exact argument count that includes the manager in slot 1. It then casts slot 1 to LuaManager
 * and forwards the remaining arguments. DoFile and CallFunction push their object array back as
 * one value, and the other methods return nothing to Lua.
 */
using System;
using LuaFramework;
using LuaInterface;
using UnityEngine;

public class LuaFramework_LuaManagerWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(LuaManager), typeof(UnityEngine.MonoBehaviour));
		L.RegFunction("Setup", Setup);
		L.RegFunction("UnloadBundle", UnloadBundle);
		L.RegFunction("AddBundle", AddBundle);
		L.RegFunction("DoFile", DoFile);
		L.RegFunction("CallFunction", CallFunction);
		L.RegFunction("LuaGC", LuaGC);
		L.RegFunction("OpenZbsDebugger", OpenZbsDebugger);
		L.RegFunction("__eq", op_Equality);
		L.RegFunction("__tostring", ToLua.op_ToString);
		// Registering a setter lets Lua replace the static LuaManager.instance, and because the
		// field is static, an assignment made from Lua changes it for C# as well.
		L.RegVar("instance", get_instance, set_instance);
		L.EndClass();
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int Setup(IntPtr L)
	{
		int result;

		try
		{
			ToLua.CheckArgsCount(L, 1);
			// Lua's colon syntax, as in mgr:Setup(), passes the manager as the first argument.
			// That is why every count checked here is one higher than the C# parameter list.
			LuaManager obj = (LuaManager)ToLua.CheckObject(L, 1, typeof(LuaManager));
			obj.Setup();
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int UnloadBundle(IntPtr L)
	{
		int result;

		try
		{
			ToLua.CheckArgsCount(L, 2);
			LuaManager obj = (LuaManager)ToLua.CheckObject(L, 1, typeof(LuaManager));
			string arg0 = ToLua.CheckString(L, 2);
			obj.UnloadBundle(arg0);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int AddBundle(IntPtr L)
	{
		int result;

		try
		{
			ToLua.CheckArgsCount(L, 3);
			LuaManager obj = (LuaManager)ToLua.CheckObject(L, 1, typeof(LuaManager));
			// AddBundle expects three values: the manager, an AssetBundle checked as a Unity
			// object, and a string name.
			AssetBundle arg0 = (AssetBundle)ToLua.CheckUnityObject(L, 2, typeof(AssetBundle));
			string arg1 = ToLua.CheckString(L, 3);
			obj.AddBundle(arg0, arg1);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int DoFile(IntPtr L)
	{
		int result;

		try
		{
			ToLua.CheckArgsCount(L, 2);
			LuaManager obj = (LuaManager)ToLua.CheckObject(L, 1, typeof(LuaManager));
			string arg0 = ToLua.CheckString(L, 2);
			// The object array is pushed as one value and the method returns 1, so Lua receives a
			// single array rather than separate return values.
			object[] o = obj.DoFile(arg0);
			ToLua.Push(L, o);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int CallFunction(IntPtr L)
	{
		int result;

		try
		{
			// CallFunction takes a variable argument list, so it skips CheckArgsCount. For
			// mgr:CallFunction("Foo", 1, 2) the count is 4, and slots 3 and 4 become a two-element
			// parameter array (count - 2 = 2).
			int count = LuaDLL.lua_gettop(L);
			LuaManager obj = (LuaManager)ToLua.CheckObject(L, 1, typeof(LuaManager));
			// A call without a function name fails at this step, because slot 2 must be a string.
			string arg0 = ToLua.CheckString(L, 2);
			object[] arg1 = ToLua.ToParamsObject(L, 3, count - 2);
			object[] o = obj.CallFunction(arg0, arg1);
			ToLua.Push(L, o);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int LuaGC(IntPtr L)
	{
		int result;

		try
		{
			ToLua.CheckArgsCount(L, 1);
			LuaManager obj = (LuaManager)ToLua.CheckObject(L, 1, typeof(LuaManager));
			obj.LuaGC();
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int OpenZbsDebugger(IntPtr L)
	{
		int result;

		try
		{
			ToLua.CheckArgsCount(L, 2);
			LuaManager obj = (LuaManager)ToLua.CheckObject(L, 1, typeof(LuaManager));
			string arg0 = ToLua.CheckString(L, 2);
			obj.OpenZbsDebugger(arg0);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int op_Equality(IntPtr L)
	{
		int result;

		try
		{
			ToLua.CheckArgsCount(L, 2);
			// Operands are read with ToObject and then cast, so a value that is not a Unity object
			// makes the cast throw, and the catch turns that into a Lua error.
			UnityEngine.Object arg0 = (UnityEngine.Object)ToLua.ToObject(L, 1);
			UnityEngine.Object arg1 = (UnityEngine.Object)ToLua.ToObject(L, 2);
			bool o = arg0 == arg1;
			LuaDLL.lua_pushboolean(L, o);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_instance(IntPtr L)
	{
		int result;

		try
		{
			ToLua.Push(L, LuaManager.instance);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_instance(IntPtr L)
	{
		int result;

		try
		{
			// The new instance is taken from slot 2 and must be a LuaManager; slot 1 is not read.
			LuaManager arg0 = (LuaManager)ToLua.CheckUnityObject(L, 2, typeof(LuaManager));
			LuaManager.instance = arg0;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}
}
