// Part of the stand-in for the Unity engine: textures, sprites and fonts hold their data and draw nothing.
using System;

namespace UnityEngine {
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, RG16 = 62 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGBFloat = 11, RFloat = 14, RHalf = 15, R8 = 16, DefaultHDR = 9 }
	public enum SpriteMeshType { FullRect = 0, Tight = 1 }

	public class Texture : Object {
		int _width, _height;
		public virtual int width { get => _width; set => _width = value; }
		public virtual int height { get => _height; set => _height = value; }
		public TextureWrapMode wrapModeU { get; set; }
		public TextureWrapMode wrapModeV { get; set; }
		public TextureWrapMode wrapModeW { get; set; }
		public TextureWrapMode wrapMode { get => wrapModeU; set { wrapModeU = value; wrapModeV = value; wrapModeW = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public int anisoLevel { get; set; } = 1;
		public float mipMapBias { get; set; }
		public virtual int mipmapCount => 1;
		public Vector2 texelSize => new Vector2(width == 0 ? 0f : 1f / width, height == 0 ? 0f : 1f / height);
	}

	public class Texture2D : Texture {
		Color32[] pixels;
		public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
		bool mipChain = true;
		public override int mipmapCount => mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
		public bool isReadable => true;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) {
			this.width = width; this.height = height; format = textureFormat; this.mipChain = mipChain;
			pixels = new Color32[Math.Max(0, width * height)];
			for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(205, 205, 205, 255);
		}
		public static Texture2D whiteTexture => Filled(new Color32(255, 255, 255, 255));
		public static Texture2D blackTexture => Filled(new Color32(0, 0, 0, 255));
		static Texture2D Filled(Color32 c) { var t = new Texture2D(4, 4); for (int i = 0; i < 16; i++) t.pixels[i] = c; return t; }

		int Index(int x, int y) {
			x = Wrap(x, width, wrapModeU); y = Wrap(y, height, wrapModeV);
			return y * width + x;
		}
		static int Wrap(int v, int size, TextureWrapMode mode) {
			if (size <= 0) return 0;
			if (mode == TextureWrapMode.Repeat) return ((v % size) + size) % size;
			return Math.Max(0, Math.Min(size - 1, v));
		}
		public Color GetPixel(int x, int y) => pixels.Length == 0 ? new Color(0, 0, 0, 0) : (Color)pixels[Index(x, y)];
		public Color GetPixelBilinear(float u, float v) {
			float x = u * width - 0.5f, y = v * height - 0.5f;
			int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
			float fx = x - x0, fy = y - y0;
			Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx), b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
			return Color.Lerp(a, b, fy);
		}
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
		public Color[] GetPixels() { var r = new Color[pixels.Length]; for (int i = 0; i < r.Length; i++) r[i] = pixels[i]; return r; }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
			var r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = pixels[(y + j) * width + x + i];
			return r;
		}
		public void SetPixels(Color[] colors) { if (colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height"); for (int i = 0; i < pixels.Length; i++) pixels[i] = colors[i]; }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
			for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
		}
		public Color32[] GetPixels32() => (Color32[])pixels.Clone();
		public void SetPixels32(Color32[] colors) { if (colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height"); Array.Copy(colors, pixels, pixels.Length); }
		public void LoadRawTextureData(byte[] data) {
			int bpp = format == TextureFormat.RGB24 ? 3 : format == TextureFormat.Alpha8 || format == TextureFormat.R8 ? 1 : 4;
			for (int i = 0; i < pixels.Length && (i + 1) * bpp <= data.Length; i++) {
				int o = i * bpp;
				pixels[i] = bpp == 1 ? (format == TextureFormat.Alpha8 ? new Color32(255, 255, 255, data[o]) : new Color32(data[o], 0, 0, 255))
					: bpp == 3 ? new Color32(data[o], data[o + 1], data[o + 2], 255)
					: format == TextureFormat.ARGB32 ? new Color32(data[o + 1], data[o + 2], data[o + 3], data[o])
					: format == TextureFormat.BGRA32 ? new Color32(data[o + 2], data[o + 1], data[o], data[o + 3])
					: new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
			}
		}
		public byte[] GetRawTextureData() {
			var r = new byte[pixels.Length * 4];
			for (int i = 0; i < pixels.Length; i++) { r[i * 4] = pixels[i].r; r[i * 4 + 1] = pixels[i].g; r[i * 4 + 2] = pixels[i].b; r[i * 4 + 3] = pixels[i].a; }
			return r;
		}
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
		public bool Reinitialize(int width, int height) { this.width = width; this.height = height; pixels = new Color32[width * height]; return true; }
		public bool Resize(int width, int height) => Reinitialize(width, height);
		internal override Object ShallowCopy() { var t = (Texture2D)base.ShallowCopy(); t.pixels = (Color32[])pixels.Clone(); return t; }
	}

	public class RenderTexture : Texture {
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool useMipMap { get; set; }
		public int antiAliasing { get; set; } = 1;
		public static RenderTexture active { get; set; }
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; this.depth = depth; this.format = format; }
		public bool Create() => true;
		public bool IsCreated() => true;
		public void Release() { }
	}

	public sealed class Sprite : Object {
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect => rect;
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		public Vector4 border { get; private set; }
		public Bounds bounds => new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
		Sprite() { }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
		// pivot is given normalized (0..1 of the rect) and held in pixels, as Unity does.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) {
			if (texture == null) return null;
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = "" };
		}
	}

	public class Font : Object {
		public Font() { }
		public Font(string name) { this.name = name; }
	}
}
