// Stand-in for the Unity engine (Resources, TextAsset, AssetBundle): not Unity's code. Resources
// are the files under Application.dataPath + "/Resources"; engine assets (prefabs) are not
// written, and bundles hold no assets here.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>
        /// Loads the file whose path without extension is the given path: .txt as a TextAsset, .png
        /// as a blank Texture2D, .ttf as a Font; anything else (or no file) is null.
        /// </summary>
        public static Object Load(string path)
        {
            string dir = Path.GetDirectoryName(Application.dataPath + "/Resources/" + path);
            string name = Path.GetFileName(path);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string[] files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                if (Path.GetFileNameWithoutExtension(file) != name)
                {
                    continue;
                }
                Object asset = LoadFile(file);
                if (asset != null)
                {
                    asset.name = name;
                    return asset;
                }
            }
            return null;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = Load(path);
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        private static Object LoadFile(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".txt":
                    return new TextAsset(File.ReadAllBytes(file));
                case ".png":
                    return new Texture2D();
                case ".ttf":
                    return new Font();
                default:
                    return null;
            }
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; private set; }

        public string text
        {
            get { return new StreamReader(new MemoryStream(bytes), Encoding.UTF8).ReadToEnd(); }
        }

        /// <summary>The text, as the project reads the character list with ToString().</summary>
        public override string ToString()
        {
            return text;
        }
    }

    public class AssetBundle : Object
    {
        /// <summary>A bundle for an existing file, or null when the file is missing.</summary>
        public static AssetBundle CreateFromFile(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            AssetBundle bundle = new AssetBundle();
            bundle.name = Path.GetFileName(path);
            return bundle;
        }

        /// <summary>The bundle's assets of a type: a bundle here holds no engine assets.</summary>
        public Object[] LoadAllAssets(Type type)
        {
            return new Object[0];
        }
    }
}
