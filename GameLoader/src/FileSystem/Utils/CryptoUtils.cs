/*
 * Holds two fixed 8-byte key arrays with accessors, plus helpers for length-prefixed buffers and
 * MD5 hashing. GetPkgBytes and GetDesBytes return the static arrays themselves, not copies, so a
 * write by any caller changes what every later caller gets. FillLengthHead prepends a two-byte
 * length. The MD5 helpers return either raw hash bytes or a lowercase hex string, and the file
 * variant returns an empty string on failure.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GameLoader.FileSystem.Utils
{
    /// <summary>
    /// Des加密解密
    /// </summary>
    public class CryptoUtils
    {
        // 加密KEY   v1
        private static string pkgBytesString = string.Empty;
        // pkg字节文件加密字节
        private static readonly byte[] pkgBytes = new byte[8] { 1, 2, 3, 4, 5, 6, 7, 8 };

 		// v2 加密字节
		private static readonly byte[] desBytes = new byte[8] { 8, 7, 6, 5, 4, 3, 2, 1 };

        /// <summary>
        /// pkg加密key字节
        /// </summary>
        /// <returns></returns>
        public static byte[] GetPkgBytes()
        {
            return pkgBytes;
        }

		/// <summary>
		/// v2 加密key字节
		/// </summary>
		/// <returns></returns>
		public static byte[] GetDesBytes()
		{
			return desBytes;
		}

        public static string GetPkgBytesString()
        {
            // The string is built once and cached. For example, bytes {1,2,3} would give "1,2,3".
            if (string.IsNullOrEmpty(pkgBytesString))
            {
                StringBuilder keyByteSB = new StringBuilder("");
                for (int i = 0; i < pkgBytes.Length; i++)
                {
                    keyByteSB.Append((i > 0 ? "," : "") + pkgBytes[i]);
                }
                pkgBytesString = keyByteSB.ToString();
            }

            return pkgBytesString;
        }

        public static byte[] FillLengthHead(byte[] srcData)
        {
            // The length is cast to ushort, so larger arrays wrap: 70000 bytes become 4464, and
            // only those bytes are copied.
            return CryptoUtils.FillLengthHead(srcData, (ushort)srcData.Length);
        }

        public static byte[] FillLengthHead(byte[] srcData, ushort length)
        {
            // BitConverter writes the two bytes in machine byte order, so the result is length + 2
            // bytes long; for a 5-byte input on a little-endian machine it starts {5,0}.
            byte[] lengthHeadBuf = BitConverter.GetBytes(length);
            byte[] dst = new byte[length + lengthHeadBuf.Length];
            Buffer.BlockCopy(lengthHeadBuf, 0, dst, 0, lengthHeadBuf.Length);
            // If length exceeds srcData.Length, Buffer.BlockCopy throws ArgumentException.
            Buffer.BlockCopy(srcData, 0, dst, lengthHeadBuf.Length, length);
            return dst;
        }

        /// <summary>
        /// 生成文件字节的Md5哈希值
        /// </summary>
        /// <returns>The md5.</returns>
        /// <param name="data">Data.</param>
        public static byte[] CreateMD5(byte[] data)
        {
            byte[] result;
            using (MD5 md = MD5.Create())
            {
                result = md.ComputeHash(data);
            }
            return result;
        }

        /// <summary>
        /// 获取文件的MD5值
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string BuildFileMd5(string filePath)
        {
            string fileMd5 = string.Empty;
            try
            {
                using (FileStream fs = File.OpenRead(filePath))
                {
                    MD5 md5 = System.Security.Cryptography.MD5.Create();
                    byte[] fileMD5Bytes = md5.ComputeHash(fs);
                    fileMd5 = FormatMD5(fileMD5Bytes);
                }
            }
            catch (Exception e)
            {
                // The stack trace is logged, and the empty fileMd5 is returned, so callers must
                // treat an empty string as failure.
                GameLog.instance.Error(string.Format("文件:{0} 生成Md5值[Fail],reason:{1}", filePath, e.StackTrace));
            }
            return fileMd5;
        }

        private static string FormatMD5(byte[] data)
        {
            // For example, {0xAB,0x01} becomes "AB-01", then "ab01".
            return BitConverter.ToString(data).Replace("-", "").ToLower();
        }
    }
}
