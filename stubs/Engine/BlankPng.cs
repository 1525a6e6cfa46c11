// Part of the plain stand-in of the Unity engine: a blank (black) PNG for screenshots, as there
// is no renderer to draw one.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	internal static class BlankPng
	{
		internal static byte[] Make(int width, int height)
		{
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			WriteInt(header, 0, width);
			WriteInt(header, 4, height);
			header[8] = 8;
			header[9] = 2;
			Chunk(png, "IHDR", header);
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
			{
				byte[] row = new byte[1 + width * 3];
				for (int y = 0; y < height; y++)
				{
					z.Write(row, 0, row.Length);
				}
			}
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] len = new byte[4];
			WriteInt(len, 0, data.Length);
			s.Write(len, 0, 4);
			byte[] body = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
			data.CopyTo(body, 4);
			s.Write(body, 0, body.Length);
			byte[] crc = new byte[4];
			WriteInt(crc, 0, (int)Crc(body));
			s.Write(crc, 0, 4);
		}

		private static uint Crc(byte[] data)
		{
			uint c = 0xffffffff;
			foreach (byte b in data)
			{
				c ^= b;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
				}
			}
			return c ^ 0xffffffff;
		}

		private static void WriteInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}
	}
}
