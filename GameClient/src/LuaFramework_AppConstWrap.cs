/*
 * Exposes the static settings of AppConst to Lua as a class whose fields read and write through
 * small callbacks. Register binds each Lua-visible name to a getter and, for writable settings, to
 * a setter. Every callback works on the static field directly, so an assignment made from Lua
 * changes the value that C# code reads too. Each callback has the same shape: it reads arguments
 * from the Lua stack, touches the field and returns how many values it pushed. Any exception is
 * routed into a Lua error rather than escaping into native code.
 */
using System;
using LuaFramework;
using LuaInterface;

public class LuaFramework_AppConstWrap
{
	/// <summary>
	/// BeginClass and EndClass bracket every name registered between them, and AppConst is declared
	/// to Lua with System.Object as its base type.
	/// </summary>
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(AppConst), typeof(System.Object));
		L.RegFunction("New", _CreateLuaFramework_AppConst);
		L.RegFunction("__tostring", ToLua.op_ToString);
		// A null setter makes the name read-only from Lua. AppName, LuaTempDir, ExtName, AssetDir,
		// luaDir and FrameworkRoot have only getters, while the other seven names also accept
		// assignment.
		L.RegVar("AppName", get_AppName, null);
		L.RegVar("LuaTempDir", get_LuaTempDir, null);
		L.RegVar("ExtName", get_ExtName, null);
		L.RegVar("AssetDir", get_AssetDir, null);
		L.RegVar("IsEditor", get_IsEditor, set_IsEditor);
		L.RegVar("DebugMode", get_DebugMode, set_DebugMode);
		L.RegVar("LuaByteMode", get_LuaByteMode, set_LuaByteMode);
		L.RegVar("LuaBundleMode", get_LuaBundleMode, set_LuaBundleMode);
		L.RegVar("editorLuaOutputDir", get_editorLuaOutputDir, set_editorLuaOutputDir);
		L.RegVar("isReleaseMode", get_isReleaseMode, set_isReleaseMode);
		L.RegVar("luaCodePath", get_luaCodePath, set_luaCodePath);
		L.RegVar("luaDir", get_luaDir, null);
		L.RegVar("FrameworkRoot", get_FrameworkRoot, null);
		L.EndClass();
	}

	/// <summary>
	/// The attribute lets native Lua code call the static method back on ahead-of-time compiled
	/// platforms, such as IL2CPP builds.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int _CreateLuaFramework_AppConst(IntPtr L)
	{
		try
		{
			// lua_gettop gives the number of arguments Lua passed, and only a bare call is
			// accepted: AppConst.New() yields one new object, while AppConst.New(1) raises the
			// ctor error.
			int count = LuaDLL.lua_gettop(L);

			if (count == 0)
			{
				AppConst obj = new AppConst();
				ToLua.PushObject(L, obj);
				// Returning 1 tells Lua that the pushed object is the call's single result.
				return 1;
			}
			else
			{
				return LuaDLL.luaL_throw(L, "invalid arguments to ctor method: LuaFramework.AppConst.New");
			}
		}
		catch (Exception e)
		{
			// toluaL_exception turns the managed exception into a Lua error, so the exception
			// never unwinds through the native Lua frames.
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_AppName(IntPtr L)
	{
		int result;

		try
		{
			// Getters push the current static value and return 1. They read no arguments, so
			// anything Lua left on the stack is ignored.
			LuaDLL.lua_pushstring(L, AppConst.AppName);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_LuaTempDir(IntPtr L)
	{
		int result;

		try
		{
			LuaDLL.lua_pushstring(L, AppConst.LuaTempDir);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_ExtName(IntPtr L)
	{
		int result;

		try
		{
			LuaDLL.lua_pushstring(L, AppConst.ExtName);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_AssetDir(IntPtr L)
	{
		int result;

		try
		{
			LuaDLL.lua_pushstring(L, AppConst.AssetDir);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_IsEditor(IntPtr L)
	{
		int result;

		try
		{
			// Boolean settings go through lua_pushboolean, so Lua sees true or false.
			LuaDLL.lua_pushboolean(L, AppConst.IsEditor);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_DebugMode(IntPtr L)
	{
		int result;

		try
		{
			LuaDLL.lua_pushboolean(L, AppConst.DebugMode);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_LuaByteMode(IntPtr L)
	{
		int result;

		try
		{
			LuaDLL.lua_pushboolean(L, AppConst.LuaByteMode);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_LuaBundleMode(IntPtr L)
	{
		int result;

		try
		{
			LuaDLL.lua_pushboolean(L, AppConst.LuaBundleMode);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_editorLuaOutputDir(IntPtr L)
	{
		int result;

		try
		{
			LuaDLL.lua_pushstring(L, AppConst.editorLuaOutputDir);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_isReleaseMode(IntPtr L)
	{
		int result;

		try
		{
			// isReleaseMode is string-typed in C#, so it is pushed with lua_pushstring like the
			// path settings, not as a boolean.
			LuaDLL.lua_pushstring(L, AppConst.isReleaseMode);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_luaCodePath(IntPtr L)
	{
		int result;

		try
		{
			LuaDLL.lua_pushstring(L, AppConst.luaCodePath);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_luaDir(IntPtr L)
	{
		int result;

		try
		{
			LuaDLL.lua_pushstring(L, AppConst.luaDir);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_FrameworkRoot(IntPtr L)
	{
		int result;

		try
		{
			LuaDLL.lua_pushstring(L, AppConst.FrameworkRoot);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_IsEditor(IntPtr L)
	{
		int result;

		try
		{
			// Setters read the assigned value from stack slot 2 and leave slot 1 unread.
			// luaL_checkboolean runs before the assignment, so a value it rejects never reaches
			// the field.
			bool arg0 = LuaDLL.luaL_checkboolean(L, 2);
			AppConst.IsEditor = arg0;
			// Returning 0 means the assignment gives no values back to Lua.
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_DebugMode(IntPtr L)
	{
		int result;

		try
		{
			bool arg0 = LuaDLL.luaL_checkboolean(L, 2);
			AppConst.DebugMode = arg0;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_LuaByteMode(IntPtr L)
	{
		int result;

		try
		{
			bool arg0 = LuaDLL.luaL_checkboolean(L, 2);
			AppConst.LuaByteMode = arg0;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_LuaBundleMode(IntPtr L)
	{
		int result;

		try
		{
			bool arg0 = LuaDLL.luaL_checkboolean(L, 2);
			AppConst.LuaBundleMode = arg0;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_editorLuaOutputDir(IntPtr L)
	{
		int result;

		try
		{
			// CheckString requires a string in slot 2 before the static field is replaced;
			// isReleaseMode and luaCodePath use the same guard.
			string arg0 = ToLua.CheckString(L, 2);
			AppConst.editorLuaOutputDir = arg0;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_isReleaseMode(IntPtr L)
	{
		int result;

		try
		{
			string arg0 = ToLua.CheckString(L, 2);
			AppConst.isReleaseMode = arg0;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_luaCodePath(IntPtr L)
	{
		int result;

		try
		{
			string arg0 = ToLua.CheckString(L, 2);
			// The static field itself is overwritten, so later reads of AppConst.luaCodePath from
			// C# see the value Lua assigned.
			AppConst.luaCodePath = arg0;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}

		return result;
	}
}
