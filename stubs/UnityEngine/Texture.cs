// Part of the stand-in for the Unity engine: Texture, Texture2D and RenderTexture, blank placeholders; nothing is rendered into them.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		Color32[] m_pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		/// <summary>
		/// The format is only recorded and mipmap is ignored. Pixels are always stored as one
		/// Color32 each, with no mip levels.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			base.width = width;
			base.height = height;
			this.format = format;
			m_pixels = new Color32[width * height];
		}

		public TextureFormat format { get; private set; }
		public override int width { get { return base.width; } set { } }
		public override int height { get { return base.height; } set { } }

		public Color GetPixel(int x, int y) { return m_pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) m_pixels[y * width + x] = color; }
		public Color32[] GetPixels32() { return (Color32[])m_pixels.Clone(); }
		/// <summary>
		/// Does nothing, whereas Unity uploads changed pixels to the GPU. This stub reads and
		/// writes the pixel array directly, so there is nothing to send.
		/// </summary>
		public void Apply() { }
		// Copies from the active render target, which holds no drawing here: the area becomes blank.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.clear);
			}
		}
	}

	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> s_pool = new List<RenderTexture>();

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
		}

		public static RenderTexture active { get; set; }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool isPowerOfTwo { get; set; }

		public void DiscardContents() { }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			lock (s_pool)
			{
				RenderTexture rt = s_pool.Find(t => t.width == width && t.height == height && t.depth == depthBuffer && t.format == format);
				if (rt == null) return new RenderTexture(width, height, depthBuffer, format);
				s_pool.Remove(rt);
				return rt;
			}
		}
		public static void ReleaseTemporary(RenderTexture temp) { lock (s_pool) s_pool.Add(temp); }
	}
}
