using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using GameLoader.FileSystem;

namespace GameClient.Base.Utils
{
    public class AniSystemUtils
    {
        /// <summary>
        /// Shaders already taken out of their bundles, by bundle name: a bundle loads only once.
        /// </summary>
        private static Dictionary<string, Object> shaders = new Dictionary<string, Object>();

        /// <summary>
        /// UTF-8 byte count, e.g. of the package prefix.
        /// </summary>
        public static int GetBytesLength(string str)
        {
            return Encoding.UTF8.GetByteCount(str);
        }

        /// <summary>
        /// Lets ChangeColor take its shader from the shader bundles unpacked under the run-resource
        /// path.
        /// </summary>
        public static void LoadShader()
        {
            ChangeColor.GetShader = GetShader;
        }

        /// <summary>
        /// The first shader of the bundle file bundleName (e.g. "Shader$PostProcess$ChangeColor.u"),
        /// or null when there is none.
        /// </summary>
        private static Object GetShader(string bundleName)
        {
            Object shader;
            if (shaders.TryGetValue(bundleName, out shader))
            {
                return shader;
            }
            string path = FileAccessMgr.runResourcePath + bundleName;
            if (!File.Exists(path))
            {
                return null;
            }
            AssetBundle bundle = AssetBundle.CreateFromFile(path);
            if (bundle == null)
            {
                return null;
            }
            Object[] assets = bundle.LoadAllAssets(typeof(Shader));
            shader = assets.Length > 0 ? assets[0] : null;
            shaders[bundleName] = shader;
            return shader;
        }
    }
}
