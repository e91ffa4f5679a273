/*
 * Resolves a C# type by name from this assembly and passes a byte buffer or JSON string to a Lua
 * callback. A null callback is ignored.
 */
using System;
using System.Reflection;
using LuaInterface;

namespace LuaFramework
{
    public static class LuaHelper
    {
        public static Type GetType(string classname)
        {
            // Assembly.GetType returns null when the executing assembly holds no type with that
            // full name.
            Assembly assembly = Assembly.GetExecutingAssembly();
            return assembly.GetType(classname);
        }
        public static void OnCallLuaFunc(LuaByteBuffer data, LuaFunction func)
        {
            if (func != null)
            {
                func.Call(data);
            }
        }

        public static void OnJsonCallFunc(string data, LuaFunction func)
        {
            if (func != null)
            {
                func.Call(data); 
            }
        }
    }
}
