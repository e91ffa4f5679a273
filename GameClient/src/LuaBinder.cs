/*
 * Makes the C# types listed here callable from Lua. Bind must run on a LuaState before scripts use
 * any of these names, since each Register call adds its class or static library to that state.
 */
using LuaInterface;

/// <summary>
/// Registers every wrap with the Lua state before any script runs; a base class is registered
/// before its subclasses.
/// </summary>
public static class LuaBinder
{
    public static void Bind(LuaState L)
    {
        LuaInterface_EventObjectWrap.Register(L);
        LuaInterface_LuaConstructorWrap.Register(L);
        // InspectingUtil is registered as a static library rather than a class, so it needs no
        // instance.
        GameClient_Base_InspectorSetting_InspectingUtilWrap.Register(L);
        GameClient_Base_TouchSystem_TouchStrategyWrap.Register(L);
        GameClient_Base_TouchSystem_MobileTouchStrategyWrap.Register(L);
        GameClient_Base_TouchSystem_PCTouchStrategyWrap.Register(L);
        GameClient_PlatformSdk_PlatformSdkMgrWrap.Register(L);
        GameLoader_Event_CSEventDispatcherWrap.Register(L);
        GameLoader_FileSystem_FileAccessMgrWrap.Register(L);
        GameLoader_NetPackWrap.Register(L);
        // Rows made by InspectingData.New are the items of the List<InspectingData> registered
        // below.
        InspectorSetting_InspectingDataWrap.Register(L);
        LuaFramework_AppConstWrap.Register(L);
        LuaFramework_LuaBehaviourWrap.Register(L);
        LuaFramework_LuaHelperWrap.Register(L);
        LuaFramework_LuaManagerWrap.Register(L);
        // This list wrap lets Lua code work with the List<InspectingData> that holds the inspector
        // rows.
        System_Collections_Generic_List_InspectorSetting_InspectingDataWrap.Register(L);
        UnityEngine_UI_Slider_DirectionWrap.Register(L);
        UnityEngine_UI_Slider_SliderEventWrap.Register(L);
    }
}
