/*
 * Exposes Unity's Slider.Direction enum and Slider.SliderEvent class to Lua through ToLua. Each
 * Register method opens a type scope on the LuaState, binds static C# callbacks by name, then
 * closes the scope. The callbacks run later, when Lua indexes or calls those names; they read
 * arguments from the Lua stack and push results onto it.
 */
using System;
using LuaInterface;
using UnityEngine.Events;
using UnityEngine.UI;

public class UnityEngine_UI_Slider_DirectionWrap
{
    public static void Register(LuaState L)
    {
        // Registrations between BeginEnum and EndEnum attach to the enum's Lua table, and a null
        // setter makes each value read-only.
        L.BeginEnum(typeof(Slider.Direction));
        L.RegVar("LeftToRight", new LuaCSFunction(get_LeftToRight), null);
        L.RegVar("RightToLeft", new LuaCSFunction(get_RightToLeft), null);
        L.RegVar("BottomToTop", new LuaCSFunction(get_BottomToTop), null);
        L.RegVar("TopToBottom", new LuaCSFunction(get_TopToBottom), null);
        L.RegFunction("IntToEnum", new LuaCSFunction(IntToEnum));
        L.EndEnum();
    }

    /// <summary>
    /// The attribute lets native Lua code call this static method under AOT compilation, and the
    /// returned integer is the count of results pushed.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int get_LeftToRight(IntPtr L)
    {
        ToLua.Push(L, Slider.Direction.LeftToRight);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int get_RightToLeft(IntPtr L)
    {
        ToLua.Push(L, Slider.Direction.RightToLeft);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int get_BottomToTop(IntPtr L)
    {
        ToLua.Push(L, Slider.Direction.BottomToTop);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int get_TopToBottom(IntPtr L)
    {
        ToLua.Push(L, Slider.Direction.TopToBottom);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int IntToEnum(IntPtr L)
    {
        // The int cast truncates toward zero, so 2.9 becomes 2, which maps to BottomToTop.
        int arg0 = (int)LuaDLL.lua_tonumber(L, 1);
        Slider.Direction o = (Slider.Direction)arg0;
        ToLua.Push(L, o);
        return 1;
    }
}

public class UnityEngine_UI_Slider_SliderEventWrap
{
    public static void Register(LuaState L)
    {
        // Naming UnityEvent<float> as the base lets Lua reach members registered for that base
        // type through this class.
        L.BeginClass(typeof(Slider.SliderEvent), typeof(UnityEvent<float>), null);
        L.RegFunction("New", new LuaCSFunction(_CreateUnityEngine_UI_Slider_SliderEvent));
        L.RegFunction("__tostring", new LuaCSFunction(ToLua.op_ToString));
        L.EndClass();
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int _CreateUnityEngine_UI_Slider_SliderEvent(IntPtr L)
    {
        try
        {
            int count = LuaDLL.lua_gettop(L);

            // Only the no-argument form is accepted, and any arguments raise a Lua error.
            if (count == 0)
            {
                Slider.SliderEvent obj = new Slider.SliderEvent();
                ToLua.PushObject(L, obj);
                return 1;
            }

            return LuaDLL.luaL_throw(L, "invalid arguments to ctor method: UnityEngine.UI.Slider.SliderEvent.New");
        }
        catch (Exception e)
        {
            // Turns the C# exception into a Lua error so it does not cross the native call
            // boundary.
            return LuaDLL.toluaL_exception(L, e, null);
        }
    }
}
