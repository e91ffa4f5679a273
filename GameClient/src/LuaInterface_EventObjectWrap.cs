/*
 * Registers LuaInterface.EventObject with Lua. Using + or - on an event object with a Lua function
 * stores that function and an Add or Sub operation on the object, then returns the same object.
 * tostring on it yields the C# ToString text.
 */
using System;
using UnityEngine;
using LuaInterface;

public class LuaInterface_EventObjectWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(LuaInterface.EventObject), typeof(System.Object));
		L.RegFunction("__add", op_Addition);
		L.RegFunction("__sub", op_Subtraction);
		L.RegFunction("__tostring", Lua_ToString);
		L.EndClass();
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int op_Subtraction(IntPtr L)
	{
		int result;
		try
		{
			// Argument 1 must be an EventObject and argument 2 a Lua function; a mismatch throws,
			// and the catch turns it into a Lua error.
			LuaInterface.EventObject obj = (LuaInterface.EventObject)ToLua.CheckObject(L, 1, typeof(LuaInterface.EventObject));
			obj.func = ToLua.CheckLuaFunction(L, 2);
			obj.op = LuaInterface.EventOp.Sub;
			// The same object is returned, so Lua writes obj = obj - f and the EventObject carries
			// the function and operation.
			ToLua.Push(L, obj);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int op_Addition(IntPtr L)
	{
		int result;
		try
		{
			LuaInterface.EventObject obj = (LuaInterface.EventObject)ToLua.CheckObject(L, 1, typeof(LuaInterface.EventObject));
			obj.func = ToLua.CheckLuaFunction(L, 2);
			obj.op = LuaInterface.EventOp.Add;
			ToLua.Push(L, obj);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int Lua_ToString(IntPtr L)
    {
        // A nil or non-object argument yields nil instead of an error.
        object obj = ToLua.ToObject(L, 1);

        if (obj != null)
        {
            LuaDLL.lua_pushstring(L, obj.ToString());
        }
        else
        {
            LuaDLL.lua_pushnil(L);
        }

        return 1;
    }
}
