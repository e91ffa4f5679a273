/*
 * Lua file loader that makes itself the shared LuaFileUtils instance on construction. It adds
 * asset bundles holding Lua code to the base class's bundle search under a normalized, lowercase
 * key.
 */
using System;
using System.IO;
using UnityEngine;
using LuaInterface;

namespace LuaFramework
{
    public class LuaLoader : LuaFileUtils
    {
        public LuaLoader()
        {
            instance = this;
        }

        /// <summary>
        /// 添加打入Lua代码的AssetBundle
        /// </summary>
        public void AddBundle(string bundleName)
        {
            // The file name is lowercased before being joined to Util.DataPath; if no file exists
            // there, nothing is added.
            string file = Util.DataPath + bundleName.ToLower();
            if (File.Exists(file))
            {
                AssetBundle bundle = AssetBundle.CreateFromFile(file);
                AddBundle(bundle, bundleName);
            }
        }

        public string GetBundleName(string name)
        {
            // Strips every "lua/" and ".u" occurrence, e.g. "lua/system.u" becomes "system".
            return name.Replace("lua/", string.Empty).Replace(".u", string.Empty);
        }

        /// <summary>
        /// 添加AssetBundle
        /// </summary>
        public void AddBundle(AssetBundle bundle, string bundleName)
        {
            if (bundle != null)
            {
                // The key is normalized and lowercased, so "lua/System.u" and "system" register
                // under the same name "system".
                bundleName = GetBundleName(bundleName);
                AddSearchBundle(bundleName.ToLower(), bundle);
            }
        }

        public override byte[] ReadFile(string fileName)
        {
            return base.ReadFile(fileName);
        }

    }
}
