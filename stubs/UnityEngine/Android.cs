// Stand-in for the Unity engine (AndroidJavaClass, AndroidJavaObject): not Unity's code. They stand
// for the device's Java side: off Android there is no activity, and a test can answer the calls.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        /// <summary>
        /// Answers Call(methodName, args) on a Java object; unset, every call answers an empty string.
        /// </summary>
        public static Func<string, object[], object> callHandler;

        private readonly string className;

        internal AndroidJavaObject(string className)
        {
            this.className = className;
        }

        /// <summary>On Android a static field reads as a Java object (the activity); elsewhere null.</summary>
        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return default(FieldType);
            }
            return (FieldType)(object)new AndroidJavaObject(className + "." + fieldName);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            Func<string, object[], object> handler = callHandler;
            return (ReturnType)(handler != null ? handler(methodName, args) : string.Empty);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
