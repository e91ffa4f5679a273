/// <summary>
/// Exposes FileAccessMgr's static file helpers and settings to Lua through ToLua. Register builds
/// the class table. Each callback checks its argument count, reads strings, callbacks or booleans
/// off the stack, calls the matching static member and pushes any result; a C# exception becomes a
/// Lua error. None of these take a receiver, so Lua must call them with a dot:
/// FileAccessMgr:LoadText(p) puts two values on the stack and fails the count check of 1. The flags
/// and the path are static fields, so a write from Lua changes them for every C# caller.
/// </summary>
public class GameLoader_FileSystem_FileAccessMgrWrap
{
	public static void Register(LuaInterface.LuaState L)
	{
		L.BeginClass(typeof(GameLoader.FileSystem.FileAccessMgr), typeof(System.Object));
		L.RegFunction("GetFileNamesByDir", GetFileNamesByDir);
		L.RegFunction("LoadText", LoadText);
		L.RegFunction("LoadBytes", LoadBytes);
		L.RegFunction("DecompressFile", DecompressFile);
		L.RegFunction("DecompressFile2", DecompressFile2);
		L.RegFunction("IsFileExist", IsFileExist);
		L.RegFunction("New", _CreateGameLoader_FileSystem_FileAccessMgr);
		L.RegFunction("__tostring", LuaInterface.ToLua.op_ToString);
		// Each RegVar pairs a getter with a setter below. Both act on one shared static field.
		L.RegVar("isUseFileSystem", get_isUseFileSystem, set_isUseFileSystem);
		L.RegVar("isCancelDecompress", get_isCancelDecompress, set_isCancelDecompress);
		L.RegVar("runResourcePath", get_runResourcePath, set_runResourcePath);
		L.EndClass();
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int _CreateGameLoader_FileSystem_FileAccessMgr(System.IntPtr L)
	{
		try
		{
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			// Only a zero-argument New is accepted. Any argument makes count nonzero and raises
			// the Lua error below.
			if (count == 0)
			{
				GameLoader.FileSystem.FileAccessMgr obj = new GameLoader.FileSystem.FileAccessMgr();
				LuaInterface.ToLua.PushObject(L, obj);
				return 1;
			}

			return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to ctor method: GameLoader.FileSystem.FileAccessMgr.New");
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int GetFileNamesByDir(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			string[] o = GameLoader.FileSystem.FileAccessMgr.GetFileNamesByDir(arg0);
			// The cast to System.Array selects the array overload of Push for the string array.
			LuaInterface.ToLua.Push(L, (System.Array)o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int LoadText(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			string o = GameLoader.FileSystem.FileAccessMgr.LoadText(arg0);
			// The count of 1 tells Lua that the text is the single result.
			LuaInterface.LuaDLL.lua_pushstring(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int LoadBytes(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			byte[] o = GameLoader.FileSystem.FileAccessMgr.LoadBytes(arg0);
			// The bytes are pushed through the same array path as GetFileNamesByDir, not as a Lua
			// string.
			LuaInterface.ToLua.Push(L, (System.Array)o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int DecompressFile(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			System.Action<long, long> arg1 = null;
			// Slot 2 may be a Lua function, which DelegateFactory wraps as an Action<long, long>,
			// or an existing delegate of that type. CheckObject raises a Lua error for any other
			// value.
			LuaInterface.LuaTypes funcType = LuaInterface.LuaDLL.lua_type(L, 2);

			if (funcType != LuaInterface.LuaTypes.LUA_TFUNCTION)
			{
				arg1 = (System.Action<long, long>)LuaInterface.ToLua.CheckObject(L, 2, typeof(System.Action<long, long>));
			}
			else
			{
				LuaInterface.LuaFunction func = LuaInterface.ToLua.ToLuaFunction(L, 2);
				arg1 = DelegateFactory.CreateDelegate(typeof(System.Action<long, long>), func) as System.Action<long, long>;
			}

			// Nothing is pushed, so Lua gets no return value from this call.
			GameLoader.FileSystem.FileAccessMgr.DecompressFile(arg0, arg1);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int DecompressFile2(System.IntPtr L)
	{
		try
		{
			// Three slots are required: the path, the callback and a boolean. For example,
			// DecompressFile2(p, f) has only two values and raises an error before any work
			// starts.
			LuaInterface.ToLua.CheckArgsCount(L, 3);
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			System.Action<long, long> arg1 = null;
			LuaInterface.LuaTypes funcType = LuaInterface.LuaDLL.lua_type(L, 2);

			if (funcType != LuaInterface.LuaTypes.LUA_TFUNCTION)
			{
				arg1 = (System.Action<long, long>)LuaInterface.ToLua.CheckObject(L, 2, typeof(System.Action<long, long>));
			}
			else
			{
				LuaInterface.LuaFunction func = LuaInterface.ToLua.ToLuaFunction(L, 2);
				arg1 = DelegateFactory.CreateDelegate(typeof(System.Action<long, long>), func) as System.Action<long, long>;
			}

			// The flag is checked after the callback is resolved, so a bad slot 3 raises an error
			// only after the delegate for slot 2 has been built.
			bool arg2 = LuaInterface.LuaDLL.luaL_checkboolean(L, 3);
			GameLoader.FileSystem.FileAccessMgr.DecompressFile2(arg0, arg1, arg2);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int IsFileExist(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			bool o = GameLoader.FileSystem.FileAccessMgr.IsFileExist(arg0);
			// The result is pushed as a Lua boolean, so Lua can test it directly in an if.
			LuaInterface.LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_isUseFileSystem(System.IntPtr L)
	{
		try
		{
			// Each getter reads the static field at call time, so Lua sees changes that C# made
			// later, not a copy taken at registration.
			LuaInterface.LuaDLL.lua_pushboolean(L, GameLoader.FileSystem.FileAccessMgr.isUseFileSystem);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_isCancelDecompress(System.IntPtr L)
	{
		try
		{
			LuaInterface.LuaDLL.lua_pushboolean(L, GameLoader.FileSystem.FileAccessMgr.isCancelDecompress);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_runResourcePath(System.IntPtr L)
	{
		try
		{
			LuaInterface.LuaDLL.lua_pushstring(L, GameLoader.FileSystem.FileAccessMgr.runResourcePath);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int set_isUseFileSystem(System.IntPtr L)
	{
		try
		{
			// The setter's value sits in slot 2 because slot 1 holds the class table being written
			// to. luaL_checkboolean reads it before the field changes.
			bool arg0 = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			GameLoader.FileSystem.FileAccessMgr.isUseFileSystem = arg0;
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int set_isCancelDecompress(System.IntPtr L)
	{
		try
		{
			// The wrapper stores the value straight into the static field and performs no other
			// check.
			bool arg0 = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			GameLoader.FileSystem.FileAccessMgr.isCancelDecompress = arg0;
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int set_runResourcePath(System.IntPtr L)
	{
		try
		{
			// The new path has to pass CheckString before the static field is replaced, so a
			// failed check leaves the old value in place.
			string arg0 = LuaInterface.ToLua.CheckString(L, 2);
			GameLoader.FileSystem.FileAccessMgr.runResourcePath = arg0;
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
}
