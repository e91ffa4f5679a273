/*
 * Applies a repeating additive byte key. Encode adds the next key entry modulo 256 and Decode
 * subtracts it, and both advance one shared offset that wraps to 0 after the last entry. Decoding
 * therefore needs a new or Reset instance so the offsets line up.
 */
namespace GameLoader.FileSystem.Utils
{
    public class BitUtils
	{
		private int offsetKey= 0;
		private short[] bitKey;

		public BitUtils(short[] bitKey)
		{
			this.bitKey = bitKey;
		}

		public byte Encode(byte srcByte)
		{
			if (offsetKey >= bitKey.Length)
			{
				// 循环使用
				offsetKey = 0;
			}
			ushort key = (ushort)this.bitKey[offsetKey];
			offsetKey++;
			// 防止溢出
			return (byte)(key + srcByte & 255);
		}
        
		public byte Decode(byte srcByte)
		{
			if (offsetKey >= bitKey.Length)
			{
				// 循环使用
				offsetKey = 0;
			}
			short key = this.bitKey[offsetKey];
			offsetKey++;
			// For example, with srcByte 5 and key 10, the result is -5, then +256 gives 251, and
			// Encode(251) with key 10 gives 261 & 255 = 5.
			short value = (short)(srcByte - key);
			// 防止溢出
			if (value < 0)
			{
				value += 256;
			}
			return (byte)value;
		}
        
		public void Reset()
		{
			offsetKey = 0;
		}
	}
}
