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
			ushort num = (ushort)this.bitKey[offsetKey];
			offsetKey++;
			// 防止溢出
			byte result = (byte)(num + srcByte & 255);
			return result;
		}
        
		public byte Decode(byte srcByte)
		{
			if (offsetKey >= bitKey.Length)
			{
				// 循环使用
				offsetKey = 0;
			}
			short num = this.bitKey[offsetKey];
			offsetKey++;
			short num2 = (short)(srcByte - num);
			// 防止溢出
			if (num2 < 0)
			{
				num2 += 256;
			}
			return (byte)num2;
		}
        
		public void Reset()
		{
			offsetKey = 0;
		}
	}
}
