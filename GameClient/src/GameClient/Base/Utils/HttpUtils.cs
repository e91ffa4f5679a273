using System;
using System.Collections;
using UnityEngine;
using GameLoader;
using GameLoader.FileSystem.Utils;

namespace GameClient.Base.Utils
{
    /// <summary>
    /// Loads addresses (file:// or http://) with WWW in coroutines run on mono, and hands the
    /// result back on a later frame.
    /// </summary>
    public class HttpUtils
    {
        /// <summary>
        /// The behaviour the coroutines run on; Driver sets itself here.
        /// </summary>
        public static MonoBehaviour mono;

        /// <summary>
        /// Saves what url holds, less its first offset bytes, to localAbsPath; callback gets
        /// (url, localAbsPath, false) when the load or the write failed.
        /// </summary>
        public static void LoadToSaveAbsPathPKG(string url, string localAbsPath, Action<string, string, bool> callback, int offset)
        {
            mono.StartCoroutine(LoadToSave(url, localAbsPath, callback, offset));
        }

        private static IEnumerator LoadToSave(string url, string localAbsPath, Action<string, string, bool> callback, int offset)
        {
            WWW www = new WWW(url);
            yield return www;
            bool result = string.IsNullOrEmpty(www.error);
            if (result)
            {
                try
                {
                    FileUtils.WriterFile(localAbsPath, www.bytes, offset);
                }
                catch (Exception ex)
                {
                    result = false;
                    GameLog.instance.Error(string.Format("[LoadToSaveAbsPathPKG] path={0},message={1}", localAbsPath, ex.Message));
                }
            }
            else
            {
                GameLog.instance.Error(string.Format("[LoadToSaveAbsPathPKG] url={0},error={1}", url, www.error));
            }
            if (callback != null)
            {
                callback(url, localAbsPath, result);
            }
        }

        /// <summary>
        /// callback gets (url, texture) once loaded; on failure only onError, when given, is told
        /// the error.
        /// </summary>
        public static void LoadWwwTexture2D(string url, Action<string, Texture2D> callback, Action<string> onError)
        {
            mono.StartCoroutine(LoadTexture(url, callback, onError));
        }

        private static IEnumerator LoadTexture(string url, Action<string, Texture2D> callback, Action<string> onError)
        {
            WWW www = new WWW(url);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                GameLog.instance.Error(string.Format("[LoadWwwTexture2D] url={0},error={1}", url, www.error));
                if (onError != null)
                {
                    onError(www.error);
                }
            }
            else if (callback != null)
            {
                callback(url, www.texture);
            }
        }
    }
}
