using System;
using System.Collections.Generic;
using LuaInterface;

/// <summary>
/// Turns a Lua function into the C# delegate a wrap asks for. The same Lua function and delegate
/// type give back the same delegate, so RemoveEventListener removes what AddEventListener added.
/// </summary>
public static class DelegateFactory
{
    /// <summary>
    /// Keyed by type and LuaFunction through LuaFunction's Equals/GetHashCode, which must follow the
    /// identity of the Lua function it refers to.
    /// </summary>
    private static Dictionary<Tuple<Type, LuaFunction>, Delegate> delegates = new Dictionary<Tuple<Type, LuaFunction>, Delegate>();

    public static Delegate CreateDelegate(Type t, LuaFunction func)
    {
        Tuple<Type, LuaFunction> key = Tuple.Create(t, func);
        Delegate d;
        if (delegates.TryGetValue(key, out d))
        {
            return d;
        }
        if (t == typeof(Action))
        {
            d = new Action(() => func.Call());
        }
        else if (t == typeof(Action<string>))
        {
            d = new Action<string>(arg0 => func.Call(arg0));
        }
        else if (t == typeof(Action<long, long>))
        {
            d = new Action<long, long>((arg0, arg1) => func.Call(arg0, arg1));
        }
        else
        {
            throw new ArgumentException("DelegateFactory has no delegate of type " + t);
        }
        delegates.Add(key, d);
        return d;
    }
}
