using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GameLoader.FileSystem.Utils;

namespace GameLoader.FileSystem
{
    /// <summary>
    /// The package store: one file (the "pkg") holding the PackageInfo header (IndexOffset), then
    /// the files' bytes, then the index at IndexOffset. New and replaced files are written where the
    /// index was, so an unpack first copies the index beside the store; a copy still there when the
    /// store is loaded means an unpack stopped midway, and that copy is the index to trust.
    /// </summary>
    public class GameFileSys
    {
        public static GameFileSys Instance = new GameFileSys();

        public string fullFileName;

        private FileStream fileStream;
        private PackageInfo packageInfo = new PackageInfo();
        private Dictionary<string, IndexInfo> indexDict = new Dictionary<string, IndexInfo>();
        /// <summary>
        /// End of the files' bytes: a new file is written here, and the index after the last one.
        /// </summary>
        private long dataEnd;

        public bool IsClosed
        {
            get { return fileStream == null; }
        }

        private string backUpFileName
        {
            get { return fullFileName + ".bak"; }
        }

        /// <summary>
        /// 打开文件系统(只读)并加载索引；文件不存在时索引为空
        /// </summary>
        public void Init(string fileName)
        {
            Close();
            fullFileName = fileName;
            if (File.Exists(fileName))
            {
                fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            LoadIndexInfo();
        }

        /// <summary>
        /// 打开文件系统(读写)，不存在时创建
        /// </summary>
        public void Open()
        {
            if (fileStream != null && fileStream.CanWrite)
            {
                return;
            }
            Close();
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fullFileName)));
            fileStream = new FileStream(fullFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
        }

        public void Close()
        {
            if (fileStream != null)
            {
                fileStream.Close();
                fileStream = null;
            }
            indexDict.Clear();
        }

        /// <summary>
        /// 加载索引，并在解压写入前备份到文件系统旁边
        /// </summary>
        public void GetAndBackUpIndexInfo()
        {
            LoadIndexInfo();
            // A copy already there is the trusted index of an unpack that stopped; it is kept.
            if (!File.Exists(backUpFileName))
            {
                MemoryStream stream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write((uint)dataEnd);
                WriteIndex(writer);
                FileUtils.WriterFile(backUpFileName, stream.ToArray());
            }
        }

        public void CleanBackUpIndex()
        {
            if (File.Exists(backUpFileName))
            {
                File.Delete(backUpFileName);
            }
        }

        /// <summary>
        /// Starts an entry. A new or replacing file goes after the last file, so the old bytes stay
        /// whole for the backed-up index.
        /// </summary>
        public IndexInfo BeginSaveFile(string fileName, long size)
        {
            IndexInfo info = new IndexInfo();
            info.FileName = fileName;
            info.Offset = dataEnd;
            return info;
        }

        public void WriteFile(IndexInfo info, byte[] data, int offset, int count)
        {
            fileStream.Position = info.Offset + info.Length;
            fileStream.Write(data, offset, count);
            info.Length += count;
        }

        public void EndSaveFile(IndexInfo info)
        {
            indexDict[info.FileName] = info;
            dataEnd = Math.Max(dataEnd, info.Offset + info.Length);
        }

        /// <summary>
        /// 写入索引和文件头
        /// </summary>
        public void SaveIndexInfo()
        {
            BinaryWriter writer = new BinaryWriter(fileStream, Encoding.UTF8, true);
            fileStream.Position = dataEnd;
            WriteIndex(writer);
            fileStream.SetLength(fileStream.Position);
            // The header is written last, so it points at a complete index.
            packageInfo.IndexOffset = (uint)dataEnd;
            fileStream.Position = 0;
            writer.Write(packageInfo.IndexOffset);
            writer.Flush();
            fileStream.Flush();
        }

        public byte[] LoadFile(string fileName)
        {
            OpenIfClosed();
            IndexInfo info;
            if (fileStream == null || !indexDict.TryGetValue(fileName, out info))
            {
                return null;
            }
            byte[] data = new byte[info.Length];
            fileStream.Position = info.Offset;
            fileStream.ReadExactly(data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// UTF-8 text; a leading byte order mark is dropped, as File.OpenText does.
        /// </summary>
        public string LoadTextFile(string fileName)
        {
            byte[] data = LoadFile(fileName);
            if (data == null)
            {
                return string.Empty;
            }
            using (StreamReader reader = new StreamReader(new MemoryStream(data), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public bool IsFileExist(string fileName)
        {
            OpenIfClosed();
            return indexDict.ContainsKey(fileName);
        }

        /// <summary>
        /// The names of the files directly in the folder, as Directory.GetFiles lists a folder.
        /// </summary>
        public List<string> GetFilesByDir(string dir)
        {
            OpenIfClosed();
            string prefix = dir.Replace('\\', '/').TrimEnd('/') + "/";
            List<string> files = new List<string>();
            foreach (string name in indexDict.Keys)
            {
                if (name.StartsWith(prefix, StringComparison.Ordinal) && name.IndexOf('/', prefix.Length) == -1)
                {
                    files.Add(name);
                }
            }
            return files;
        }

        /// <summary>
        /// A read on a closed store (closed by an unpack, for one) opens it again from fullFileName.
        /// </summary>
        private void OpenIfClosed()
        {
            if (IsClosed)
            {
                Init(fullFileName);
            }
        }

        private void LoadIndexInfo()
        {
            indexDict.Clear();
            dataEnd = PackageInfo.GetPackageSize();
            byte[] backUp = FileUtils.LoadByteFile(backUpFileName);
            if (backUp != null)
            {
                ReadIndex(new BinaryReader(new MemoryStream(backUp)), false);
            }
            else if (fileStream != null && fileStream.Length > dataEnd)
            {
                fileStream.Position = 0;
                ReadIndex(new BinaryReader(fileStream, Encoding.UTF8, true), true);
            }
        }

        /// <summary>
        /// Reads the header, then the index: at IndexOffset in the pkg, right after it in the copy.
        /// </summary>
        private void ReadIndex(BinaryReader reader, bool isPkg)
        {
            packageInfo.IndexOffset = reader.ReadUInt32();
            dataEnd = packageInfo.IndexOffset;
            if (isPkg)
            {
                reader.BaseStream.Position = dataEnd;
            }
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                IndexInfo info = new IndexInfo();
                info.FileName = reader.ReadString();
                info.Offset = reader.ReadInt64();
                info.Length = reader.ReadInt64();
                indexDict[info.FileName] = info;
            }
        }

        private void WriteIndex(BinaryWriter writer)
        {
            writer.Write(indexDict.Count);
            foreach (IndexInfo info in indexDict.Values)
            {
                writer.Write(info.FileName);
                writer.Write(info.Offset);
                writer.Write(info.Length);
            }
        }
    }
}
