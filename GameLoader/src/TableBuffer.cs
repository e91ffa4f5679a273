/*
 * Loads a table's bytes from the file system in release mode, or from a plain file otherwise. It
 * then wraps them in a memory stream and a reader for sequential typed reads. LoadData or
 * LoadBytes must succeed before any Read call, because the reads use the reader they create, and
 * Close drops both.
 */
using System;
using System.IO;
using System.Text;

using GameLoader.FileSystem;
using GameLoader.FileSystem.Utils;

namespace GameLoader {
	public class TableBuffer {
		MemoryStream stream;
		BinaryReader reader;

		public int LoadData(string filePath, bool isReleaseMode) {

			byte[] buffer = null;

			if (isReleaseMode) {
				// In release mode the path is cut to start at its first "data/", so
				// "/x/data/t.bin" becomes "data/t.bin" for the file system lookup.
				filePath = filePath.Substring (filePath.IndexOf("data/"));
				buffer = GetBytesFromFileSystem (filePath);
			} else {
				buffer = FileUtils.LoadByteFile (filePath);
			}

			return LoadBytes (buffer);
		}

		public int LoadBytes(byte[] bytes) {
			int length = bytes != null ? bytes.Length : 0;
			// Null or empty input returns 0 and leaves any earlier stream and reader open, so the
			// previous table stays readable.
			if (length > 0) {
				Close ();
				stream = new MemoryStream (bytes);
				reader = new BinaryReader (stream);
				stream.Position = 0;
			}
			return length;
		}

		byte[] GetBytesFromFileSystem(string filePath)
		{
			if ( FileAccessMgr.IsFileExist(filePath) )
			{
				return FileAccessMgr.LoadBytes(filePath);
			}
			// A missing file is logged and yields null, which makes LoadBytes return 0.
			GameLog.instance.Error("[TableBuffer.GetBytesFromFileSystem] FileSystem not found file=" + filePath);
			return null;
		}

		public void Close() {// byte[]を閉じる
			if(stream != null) {
				stream.Close ();
			}
			if(reader != null) {
				reader.Close ();
			}
			stream = null;
			reader = null;
		}


		public byte ReadByte() {
			return reader.ReadByte ();
		}

		public bool ReadBoolean() {
			return reader.ReadBoolean ();
		}

		public short ReadShort() {
			return reader.ReadInt16 ();
		}

		public int ReadInt() {
			return reader.ReadInt32 ();
		}

		public double ReadLong() {
			return reader.ReadInt64 ();
		}

		public float ReadFloat() {
			return reader.ReadSingle ();
		}

		public double ReadDouble() {
			return reader.ReadDouble ();
		}

		/// <summary>
		/// Strings are stored as a short byte count followed by that many UTF-8 bytes, so a count
		/// of 3 reads the next 3 bytes.
		/// </summary>
		public string ReadString() {
			short length = this.ReadShort ();
			byte[] bs = reader.ReadBytes(length);
			return Encoding.UTF8.GetString (bs);
		}

		/// <summary>
		/// バイト配列 を取得する。
		/// 先頭に、short の数値で byte の長さ を持っている前提。
		/// </summary>
		public byte[] ReadBytes () {
			short len = ReadShort ();
			return reader.ReadBytes (len);
		}
	}

}
