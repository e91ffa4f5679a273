/*
 * Exposes PCTouchStrategy to Lua with the same ToLua pattern as the mobile wrapper. It binds only
 * UpdateTouch, IsTouchingUp and the New constructor, so no UI touch methods are registered for PC
 * objects here.
 */
using System;
using LuaInterface;

public class GameClient_Base_TouchSystem_PCTouchStrategyWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(GameClient.Base.TouchSystem.PCTouchStrategy), typeof(GameClient.Base.TouchSystem.TouchStrategy));
		L.RegFunction("UpdateTouch", UpdateTouch);
		L.RegFunction("IsTouchingUp", IsTouchingUp);
		L.RegFunction("New", _CreateGameClient_Base_TouchSystem_PCTouchStrategy);
		L.RegFunction("__tostring", ToLua.op_ToString);
		L.EndClass();
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int _CreateGameClient_Base_TouchSystem_PCTouchStrategy(IntPtr L)
	{
		try
		{
			int count = LuaDLL.lua_gettop(L);

			// Only a bare New() builds an object; any argument produces a Lua error.
			if (count == 0)
			{
				GameClient.Base.TouchSystem.PCTouchStrategy obj = new GameClient.Base.TouchSystem.PCTouchStrategy();
				ToLua.PushObject(L, obj);
				return 1;
			}
			else
			{
				return LuaDLL.luaL_throw(L, "invalid arguments to ctor method: GameClient.Base.TouchSystem.PCTouchStrategy.New");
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
			// Exactly two stack values are required: the object at index 1 and the number at index
			// 2.
			ToLua.CheckArgsCount(L, 2);
			GameClient.Base.TouchSystem.PCTouchStrategy obj = (GameClient.Base.TouchSystem.PCTouchStrategy)ToLua.CheckObject(L, 1, typeof(GameClient.Base.TouchSystem.PCTouchStrategy));
			// The number is truncated toward zero before the call, so 2.5 becomes 2.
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
			// Called as obj:IsTouchingUp(), only the object itself is on the stack.
			ToLua.CheckArgsCount(L, 1);
			GameClient.Base.TouchSystem.PCTouchStrategy obj = (GameClient.Base.TouchSystem.PCTouchStrategy)ToLua.CheckObject(L, 1, typeof(GameClient.Base.TouchSystem.PCTouchStrategy));
			bool o = obj.IsTouchingUp();
			LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
}
