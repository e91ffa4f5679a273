/*
 * Makes LuaBehaviour visible to Lua as a MonoBehaviour subclass with a static Create entry point
 * and metamethods for equality and string conversion. Both callbacks check their exact argument
 * count before passing the values on to C#.
 */
using System;
using LuaFramework;
using LuaInterface;
using UnityEngine;

public class LuaFramework_LuaBehaviourWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(LuaBehaviour), typeof(UnityEngine.MonoBehaviour));
		L.RegFunction("Create", Create);
		L.RegFunction("__eq", op_Equality);
		L.RegFunction("__tostring", ToLua.op_ToString);
		L.EndClass();
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int Create(IntPtr L)
	{
		int result;

		try
		{
			ToLua.CheckArgsCount(L, 2);
			// Create needs exactly two arguments, a GameObject in slot 1 and a Lua table in slot
			// 2, and it returns nothing to Lua.
			GameObject arg0 = (GameObject)ToLua.CheckUnityObject(L, 1, typeof(GameObject));
			LuaTable arg1 = ToLua.CheckLuaTable(L, 2);
			LuaBehaviour.Create(arg0, arg1);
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
			UnityEngine.Object arg0 = (UnityEngine.Object)ToLua.ToObject(L, 1);
			UnityEngine.Object arg1 = (UnityEngine.Object)ToLua.ToObject(L, 2);
			// Unity's == on UnityEngine.Object is used, so a destroyed object compares equal to
			// null rather than by raw reference.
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
}
