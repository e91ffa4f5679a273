// Replacement for tolua, a library no registry serves: C# values to Lua and back. A C# object in
// Lua is a userdata holding an id into the object table here, with its class table as metatable.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace LuaInterface
{
    public static class ToLua
    {
        static readonly List<object> objects = new List<object>();
        static readonly Stack<int> freeIds = new Stack<int>();
        /// <summary>The id of a reference-type object's live userdata, so one object is one userdata.</summary>
        static readonly Dictionary<object, int> ids = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// null as nil, bool, numbers, string, byte[] and LuaByteBuffer as strings, LuaFunction and
        /// LuaTable as themselves, an enum as its enum class (a number when none is registered), any
        /// other object as a userdata of the nearest registered class up its bases.
        /// </summary>
        public static void Push(IntPtr L, object o)
        {
            if (o == null)
            {
                LuaDLL.lua_pushnil(L);
            }
            else if (o is bool)
            {
                LuaDLL.lua_pushboolean(L, (bool)o);
            }
            else if (o is string)
            {
                LuaDLL.lua_pushstring(L, (string)o);
            }
            else if (o is byte[])
            {
                LuaDLL.lua_pushbytes(L, (byte[])o);
            }
            else if (o is LuaByteBuffer)
            {
                LuaDLL.lua_pushbytes(L, ((LuaByteBuffer)o).buffer);
            }
            else if (o is LuaBaseRef)
            {
                LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, ((LuaBaseRef)o).reference);
            }
            else if (o is Enum)
            {
                if (!PushUserdata(L, o, true))
                {
                    LuaDLL.lua_pushnumber(L, Convert.ToDouble(o));
                }
            }
            else if (Type.GetTypeCode(o.GetType()) >= TypeCode.SByte && Type.GetTypeCode(o.GetType()) <= TypeCode.Decimal)
            {
                LuaDLL.lua_pushnumber(L, Convert.ToDouble(o));
            }
            else
            {
                PushUserdata(L, o, false);
            }
        }

        public static void PushObject(IntPtr L, object o)
        {
            Push(L, o);
        }

        static bool PushUserdata(IntPtr L, object o, bool exactType)
        {
            LuaDLL.lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, "tolua.classes");
            for (Type t = o.GetType(); ; t = t.BaseType)
            {
                LuaDLL.lua_pushstring(L, t.FullName);
                LuaDLL.lua_rawget(L, -2);
                if (LuaDLL.lua_type(L, -1) == LuaTypes.LUA_TTABLE)
                {
                    break;
                }
                LuaDLL.lua_settop(L, -2);
                if (exactType)
                {
                    LuaDLL.lua_settop(L, -2);
                    return false;
                }
            }
            LuaDLL.lua_remove(L, -2);
            int mt = LuaDLL.lua_gettop(L);
            LuaDLL.lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, "tolua.ubox");
            int id;
            if (!o.GetType().IsValueType && ids.TryGetValue(o, out id))
            {
                LuaDLL.lua_rawgeti(L, -1, id);
                if (LuaDLL.lua_type(L, -1) == LuaTypes.LUA_TUSERDATA)
                {
                    LuaDLL.lua_insert(L, mt);
                    LuaDLL.lua_settop(L, mt);
                    return true;
                }
                LuaDLL.lua_settop(L, -2);
            }
            // A new id even when a collected userdata of o awaits its __gc, which frees the old id.
            id = Alloc(o);
            Marshal.WriteInt32(LuaDLL.lua_newuserdata(L, 4), id);
            LuaDLL.lua_pushvalue(L, mt);
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_rawseti(L, -3, id);
            LuaDLL.lua_insert(L, mt);
            LuaDLL.lua_settop(L, mt);
            return true;
        }

        static int Alloc(object o)
        {
            int id;
            if (freeIds.Count > 0)
            {
                id = freeIds.Pop();
                objects[id] = o;
            }
            else
            {
                id = objects.Count;
                objects.Add(o);
            }
            if (!o.GetType().IsValueType)
            {
                ids[o] = id;
            }
            return id;
        }

        /// <summary>The id in the userdata at idx when it is one of ours (-1 once released), else -2.</summary>
        static int UserdataId(IntPtr L, int idx)
        {
            if (LuaDLL.lua_type(L, idx) != LuaTypes.LUA_TUSERDATA || LuaDLL.lua_getmetatable(L, idx) == 0)
            {
                return -2;
            }
            LuaDLL.lua_pushstring(L, ".bases");
            LuaDLL.lua_rawget(L, -2);
            bool ours = LuaDLL.lua_type(L, -1) == LuaTypes.LUA_TTABLE;
            LuaDLL.lua_settop(L, -3);
            return ours ? Marshal.ReadInt32(LuaDLL.lua_touserdata(L, idx)) : -2;
        }

        /// <summary>__gc: frees the object id held by the userdata at index 1.</summary>
        internal static int Release(IntPtr L)
        {
            int id = UserdataId(L, 1);
            if (id < 0)
            {
                return 0;
            }
            Marshal.WriteInt32(LuaDLL.lua_touserdata(L, 1), -1);
            object o = objects[id];
            objects[id] = null;
            freeIds.Push(id);
            int current;
            if (o != null && !o.GetType().IsValueType && ids.TryGetValue(o, out current) && current == id)
            {
                ids.Remove(o);
            }
            LuaDLL.lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, "tolua.ubox");
            LuaDLL.lua_rawgeti(L, -1, id);
            if (LuaDLL.lua_rawequal(L, -1, 1) != 0)
            {
                LuaDLL.lua_pushnil(L);
                LuaDLL.lua_rawseti(L, -3, id);
            }
            LuaDLL.lua_settop(L, -3);
            return 0;
        }

        /// <summary>Drops the object at index 1: its userdata no longer refers to it.</summary>
        public static void Destroy(IntPtr L)
        {
            Release(L);
        }

        internal static string ToString(IntPtr L, int idx)
        {
            byte[] b = LuaDLL.lua_tobytes(L, idx);
            return b == null ? LuaDLL.lua_type(L, idx).ToString() : Encoding.UTF8.GetString(b);
        }

        /// <summary>The Lua value as C#: bool, double, string, LuaTable, LuaFunction, the object of a userdata, or null.</summary>
        public static object ToObject(IntPtr L, int stackPos)
        {
            switch (LuaDLL.lua_type(L, stackPos))
            {
                case LuaTypes.LUA_TBOOLEAN:
                    return LuaDLL.lua_toboolean(L, stackPos) != 0;
                case LuaTypes.LUA_TNUMBER:
                    return LuaDLL.lua_tonumber(L, stackPos);
                case LuaTypes.LUA_TSTRING:
                    return ToString(L, stackPos);
                case LuaTypes.LUA_TTABLE:
                    return new LuaTable(Ref(L, stackPos), LuaState.Get(L));
                case LuaTypes.LUA_TFUNCTION:
                    return new LuaFunction(Ref(L, stackPos), LuaState.Get(L));
                case LuaTypes.LUA_TUSERDATA:
                    int id = UserdataId(L, stackPos);
                    return id < 0 ? null : objects[id];
                default:
                    return null;
            }
        }

        static int Ref(IntPtr L, int stackPos)
        {
            LuaDLL.lua_pushvalue(L, stackPos);
            return LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
        }

        public static object[] ToParamsObject(IntPtr L, int stackPos, int count)
        {
            object[] list = new object[Math.Max(count, 0)];
            for (int i = 0; i < list.Length; i++)
            {
                list[i] = ToObject(L, stackPos + i);
            }
            return list;
        }

        /// <summary>nil as null, else an object of type t; anything else raises.</summary>
        public static object CheckObject(IntPtr L, int stackPos, Type type)
        {
            if (LuaDLL.lua_type(L, stackPos) == LuaTypes.LUA_TNIL)
            {
                return null;
            }
            object o = UserdataId(L, stackPos) >= 0 ? ToObject(L, stackPos) : null;
            if (!type.IsInstanceOfType(o))
            {
                throw LuaDLL.ArgError(L, stackPos, type.FullName);
            }
            return o;
        }

        public static object CheckUnityObject(IntPtr L, int stackPos, Type type)
        {
            return CheckObject(L, stackPos, type);
        }

        public static string CheckString(IntPtr L, int stackPos)
        {
            LuaTypes t = LuaDLL.lua_type(L, stackPos);
            if (t != LuaTypes.LUA_TSTRING && t != LuaTypes.LUA_TNUMBER)
            {
                throw LuaDLL.ArgError(L, stackPos, "string");
            }
            return ToString(L, stackPos);
        }

        /// <summary>A Lua string's bytes unchanged (or a byte[] object); nil as null.</summary>
        public static byte[] CheckByteBuffer(IntPtr L, int stackPos)
        {
            LuaTypes t = LuaDLL.lua_type(L, stackPos);
            if (t == LuaTypes.LUA_TNIL)
            {
                return null;
            }
            if (t == LuaTypes.LUA_TSTRING)
            {
                return LuaDLL.lua_tobytes(L, stackPos);
            }
            return (byte[])CheckObject(L, stackPos, typeof(byte[]));
        }

        public static void CheckArgsCount(IntPtr L, int count)
        {
            int n = LuaDLL.lua_gettop(L);
            if (n != count)
            {
                throw new LuaException(string.Format("no overload for method takes '{0}' arguments", n));
            }
        }

        public static LuaFunction ToLuaFunction(IntPtr L, int stackPos)
        {
            return LuaDLL.lua_type(L, stackPos) == LuaTypes.LUA_TFUNCTION ? (LuaFunction)ToObject(L, stackPos) : null;
        }

        public static LuaFunction CheckLuaFunction(IntPtr L, int stackPos)
        {
            return (LuaFunction)CheckRef(L, stackPos, LuaTypes.LUA_TFUNCTION);
        }

        public static LuaTable CheckLuaTable(IntPtr L, int stackPos)
        {
            return (LuaTable)CheckRef(L, stackPos, LuaTypes.LUA_TTABLE);
        }

        static object CheckRef(IntPtr L, int stackPos, LuaTypes type)
        {
            LuaTypes t = LuaDLL.lua_type(L, stackPos);
            if (t != type && t != LuaTypes.LUA_TNIL)
            {
                throw LuaDLL.ArgError(L, stackPos, type.ToString().Substring(5).ToLower());
            }
            return ToObject(L, stackPos);
        }

        public static int op_ToString(IntPtr L)
        {
            object o = ToObject(L, 1);
            LuaDLL.lua_pushstring(L, o == null ? "null" : o.ToString());
            return 1;
        }

        /// <summary>System.Array's Length, of the array at index 1.</summary>
        internal static int ArrayLength(IntPtr L)
        {
            LuaDLL.lua_pushinteger(L, ((Array)ToObject(L, 1)).Length);
            return 1;
        }

        /// <summary>System.Array's arr[i]: element i of the array at index 1, counted from 0.</summary>
        internal static int ArrayItem(IntPtr L)
        {
            Push(L, ((Array)ToObject(L, 1)).GetValue((int)LuaDLL.lua_tonumber(L, 2)));
            return 1;
        }

        /// <summary>__eq of enum classes: equal values.</summary>
        internal static int op_Equality(IntPtr L)
        {
            LuaDLL.lua_pushboolean(L, Equals(ToObject(L, 1), ToObject(L, 2)));
            return 1;
        }
    }
}
