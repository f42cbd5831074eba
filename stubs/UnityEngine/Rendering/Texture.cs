// Part of the stand-in for the Unity engine: textures, sprites and fonts hold their data and draw nothing.
using System;

namespace UnityEngine {
	public enum TextAnchor { UpperLeft, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
	public enum TextureFormat { RGBA32 = 4 }
	public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
	public enum SpriteMeshType { FullRect = 0, Tight = 1 }

	public class Texture : Object {
		int _width, _height;
		public virtual int width { get => _width; set => _width = value; }
		public virtual int height { get => _height; set => _height = value; }
		public TextureWrapMode wrapModeU { get; set; }
		public TextureWrapMode wrapModeV { get; set; }
		public TextureWrapMode wrapModeW { get; set; }
		public TextureWrapMode wrapMode { get => wrapModeU; set { wrapModeU = value; wrapModeV = value; wrapModeW = value; } }
	}

	public class Texture2D : Texture {
		Color32[] pixels;
		public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
		bool mipChain = true;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) {
			this.width = width; this.height = height; format = textureFormat; this.mipChain = mipChain;
			pixels = new Color32[Math.Max(0, width * height)];
			for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(205, 205, 205, 255);
		}
		public static Texture2D whiteTexture => Filled(new Color32(255, 255, 255, 255));
		static Texture2D Filled(Color32 c) { var t = new Texture2D(4, 4); for (int i = 0; i < 16; i++) t.pixels[i] = c; return t; }

		internal override Object ShallowCopy() { var t = (Texture2D)base.ShallowCopy(); t.pixels = (Color32[])pixels.Clone(); return t; }
	}

	public class RenderTexture : Texture {
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; this.depth = depth; this.format = format; }
	}

	public sealed class Sprite : Object {
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		public Vector4 border { get; private set; }
		Sprite() { }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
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
