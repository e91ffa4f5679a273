/*
 * Serializes and parses values for network packets in memory. One MemoryStream holds the bytes:
 * write methods append multi-byte values in reversed BitConverter order, which is big-endian on
 * little-endian hosts, and strings get a 2-byte length prefix. LoadBytes fills the stream and
 * creates the BinaryReader that every read method needs. Get replaces the buffer with a fresh
 * stream and Push releases it, so a packet is reused by calling Get between messages.
 */
using System.IO;
using System.Text;

namespace GameLoader
{
    /// <summary>
    /// 网络数据包
    /// </summary>
    public class NetPack
    {
        private MemoryStream stream = null;
        private BinaryReader reader = null;

        public NetPack()
        {
            // A new instance is ready for writing; reading needs LoadBytes first, since reader
            // stays null until then.
            Get();
        }

        public void LoadBytes(byte[] data)
        {
            if (data != null && data.Length > 0)
            {
                // Data is written at the current position, then the position goes back to 0 so
                // reading starts at the first loaded byte; null or empty data changes nothing.
                stream.Write(data, 0, data.Length);
                stream.Position = 0;//重置下标
                reader = new BinaryReader(stream);
            }
        }

        public void SetPosition(int index)
        {
            if (stream != null)
            {
                stream.Position = index;//重置下标
            }
        }

        public int GetPosition()
        {
            if (stream == null)
            {
                return 0;
            }
            return (int)stream.Position;
        }

        /// <summary>
        /// Closes and drops both the stream and the reader; reads and writes fail after Push until
        /// Get creates a new stream.
        /// </summary>
        public void Push()
        {
            if (stream != null)
            {
                stream.Close();
            }
            if (reader != null)
            {
                reader.Close();
            }
            stream = null;
            reader = null;
        }

        public void Get()
        {
            Push();
            stream = new MemoryStream();
            stream.Position = 0;
        }

        public byte ReadByte()
        {
            return reader.ReadByte();
        }

        public bool ReadBoolean()
        {
            return reader.ReadBoolean();
        }

        private static void Reverse(ref byte[] data)
        {
            // Swaps bytes from both ends toward the middle with three XORs, for example {1,2,3}
            // becomes {3,2,1}; the middle byte of an odd-length array stays in place.
            for (int i = data.Length - 1, j = 0; j < i; j++, i--)
            {
                data[j] ^= data[i];
                data[i] ^= data[j];
                data[j] ^= data[i];
            }
        }

        public short ReadShort()
        {
            byte[] arr_byte = reader.ReadBytes(2);
            // Example: bytes 01 02 are reversed to 02 01, which ToInt16 reads as 0x0102 = 258 on a
            // little-endian machine.
            Reverse(ref arr_byte);
            return System.BitConverter.ToInt16(arr_byte, 0);
        }


        public int ReadInt()
        {
            byte[] arr_byte = reader.ReadBytes(4);
            Reverse(ref arr_byte);
            return System.BitConverter.ToInt32(arr_byte, 0);
        }

        /// <summary>
        /// Reads an 8-byte integer and returns it as a double.
        /// </summary>
        public double ReadLong()
        {
            byte[] arr_byte = reader.ReadBytes(8);
            Reverse(ref arr_byte);
            return System.BitConverter.ToInt64(arr_byte, 0);
        }

        public string ReadString()
        {
            // The 2-byte length prefix is read the same way as ReadShort and is followed by that
            // many UTF-8 bytes.
            short length = this.ReadShort();
            byte[] data = reader.ReadBytes(length);
            return Encoding.UTF8.GetString(data);
        }

        public byte[] ReadBytes()
        {
            short length = this.ReadShort();
            return reader.ReadBytes(length);
        }

        //序列化-写---------
        public void WriteByte(byte v)
        {
            stream.WriteByte(v);
        }

        public void WriteBoolean(bool v)
        {
            // GetBytes of a bool yields one byte, 1 or 0, which matches ReadBoolean.
            byte[] arr_byte = System.BitConverter.GetBytes(v);
            stream.Write(arr_byte, 0, arr_byte.Length);
        }

        public void WriteShort(short v)
        {
            ReverseBytes(System.BitConverter.GetBytes(v));
        }

        public void WriteInt(int v)
        {
            ReverseBytes(System.BitConverter.GetBytes(v));
        }

        /// <summary>
        /// The double is cast to long, dropping any fraction, and then written as 8 reversed bytes.
        /// </summary>
        public void WriteLong(double v)
        {
            ReverseBytes(System.BitConverter.GetBytes((long)v));
        }

        public void WriteLongString(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                // Parses the decimal text into a long; null or empty text writes nothing, and
                // non-numeric text makes long.Parse throw.
                ReverseBytes(System.BitConverter.GetBytes(long.Parse(str)));
            }
        }

        public void WriteBytes(byte[] v)
        {
            // Writes the raw bytes only, with no length prefix.
            if (v != null && v.Length > 0)
            {
                stream.Write(v, 0, v.Length);
            }
        }

        public void WriteString(string str)
        {
            // Null writes nothing and an empty string writes only the prefix 00 00; the byte count
            // is cast to short, so it must stay within 32767.
            if (str != null)
            {
                byte[] arr_byte = Encoding.UTF8.GetBytes(str);
                //序列化长度
                byte[] arr_byte_length = System.BitConverter.GetBytes((short)arr_byte.Length);

                ReverseBytes(arr_byte_length);
                //数据
                stream.Write(arr_byte, 0, arr_byte.Length);
            }
        }

        /// <summary>
        /// 在写入流中 逆序字节数组
        /// </summary>
        /// <param name="bytes"></param>
        private void ReverseBytes(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 1)
            {
                return;
            }
            int length = bytes.Length;
            // Writing from the last index down gives the reversed order; for example, int 1, which
            // BitConverter gives as 01 00 00 00, goes out as 00 00 00 01 on a little-endian
            // machine.
            for (int i = length - 1; i >= 0; i--)
            {
                stream.WriteByte(bytes[i]);
            }
        }
        //序列化-写---------

        ////返回完整的序列化BYTE
        public byte[] GetSendBytes()
        {
            // Copies the whole buffer from position 0 and leaves the position at the end, so later
            // writes append.
            byte[] tempByte = new byte[stream.Length];
            stream.Position = 0;
            stream.Read(tempByte, 0, tempByte.Length);
            return tempByte;
        }

        /// <summary>
        /// 返回16进制表示的字节数组
        /// </summary>
        /// <returns></returns>
        public string HexString()
        {
            StringBuilder strBuilder = new StringBuilder("");
            byte[] bys = GetSendBytes();
            if (bys != null || bys.Length > 0)
            {
                foreach (byte item in bys)
                {
                    // Each byte becomes two uppercase hex digits, for example {0x0A,0xFF} gives
                    // '0AFF'.
                    strBuilder.Append(string.Format("{0:X2}", item));
                }
            }
            return strBuilder.ToString();
        }
    }
}
