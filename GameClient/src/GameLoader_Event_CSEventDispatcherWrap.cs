/// <summary>
/// Exposes CSEventDispatcher to Lua through ToLua. Register fills a class table whose entries point
/// at the static callbacks below. Each callback reads its arguments off the Lua stack, calls the
/// dispatcher and returns how many values it pushed. Instance methods expect the dispatcher in slot
/// 1, so Lua must call them with a colon. A C# exception in any callback becomes a Lua error via
/// toluaL_exception. The instance property lets Lua read or replace the single static dispatcher
/// that C# code also uses.
/// </summary>
public class GameLoader_Event_CSEventDispatcherWrap
{
	public static void Register(LuaInterface.LuaState L)
	{
		L.BeginClass(typeof(GameLoader.Event.CSEventDispatcher), typeof(System.Object));
		L.RegFunction("AddEventListener", AddEventListener);
		L.RegFunction("RemoveEventListener", RemoveEventListener);
		L.RegFunction("TriggerEvent", TriggerEvent);
		L.RegFunction("New", _CreateGameLoader_Event_CSEventDispatcher);
		L.RegFunction("__tostring", LuaInterface.ToLua.op_ToString);
		// Writing instance from Lua replaces the dispatcher that C# code reads from the static
		// field.
		L.RegVar("instance", get_instance, set_instance);
		L.EndClass();
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int _CreateGameLoader_Event_CSEventDispatcher(System.IntPtr L)
	{
		try
		{
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			// Only the argument-free constructor exists: Dispatcher.New() pushes one object, while
			// Dispatcher.New(x) has a count of 1 and raises a Lua error.
			if (count == 0)
			{
				GameLoader.Event.CSEventDispatcher obj = new GameLoader.Event.CSEventDispatcher();
				LuaInterface.ToLua.PushObject(L, obj);
				return 1;
			}

			return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to ctor method: GameLoader.Event.CSEventDispatcher.New");
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int AddEventListener(System.IntPtr L)
	{
		try
		{
			// Three slots are required: the dispatcher, the event name and the listener. A dot
			// call such as obj.AddEventListener(name, f) supplies only two and fails here.
			LuaInterface.ToLua.CheckArgsCount(L, 3);
			GameLoader.Event.CSEventDispatcher obj = (GameLoader.Event.CSEventDispatcher)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.Event.CSEventDispatcher));
			string arg0 = LuaInterface.ToLua.CheckString(L, 2);
			System.Action<string> arg1 = null;
			LuaInterface.LuaTypes funcType = LuaInterface.LuaDLL.lua_type(L, 3);

			// A value that is not a Lua function must already be an Action<string>, because
			// CheckObject raises a Lua error for other types.
			if (funcType != LuaInterface.LuaTypes.LUA_TFUNCTION)
			{
				arg1 = (System.Action<string>)LuaInterface.ToLua.CheckObject(L, 3, typeof(System.Action<string>));
			}
			else
			{
				LuaInterface.LuaFunction func = LuaInterface.ToLua.ToLuaFunction(L, 3);
				arg1 = DelegateFactory.CreateDelegate(typeof(System.Action<string>), func) as System.Action<string>;
			}

			obj.AddEventListener(arg0, arg1);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int RemoveEventListener(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 3);
			GameLoader.Event.CSEventDispatcher obj = (GameLoader.Event.CSEventDispatcher)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.Event.CSEventDispatcher));
			string arg0 = LuaInterface.ToLua.CheckString(L, 2);
			System.Action<string> arg1 = null;
			LuaInterface.LuaTypes funcType = LuaInterface.LuaDLL.lua_type(L, 3);

			if (funcType != LuaInterface.LuaTypes.LUA_TFUNCTION)
			{
				arg1 = (System.Action<string>)LuaInterface.ToLua.CheckObject(L, 3, typeof(System.Action<string>));
			}
			else
			{
				// A new delegate is built for the Lua function on every call. Whether it matches
				// the one added earlier depends on how CSEventDispatcher and DelegateFactory
				// compare delegates.
				LuaInterface.LuaFunction func = LuaInterface.ToLua.ToLuaFunction(L, 3);
				arg1 = DelegateFactory.CreateDelegate(typeof(System.Action<string>), func) as System.Action<string>;
			}

			obj.RemoveEventListener(arg0, arg1);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int TriggerEvent(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 3);
			GameLoader.Event.CSEventDispatcher obj = (GameLoader.Event.CSEventDispatcher)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.Event.CSEventDispatcher));
			string eventName = LuaInterface.ToLua.CheckString(L, 2);
			// The payload is read with CheckString, which matches the single string that each
			// Action<string> listener receives.
			string param = LuaInterface.ToLua.CheckString(L, 3);
			obj.TriggerEvent(eventName, param);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_instance(System.IntPtr L)
	{
		try
		{
			// Returns 1 because exactly one value, the shared dispatcher, is left on the stack.
			LuaInterface.ToLua.PushObject(L, GameLoader.Event.CSEventDispatcher.instance);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int set_instance(System.IntPtr L)
	{
		try
		{
			// The assigned value sits in slot 2, because slot 1 holds the table the property write
			// is applied to.
			GameLoader.Event.CSEventDispatcher arg0 = (GameLoader.Event.CSEventDispatcher)LuaInterface.ToLua.CheckObject(L, 2, typeof(GameLoader.Event.CSEventDispatcher));
			GameLoader.Event.CSEventDispatcher.instance = arg0;
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
}
