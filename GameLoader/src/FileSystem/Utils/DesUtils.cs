/*
 * Provides DES helpers. Encoder and Decoder build a new provider per call with the same 8 bytes as
 * key and IV and the default CBC mode with PKCS7 padding, then stream whole buffers through a
 * CryptoStream. EncoderRes and DecoderRes share one lazily created static provider in ECB mode
 * with PKCS7 padding, keyed by the UTF-8 bytes of keyString. They transform only the first 8 bytes
 * of a copy of the input. Because the shared provider is built on the first call, keyString values
 * passed later are ignored.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Security.Cryptography;

namespace GameLoader.FileSystem.Utils
{
/// <summary>
/// Des工具类-适配新模式
/// </summary>
public static class DesUtils
{
	private static DESCryptoServiceProvider resProvider;

	/// <summary>
	/// 加密数据
	/// </summary>
	/// <param name="srcBytes"></param>
	/// <param name="keyBytes"></param>
	/// <returns></returns>
	public static byte[] Encoder(byte[] srcBytes, byte[] keyBytes)
	{
		DESCryptoServiceProvider des = new DESCryptoServiceProvider();
		des.Key = keyBytes;
		// DES needs exactly 8 key bytes, and the Key setter throws CryptographicException for any
		// other length.
		des.IV = keyBytes;
		using (MemoryStream ms = new MemoryStream())
		{
			using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write))
			{
				cs.Write(srcBytes, 0, srcBytes.Length);
				// FlushFinalBlock writes the padded last block, and PKCS7 always adds padding: 10
				// input bytes give 16 output bytes, and 16 give 24.
				cs.FlushFinalBlock();
				// The array is read after FlushFinalBlock and inside the using, when the memory
				// stream already holds every block.
				return ms.ToArray();
			}
		}
	}

	/// <summary>
	/// 解密数据
	/// </summary>
	/// <param name="ToDecrypt"></param>
	/// <param name="keyBytes"></param>
	/// <returns></returns>
	public static byte[] Decoder(byte[] ToDecrypt, byte[] keyBytes)
	{
		DESCryptoServiceProvider des = new DESCryptoServiceProvider();
		des.Key = keyBytes;
		des.IV = keyBytes;
		using (MemoryStream ms = new MemoryStream())
		{
			using (CryptoStream cStream = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write))
			{
				cStream.Write(ToDecrypt, 0, ToDecrypt.Length);
				// Input that is not a multiple of 8 bytes, or that ends in invalid padding, makes
				// FlushFinalBlock throw CryptographicException. Otherwise the output is the
				// plaintext with the padding removed.
				cStream.FlushFinalBlock();
				return ms.ToArray();
			}
		}
	}

	/// <summary>
	/// 生成DES的key
	/// </summary>
	/// <returns></returns>
	public static string GenerateKey()
	{
		DES des = DES.Create();
		// des.Key holds 8 random bytes from DES.Create, returned here decoded as ASCII.
		string keyString = Encoding.ASCII.GetString(des.Key);
		return keyString;
	}

	/// <summary>
	/// 加密资源数据的前8个字节
	/// </summary>
	/// <param name="bytes"></param>
	/// <param name="keyString"></param>
	/// <returns></returns>
	public static byte[] EncoderRes(byte[] bytes, string keyString)
	{
		// In ECB mode the IV is not used, and only the key drives each block.
		if (resProvider == null)
		{
			byte[] keyBytes = Encoding.UTF8.GetBytes(keyString);
			resProvider = new DESCryptoServiceProvider();
			resProvider.Key = keyBytes;
			resProvider.IV = keyBytes;
			resProvider.Mode = CipherMode.ECB;
			resProvider.Padding = PaddingMode.PKCS7;
		}
		byte[] d = new byte[bytes.Length];

		Array.Copy(bytes, 0, d, 0, d.Length);
		using (MemoryStream ms = new MemoryStream())
		{
			using (CryptoStream cs = new CryptoStream(ms, resProvider.CreateDecryptor(), CryptoStreamMode.Write))
			{

				byte[] beforBytes = new byte[8];
				Array.Copy(d, 0, beforBytes, 0, beforBytes.Length);

				// As in DecoderRes, only the first 8 bytes of the copy go through the stream, and
				// beforBytes keeps those original bytes for the log line.
				cs.Write(d, 0, 8);
				cs.FlushFinalBlock();
				byte[] dByte = ms.ToArray();

				UnityEngine.Debug.Log(string.Format("[EncoderRes] dByte len={0},hex={1},beforeHex={2}", dByte.Length, Bytes2Hex(dByte), Bytes2Hex(beforBytes)));
				for (int i = 0; i < dByte.Length; i++)
				{
					bytes[i] = dByte[i];
				}
			}
		}
		return d;
	}

	/// <summary>
	/// 解密数据包的前 8 个字节
	/// </summary>
	/// <param name="bytes"></param>
	/// <param name="keyString"></param>
	/// <returns></returns>
	public static byte[] DecoderRes(byte[] bytes, string keyString)
	{
		// Whichever of EncoderRes or DecoderRes runs first builds the shared provider, and that
		// provider's key stays in use afterwards.
		if (resProvider == null)
		{
			byte[] keyBytes = Encoding.UTF8.GetBytes(keyString);
			resProvider = new DESCryptoServiceProvider();
			resProvider.Key = keyBytes;
			resProvider.IV = keyBytes;
			resProvider.Mode = CipherMode.ECB;
			resProvider.Padding = PaddingMode.PKCS7;
		}
		byte[] d = new byte[bytes.Length];

		// Working on a copy leaves the caller's array unchanged, and d has the same length.
		Array.Copy(bytes, 0, d, 0, d.Length);

		using (MemoryStream ms = new MemoryStream())
		{
			using (CryptoStream cs = new CryptoStream(ms, resProvider.CreateDecryptor(), CryptoStreamMode.Write))
			{
				// The first 8 bytes are processed as one ECB block, and input shorter than 8 bytes
				// makes Write throw ArgumentException. PKCS7 then strips padding from that block,
				// so dByte can be shorter than 8. For example, 5 data bytes followed by three
				// bytes of value 3 give a 5-byte dByte.
				cs.Write(d, 0, 8);
				cs.FlushFinalBlock();
				byte[] dByte = ms.ToArray();

				UnityEngine.Debug.Log(string.Format("[DecoderRes] dByte len={0},hex={1}", dByte.Length, Bytes2Hex(dByte)));
				for (int i = 0; i < dByte.Length; i++)
				{
					// Only the first dByte.Length bytes of d are replaced; every byte after them
					// keeps its value from the input.
					d[i] = dByte[i];
				}
			}
		}
		return d;
	}

	/// <summary>
	/// 字节数组转十六进制字符串
	/// </summary>
	/// <param name="bytes"></param>
	/// <returns></returns>
	private static string Bytes2Hex(byte[] bytes)
	{
		// Each byte becomes two uppercase hex digits, and null or empty input yields an empty
		// string.
		StringBuilder sb = new StringBuilder("");
		if (bytes != null && bytes.Length > 0)
		{
			foreach (var item in bytes)
			{
				sb.Append(string.Format("{0:X2}", item));
			}
		}
		return sb.ToString();
	}
}
}
