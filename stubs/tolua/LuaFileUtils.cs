// Replacement for tolua, a library no registry serves: where DoFile and require read Lua files.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LuaInterface
{
    /// <summary>Reads Lua files from the search paths that LuaState.AddSearchPath adds.</summary>
    public class LuaFileUtils
    {
        static LuaFileUtils current;

        /// <summary>The loader in use; a plain LuaFileUtils until a subclass sets itself.</summary>
        public static LuaFileUtils instance
        {
            get
            {
                if (current == null)
                {
                    current = new LuaFileUtils();
                }
                return current;
            }
            protected set { current = value; }
        }

        readonly List<string> searchPaths = new List<string>();
        /// <summary>Kept by name only: the engine stand-in's AssetBundle holds no files to read.</summary>
        readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

        internal void AddSearchPath(string path)
        {
            if (!searchPaths.Contains(path))
            {
                searchPaths.Add(path);
            }
        }

        public void AddSearchBundle(string name, AssetBundle bundle)
        {
            bundles[name] = bundle;
        }

        public void Unload(string name)
        {
            bundles.Remove(name);
        }

        /// <summary>The file's bytes (a path, or a name under a search path), or null when none has it.</summary>
        public virtual byte[] ReadFile(string fileName)
        {
            if (Path.IsPathRooted(fileName) && File.Exists(fileName))
            {
                return File.ReadAllBytes(fileName);
            }
            foreach (string dir in searchPaths)
            {
                string path = Path.Combine(dir, fileName);
                if (File.Exists(path))
                {
                    return File.ReadAllBytes(path);
                }
            }
            return null;
        }

        public void Dispose()
        {
            searchPaths.Clear();
            bundles.Clear();
            if (current == this)
            {
                current = null;
            }
        }
    }
}
