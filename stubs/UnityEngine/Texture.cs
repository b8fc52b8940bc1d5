// Stand-in for Unity's Texture, Texture2D, RenderTexture, TextureFormat and FilterMode (UnityEngine); pixels kept in memory, PNG encode/decode for real.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4,
		RGB565 = 7
	}

	public class Texture : Object
	{
		protected int _width;
		protected int _height;

		public virtual int width { get { return _width; } set { _width = value; } }
		public virtual int height { get { return _height; } set { _height = value; } }
		public FilterMode filterMode = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		/// <summary>
		/// mipChain is ignored here; Unity allocates mip levels when it is true, and this stub
		/// keeps only the single full-size level.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			_width = width;
			_height = height;
			format = textureFormat;
			pixels = new Color[width * height];
			// Blank (white) until written.
			for (int i = 0; i < pixels.Length; i++)
				pixels[i] = new Color(1f, 1f, 1f, 1f);
		}

		public override int width { get { return _width; } set { } }
		public override int height { get { return _height; } set { } }

		public Color GetPixel(int x, int y)
		{
			// This always clamps out-of-range coordinates, where Unity clamps or repeats them
			// according to the texture's wrap mode.
			x = Mathf.Clamp(x, 0, _width - 1);
			y = Mathf.Clamp(y, 0, _height - 1);
			return pixels[y * _width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= _width || y >= _height)
				return;
			// Colours are stored as given, at full float precision and unclamped, while Unity
			// quantises them to the format, for example steps of 1/255 for RGBA32.
			pixels[y * _width + x] = stored(color);
		}

		// A format without alpha keeps every pixel opaque.
		Color stored(Color color)
		{
			if (format == TextureFormat.RGB24 || format == TextureFormat.RGB565)
				color.a = 1f;
			return color;
		}

		public Color[] GetPixels()
		{
			return (Color[])pixels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			if (colors.Length != pixels.Length)
				throw new ArgumentException("Texture2D.SetPixels: array size " + colors.Length + " does not match " + _width + "x" + _height);
			for (int i = 0; i < pixels.Length; i++)
				pixels[i] = stored(colors[i]);
		}

		// Uploads the pixels to the graphics card in Unity; here the pixels are read straight from memory, so only the count of uploads is kept.
		internal int appliedCount;

		public void Apply()
		{
			appliedCount++;
		}

		// PNG, 8-bit RGBA, rows top to bottom (Unity's row 0 is the bottom).
		public byte[] EncodeToPNG()
		{
			byte[] raw = new byte[_height * (1 + _width * 4)];
			int o = 0;
			for (int row = 0; row < _height; row++)
			{
				int y = _height - 1 - row;
				raw[o++] = 0;
				for (int x = 0; x < _width; x++)
				{
					Color c = pixels[y * _width + x];
					raw[o++] = toByte(c.r);
					raw[o++] = toByte(c.g);
					raw[o++] = toByte(c.b);
					raw[o++] = toByte(c.a);
				}
			}
			using MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			writeBE(ihdr, 0, (uint)_width);
			writeBE(ihdr, 4, (uint)_height);
			ihdr[8] = 8;
			ihdr[9] = 6;
			writeChunk(png, "IHDR", ihdr);
			using (MemoryStream z = new MemoryStream())
			{
				using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
					zs.Write(raw, 0, raw.Length);
				writeChunk(png, "IDAT", z.ToArray());
			}
			writeChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// Reads a PNG (8-bit grey, grey+alpha, RGB or RGBA, not interlaced) and takes its size.
		public bool LoadImage(byte[] data)
		{
			// Only PNG is read here, and only 8-bit, non-interlaced grey, grey+alpha, RGB or RGBA;
			// Unity's LoadImage also accepts JPG.
			if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71)
				return false;
			int pos = 8;
			int w = 0, h = 0, colorType = 0, depth = 0, interlace = 0;
			MemoryStream idat = new MemoryStream();
			while (pos + 8 <= data.Length)
			{
				int len = (int)readBE(data, pos);
				string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
				int start = pos + 8;
				if (type == "IHDR")
				{
					w = (int)readBE(data, start);
					h = (int)readBE(data, start + 4);
					depth = data[start + 8];
					colorType = data[start + 9];
					interlace = data[start + 12];
				}
				else if (type == "IDAT")
					idat.Write(data, start, len);
				else if (type == "IEND")
					break;
				pos = start + len + 4;
			}
			int channels = colorType switch { 0 => 1, 2 => 3, 4 => 2, 6 => 4, _ => 0 };
			if (w <= 0 || h <= 0 || depth != 8 || channels == 0 || interlace != 0)
				return false;
			int stride = w * channels;
			byte[] raw = new byte[h * (stride + 1)];
			idat.Position = 0;
			using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress))
			{
				int read = 0;
				while (read < raw.Length)
				{
					int n = zs.Read(raw, read, raw.Length - read);
					if (n <= 0)
						return false;
					read += n;
				}
			}
			byte[] prev = new byte[stride];
			byte[] cur = new byte[stride];
			Color[] result = new Color[w * h];
			for (int row = 0; row < h; row++)
			{
				int filter = raw[row * (stride + 1)];
				Array.Copy(raw, row * (stride + 1) + 1, cur, 0, stride);
				for (int i = 0; i < stride; i++)
				{
					int a = i >= channels ? cur[i - channels] : 0;
					int b = prev[i];
					int c = i >= channels ? prev[i - channels] : 0;
					int add = filter switch
					{
						1 => a,
						2 => b,
						3 => (a + b) / 2,
						4 => paeth(a, b, c),
						_ => 0
					};
					cur[i] = (byte)(cur[i] + add);
				}
				int y = h - 1 - row;
				for (int x = 0; x < w; x++)
				{
					int p = x * channels;
					float r, g, bl, al;
					if (channels <= 2)
					{
						r = g = bl = cur[p] / 255f;
						al = channels == 2 ? cur[p + 1] / 255f : 1f;
					}
					else
					{
						r = cur[p] / 255f;
						g = cur[p + 1] / 255f;
						bl = cur[p + 2] / 255f;
						al = channels == 4 ? cur[p + 3] / 255f : 1f;
					}
					result[y * w + x] = new Color(r, g, bl, al);
				}
				byte[] t = prev;
				prev = cur;
				cur = t;
			}
			// The texture keeps its format here, while Unity switches a texture loaded from PNG to
			// a 32-bit RGBA format.
			_width = w;
			_height = h;
			pixels = result;
			return true;
		}

		static int paeth(int a, int b, int c)
		{
			int p = a + b - c;
			int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			if (pa <= pb && pa <= pc)
				return a;
			return pb <= pc ? b : c;
		}

		static byte toByte(float v)
		{
			return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
		}

		static void writeBE(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static uint readBE(byte[] b, int at)
		{
			return (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);
		}

		static void writeChunk(Stream s, string type, byte[] data)
		{
			byte[] len = new byte[4];
			writeBE(len, 0, (uint)data.Length);
			s.Write(len, 0, 4);
			byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
			s.Write(typeBytes, 0, 4);
			s.Write(data, 0, data.Length);
			uint crc = Crc32.Update(data, Crc32.Update(typeBytes, 0xFFFFFFFFu)) ^ 0xFFFFFFFFu;
			byte[] crcBytes = new byte[4];
			writeBE(crcBytes, 0, crc);
			s.Write(crcBytes, 0, 4);
		}
	}

	// A texture the camera can draw into; here only its size is kept.
	public class RenderTexture : Texture
	{
	}
}

namespace UnityEngine
{
	// CRC-32 (IEEE), used for PNG chunks and Animator.StringToHash.
	internal static class Crc32
	{
		static uint[] table;

		public static uint Of(byte[] data)
		{
			return Update(data, 0xFFFFFFFFu) ^ 0xFFFFFFFFu;
		}

		public static uint Update(byte[] data, uint crc)
		{
			if (table == null)
			{
				uint[] t = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					t[n] = c;
				}
				table = t;
			}
			foreach (byte b in data)
				crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc;
		}
	}
}
