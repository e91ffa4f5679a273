/*
 * Bridges the game to the native SDK through one Java method, gameCall, on the Unity player's
 * current activity; it takes a numeric command and a JSON string and returns a JSON string.
 * InitSDK registers InitCallback as the receiver and starts SDK init. When InitCallback reports
 * completion, the receiver switches to SdkCallback, which forwards messages to Lua through
 * luaSDKHandler. Getter helpers pull the "value" field out of the returned JSON. Exit requests
 * come from the Escape key and go either to a Lua handler or to a confirm dialog that ends in
 * Exit.
 */
using System;
using UnityEngine;
using LitJson;
using GameClient.Base;
using GameLoader;

namespace GameClient.PlatformSdk
{
	public class PlatformSdkMgr:MonoBehaviour
	{
		internal const int GM_EXIT     			        = 41;
		internal const int GM_STARTLOCK                 = 44;
		internal const int GM_GETFILECONTENT            = 62;
		internal const int GM_INITSDK                   = 501;
		internal const int GM_SetCallback               = 5;
		internal const int GM_GET_SDK_ID                = 4;
		internal const int GM_VERSION_NAME              = 1;
        internal const int GM_GET_CHANNEL_ID            = 28;
		internal const int GM_COPYASSETSTOSD            = 64;
		internal const int GM_GETSDCARDFILE 			= 69;
		internal const int GM_CLOSEICLOUD				= 71;
		internal const int GM_CHECKPERMISSION           = 526;
		internal const int GM_INIT_PERMISSION			= 600;
		
		
		
        internal const string CALL_INITCOMPLETE       = "11000";
		internal const string CALL_SDKINITFAILED      = "11001";
		internal const string CALL_COPYLOGO_SUCCESS   = "10053";
		internal const string CALL_COPYLOGO_FAIL      = "10054";
		internal const string CALL_SDKDENIED_ALL_PER  = "16001";
		/// <summary>
		/// The callbackName values name the private InitCallback and SdkCallback methods of this
		/// component.
		/// </summary>
		internal const string init_param   = "{\"gameObjectName\":\"Driver\",\"callbackName\":\"InitCallback\"}";
		internal const string bus_param    = "{\"gameObjectName\":\"Driver\",\"callbackName\":\"SdkCallback\"}";
		internal bool isUseSDK = true;
		/// <summary>
		/// Set once init has been requested; after that an InvokeSDK exception no longer turns
		/// isUseSDK off.
		/// </summary>
		internal bool isInvokeInitSDK;
		/// <summary>
		/// Guards InitCallback so a repeated completion message doesn't run the success path again.
		/// </summary>
		internal bool isInitSuccess = false;
        
		internal System.Action<bool> initCallback;
		
		/// <summary>
        /// 游戏sdk退出系统的回调
        /// </summary>
		public Action luaExitHandler;
		/// <summary> 
		/// sdk回调
		/// </summary>
        public Action<string> luaSDKHandler;
		
        public bool isTraceLog = true;
		
		public static PlatformSdkMgr instance;
		private AndroidJavaObject mainActivity; 
        private void Awake()
        {
			instance = this;
			// The final value comes from the activity lookup below, which overwrites this platform
			// check.
			if( Application.isEditor || ( Application.platform != RuntimePlatform.Android &&Application.platform!=RuntimePlatform.IPhonePlayer ) )
            {
				isUseSDK = false;
            }
			try
			{
				AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"); 
				mainActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
				isUseSDK = mainActivity != null;
			}catch(Exception e)
			{
				isUseSDK = false;
				Error(string.Format("[Awake] message={0},reason:{1},isUseSDK={2}",e.Message, e.StackTrace,isUseSDK));
			}
        }
		internal string GetFileContent(string fileName)
		{
			if( Application.platform == RuntimePlatform.Android ||Application.platform==RuntimePlatform.IPhonePlayer )
			{
				string jsonparam = "{\"filename\":\"" + fileName + "\"}";
				string result= InvokeSDK( GM_GETFILECONTENT , jsonparam , true );
				return GetJsonValue(result);
			}
			return null;
		}
		internal string GetSDKID()
		{
			if( Application.platform == RuntimePlatform.Android ||Application.platform==RuntimePlatform.IPhonePlayer )
			{
				string result= InvokeSDK( GM_GET_SDK_ID , string.Empty , true);
				return GetJsonValue(result);
			}
			return null;

		}
		/// <summary>
		/// Expects an object with a string "value" field, so {"value":"abc"} gives "abc". Null or
		/// empty input gives null. Any exception while parsing or reading the field is logged and
		/// also turns into null.
		/// </summary>
		internal string GetJsonValue(string json)
		{
			string val;
			try
			{
				if(isTraceLog)
				{
					Info("[GetJsonValue] json="+json);
				}
				JsonData jsonData = string.IsNullOrEmpty(json) ? null : JsonMapper.ToObject(json);
				val =(jsonData == null) ? null: (string)jsonData["value"];
			}catch(System.Exception e)
			{
				Except(e);
				val = null;
			}
			return val;
		}
        internal string GetSDCardPath()
        {
			if( Application.platform == RuntimePlatform.Android  )
			{
				string result = InvokeSDK( GM_GETSDCARDFILE , string.Empty  , true);
				return GetJsonValue(result);
			}
			return string.Empty;
        }
       
        /// <summary>
        /// With no SDK the callback runs at once with false; otherwise the result arrives later
        /// through InitCallback. InvokeSDK clears isUseSDK if these calls throw before
        /// isInvokeInitSDK is set, so the second check also catches a failure of the calls just
        /// made.
        /// </summary>
        internal void InitSDK(System.Action<bool> initCallback)
        {
			if(isUseSDK)
			{
				this.initCallback = initCallback;
				InvokeSDK( GM_SetCallback , init_param , true );
				InvokeSDK( GM_INITSDK , string.Empty , true );
				isInvokeInitSDK = true;
			}
			if(!isUseSDK)
            {
				if(isTraceLog)
				{
					Info("[InitSDK] not found sdk isUseSDK="+isUseSDK);
				}
                initCallback(false);
            }
        }
		private void Update()
		{
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				CustomExitDialog();
			}
		}
		public void CustomExitDialog()
        {
			try
			{
				if(luaExitHandler !=null)
				{
					luaExitHandler();
				}else{
					ExitSDK();
				}
			}
			catch(Exception e)
			{
				Error(string.Format("[CustomExitDialog] message={0},reason={1},isUseSDK={2}", e.Message, e.StackTrace,isUseSDK));
			}
        }

		private void InitCallback(string jsonParm)
		{
			if(isTraceLog)
			{
				Info("[InitCallback] jsonParm="+jsonParm+",okCode="+ CALL_INITCOMPLETE);
			}
			// Once init has succeeded, further messages are ignored.
			if(!isInitSuccess && !string.IsNullOrEmpty(jsonParm))
			{
				JsonData data = JsonMapper.ToObject(jsonParm);
				string code = (string)data["code"];
                
                if(isTraceLog)
				{
					Info(string.Format("[InitCallback] code={0},",code));
				}
				if(!string.IsNullOrEmpty(code))
				{
					if(code== CALL_INITCOMPLETE)
					{
						// On completion the receiver is re-registered to SdkCallback with
						// bus_param, so later native messages go to Lua instead of here.
						InvokeSDK( GM_STARTLOCK , string.Empty , true);
						InvokeSDK( GM_SetCallback , bus_param , true );
						isInitSuccess = true;
						initCallback(true);
					}else if(code== CALL_COPYLOGO_SUCCESS || code == CALL_COPYLOGO_FAIL )
					{
						UpdateMgr.instance.OnLoadLogoBgFromSDK(code);
					}
					else if(code == CALL_SDKINITFAILED)
                    {
						// Dialog texts come from fixed indexes of UpdateMgr.instance.langList;
						// confirming quits through OnConfirmExit.
						string oklabel = UpdateMgr.instance.langList[1];
						string cancellabel = UpdateMgr.instance.langList[18];
						string msg = UpdateMgr.instance.langList[12];
						ConfirmBox.instance.Show(msg,OnConfirmExit,oklabel,cancellabel,true);
                    }
				}
			}
		}
        private void SdkCallback(string jsonParam)
        {
			if(isTraceLog)
			{
				Info("[SdkCallback] jsonParm="+jsonParam);
			}
            if(this.luaSDKHandler != null)
            {
                this.luaSDKHandler(jsonParam);
            }
		}
        /// <summary>
        /// Public calls without the flag go through only when UpdateMgr.instance.isUsePlatformSdk
        /// is true.
        /// </summary>
        public string InvokeSDK(int code,string jsonParam)
        {
            return InvokeSDK(code,jsonParam,false);
        }

		
		public string InvokeSDK2( int code ,  string jsonParam , bool isStrongInvoke  )
		{
			return InvokeSDK(code, jsonParam , isStrongInvoke);
		}
		
		
		/// <summary>
		/// Returns gameCall's result, or an empty string when the call is skipped or throws. An
		/// exception before InitSDK has started clears isUseSDK; later exceptions are only logged.
		/// </summary>
		private string InvokeSDK(int code,string jsonParam,bool isStrongInvoke)
		{
			try{
				if(isStrongInvoke || UpdateMgr.instance.isUsePlatformSdk)
				{
					return this.mainActivity.Call<string>("gameCall",code,jsonParam);
				}

			}catch(Exception e)
			{
				if(!isInvokeInitSDK)
				{
					isUseSDK = false;
				}
				Error(string.Format("[InvokeSDK] message={0},reason:{1},isUseSDK={2}",e.Message, e.StackTrace,isUseSDK));
			}
			return string.Empty;
		}
		private void ExitSDK()
        {
			string oklabel = UpdateMgr.instance.langList[1];
		    string cancellabel = UpdateMgr.instance.langList[18];
            string msg= UpdateMgr.instance.langList[17];
            ConfirmBox.instance.Show(msg,OnConfirmExit,oklabel,cancellabel,true);
        }

		private  void OnConfirmExit(bool result)
		{
			if(result)
			{
				Exit();
			}
		}
		internal void Exit()
		{
            // Uses the non-strong overload, so the native exit call is made only when
            // isUsePlatformSdk is on; Application.Quit runs either way.
            InvokeSDK(GM_EXIT, string.Empty);
			Application.Quit();
		}
		
        #region log
		/// <summary>
		/// Falls back to Unity's console while GameLog.instance is null; Error and Except below do
		/// the same.
		/// </summary>
		internal void Info(string msg)
		{
			if(GameLog.instance != null)
			{
				GameLog.instance.Info(msg);
			}else
			{
				Debug.Log(msg);
			}
		}
		
		internal void Error(string msg)
		{
			if(GameLog.instance != null)
			{
				GameLog.instance.Error(msg);
			}else{
				Debug.LogError(msg);
			}
		}
		
		internal void Except(System.Exception ex)
		{
			if(GameLog.instance != null)
			{
				GameLog.instance.Except(ex);
			}else{
				Debug.LogException(ex);
			}
		}
		#endregion
	}
}
