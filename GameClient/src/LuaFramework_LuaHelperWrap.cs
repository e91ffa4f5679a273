/*
 * Registers LuaHelper as a static Lua library rather than a class, so Lua calls LuaHelper.GetType
 * and the two callback helpers without creating an instance. Each binding checks its exact
 * argument count and argument types, then forwards to the C# method of the same name.
 */
using System;
using LuaFramework;
using LuaInterface;

public class LuaFramework_LuaHelperWrap
{
	public static void Register(LuaState L)
	{
		L.BeginStaticLibs("LuaHelper");
		L.RegFunction("GetType", GetType);
		L.RegFunction("OnCallLuaFunc", OnCallLuaFunc);
		L.RegFunction("OnJsonCallFunc", OnJsonCallFunc);
		L.EndStaticLibs();
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int GetType(IntPtr L)
	{
		int result;

		try
		{
			ToLua.CheckArgsCount(L, 1);
			string arg0 = ToLua.CheckString(L, 1);
			// Whatever LuaHelper.GetType returns for the name is pushed as the single result.
			var o = LuaHelper.GetType(arg0);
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
	static int OnCallLuaFunc(IntPtr L)
	{
		int result;

		try
		{
			ToLua.CheckArgsCount(L, 2);
			// Slot 1 must hold a byte buffer. It is wrapped in a LuaByteBuffer and handed over
			// together with the Lua function from slot 2.
			LuaByteBuffer arg0 = new LuaByteBuffer(ToLua.CheckByteBuffer(L, 1));
			LuaFunction arg1 = ToLua.CheckLuaFunction(L, 2);
			LuaHelper.OnCallLuaFunc(arg0, arg1);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int OnJsonCallFunc(IntPtr L)
	{
		int result;

		try
		{
			ToLua.CheckArgsCount(L, 2);
			// The pattern matches OnCallLuaFunc, except that the first argument is a string
			// instead of bytes.
			string arg0 = ToLua.CheckString(L, 1);
			LuaFunction arg1 = ToLua.CheckLuaFunction(L, 2);
			LuaHelper.OnJsonCallFunc(arg0, arg1);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}
}
