/*
 * Exposes MobileTouchStrategy to Lua through ToLua. Register binds Lua names to the static
 * callbacks below. Each callback reads its arguments off the Lua stack, calls the matching C#
 * method and pushes any result back. The int it returns is the number of values it left on the
 * stack for Lua. Any .NET exception is caught and turned into a Lua error, so it does not escape
 * across the native boundary.
 */
using System;
using LuaInterface;

public class GameClient_Base_TouchSystem_MobileTouchStrategyWrap
{
	public static void Register(LuaState L)
	{
		// Naming TouchStrategy as the base lets Lua find inherited members, such as the touch
		// fields, on mobile objects.
		L.BeginClass(typeof(GameClient.Base.TouchSystem.MobileTouchStrategy), typeof(GameClient.Base.TouchSystem.TouchStrategy));
		L.RegFunction("UpdateTouch", UpdateTouch);
		L.RegFunction("IsTouchingUp", IsTouchingUp);
		L.RegFunction("ProcessTouchingUI", ProcessTouchingUI);
		L.RegFunction("ReleaseTouchingUI", ReleaseTouchingUI);
		L.RegFunction("New", _CreateGameClient_Base_TouchSystem_MobileTouchStrategy);
		L.RegFunction("__tostring", ToLua.op_ToString);
		L.EndClass();
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int _CreateGameClient_Base_TouchSystem_MobileTouchStrategy(IntPtr L)
	{
		try
		{
			int count = LuaDLL.lua_gettop(L);

			// Only a bare New() is accepted; New(1) or any other argument list goes to the error
			// branch.
			if (count == 0)
			{
				GameClient.Base.TouchSystem.MobileTouchStrategy obj = new GameClient.Base.TouchSystem.MobileTouchStrategy();
				ToLua.PushObject(L, obj);
				return 1;
			}
			else
			{
				return LuaDLL.luaL_throw(L, "invalid arguments to ctor method: GameClient.Base.TouchSystem.MobileTouchStrategy.New");
			}
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int UpdateTouch(IntPtr L)
	{
		try
		{
			// The count includes the object itself, so obj:UpdateTouch(n) with colon syntax
			// supplies exactly two values.
			ToLua.CheckArgsCount(L, 2);
			GameClient.Base.TouchSystem.MobileTouchStrategy obj = (GameClient.Base.TouchSystem.MobileTouchStrategy)ToLua.CheckObject(L, 1, typeof(GameClient.Base.TouchSystem.MobileTouchStrategy));
			// The Lua number is truncated toward zero, so 3.9 reaches UpdateTouch as 3. A
			// non-number raises a Lua error before the call is made.
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.UpdateTouch(arg0);
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int IsTouchingUp(IntPtr L)
	{
		try
		{
			// Only the object is expected here, so any extra argument is rejected.
			ToLua.CheckArgsCount(L, 1);
			GameClient.Base.TouchSystem.MobileTouchStrategy obj = (GameClient.Base.TouchSystem.MobileTouchStrategy)ToLua.CheckObject(L, 1, typeof(GameClient.Base.TouchSystem.MobileTouchStrategy));
			bool o = obj.IsTouchingUp();
			LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int ProcessTouchingUI(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			GameClient.Base.TouchSystem.MobileTouchStrategy obj = (GameClient.Base.TouchSystem.MobileTouchStrategy)ToLua.CheckObject(L, 1, typeof(GameClient.Base.TouchSystem.MobileTouchStrategy));
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			// The bool result is pushed as a Lua boolean, and the callback reports one return
			// value.
			bool o = obj.ProcessTouchingUI(arg0);
			LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int ReleaseTouchingUI(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			GameClient.Base.TouchSystem.MobileTouchStrategy obj = (GameClient.Base.TouchSystem.MobileTouchStrategy)ToLua.CheckObject(L, 1, typeof(GameClient.Base.TouchSystem.MobileTouchStrategy));
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.ReleaseTouchingUI(arg0);
			// Returns zero because ReleaseTouchingUI gives Lua nothing back.
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
}
