/*
 * Keeps a per-instance index offset and a shared byte size of a UInt32, which the static
 * constructor measures and GetPackageSize measures again after any Clear.
 */
using System;
using System.Runtime.InteropServices;
using GameLoader.Utils;

namespace GameLoader.FileSystem
{
    public class PackageInfo
    {
        static int m_packageSize = -1;

        public uint IndexOffset { get; set; }

        static PackageInfo()
        {
            m_packageSize = Marshal.SizeOf(typeof(UInt32));
        }

        static public int GetPackageSize()
        {
            // Clear marks the size as not known; it is measured again here.
            if (m_packageSize < 0)
            {
                m_packageSize = Marshal.SizeOf(typeof(UInt32));
            }
            return m_packageSize;
        }

        public void Clear()
        {
            IndexOffset = 0;
            // The size is static, so clearing any one instance resets it for every caller until
            // GetPackageSize next runs.
            m_packageSize = -1;
        }
    }
}
