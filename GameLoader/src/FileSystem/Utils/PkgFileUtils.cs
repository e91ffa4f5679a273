/*
 * Packs directories into zip archives and unpacks zip archives either to plain files on disk or
 * into GameFileSys, all through SharpZipLib streams. The path-taking overloads open a FileStream
 * and either pass it to the stream overloads or run their own entry loop. Each entry loop reads
 * one entry at a time, copies its data in 2048-byte blocks, and stops before the next entry once
 * FileAccessMgr.isCancelDecompress is set. Extraction to disk checks target paths with IsUnderDir
 * or HasParentSegment so entries stay inside the target folder. The GameFileSys paths open it,
 * back up its index, write entries, save the index, clean the backup, and close it in a finally
 * block.
 */
using GameLoader.Utils;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;

namespace GameLoader.FileSystem.Utils
{
    /// <summary>
    /// CompressDir, DecompressToDir, DecompressToFile and DecompressToFileAndDir set the password
    /// from CryptoUtils.GetPkgBytesString(); PackFiles, UnpackMemory and UnpackFiles set none.
    /// </summary>
    public static class PkgFileUtils
    {
        /// <summary>
        /// 将文件或路径 压缩成 zipFilePath 指定的文件
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="outputFilePath"></param>
        public static void CompressDir(string sourcePath, string outputFilePath, int zipLevel = 0, bool password = true)
        {
            // FileMode.Create replaces any existing archive at outputFilePath, and the using block
            // closes the file after the stream overload has called Finish.
            using (FileStream stream = new FileStream(outputFilePath, FileMode.Create))
            {
                CompressDir(stream, sourcePath, zipLevel, password);
            }
        }


        /// <summary>
        /// 解压 指定zip文件到 targetPath 指定的文件夹
        /// </summary>
        /// <param name="targetPath">目标路径</param>
        /// <param name="zipFilePath">压缩后的路径</param>
        /// <param name="progress">进度委托 参数1：已解压的大小 参数2：zip文件总大小</param>
        public static void DecompressToDir(string targetPath, string zipFilePath, Action<long, long> progress, bool isOverride = true)
        {
            if (File.Exists(zipFilePath))
            {
                FileStream stream = File.OpenRead(zipFilePath);
                // Argument order differs between the overloads: this one takes the target folder
                // first and the zip path second, while the stream overload takes the source stream
                // and then the target folder.
                DecompressToDir(stream, targetPath, progress, isOverride);
            }
            else
            {
                // A missing archive is only logged, and the method returns without throwing.
                GameLog.instance.Error("Zip不存在: " + zipFilePath);
            }
        }

        /// <summary>
        /// Streams every file entry of the archive into GameFileSys rather than onto disk, with the
        /// writes placed between the index backup and the index save calls.
        /// </summary>
        public static void DecompressToFile(string zipFilePath)
        {
            if (File.Exists(zipFilePath))
            {
                FileStream stream = File.OpenRead(zipFilePath);
                try
                {
                    // Open comes before the index backup and every save call; Close in the finally
                    // block is paired with it even when extraction throws.
                    GameFileSys.Instance.Open();
                    GameFileSys.Instance.GetAndBackUpIndexInfo();
                    using (ZipInputStream zipInputStream = new ZipInputStream(stream))
                    {
                        // The password is set before the first GetNextEntry so that encrypted
                        // entries can be read.
                        zipInputStream.Password = CryptoUtils.GetPkgBytesString();
                        ZipEntry entry;
                        //逐一读取文件
                        while ((entry = zipInputStream.GetNextEntry()) != null && !FileAccessMgr.isCancelDecompress)
                        {
                            // Directory entries carry no data and are skipped, so GameFileSys
                            // receives only files, keyed by entry name.
                            if (!entry.IsDirectory)
                            {
                                string fileName = entry.Name;
                                if (!string.IsNullOrEmpty(fileName))
                                {
                                    // BeginSaveFile gets the entry's declared size up front, and
                                    // the returned IndexInfo is the handle passed to every
                                    // WriteFile and to EndSaveFile for this entry.
                                    IndexInfo indexInfo = GameFileSys.Instance.BeginSaveFile(fileName, entry.Size);
                                    byte[] data = new byte[2048];
                                    int size;
                                    // Read returns 0 at the end of the current entry, not at the
                                    // end of the archive, so this loop copies exactly one entry;
                                    // for example, a 5000-byte entry arrives as 2048, 2048 and 904
                                    // bytes.
                                    while ((size = zipInputStream.Read(data, 0, data.Length)) > 0)
                                    {
                                        GameFileSys.Instance.WriteFile(indexInfo, data, 0, size);
                                    }
                                    GameFileSys.Instance.EndSaveFile(indexInfo);
                                }
                            }
                        }
                    }
                    // Reached when the loop ends normally, including when cancellation stops it
                    // early, so entries written so far are committed; an exception skips both
                    // calls and only the finally block runs.
                    GameFileSys.Instance.SaveIndexInfo();
                    GameFileSys.Instance.CleanBackUpIndex();
                }
                finally
                {
                    stream.Close();
                    GameFileSys.Instance.Close();
                }
            }
            else
            {
                GameLog.instance.Error("Zip file not exist: " + zipFilePath);
            }
        }


        /// <summary>
        /// 解压 指定zip文件到 targetPath 指定的文件夹
        /// </summary>
        /// <param name="targetPath">目标路径</param>
        /// <param name="zipFilePath">压缩后的路径</param>
        /// <param name="progress">进度委托 参数1：已解压的大小 参数2：zip文件总大小</param>
        public static void DecompressToFileAndDir(string targetPath, string zipFilePath, Action<long, long> progress, bool isOverride = true)
        {
            // Splits the archive by file extension: names ending in .u or .bin become plain files
            // under targetPath, every other file goes into GameFileSys as in DecompressToFile, and
            // progress is reported after each file.
            if (File.Exists(zipFilePath))
            {
                FileStream stream = File.OpenRead(zipFilePath);
                try
                {
                    GameFileSys.Instance.Open();
                    GameFileSys.Instance.GetAndBackUpIndexInfo();
                    using (ZipInputStream zipInputStream = new ZipInputStream(stream))
                    {
                        ZipEntry entry;
                        // Progress compares zipInputStream.Position with the compressed archive's
                        // length, not with the sum of uncompressed sizes.
                        long totalSize = stream.Length;
                        zipInputStream.Password = CryptoUtils.GetPkgBytesString();
                        //逐一读取文件
                        while ((entry = zipInputStream.GetNextEntry()) != null && !FileAccessMgr.isCancelDecompress)
                        {
                            //不解包文件夹
                            if (!entry.IsDirectory)
                            {
                                string fileName = entry.Name;

                                if (!string.IsNullOrEmpty(fileName))
                                {
                                    byte[] data = new byte[2048];
                                    int size = 0;

                                    // The extension test is case-sensitive, so a name ending in
                                    // '.U' goes to GameFileSys.
                                    if (fileName.EndsWith(".u") || fileName.EndsWith(".bin"))
                                    {
                                        string outPutPath = Path.Combine(targetPath, fileName);

                                        // Example: targetPath '/data/out' with entry '../x.u'
                                        // resolves to '/data/x.u', which IsUnderDir rejects, so
                                        // the entry is logged and its data is never read.
                                        if (!IsUnderDir(targetPath, outPutPath))
                                        {
                                            GameLog.instance.Error("Zip entry outside target dir: " + fileName);
                                            continue;
                                        }

                                        if (!isOverride)
                                        {
                                            if (File.Exists(outPutPath))
                                            {   //已存在 不做覆盖
                                                // An existing file is kept untouched, and continue
                                                // also skips the progress callback for this entry.
                                                continue;
                                            }
                                            else
                                            {
                                                string fileDir = Path.GetDirectoryName(outPutPath);
                                                if (!string.IsNullOrEmpty(fileDir) && !Directory.Exists(fileDir))
                                                {
                                                    Directory.CreateDirectory(fileDir);
                                                }

                                                // Data goes to a '_tempfile' sibling that is moved
                                                // into place only when complete, so a failed write
                                                // leaves no partial file under the final name; a
                                                // stale temp file from an earlier failed run is
                                                // deleted first.
                                                string tempPath = outPutPath + "_tempfile";
                                                if (File.Exists(tempPath))
                                                {
                                                    File.Delete(tempPath);
                                                }

                                                using (FileStream outStream = File.Create(tempPath))
                                                {
                                                    while ((size = zipInputStream.Read(data, 0, data.Length)) > 0)
                                                    {
                                                        outStream.Write(data, 0, size);
                                                    }
                                                }
                                                // The move depends on the earlier File.Exists check:
                                                // the destination did not exist when this entry
                                                // started.
                                                File.Move(tempPath, outPutPath);
                                            }
                                        }
                                        else
                                        {
                                            string fileDir = Path.GetDirectoryName(outPutPath);
                                            if (!string.IsNullOrEmpty(fileDir) && !Directory.Exists(fileDir))
                                            {
                                                Directory.CreateDirectory(fileDir);
                                            }

                                            // In overwrite mode File.Create truncates any existing
                                            // file and writes to it in place.
                                            using (FileStream outStream = File.Create(outPutPath))
                                            {
                                                while ((size = zipInputStream.Read(data, 0, data.Length)) > 0)
                                                {
                                                    outStream.Write(data, 0, size);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Entries other than .u and .bin follow the same
                                        // BeginSaveFile, WriteFile and EndSaveFile sequence as
                                        // DecompressToFile.
                                        IndexInfo indexInfo = GameFileSys.Instance.BeginSaveFile(fileName, entry.Size);

                                        while ((size = zipInputStream.Read(data, 0, data.Length)) > 0)
                                        {
                                            GameFileSys.Instance.WriteFile(indexInfo, data, 0, size);
                                        }
                                        GameFileSys.Instance.EndSaveFile(indexInfo);
                                    }
                                    // Runs once per extracted file after its data is written;
                                    // skipped directories and skipped files report nothing.
                                    HandlerProgress(progress, zipInputStream.Position, totalSize);
                                }
                            }
                        }
                    }
                    // The commit order matches DecompressToFile: save the index, then clean the
                    // backup, and only when the loop exits normally.
                    GameFileSys.Instance.SaveIndexInfo();
                    GameFileSys.Instance.CleanBackUpIndex();
                }
                finally
                {
                    stream.Close();
                    GameFileSys.Instance.Close();
                }
            }
            else
            {
                GameLog.instance.Error(string.Format("Zip file not exist:{0}", zipFilePath));
            }
        }


        /// <summary>
        /// 将文件或路径 压缩到 target 指定的流
        /// </summary>
        /// <param name="target">目标流</param>
        /// <param name="sourcePath">压缩源：可以为路径或文件</param>
        public static void CompressDir(this Stream target, string sourcePath, int zipLevel, bool password = true)
        {
            // GetFullPath makes the prefix length below match the absolute paths that
            // Directory.GetDirectories and GetFiles return.
            sourcePath = Path.GetFullPath(sourcePath);

            // basePathLength is the number of characters stripped from the front of each listed
            // path to form its entry name.
            var basePathLength = string.IsNullOrEmpty(sourcePath) ? Path.GetPathRoot(sourcePath).Length : sourcePath.Length;

            List<string> fList = new List<string>();

            #region Load All Path

            // Subfolders are listed first and tagged with a trailing backslash, which the write
            // loop uses to tell folder items from files; the source folder itself is not listed.
            string[] paths = Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories);
            if (paths != null)
            {
                for (int i = 0; i < paths.Length; i++)
                {
                    paths[i] = paths[i] + "\\";
                }
                fList.AddRange(paths);
            }

            // Files from every subfolder are added after all folders, so the archive holds folder
            // entries first and file entries after them.
            fList.AddRange(Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories));

            #endregion

            using (ZipOutputStream zipOutputStream = new ZipOutputStream(target))
            {
                // The level is passed straight to SetLevel; the default of 0 from the path
                // overload stores data without compression.
                zipOutputStream.SetLevel(zipLevel);

                // With password set to false, the archive is written unencrypted.
                if (password)
                {
                    zipOutputStream.Password = CryptoUtils.GetPkgBytesString();
                }

                //zip路径和文件
                foreach (string item in fList)
                {
                    var substring = item.Substring(basePathLength);
                    var uri = substring.StartsWith(@"\") ? StringUtils.ReplaceFirst(substring, @"\", "", 0) : substring;
                    //不能去掉，否则AV后EOF
                    uri = uri.Replace(@"\", "/");

                    if (uri.StartsWith("/"))
                    {
                        uri = uri.Substring(1);
                    }


                    // In the zip format a name ending in '/' marks a directory entry, so folder
                    // items get an entry with no data.
                    zipOutputStream.PutNextEntry(new ZipEntry(uri));

                    // Only file items are opened and copied into the current entry in 2048-byte
                    // blocks.
                    if (!item.EndsWith(@"\"))
                    {
                        byte[] buffer = new byte[2048];
                        using (FileStream zipFile = File.OpenRead(item))
                        {
                            int size;
                            while ((size = zipFile.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                zipOutputStream.Write(buffer, 0, size);
                            }
                        }
                    }
                }

                // Finish writes the zip's central directory before the using block disposes the
                // output stream.
                zipOutputStream.Finish();
            }
        }

        /// <summary>
        /// 解压 指定Zip流 到指定Dir
        /// </summary>
        /// <param name="source">来源流</param>
        /// <param name="targetPath">目标目录</param>
        public static void DecompressToDir(this Stream source, string targetPath, Action<long, long> progress, bool isOverride = true)
        {
            // The absolute path gives Path.Combine and IsUnderDir a fixed base; unlike
            // DecompressToFileAndDir, every entry here goes to disk and none goes to GameFileSys.
            targetPath = Path.GetFullPath(targetPath);

            using (ZipInputStream zipInputStream = new ZipInputStream(source))
            {
                zipInputStream.Password = CryptoUtils.GetPkgBytesString();
                ZipEntry entry;

                // Reading Length requires a seekable source; progress is reported as the zip
                // stream's Position against this length.
                long totalSize = source.Length;

                //解压
                while ((entry = zipInputStream.GetNextEntry()) != null && !FileAccessMgr.isCancelDecompress)
                {
                    string fileName = entry.Name;

                    // A leading backslash is removed only from directory entries; file names are
                    // combined as stored.
                    if (entry.IsDirectory && entry.Name.StartsWith("\\"))
                    {
                        fileName = StringUtils.ReplaceFirst(entry.Name, @"\", "", 0);
                    }

                    // Example: directory entry 'ui/' combines to '<target>/ui/', whose
                    // GetDirectoryName is '<target>/ui', so creating the parent below creates that
                    // folder.
                    string outPutPath = Path.Combine(targetPath, fileName);

                    if (!IsUnderDir(targetPath, outPutPath))
                    {
                        GameLog.instance.Error("Zip entry outside target dir: " + fileName);
                        continue;
                    }

                    if (!isOverride)
                    {
                        if (File.Exists(outPutPath))
                        {   //已存在 不做覆盖
                            continue;
                        }
                        else
                        {
                            string fileDir = Path.GetDirectoryName(outPutPath);
                            if (!string.IsNullOrEmpty(fileDir) && !Directory.Exists(fileDir))
                            {
                                Directory.CreateDirectory(fileDir);
                            }
                            // Directory entries end here once their folder exists; they have no
                            // data and report no progress.
                            if (entry.IsDirectory)
                            {
                                continue;
                            }

                            byte[] data = new byte[2048];
                            string tempPath = outPutPath + "_tempfile";
                            if (File.Exists(tempPath))
                            {
                                File.Delete(tempPath);
                            }

                            using (FileStream outStream = File.Create(tempPath))
                            {
                                int size = 0;
                                while ((size = zipInputStream.Read(data, 0, data.Length)) > 0)
                                {
                                    outStream.Write(data, 0, size);
                                }
                            }
                            File.Move(tempPath, outPutPath);
                        }
                    }
                    else
                    {
                        string fileDir = Path.GetDirectoryName(outPutPath);
                        if (!string.IsNullOrEmpty(fileDir) && !Directory.Exists(fileDir))
                        {
                            Directory.CreateDirectory(fileDir);
                        }

                        if (entry.IsDirectory)
                        {
                            continue;
                        }
                        byte[] data = new byte[2048];

                        using (FileStream outStream = File.Create(outPutPath))
                        {
                            int size = 0;
                            while ((size = zipInputStream.Read(data, 0, data.Length)) > 0)
                            {
                                outStream.Write(data, 0, size);
                            }
                        }
                    }
                    // Reached only for files that were actually written.
                    HandlerProgress(progress, zipInputStream.Position, totalSize);
                }
            }
        }


        /// <summary>
        /// 通过SharpZipLib实现压缩文件
        /// </summary>
        /// <param name="filename">要生成的压缩文件</param>
        /// <param name="directory">要压缩的目录</param>
        /// <param name="fileFilter">过滤</param>
        /// <returns>操作状态</returns>
        public static bool PackFiles(string filename, string directory, string fileFilter)
        {
            try
            {
                // FastZip builds the archive with recurse set to false, so it adds only files
                // directly inside directory that match fileFilter; any exception is logged and
                // returned as false.
                FastZip fastZip = new FastZip();
                fastZip.CreateEmptyDirectories = true;
                fastZip.CreateZip(filename, directory, false, fileFilter);
                fastZip = null;
                return true;
            }
            catch (System.Exception e)
            {
                GameLog.instance.Except(e);
                return false;
            }
        }

        /// <summary>
        /// 通过SharpZipLib实现解压至内存
        /// </summary>
        /// <param name="zipMemory">内存流</param>
        /// <returns>解压后的内存流</returns>
        public static byte[] UnpackMemory(byte[] zipMemory)
        {
            // Reads an in-memory archive without a password and returns the bytes of all file
            // entries joined in archive order; for example, entries of 3 and 5 bytes give one
            // 8-byte array with no boundary marker.
            MemoryStream ms = new MemoryStream(zipMemory);
            ms.Seek(0, SeekOrigin.Begin);
            ZipInputStream zipInputStream = new ZipInputStream(ms);
            ZipEntry entry;

            List<byte> cls = new List<byte>();

            //解压
            while ((entry = zipInputStream.GetNextEntry()) != null)
            {
                string fileName = Path.GetFileName(entry.Name);
                // GetFileName is empty for names ending in a separator, which leaves out directory
                // entries.
                if (fileName != String.Empty)
                {
                    int size = 2048;
                    byte[] data = new byte[2048];
                    while (true)
                    {
                        size = zipInputStream.Read(data, 0, data.Length);
                        if (size > 0)
                        {
                            // Only the bytes actually read are appended, so a short final block
                            // adds no leftover buffer data.
                            byte[] temp = new byte[size];
                            Array.Copy(data, temp, size);
                            cls.AddRange(temp);
                        }
                        else
                        { break; }
                    }
                }
            }
            zipInputStream.Close();
            ms.Close();

            return cls.ToArray();
        }

        /// <summary>
        /// 通过SharpZipLib实现解压
        /// </summary>
        /// <param name="file">要解压的文件</param>
        /// <param name="dir">解压至目录</param>
        /// <returns>操作状态</returns>
        public static bool UnpackFiles(string file, string dir)
        {
            // Extracts every entry from the archive file into dir without a password; any
            // exception is logged and returned as false, and files already written stay in place.
            try
            {
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                // Entry names are appended to dir, so it ends with a separator.
                dir = dir.TrimEnd('/', '\\') + "/";

                using (ZipInputStream zipInputStream = new ZipInputStream(File.OpenRead(file)))
                {
                    ZipEntry entry;
                    //解压
                    while ((entry = zipInputStream.GetNextEntry()) != null)
                    {
                        // Entries with a '..' segment are skipped; for example, 'a/../b.txt'
                        // splits into 'a', '..' and 'b.txt'.
                        if (HasParentSegment(entry.Name))
                        {
                            GameLog.instance.Error("Zip entry outside target dir: " + entry.Name);
                            continue;
                        }

                        string directoryName = Path.GetDirectoryName(entry.Name);
                        string fileName = Path.GetFileName(entry.Name);
                        if (directoryName != String.Empty)
                        {
                            // Creates the entry's folder relative to dir, and CreateDirectory also
                            // creates any missing parents.
                            Directory.CreateDirectory(dir + directoryName);
                        }
                        if (fileName != String.Empty)
                        {
                            // File.Create overwrites an existing file of the same name.
                            using (FileStream up = File.Create(dir + entry.Name))
                            {
                                int size = 2048;
                                byte[] data = new byte[2048];
                                while (true)
                                {
                                    size = zipInputStream.Read(data, 0, data.Length);
                                    if (size > 0)
                                    {
                                        up.Write(data, 0, size);
                                    }
                                    else
                                    { break; }
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (System.Exception e)
            {
                GameLog.instance.Except(e);
                return false;
            }
        }

        /// <summary>
        /// Both paths are made absolute and trailing separators are trimmed, then path counts as
        /// inside if it equals baseDir or continues it after a separator. For example, base
        /// '/data/out' accepts '/data/out/a.u' but rejects '/data/outside/a.u', which a plain
        /// prefix test would accept. The comparison is ordinal, so case differences count.
        /// </summary>
        private static bool IsUnderDir(string baseDir, string path)
        {
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return full == root
                || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal)
                || full.StartsWith(root + Path.AltDirectorySeparatorChar, StringComparison.Ordinal);
        }

        /// <summary>
        /// Splits on both slash kinds and returns true only for a segment that is exactly '..', so
        /// 'a..b/c' passes.
        /// </summary>
        private static bool HasParentSegment(string entryName)
        {
            foreach (string part in entryName.Split('/', '\\'))
            {
                if (part == "..")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null progress is allowed; an exception thrown by the callback is logged and swallowed
        /// so it cannot stop the extraction loop.
        /// </summary>
        private static void HandlerProgress(Action<long, long> progress, long hasNum, long totalNum)
        {
            try
            {
                progress?.Invoke(hasNum, totalNum);
            }
            catch (Exception ex)
            {
                GameLog.instance.Error(string.Format("[HandlerProgress] message={0} [Error]", ex.Message));
            }
        }
    }
}
