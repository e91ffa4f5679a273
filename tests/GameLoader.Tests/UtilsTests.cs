/*
 * Exercises the loader's file, crypto and string helpers against a scratch directory, checking
 * both round trips and the fallbacks for missing input. Missing files yield an empty string or
 * null and leave a log entry, which Env.Logged confirms. The DES and BitUtils cases decode what
 * they encoded, so a change on either side shows up as a mismatch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GameLoader.FileSystem.Utils;
using GameLoader.Utils;
using Xunit;

namespace GameLoader.Tests
{
    /// <summary>Utilities.</summary>
    public class UtilsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own directory from
        /// Env.NewDir.
        /// </summary>
        private readonly string dir = Env.NewDir();

        [Fact]
        public void FileUtils_WritesLoadsAndSerializes()
        {
            // The subdirectory does not exist yet, so this also checks that WriterFile creates it.
            string text = Path.Combine(dir, "new", "a.txt");
            FileUtils.WriterFile(text, "line");
            Assert.Equal("line" + Environment.NewLine, FileUtils.LoadTextFile(text));
            string bin = Path.Combine(dir, "new2", "b.bin");
            // Offset 1 and count 2 select the bytes 2 and 3, the only ones read back.
            FileUtils.WriterFile(bin, new byte[] { 1, 2, 3, 4 }, 1, 2);
            Assert.Equal(new byte[] { 2, 3 }, FileUtils.LoadByteFile(bin));
            using (Stream stream = FileUtils.LoadStream(bin))
            {
                Assert.Equal(2, stream.Length);
            }
            // A missing file gives an empty string for text but null for bytes and streams.
            Assert.Equal(string.Empty, FileUtils.LoadTextFile(Path.Combine(dir, "none.txt")));
            Assert.True(Env.Logged("不存在文件:" + Path.Combine(dir, "none.txt")));
            Assert.Null(FileUtils.LoadByteFile(Path.Combine(dir, "none.txt")));
            Assert.Null(FileUtils.LoadStream(Path.Combine(dir, "none.txt")));

            string ser = Path.Combine(dir, "ser", "d.dat");
            FileUtils.Serializer(ser, new Dictionary<string, int> { { "level", 3 } });
            Assert.Equal(3, FileUtils.Deserializer<Dictionary<string, int>>(ser)["level"]);
            Assert.Null(FileUtils.Deserializer<Dictionary<string, int>>(Path.Combine(dir, "none.dat")));
            Assert.True(Env.Logged("none.dat"));
        }

        [Fact]
        public void CryptoUtils_DesUtils_BitUtils()
        {
            string file = Path.Combine(dir, "abc.txt");
            File.WriteAllText(file, "abc");
            // The lowercase hex MD5 digest of the three bytes abc.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", CryptoUtils.BuildFileMd5(file));
            Assert.Equal(string.Empty, CryptoUtils.BuildFileMd5(Path.Combine(dir, "none")));
            Assert.True(Env.Logged("生成Md5值[Fail]"));
            Assert.Equal("1,2,3,4,5,6,7,8", CryptoUtils.GetPkgBytesString());
            // Three bytes get a two-byte length head, low byte first: 3, then 0.
            Assert.Equal(new byte[] { 3, 0, 7, 8, 9 }, CryptoUtils.FillLengthHead(new byte[] { 7, 8, 9 }));

            byte[] plain = Encoding.UTF8.GetBytes("des round trip");
            byte[] secret = DesUtils.Encoder(plain, CryptoUtils.GetDesBytes());
            // Fourteen plaintext bytes round up to two 8-byte DES blocks.
            Assert.Equal(16, secret.Length);
            Assert.NotEqual(plain, secret[..plain.Length]);
            Assert.Equal(plain, DesUtils.Decoder(secret, CryptoUtils.GetDesBytes()));

            // The key is added byte by byte, wrapping at 256 and cycling through the key.
            BitUtils bits = new BitUtils(new short[] { 10, 200 });
            // 250+10=260 wraps to 4, 100+200=300 wraps to 44, and the third byte reuses the first
            // key byte: 1+10=11.
            byte[] encoded = { bits.Encode(250), bits.Encode(100), bits.Encode(1) };
            Assert.Equal(new byte[] { 4, 44, 11 }, encoded);
            // Reset rewinds to the first key byte; without it, decoding would start at the second
            // and subtract 200 from 4.
            bits.Reset();
            Assert.Equal(new byte[] { 250, 100, 1 }, new[] { bits.Decode(4), bits.Decode(44), bits.Decode(11) });
        }

        [Fact]
        public void StringUtils_Rules()
        {
            Assert.Equal("a/b\\c", StringUtils.ReplaceFirst("a\\b\\c", "\\", "/"));
            // The last argument picks the second match, so the first backslash stays.
            Assert.Equal("a\\b/c", StringUtils.ReplaceFirst("a\\b\\c", "\\", "/", 2));
            Assert.Equal("abc", StringUtils.ReplaceFirst("abc", "x", "y"));
            Assert.True(StringUtils.isEmpty("  "));
            Assert.False(StringUtils.isEmpty(" a "));
            // Two nulls do not count as equal.
            Assert.False(StringUtils.isEquals(null, null));
            Assert.True(StringUtils.isEquals("a", "a"));
            Assert.Equal("file://" + UnityEngine.Application.streamingAssetsPath + "/pkg", StringUtils.GetStreamingAssetsPath("pkg"));
        }
    }
}
