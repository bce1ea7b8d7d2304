// Stands in for SharpPDF's PDFImageReference (Unity-adapted fork): the RGB pixels of a Texture2D, handed to PDFsharp as a BMP image.
using System.IO;
using System.Threading;
using PdfSharp.Drawing;
using UnityEngine;

namespace SharpPDF.Elements
{
	public class PDFImageReference
	{
		public enum EncodingMode
		{
			ZippedRGB
		}

		volatile byte[] m_bitmap;

		// PDFsharp deflates the image itself; compressionLevel is not passed on. A threaded reference is built in the background.
		public PDFImageReference(Texture2D texture, EncodingMode encoding, int compressionLevel, bool threaded)
		{
			int width = texture.width, height = texture.height;
			Color32[] pixels = texture.GetPixels32();
			if (threaded) ThreadPool.QueueUserWorkItem(_ => m_bitmap = ToBitmap(width, height, pixels));
			else m_bitmap = ToBitmap(width, height, pixels);
		}

		public bool Constructed()
		{
			return m_bitmap != null;
		}

		internal XImage ToXImage()
		{
			return XImage.FromStream(new MemoryStream(m_bitmap));
		}

		// A 24-bit BMP, rows bottom-up as in Unity's pixel arrays; alpha is flattened onto white paper (a blank placeholder texture gives a white page).
		static byte[] ToBitmap(int width, int height, Color32[] pixels)
		{
			int stride = (width * 3 + 3) & ~3, size = 54 + stride * height;
			byte[] bmp = new byte[size];
			bmp[0] = (byte)'B';
			bmp[1] = (byte)'M';
			int[] header = { 2, size, 10, 54, 14, 40, 18, width, 22, height, 34, stride * height };
			for (int h = 0; h < header.Length; h += 2) for (int b = 0; b < 4; b++) bmp[header[h] + b] = (byte)(header[h + 1] >> (8 * b));
			bmp[26] = 1;
			bmp[28] = 24;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					int i = 54 + y * stride + x * 3, white = 255 * (255 - c.a);
					bmp[i] = (byte)((c.b * c.a + white) / 255);
					bmp[i + 1] = (byte)((c.g * c.a + white) / 255);
					bmp[i + 2] = (byte)((c.r * c.a + white) / 255);
				}
			}
			return bmp;
		}
	}
}
