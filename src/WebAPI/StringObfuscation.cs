using System;
using System.Text;

namespace WebAPI
{
	// Keeps save files from being read or edited by hand: the text XORed with a key, in base 64.
	public static class StringObfuscation
	{
		private const string key = "DOE-deep-ocean-expedition";

		public static string Obfuscate(string text)
		{
			return Convert.ToBase64String(xor(Encoding.UTF8.GetBytes(text)));
		}

		public static string Deobfuscate(string text)
		{
			return Encoding.UTF8.GetString(xor(Convert.FromBase64String(text)));
		}

		private static byte[] xor(byte[] bytes)
		{
			var keyBytes = Encoding.UTF8.GetBytes(key);
			var result = new byte[bytes.Length];
			for (int i = 0; i < bytes.Length; i++)
			{
				result[i] = (byte)(bytes[i] ^ keyBytes[i % keyBytes.Length]);
			}
			return result;
		}
	}
}
