/*
 * Exposes the TouchStrategy base class to Lua. It binds the two shared methods and four touch
 * fields, each field through a getter and setter callback pair. Subclass wrappers name this class
 * as their base, so their objects reach these fields in Lua. No New is registered, so Lua scripts
 * cannot construct a TouchStrategy directly from this wrapper. Methods check argument count and
 * type up front. Field accessors instead rely on the cast and on catching exceptions to report bad
 * input.
 */
using System;
using LuaInterface;

public class GameClient_Base_TouchSystem_TouchStrategyWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(GameClient.Base.TouchSystem.TouchStrategy), typeof(System.Object));
		L.RegFunction("UpdateTouch", UpdateTouch);
		L.RegFunction("IsTouchingUp", IsTouchingUp);
		L.RegFunction("__tostring", ToLua.op_ToString);
		// RegVar pairs a getter and a setter, so Lua reads obj.touchX and assigns obj.touchX = v
		// as if it were a plain field.
		L.RegVar("touchX", get_touchX, set_touchX);
		L.RegVar("touchY", get_touchY, set_touchY);
		L.RegVar("touchPhase", get_touchPhase, set_touchPhase);
		L.RegVar("touchFingerId", get_touchFingerId, set_touchFingerId);
		L.EndClass();
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int UpdateTouch(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			// CheckObject rejects any value that is not a TouchStrategy, including subclasses'
			// siblings of unrelated types, before the call.
			GameClient.Base.TouchSystem.TouchStrategy obj = (GameClient.Base.TouchSystem.TouchStrategy)ToLua.CheckObject(L, 1, typeof(GameClient.Base.TouchSystem.TouchStrategy));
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
			ToLua.CheckArgsCount(L, 1);
			GameClient.Base.TouchSystem.TouchStrategy obj = (GameClient.Base.TouchSystem.TouchStrategy)ToLua.CheckObject(L, 1, typeof(GameClient.Base.TouchSystem.TouchStrategy));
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
	static int get_touchX(IntPtr L)
	{
		object o = null; GameClient.Base.TouchSystem.TouchStrategy obj = null;

		

		try
		{
			// ToObject does not check the type. A value of the wrong kind fails in the cast below,
			// and that exception's message is what Lua sees.
			o = ToLua.ToObject(L, 1);
			obj = (GameClient.Base.TouchSystem.TouchStrategy)o;
			float ret = obj.touchX;
			// The float is widened to a Lua number, so no precision is lost on the way out.
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			// A null o means the Lua side passed nil. The message then names the field instead of
			// surfacing a bare null-reference error.
			return LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index touchX on a nil value" : e.Message);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int get_touchY(IntPtr L)
	{
		object o = null; GameClient.Base.TouchSystem.TouchStrategy obj = null;

		

		try
		{
			o = ToLua.ToObject(L, 1);
			obj = (GameClient.Base.TouchSystem.TouchStrategy)o;
			float ret = obj.touchY;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index touchY on a nil value" : e.Message);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int get_touchPhase(IntPtr L)
	{
		object o = null; GameClient.Base.TouchSystem.TouchStrategy obj = null;

		

		try
		{
			o = ToLua.ToObject(L, 1);
			obj = (GameClient.Base.TouchSystem.TouchStrategy)o;
			int ret = obj.touchPhase;
			// touchPhase is an int, so it is pushed as a Lua integer rather than a float number.
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index touchPhase on a nil value" : e.Message);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int get_touchFingerId(IntPtr L)
	{
		object o = null; GameClient.Base.TouchSystem.TouchStrategy obj = null;

		

		try
		{
			o = ToLua.ToObject(L, 1);
			obj = (GameClient.Base.TouchSystem.TouchStrategy)o;
			int ret = obj.touchFingerId;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index touchFingerId on a nil value" : e.Message);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int set_touchX(IntPtr L)
	{
		object o = null; GameClient.Base.TouchSystem.TouchStrategy obj = null;

		

		try
		{
			o = ToLua.ToObject(L, 1);
			obj = (GameClient.Base.TouchSystem.TouchStrategy)o;
			// For a field assignment the object sits at index 1 and the new value at index 2. The
			// Lua double is narrowed to float, so extra precision is dropped.
			float arg0 = (float)LuaDLL.luaL_checknumber(L, 2);
			obj.touchX = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index touchX on a nil value" : e.Message);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int set_touchY(IntPtr L)
	{
		object o = null; GameClient.Base.TouchSystem.TouchStrategy obj = null;

		

		try
		{
			o = ToLua.ToObject(L, 1);
			obj = (GameClient.Base.TouchSystem.TouchStrategy)o;
			float arg0 = (float)LuaDLL.luaL_checknumber(L, 2);
			obj.touchY = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index touchY on a nil value" : e.Message);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int set_touchPhase(IntPtr L)
	{
		object o = null; GameClient.Base.TouchSystem.TouchStrategy obj = null;

		

		try
		{
			o = ToLua.ToObject(L, 1);
			obj = (GameClient.Base.TouchSystem.TouchStrategy)o;
			// The cast truncates toward zero: assigning 1.7 stores 1. A non-number raises a Lua
			// error, and the field keeps its old value.
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.touchPhase = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index touchPhase on a nil value" : e.Message);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int set_touchFingerId(IntPtr L)
	{
		object o = null; GameClient.Base.TouchSystem.TouchStrategy obj = null;

		

		try
		{
			o = ToLua.ToObject(L, 1);
			obj = (GameClient.Base.TouchSystem.TouchStrategy)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			// Setters return zero because assignment yields no value to Lua.
			obj.touchFingerId = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index touchFingerId on a nil value" : e.Message);
		}
	}
}
