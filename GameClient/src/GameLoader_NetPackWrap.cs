/// <summary>
/// Exposes GameLoader.NetPack to Lua scripts through the tolua binding layer, so Lua can create a
/// pack, read typed values from loaded bytes, write typed values and fetch the resulting bytes.
/// Register builds the Lua class table, and each static callback below follows the same pattern:
/// check the argument count, take the NetPack from stack slot 1, convert any remaining Lua
/// argument, call the matching NetPack method, and push its result. Every callback returns how many
/// values it left on the Lua stack. Any C# exception is caught and turned into a Lua error, so
/// exceptions never cross back into native Lua code.
/// </summary>
public class GameLoader_NetPackWrap {
    public GameLoader_NetPackWrap() {
    }
    /// <summary>
    /// Must run once per LuaState before scripts use the class. BeginClass opens the class table
    /// with System.Object as its base, each RegFunction binds a Lua-visible name to a static
    /// callback, and EndClass closes the table, so every RegFunction call has to sit between those
    /// two calls.
    /// </summary>
    public static void Register(LuaInterface.LuaState L) {
        L.BeginClass(typeof(GameLoader.NetPack), typeof(System.Object), null);
        L.RegFunction("LoadBytes", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.LoadBytes));
        L.RegFunction("SetPosition", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.SetPosition));
        L.RegFunction("GetPosition", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.GetPosition));
        L.RegFunction("Push", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.Push));
        L.RegFunction("Get", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.Get));
        L.RegFunction("ReadByte", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.ReadByte));
        L.RegFunction("ReadBoolean", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.ReadBoolean));
        L.RegFunction("ReadShort", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.ReadShort));
        L.RegFunction("ReadInt", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.ReadInt));
        L.RegFunction("ReadLong", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.ReadLong));
        L.RegFunction("ReadString", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.ReadString));
        L.RegFunction("ReadBytes", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.ReadBytes));
        L.RegFunction("WriteByte", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.WriteByte));
        L.RegFunction("WriteBoolean", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.WriteBoolean));
        L.RegFunction("WriteShort", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.WriteShort));
        L.RegFunction("WriteInt", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.WriteInt));
        L.RegFunction("WriteLong", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.WriteLong));
        L.RegFunction("WriteLongString", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.WriteLongString));
        L.RegFunction("WriteBytes", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.WriteBytes));
        L.RegFunction("WriteString", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.WriteString));
        L.RegFunction("GetSendBytes", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.GetSendBytes));
        L.RegFunction("HexString", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap.HexString));
        // Lua constructs instances with NetPack.New(), which runs _CreateGameLoader_NetPack
        // instead of the C# constructor directly.
        L.RegFunction("New", new LuaInterface.LuaCSFunction(GameLoader_NetPackWrap._CreateGameLoader_NetPack));
        // Lets tostring(pack) in Lua go through tolua's generic conversion, which gives the
        // object's C# string form.
        L.RegFunction("__tostring", new LuaInterface.LuaCSFunction(LuaInterface.ToLua.op_ToString));
        L.EndClass();
    }

    /// <summary>
    /// The attribute marks the method as callable from native code, which ahead-of-time compiled
    /// platforms need for any managed method handed to Lua as a C function.
    /// </summary>
    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int _CreateGameLoader_NetPack(System.IntPtr L) {
        try {
            // lua_gettop counts the arguments Lua passed. A dot call NetPack.New() gives 0, but a
            // colon call NetPack:New() passes the class table as well, so count is 1 and the else
            // branch raises an error.
            int count = LuaInterface.LuaDLL.lua_gettop(L);

            if (count == 0) {
                GameLoader.NetPack obj = new GameLoader.NetPack();
                // PushObject wraps the new instance for Lua, and returning 1 tells Lua there is
                // one result.
                LuaInterface.ToLua.PushObject(L, obj);
                return 1;
            } else {
                // luaL_throw raises a Lua error with this message, and its return value is passed
                // back as the callback's result.
                return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to ctor method: GameLoader.NetPack.New");
            }
        } catch (System.Exception e) {
            // Unlike the other callbacks, this one passes an explicit null as the third argument
            // to toluaL_exception.
            return LuaInterface.LuaDLL.toluaL_exception(L, e, null);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int LoadBytes(System.IntPtr L) {
        try {
            // Lua methods are called with a colon, so stack slot 1 holds the pack and slot 2 the
            // buffer. A dot call with only the buffer gives a count of 1 and fails this check.
            LuaInterface.ToLua.CheckArgsCount(L, 2);
            // CheckObject raises an error when slot 1 is not a NetPack, so obj is never a value of
            // the wrong type past this line.
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            // The check helper reads slot 2 as a byte array and raises an error when the argument
            // does not fit.
            byte[] arg0 = LuaInterface.ToLua.CheckByteBuffer(L, 2);
            obj.LoadBytes(arg0);
            // No values are pushed, so Lua receives nothing from pack:LoadBytes(buf).
            return 0;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int SetPosition(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 2);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            // luaL_checknumber yields a double, and the int cast truncates toward zero: a Lua
            // value of 12.8 reaches SetPosition as 12, and -1.5 as -1.
            int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
            obj.SetPosition(arg0);
            return 0;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int GetPosition(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 1);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            int o = obj.GetPosition();
            // The position goes back as a Lua integer, so pack:GetPosition() returns a whole
            // number.
            LuaInterface.LuaDLL.lua_pushinteger(L, o);
            return 1;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int Push(System.IntPtr L) {
        try {
            // Only the pack itself is expected, so pack:Push() with any extra argument fails the
            // count check.
            LuaInterface.ToLua.CheckArgsCount(L, 1);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            // Nothing is returned to Lua, so any effect of Push stays inside the NetPack instance.
            obj.Push();
            return 0;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int Get(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 1);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            // Like Push, Get takes no arguments and returns nothing, so it only acts on the pack's
            // own state.
            obj.Get();
            return 0;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int ReadByte(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 1);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            byte o = obj.ReadByte();
            // The byte is pushed as a Lua number, so Lua always sees a value from 0 to 255.
            LuaInterface.LuaDLL.lua_pushnumber(L, o);
            return 1;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int ReadBoolean(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 1);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            bool o = obj.ReadBoolean();
            // Pushed as a real Lua boolean, so Lua tests it directly, with no comparison against 0
            // or 1.
            LuaInterface.LuaDLL.lua_pushboolean(L, o);
            return 1;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int ReadShort(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 1);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            short o = obj.ReadShort();
            // Widening from short to number keeps the sign, so a stored -2 reaches Lua as -2 and
            // not as 65534.
            LuaInterface.LuaDLL.lua_pushnumber(L, o);
            return 1;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int ReadInt(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 1);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            int o = obj.ReadInt();
            // The 32-bit value goes to Lua as an integer, matching GetPosition.
            LuaInterface.LuaDLL.lua_pushinteger(L, o);
            return 1;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int ReadLong(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 1);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            // The result is held as a double before it reaches Lua, so integers above 2^53 cannot
            // all be represented: 2^53 + 1 arrives as 2^53.
            double o = obj.ReadLong();
            LuaInterface.LuaDLL.lua_pushnumber(L, o);
            return 1;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int ReadString(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 1);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            string o = obj.ReadString();
            // lua_pushstring copies the C# string into a Lua string for the caller.
            LuaInterface.LuaDLL.lua_pushstring(L, o);
            return 1;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int ReadBytes(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 1);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            byte[] o = obj.ReadBytes();
            // The cast to System.Array picks ToLua.Push's array overload at compile time. Lua
            // therefore receives what that overload pushes for an array, not a Lua string.
            LuaInterface.ToLua.Push(L, (System.Array)o);
            return 1;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int WriteByte(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 2);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            // The Lua number is truncated by the byte cast, so 65.9 is written as 65. Range is not
            // checked in this callback.
            byte arg0 = (byte)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
            obj.WriteByte(arg0);
            return 0;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int WriteBoolean(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 2);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            // luaL_checkboolean requires a boolean in slot 2 and raises an error otherwise.
            bool arg0 = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
            obj.WriteBoolean(arg0);
            return 0;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int WriteShort(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 2);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            // The short cast truncates toward zero as in WriteByte, so -7.6 is written as -7.
            short arg0 = (short)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
            obj.WriteShort(arg0);
            return 0;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int WriteInt(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 2);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            // Same conversion as SetPosition: a double from Lua cut to int by truncation.
            int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
            obj.WriteInt(arg0);
            return 0;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int WriteLong(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 2);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            // Lua numbers already arrive as doubles, so this value reaches WriteLong unchanged and
            // has the same 2^53 precision limit as ReadLong's result.
            double arg0 = (double)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
            obj.WriteLong(arg0);
            return 0;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int WriteLongString(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 2);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            // CheckString requires a string argument in slot 2 and raises an error otherwise.
            string arg0 = LuaInterface.ToLua.CheckString(L, 2);
            // WriteLongString and WriteString receive the same converted string. Any difference in
            // how it is encoded lies inside NetPack.
            obj.WriteLongString(arg0);
            return 0;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int WriteBytes(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 2);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            // The same byte-buffer conversion as LoadBytes, but the bytes go to WriteBytes.
            byte[] arg0 = LuaInterface.ToLua.CheckByteBuffer(L, 2);
            obj.WriteBytes(arg0);
            return 0;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int WriteString(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 2);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            // The argument is converted exactly as in WriteLongString, and only the NetPack method
            // called differs.
            string arg0 = LuaInterface.ToLua.CheckString(L, 2);
            obj.WriteString(arg0);
            return 0;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int GetSendBytes(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 1);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            // The bytes GetSendBytes returns are pushed like ReadBytes' result, through the array
            // overload of ToLua.Push.
            byte[] o = obj.GetSendBytes();
            LuaInterface.ToLua.Push(L, (System.Array)o);
            return 1;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
    static int HexString(System.IntPtr L) {
        try {
            LuaInterface.ToLua.CheckArgsCount(L, 1);
            GameLoader.NetPack obj = (GameLoader.NetPack)LuaInterface.ToLua.CheckObject(L, 1, typeof(GameLoader.NetPack));
            // The text is built by NetPack and handed to Lua as a plain string, so scripts can
            // print or log it.
            string o = obj.HexString();
            LuaInterface.LuaDLL.lua_pushstring(L, o);
            return 1;
        } catch (System.Exception e) {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }


}
