/*
 * Boots the client from one MonoBehaviour. Awake sets up logging, input, the platform SDK bridge
 * and shared coroutine hosts, then starts an update check whose callback loads Lua. Two flags gate
 * calls into Lua: initSystemConfig turns on once LuaManager is set up, and initGame must be set
 * before the TimerFrame ticks and the Game pause and quit hooks reach Lua. RealTime and
 * DelegateMgr advance every frame regardless of the flags.
 */
using System;
using UnityEngine;
using LuaFramework;
using GameClient.Base;
using GameClient.Base.Utils;
using GameLoader;
using GameLoader.Event;
using GameLoader.FileSystem;
using GameClient.PlatformSdk;

public class Driver : MonoBehaviour 
{
	/// <summary>
	/// Gates every Util.CallMethod2 into the Lua Game and TimerFrame tables in this class; while
	/// false those calls are skipped.
	/// </summary>
	internal bool initGame;
	internal bool initSystemConfig;
	
	private TestCaseUI testCaseUI;
	public static Driver instance;
	private void Awake() 
	{
		Driver.instance = this;
		CreateEventSystem();
		GameLog.instance = new GameLog(LogOutputWay.ALL, Application.persistentDataPath);
		PkgFileMgr.instance.SetRunResourcesPath(Application.persistentDataPath); // 配置读取目录
		GameLog.instance.AddLevel(LogLevel.ALL);
		GameLog.instance.Info("\n\n");
		GameLog.instance.Info("[Driver.Awake()] Start");
		gameObject .AddComponent<FontRebuildTracker>();
		// AddComponent runs PlatformSdkMgr.Awake right away, so PlatformSdkMgr.instance is set
		// before SetNotBlackFlagForIOS uses it.
		gameObject .AddComponent<PlatformSdkMgr>();
		LuaConst.ResetLuaResDir();
		SetNotBlackFlagForIOS();
		NetSocket.mono = this;
		HttpUtils.mono = this;
		AniSystemUtils.LoadShader();
		CSEventDispatcher.instance.AddEventListener("Event_GUI_fps", OnTestCaseUI);
		UpdateMgr.instance.Check(OnCheckUpdate);
	}

	private void SetNotBlackFlagForIOS()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			string parm = "{\"filepath\":\""+Application.persistentDataPath.Replace("\\","/")+"\"}";
			PlatformSdkMgr.instance.InvokeSDK2( PlatformSdkMgr.GM_CLOSEICLOUD , parm , true);
		}
	}

	private void CreateEventSystem()
	{
		GameObject eventSystem = new GameObject("EventSystem");
		UnityEngine.EventSystems.EventSystem mEventSys = eventSystem.AddComponent <UnityEngine.EventSystems.EventSystem>();
		mEventSys.sendNavigationEvents = false;
		mEventSys.pixelDragThreshold = 15;
		eventSystem.AddComponent <UnityEngine.EventSystems.StandaloneInputModule>();
		eventSystem.AddComponent <UnityEngine.EventSystems.TouchInputModule>();
		GameObject.DontDestroyOnLoad(eventSystem);
	}
    /// <summary>
    /// Runs when UpdateMgr finishes its check; only from here on is Lua loaded and SystemConfig
    /// quit handling enabled.
    /// </summary>
    private void OnCheckUpdate()
    {
		gameObject.AddComponent<LuaManager>();
		LuaManager.instance.Setup();
		initSystemConfig = true;
    }

	void Update() 
	{
		RealTime.GetInstance().Update();
		DelegateMgr.instance.Update();
		if(initGame)
		{
			Util.CallMethod2 ("TimerFrame.Update");
		}
	}
	void LateUpdate()
	{
		DelegateMgr.instance.LateUpdate();
		if(initGame)
		{
			Util.CallMethod2 ("TimerFrame.LateUpdate");
		}
	}
	private void OnApplicationQuit() 
	{
		RealTime.GetInstance().OnApplicationQuit();
		FileAccessMgr.isCancelDecompress = true;
		// The Lua quit hooks run before GameFileSys and GameLog are closed, so they can still read
		// files and write logs.
		if(initSystemConfig)
		{
			Util.CallMethod2 ("SystemConfig.OnApplicationQuit");
		}
		if(initGame)
		{
			Util.CallMethod2 ("Game.OnApplicationQuit");
		}
		GameFileSys.Instance.Close();
		GameLog.instance.close();
		PlatformSdkMgr.instance.Exit();
	}
	
	private void OnApplicationPause( bool paused ) 
	{
		if(initGame)
		{
			Util.CallMethod2 ("Game.OnApplicationPause" , paused);
		}
	}

	/// <summary>
	/// A non-empty showType creates TestCaseUI on first use and sets its mode; an empty or null
	/// value only clears the mode of an existing component and never removes it.
	/// </summary>
	void OnTestCaseUI( string showType )
	{
		if(!String.IsNullOrEmpty(showType))
		{
			if(testCaseUI == null)
			{	
				testCaseUI = gameObject.AddComponent<TestCaseUI>();
			}
			if(testCaseUI != null)
			{
				testCaseUI.showType = showType;
			}
		}
		else if(testCaseUI !=null)
		{
			testCaseUI.showType =string.Empty;
		}
	}
}
