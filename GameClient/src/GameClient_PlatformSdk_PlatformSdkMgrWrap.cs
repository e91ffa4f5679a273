/*
 * Binds PlatformSdkMgr for Lua. instance is registered with only a getter and both handlers with
 * only a setter, so a script can install a handler but has no way to read it back.
 */
using System;
using GameClient.PlatformSdk;
using LuaInterface;

/// <summary>
/// Exposes PlatformSdkMgr's instance and the two handlers scripts set: luaExitHandler (called by
/// Escape instead of the exit dialog) and luaSDKHandler (given each business callback's JSON).
/// </summary>
public class GameClient_PlatformSdk_PlatformSdkMgrWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(PlatformSdkMgr), typeof(UnityEngine.MonoBehaviour));
		L.RegVar("instance", get_instance, null);
		L.RegVar("luaExitHandler", null, set_luaExitHandler);
		L.RegVar("luaSDKHandler", null, set_luaSDKHandler);
		L.EndClass();
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int get_instance(IntPtr L)
	{
		try
		{
			ToLua.Push(L, PlatformSdkMgr.instance);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int set_luaExitHandler(IntPtr L)
	{
		try
		{
			PlatformSdkMgr obj = (PlatformSdkMgr)ToLua.CheckObject(L, 1, typeof(PlatformSdkMgr));
			LuaTypes funcType = LuaDLL.lua_type(L, 2);

			// A value that is not a Lua function must already be an Action object, which
			// CheckObject checks and casts.
			if (funcType != LuaTypes.LUA_TFUNCTION)
			{
				obj.luaExitHandler = (Action)ToLua.CheckObject(L, 2, typeof(Action));
			}
			else
			{
				LuaFunction func = ToLua.ToLuaFunction(L, 2);
				// A Lua function is wrapped through DelegateFactory, which caches by delegate type
				// and function. Setting the same function twice stores the same Action.
				obj.luaExitHandler = DelegateFactory.CreateDelegate(typeof(Action), func) as Action;
			}

			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int set_luaSDKHandler(IntPtr L)
	{
		try
		{
			PlatformSdkMgr obj = (PlatformSdkMgr)ToLua.CheckObject(L, 1, typeof(PlatformSdkMgr));
			LuaTypes funcType = LuaDLL.lua_type(L, 2);

			if (funcType != LuaTypes.LUA_TFUNCTION)
			{
				// Same split as the exit handler, but for the one-string delegate that gets each
				// business callback's JSON.
				obj.luaSDKHandler = (Action<string>)ToLua.CheckObject(L, 2, typeof(Action<string>));
			}
			else
			{
				LuaFunction func = ToLua.ToLuaFunction(L, 2);
				// DelegateFactory builds only Action, Action<string> and Action<long, long>. This
				// handler's type must stay among those, or the setter throws ArgumentException.
				obj.luaSDKHandler = DelegateFactory.CreateDelegate(typeof(Action<string>), func) as Action<string>;
			}

			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
}
