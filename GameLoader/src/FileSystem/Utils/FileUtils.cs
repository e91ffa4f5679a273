/*
 * Reads and writes whole files by path: text, raw bytes, open streams and BinaryFormatter object
 * graphs. When a file is missing or fails to load, the readers return an empty string, null or
 * default. The writers first create any missing parent folder and then replace the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace GameLoader.FileSystem.Utils
{
    public class FileUtils
    {
        /// <summary>
        /// 加载文本文件
        /// </summary>
        public static string LoadTextFile(string filePath)
        {
            // A missing file is logged and yields an empty string, so callers cannot tell it apart
            // from an empty file.
            if (File.Exists(filePath))
            {
                using (StreamReader sr = File.OpenText(filePath))
                {
                    return sr.ReadToEnd();
                }
            }
            else
            {
                UnityEngine.Debug.LogError("不存在文件:" + filePath);
                return string.Empty;
            }
        }

        /// <summary>
        /// 二进制流加载
        /// </summary>
        public static byte[] LoadByteFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                // A missing file gives null rather than an empty array, so callers must check
                // before use.
                return null;
            }
            return File.ReadAllBytes(filePath);
        }

        /// <summary>
        /// 打开流
        /// </summary>
        public static System.IO.Stream LoadStream(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }
            // The caller owns the returned stream and must dispose it.
            return File.OpenRead(filePath);
        }

        /// <summary>
        /// 写入文件
        /// </summary>
        public static void WriterFile(string filePath, string content)
        {
            // Backslashes become forward slashes so that Path.GetDirectoryName finds the folder on
            // platforms where only '/' separates.
            var tFilePath = filePath.Replace("\\", "/");
            var tDirectory = Path.GetDirectoryName(tFilePath);

            // A bare file name has no folder to create.
            if (!string.IsNullOrEmpty(tDirectory) && !Directory.Exists(tDirectory))
            {
                Directory.CreateDirectory(tDirectory);
            }
            // File.Create truncates an existing file, so old content is replaced, not appended to.
            using (var stream = File.Create(tFilePath))
            {
                StreamWriter stremWriter = new StreamWriter(stream);
                // WriteLine puts a line terminator after the content, so the file ends with a
                // newline.
                stremWriter.WriteLine(content);
                // The writer is never disposed, so this Flush is what pushes its buffered text
                // into the stream before the stream closes.
                stremWriter.Flush();
            }
        }

        /// <summary>
        /// 写文件数据
        /// </summary>
        public static void WriterFile(string filePath, byte[] data, int offset = 0, int count = 0)
        {
            var tFilePath = filePath.Replace("\\", "/");
            var tDirectory = Path.GetDirectoryName(tFilePath);

            if (!string.IsNullOrEmpty(tDirectory) && !Directory.Exists(tDirectory))
            {
                Directory.CreateDirectory(tDirectory);
            }
            using(var stream = File.Create(tFilePath))
            {
                // A count of zero or less means everything from offset to the end: 10 bytes with
                // offset 4 and count 0 write 6 bytes.
                stream.Write(data, offset, count > 0? count : data.Length - offset);
                stream.Flush();
            }
        }

        //序列化
        public static void Serializer(string path, object data)
        {
            var tDirectory = Path.GetDirectoryName(path);

            if (!string.IsNullOrEmpty(tDirectory) && !Directory.Exists(tDirectory))
            {
                Directory.CreateDirectory(tDirectory);
            }

            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                //格式化数据流
                IFormatter iFormatter = new BinaryFormatter();
                //序列数据
                iFormatter.Serialize(fs, data);

                //关闭文件流
                fs.Close();
            }
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        public static T Deserializer<T>(string path)
        {
            // Any failure, such as a missing file or a cast to the wrong T, is logged and becomes
            // default(T), so a null or zero result may mean failure.
            try
            {
                //打开文件流
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    //格式化数据流
                    BinaryFormatter iFormatter = new BinaryFormatter();

                    //序列数据
                    T data = (T)iFormatter.Deserialize(fs);

                    //关闭文件流
                    fs.Close();

                    return data;
                }
            }
            catch (Exception ex)
            {
                GameLog.instance.Except(ex);
            }

            return default(T);
        }
    }
}
