/*
 * Routes resource reads, existence checks and decompression through one static switch. When
 * isUseFileSystem is true, relative names go to GameFileSys. When it is false, they are joined to
 * runResourcePath and read from disk through FileUtils or System.IO. The text, bytes and exists
 * calls first turn backslashes into forward slashes, so both back ends see the same relative name.
 * With the empty default runResourcePath, Path.Combine returns the name unchanged, so disk mode
 * resolves against the working directory.
 */
using System.IO;
using GameLoader.FileSystem.Utils;

namespace GameLoader.FileSystem
{
    public class FileAccessMgr
    {
        //是否使用虚拟文件系统
        public static bool isUseFileSystem = true;
        // 取消解压
        public static bool isCancelDecompress = false;
        /// <summary>
        /// 外部设置资源存放路径
        /// </summary>
        public static string runResourcePath = string.Empty;

        /// <summary>
        /// 获取指定文件路径下的文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string[] GetFileNamesByDir(string path)
        {
            // Unlike the methods below, this one passes the path on without converting
            // backslashes.
            if (isUseFileSystem)
            {
                return GameFileSys.Instance.GetFilesByDir(path).ToArray();
            }
            else
            {
                // 文件首包资源路径
                return Directory.GetFiles(Path.Combine(runResourcePath, path));
            }
        }

        /// <summary>
        /// 按文本方式读取加密文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string LoadText(string fileName)
        {
            // For example, "ui\\main.txt" becomes "ui/main.txt" before either back end sees it;
            // Path.Combine accepts the forward slashes on disk.
            fileName = fileName.Replace('\\', '/');

            if (!isUseFileSystem)
            {
                // 文件首包资源路径
                return FileUtils.LoadTextFile(Path.Combine(runResourcePath, fileName));
            }
            else
            {
                return GameFileSys.Instance.LoadTextFile(fileName);
            }
        }


        /// <summary>
        /// 按二进制方式读取加密文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static byte[] LoadBytes(string fileName)
        {
            fileName = fileName.Replace('\\', '/');
            if (!isUseFileSystem)
            {
                return FileUtils.LoadByteFile(Path.Combine(runResourcePath, fileName));
            }
            else
            {
                return GameFileSys.Instance.LoadFile(fileName);
            }
        }

        /// <summary>
        /// 解压文件到资源存放目录，方便大文件读取
        /// </summary>
        /// <param name="fileName">相对路径的文件名</param>
        /// <param name="progress">解压回调</param>
        public static void DecompressFile(string fileName, System.Action<long, long> progress = null)
        {
            // In virtual file system mode the archive is unpacked with DecompressToFileAndDir,
            // otherwise with DecompressToDir. Both write under runResourcePath, and this overload
            // always passes true for the override flag.
            if (isUseFileSystem)
            {
                PkgFileUtils.DecompressToFileAndDir(runResourcePath, fileName, progress, true);
            }
            else
            {
                PkgFileUtils.DecompressToDir(runResourcePath, fileName, progress, true);
            }
        }
        /// <summary>
        /// 解压文件到资源存放目录，方便大文件读取
        /// </summary>
        /// <param name="fileName">相对路径的文件名</param>
        /// <param name="progress">解压回调</param>
        public static void DecompressFile2(string fileName, System.Action<long, long> progress = null,bool isOverride=false)
        {
            // This overload behaves the same as DecompressFile, except that the caller picks the
            // override flag, which defaults to false.
            if (isUseFileSystem)
            {
                PkgFileUtils.DecompressToFileAndDir(runResourcePath, fileName, progress, isOverride);
            }
            else
            {
                PkgFileUtils.DecompressToDir(runResourcePath, fileName, progress, isOverride);
            }
        }
        /// <summary>
        /// 文件是否存在
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool IsFileExist(string fileName)
        {
            // The name is normalised the same way as in LoadText, so an existence check and a
            // later load look up the same key.
            fileName = fileName.Replace('\\', '/');
            if (!isUseFileSystem)
            {
                return File.Exists(Path.Combine(runResourcePath, fileName));
            }
            else
            {
                return GameFileSys.Instance.IsFileExist(fileName);
            }
        }

    }
}
