/*
 * Drives package handling end to end against a fresh folder per test. It covers zip packing and
 * unpacking with the package password, how FileAccessMgr splits unpacked entries between the plain
 * run folder and the GameFileSys store, UpPackFile's threaded unpack, the store's own layout and
 * index backup, and TableBuffer reads. The constructor sets FileAccessMgr's static flags and run
 * path, then points the shared GameFileSys at RunResource/pkg inside that folder, closing it
 * first; Dispose clears the cancel flag and closes the store again. The Unpack helper keeps the
 * store's write order: open, back up the index, save each file, save the index, then remove the
 * backup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GameLoader.FileSystem;
using GameLoader.FileSystem.Utils;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace GameLoader.Tests
{
    /// <summary>Package files, package store, tables.</summary>
    public class PkgTests : IDisposable
    {
        private readonly string dir = Env.NewDir();

        public PkgTests()
        {
            // Static fields, so each test sets them again; the test that turns the store off
            // restores it in its own finally.
            FileAccessMgr.isUseFileSystem = true;
            FileAccessMgr.isCancelDecompress = false;
            FileAccessMgr.runResourcePath = Path.Combine(dir, "RunResource") + "/";
            // The store is one shared instance, and closing it before renaming drops whatever file
            // a previous test had open.
            GameFileSys.Instance.Close();
            GameFileSys.Instance.fullFileName = FileAccessMgr.runResourcePath + "pkg";
        }

        public void Dispose()
        {
            FileAccessMgr.isCancelDecompress = false;
            GameFileSys.Instance.Close();
        }

        /// <summary>A zip with the package password, entries in the order given.</summary>
        private string Zip(params string[] nameAndText)
        {
            // A unique name, as one test builds several zips in the same folder.
            string zip = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".zip");
            using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(zip)))
            {
                // Entries are written under this password, which the package unpack paths are
                // expected to use.
                zipStream.Password = CryptoUtils.GetPkgBytesString();
                for (int i = 0; i < nameAndText.Length; i += 2)
                {
                    zipStream.PutNextEntry(new ZipEntry(nameAndText[i]));
                    byte[] data = Encoding.UTF8.GetBytes(nameAndText[i + 1]);
                    zipStream.Write(data, 0, data.Length);
                }
            }
            return zip;
        }

        private static void SaveFile(GameFileSys fs, string name, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            // BeginSaveFile is given the full size first; each WriteFile then gets an offset and
            // count into data, and EndSaveFile completes the entry.
            IndexInfo info = fs.BeginSaveFile(name, data.Length);
            // Two writes, as the unpack writes in chunks.
            fs.WriteFile(info, data, 0, data.Length / 2);
            fs.WriteFile(info, data, data.Length / 2, data.Length - data.Length / 2);
            fs.EndSaveFile(info);
        }

        /// <summary>A whole unpack into the store, in PkgFileUtils' order.</summary>
        private static void Unpack(GameFileSys fs, params string[] nameAndText)
        {
            fs.Open();
            // The index is backed up before any file is written, and CleanBackUpIndex runs only
            // after SaveIndexInfo; this order is what lets a stopped unpack fall back, as the
            // backup test shows.
            fs.GetAndBackUpIndexInfo();
            for (int i = 0; i < nameAndText.Length; i += 2)
            {
                SaveFile(fs, nameAndText[i], nameAndText[i + 1]);
            }
            fs.SaveIndexInfo();
            fs.CleanBackUpIndex();
        }

        [Fact]
        public void CompressDir_DecompressToDir_RoundTrip_WithPassword()
        {
            string src = Path.Combine(dir, "src");
            Env.Write(src, "a/b.txt", "bee");
            Env.Write(src, "c.txt", "sea");
            Directory.CreateDirectory(Path.Combine(src, "empty"));
            string zip = Path.Combine(dir, "out.zip");
            // Packing into a larger file already there truncates it.
            File.WriteAllBytes(zip, new byte[100000]);
            PkgFileUtils.CompressDir(src, zip);
            Assert.True(new FileInfo(zip).Length < 100000);

            string target = Path.Combine(dir, "target");
            List<long> progress = new List<long>();
            // The callback gets bytes done and the total; only the first is kept here.
            PkgFileUtils.DecompressToDir(target, zip, (has, total) => progress.Add(has));
            Assert.Equal("bee", File.ReadAllText(Path.Combine(target, "a/b.txt")));
            Assert.Equal("sea", File.ReadAllText(Path.Combine(target, "c.txt")));
            Assert.True(Directory.Exists(Path.Combine(target, "empty")));
            Assert.NotEmpty(progress);
            // Without the password the entries cannot be read.
            Assert.False(PkgFileUtils.UnpackFiles(zip, Path.Combine(dir, "nopass") + "/"));

            // Keep: existing files stay, missing ones come back; override: all are written.
            File.WriteAllText(Path.Combine(target, "c.txt"), "local");
            File.Delete(Path.Combine(target, "a/b.txt"));
            // false keeps files that exist and fills in missing ones; true overwrites everything.
            PkgFileUtils.DecompressToDir(target, zip, null, false);
            Assert.Equal("local", File.ReadAllText(Path.Combine(target, "c.txt")));
            Assert.Equal("bee", File.ReadAllText(Path.Combine(target, "a/b.txt")));
            PkgFileUtils.DecompressToDir(target, zip, null, true);
            Assert.Equal("sea", File.ReadAllText(Path.Combine(target, "c.txt")));

            // The cancel flag stops before the first entry is written.
            string cancelled = Path.Combine(dir, "cancelled");
            FileAccessMgr.isCancelDecompress = true;
            // The target folder gets no c.txt at all.
            PkgFileUtils.DecompressToDir(cancelled, zip, null);
            FileAccessMgr.isCancelDecompress = false;
            Assert.False(File.Exists(Path.Combine(cancelled, "c.txt")));

            // A missing zip is logged, not thrown.
            PkgFileUtils.DecompressToDir(target, Path.Combine(dir, "none.zip"), null);
            Assert.True(Env.Logged("Zip不存在: " + Path.Combine(dir, "none.zip")));
        }

        [Fact]
        public void Unpack_SkipsEntriesLeavingTheTarget()
        {
            // ../evil.txt would land in dir itself, one level above t1; it is expected to be
            // skipped and logged while ok/good.txt still unpacks.
            string zip = Zip("../evil.txt", "x", "ok/good.txt", "fine");
            string target = Path.Combine(dir, "t1");
            PkgFileUtils.DecompressToDir(target, zip, null);
            Assert.False(File.Exists(Path.Combine(dir, "evil.txt")));
            Assert.Equal("fine", File.ReadAllText(Path.Combine(target, "ok/good.txt")));
            Assert.True(Env.Logged("Zip entry outside target dir: ../evil.txt"));

            string zip2 = Zip("../evil.u", "x", "ok.u", "fine");
            // The same check on the path that sends .u entries to the folder.
            PkgFileUtils.DecompressToFileAndDir(Path.Combine(dir, "t2"), zip2, null);
            Assert.False(File.Exists(Path.Combine(dir, "evil.u")));
            Assert.True(File.Exists(Path.Combine(dir, "t2/ok.u")));
        }

        [Fact]
        public void PackFiles_UnpackFiles_UnpackMemory()
        {
            string src = Path.Combine(dir, "plain");
            Env.Write(src, "one.txt", "1111");
            Env.Write(src, "sub/two.txt", "2");
            string zip = Path.Combine(dir, "plain.zip");
            PkgFileUtils.PackFiles(zip, src, null);
            // Only the folder's own files are packed, without a password.
            Assert.Equal("1111", Encoding.UTF8.GetString(PkgFileUtils.UnpackMemory(File.ReadAllBytes(zip))));
            string outDir = Path.Combine(dir, "unpacked") + "/";
            Assert.True(PkgFileUtils.UnpackFiles(zip, outDir));
            Assert.Equal("1111", File.ReadAllText(outDir + "one.txt"));
            // A missing zip gives false.
            Assert.False(PkgFileUtils.UnpackFiles(Path.Combine(dir, "missing.zip"), outDir));
            // A folder given without a trailing separator gets the files inside it.
            Assert.True(PkgFileUtils.UnpackFiles(zip, Path.Combine(dir, "bare")));
            Assert.Equal("1111", File.ReadAllText(Path.Combine(dir, "bare", "one.txt")));
        }

        [Fact]
        public void DecompressFile_SendsUAndBinToTheFolder_AndTheRestIntoTheStore()
        {
            // Five entries: a lua file, a lowercase .u and .bin, an uppercase .U and a table; the
            // suffix check is expected to be case-sensitive, so only a.u and b.bin go to the
            // folder.
            string zip = Zip("lua/main.lua", "print(1)", "res/a.u", "asset", "res/b.bin", "bin", "res/C.U", "upper", "data/t.bytes", "table");
            List<long[]> progress = new List<long[]>();
            // One progress call per entry, so five calls, and the last total equals the zip's size
            // in bytes.
            FileAccessMgr.DecompressFile(zip, (has, total) => progress.Add(new[] { has, total }));

            string run = FileAccessMgr.runResourcePath;
            Assert.Equal("asset", File.ReadAllText(run + "res/a.u"));
            Assert.Equal("bin", File.ReadAllText(run + "res/b.bin"));
            Assert.False(File.Exists(run + "res/C.U"));
            // No pkg.bak remains, so the index was saved and its backup removed.
            Assert.False(File.Exists(run + "pkg.bak"));
            Assert.Equal(5, progress.Count);
            Assert.Equal(new FileInfo(zip).Length, progress[4][1]);
            Assert.True(progress[4][0] <= progress[4][1]);

            // Init reloads the store from its file before the reads.
            GameFileSys.Instance.Init(GameFileSys.Instance.fullFileName);
            // A backslash name finds the forward-slash entry.
            Assert.Equal("print(1)", FileAccessMgr.LoadText("lua\\main.lua"));
            Assert.Equal("upper", FileAccessMgr.LoadText("res/C.U"));
            // a.u went only to the folder, so the store does not hold it.
            Assert.False(FileAccessMgr.IsFileExist("res/a.u"));
            Assert.Equal(new[] { "data/t.bytes" }, FileAccessMgr.GetFileNamesByDir("data"));

            // Keep mode leaves an existing .u file; cancel stops before the first entry.
            File.WriteAllText(run + "res/a.u", "local");
            // Keep mode: the existing a.u stays local, while main.lua becomes print(2) in the
            // store.
            FileAccessMgr.DecompressFile2(Zip("res/a.u", "new", "lua/main.lua", "print(2)"));
            Assert.Equal("local", File.ReadAllText(run + "res/a.u"));
            FileAccessMgr.isCancelDecompress = true;
            // Cancelled before the first entry, so print(3) never replaces print(2).
            FileAccessMgr.DecompressFile(Zip("lua/main.lua", "print(3)"));
            FileAccessMgr.isCancelDecompress = false;
            GameFileSys.Instance.Init(GameFileSys.Instance.fullFileName);
            Assert.Equal("print(2)", FileAccessMgr.LoadText("lua/main.lua"));

            // DecompressToFile puts every entry into the store and closes it; a read opens it again.
            PkgFileUtils.DecompressToFile(Zip("res/d.u", "dee"));
            Assert.Equal("dee", FileAccessMgr.LoadText("res/d.u"));
            // Entries from earlier unpacks survive this one.
            Assert.Equal("table", FileAccessMgr.LoadText("data/t.bytes"));
        }

        [Fact]
        public void UpPackFile_UnpacksOnAThread_AndCallsBackOnLateUpdate()
        {
            string zip = Zip("lua/up.lua", "up", "x.u", "u");
            int code = -1;
            string message = null;
            int threadId = 0;
            // The callback records the thread it ran on, for comparison with the test thread.
            new UpPackFile().AsyncUpPackFile(zip, true, (c, m) => { code = c; message = m; threadId = Environment.CurrentManagedThreadId; });
            // LateUpdate is the frame step because the result is handed back there, which is why
            // the callback then sees the test thread's id.
            Assert.True(Env.WaitFor(() => code != -1, DelegateMgr.instance.LateUpdate));
            Assert.Equal(0, code);
            Assert.Equal("OK", message);
            Assert.Equal(Environment.CurrentManagedThreadId, threadId);
            // After a successful unpack the zip is gone; .u entries go to the folder and the rest
            // into the store, as with DecompressFile.
            Assert.False(File.Exists(zip));
            Assert.True(File.Exists(FileAccessMgr.runResourcePath + "x.u"));
            GameFileSys.Instance.Init(GameFileSys.Instance.fullFileName);
            Assert.Equal("up", FileAccessMgr.LoadText("lua/up.lua"));

            // A broken zip reports code 2 with the error.
            string bad = Path.Combine(dir, "bad.zip");
            File.WriteAllText(bad, "not a zip at all");
            code = -1;
            new UpPackFile().AsyncUpPackFile(bad, true, (c, m) => { code = c; message = m; });
            Assert.True(Env.WaitFor(() => code != -1, DelegateMgr.instance.LateUpdate));
            // Code 2 is the failure reported for a file that is not a zip.
            Assert.Equal(2, code);
            Assert.True(Env.Logged("AsyncUpPack [Error]"));
        }

        [Fact]
        public void GameFileSys_SavesReopensListsAndReplaces()
        {
            GameFileSys fs = GameFileSys.Instance;
            string pkg = fs.fullFileName;
            // The constructor closed the store, so the unpack starts from Open.
            Assert.True(fs.IsClosed);
            // Clearing a header leaves the header size that every store reads.
            new PackageInfo().Clear();
            // Four files with 11 + 3 + 3 + 3 = 20 bytes of data.
            Unpack(fs, "a/x.txt", "hello store", "a/y.txt", "why", "a/sub/z.txt", "zed", "b.txt", "bee");
            fs.Close();
            Assert.True(fs.IsClosed);
            Assert.False(File.Exists(pkg + ".bak"));

            // The header holds IndexOffset; the first file's bytes follow it.
            byte[] raw = File.ReadAllBytes(pkg);
            uint indexOffset = BitConverter.ToUInt32(raw, 0);
            // A 4-byte header followed by 20 data bytes puts the index at 24, and GetPackageSize
            // marks where data starts.
            Assert.Equal(4 + "hello storewhyzedbee".Length, (int)indexOffset);
            Assert.Equal("hello store", Encoding.UTF8.GetString(raw, PackageInfo.GetPackageSize(), 11));

            fs.Init(pkg);
            Assert.False(fs.IsClosed);
            Assert.Equal("hello store", fs.LoadTextFile("a/x.txt"));
            Assert.Equal(Encoding.UTF8.GetBytes("zed"), fs.LoadFile("a/sub/z.txt"));
            Assert.True(fs.IsFileExist("b.txt"));
            Assert.False(fs.IsFileExist("a/none.txt"));
            Assert.Null(fs.LoadFile("a/none.txt"));
            // Only direct children are listed, so a/sub/z.txt is left out; a trailing slash is
            // accepted.
            Assert.Equal(new[] { "a/x.txt", "a/y.txt" }, fs.GetFilesByDir("a/"));
            // A backslash and no trailing slash work as well.
            Assert.Equal(new[] { "a/sub/z.txt" }, fs.GetFilesByDir("a\\sub"));

            // Replaced files, smaller or larger, go after the last file.
            Unpack(fs, "a/x.txt", "hi", "b.txt", "a much longer bee");
            fs.Init(pkg);
            Assert.Equal("hi", fs.LoadTextFile("a/x.txt"));
            Assert.Equal("a much longer bee", fs.LoadTextFile("b.txt"));
            Assert.Equal("why", fs.LoadTextFile("a/y.txt"));
            // The new data starts where the old index began, at 24: hi's 2 bytes plus the longer
            // bee's 17 move the index to 24 + 19 = 43, while a/y.txt keeps its old place.
            Assert.Equal(indexOffset + "hia much longer bee".Length, BitConverter.ToUInt32(File.ReadAllBytes(pkg), 0));
            Assert.Equal("hi", Encoding.UTF8.GetString(File.ReadAllBytes(pkg), (int)indexOffset, 2));

            // A missing store is empty and does not throw.
            fs.Init(Path.Combine(dir, "nothing", "pkg"));
            Assert.False(fs.IsFileExist("a/x.txt"));
            // A text read of a missing name gives an empty string, where LoadFile gave null.
            Assert.Equal(string.Empty, fs.LoadTextFile("a/x.txt"));
        }

        [Fact]
        public void GameFileSys_TrustsTheBackUpAfterAnUnpackStoppedMidway()
        {
            GameFileSys fs = GameFileSys.Instance;
            string pkg = fs.fullFileName;
            Unpack(fs, "keep.txt", "kept");

            // The next unpack writes over the old index, replaces keep.txt and stops before saving.
            fs.Open();
            fs.GetAndBackUpIndexInfo();
            // Longer than the old index, so this write covers the index bytes saved by the last
            // unpack.
            SaveFile(fs, "new.txt", "a new file longer than the old index");
            SaveFile(fs, "keep.txt", "KE");
            // Closed without SaveIndexInfo, so the backup stays beside the store.
            fs.Close();
            Assert.True(File.Exists(pkg + ".bak"));

            // Init uses the backed-up index: keep.txt still points at its old bytes and new.txt is
            // not listed.
            fs.Init(pkg);
            Assert.Equal("kept", fs.LoadTextFile("keep.txt"));
            Assert.False(fs.IsFileExist("new.txt"));

            // Unpacking again completes on top of the trusted index.
            Unpack(fs, "new.txt", "done");
            fs.Init(pkg);
            // keep.txt was not part of this unpack, so its old entry still holds.
            Assert.Equal("kept", fs.LoadTextFile("keep.txt"));
            Assert.Equal("done", fs.LoadTextFile("new.txt"));
        }

        [Fact]
        public void FileAccessMgr_ReadsFromAPlainFolder()
        {
            // With the store off, reads and unpacks use the plain run folder.
            FileAccessMgr.isUseFileSystem = false;
            try
            {
                string run = FileAccessMgr.runResourcePath;
                Env.Write(run, "lua/a.lua", "plain");
                Assert.Equal("plain", FileAccessMgr.LoadText("lua\\a.lua"));
                Assert.Equal(Encoding.UTF8.GetBytes("plain"), FileAccessMgr.LoadBytes("lua/a.lua"));
                Assert.True(FileAccessMgr.IsFileExist("lua/a.lua"));
                Assert.False(FileAccessMgr.IsFileExist("lua/b.lua"));
                Assert.Null(FileAccessMgr.LoadBytes("lua/b.lua"));
                // Folder listings give full paths, unlike the store's relative names.
                Assert.Equal(new[] { Path.Combine(run, "lua/a.lua") }, FileAccessMgr.GetFileNamesByDir("lua"));
                // Unpacking goes to the folder, .u or not.
                FileAccessMgr.DecompressFile(Zip("lua/c.lua", "unzipped"));
                Assert.Equal("unzipped", FileAccessMgr.LoadText("lua/c.lua"));
            }
            finally
            {
                FileAccessMgr.isUseFileSystem = true;
            }
        }

        [Fact]
        public void TableBuffer_ReadsInWriteOrder_FromFileOrStore()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // BinaryWriter writes little-endian, unlike NetPack, so these values check that
            // TableBuffer reads in that order.
            writer.Write((byte)7);
            writer.Write(true);
            writer.Write((short)-3);
            writer.Write(123456);
            writer.Write(9007199254740993L);
            writer.Write(1.5f);
            writer.Write(2.25);
            // 表 is three UTF-8 bytes and x is one, so the length prefix is 4.
            byte[] text = Encoding.UTF8.GetBytes("表x");
            writer.Write((short)text.Length);
            writer.Write(text);
            writer.Write((short)2);
            writer.Write(new byte[] { 9, 8 });
            byte[] table = stream.ToArray();
            string file = Path.Combine(dir, "data", "t.bytes");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, table);

            TableBuffer buffer = new TableBuffer();
            // LoadData returns the number of bytes loaded.
            Assert.Equal(table.Length, buffer.LoadData(file, false));
            Assert.Equal(7, buffer.ReadByte());
            Assert.True(buffer.ReadBoolean());
            Assert.Equal(-3, buffer.ReadShort());
            Assert.Equal(123456, buffer.ReadInt());
            // ReadLong gives a double, and 2^53 + 1 has no exact double, so it reads back as 2^53.
            Assert.Equal(9007199254740992.0, buffer.ReadLong());
            Assert.Equal(1.5f, buffer.ReadFloat());
            Assert.Equal(2.25, buffer.ReadDouble());
            Assert.Equal("表x", buffer.ReadString());
            Assert.Equal(new byte[] { 9, 8 }, buffer.ReadBytes());

            // Release mode reads "data/..." from the store.
            PkgFileUtils.DecompressToFile(Zip("data/t.bytes", "AB"));
            GameFileSys.Instance.Init(GameFileSys.Instance.fullFileName);
            // In release mode only the data/... part of the path is used as the store name, and
            // the folders before it are ignored.
            Assert.Equal(2, buffer.LoadData("/any/where/data/t.bytes", true));
            Assert.Equal((byte)'A', buffer.ReadByte());
            // A name missing from the store returns 0 and logs the name that was looked up.
            Assert.Equal(0, buffer.LoadData("/any/where/data/none.bytes", true));
            Assert.True(Env.Logged("FileSystem not found file=data/none.bytes"));
            buffer.Close();
        }
    }
}
