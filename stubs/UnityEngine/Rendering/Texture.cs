// Part of the stand-in for the Unity engine: textures hold their size, sprites their texture and rect, fonts their name; nothing is drawn.
using System;

namespace UnityEngine {
	public enum TextAnchor { UpperLeft, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum SpriteMeshType { FullRect, Tight }

	public class Texture : Object {
		int _width, _height;
		public virtual int width { get => _width; set => _width = value; }
		public virtual int height { get => _height; set => _height = value; }
		public TextureWrapMode wrapModeU { get; set; }
		public TextureWrapMode wrapModeV { get; set; }
		public TextureWrapMode wrapMode { get => wrapModeU; set { wrapModeU = value; wrapModeV = value; } }
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class RenderTexture : Texture {
		/// <summary>
		/// depth is dropped. Unity's RenderTexture keeps it in its depth property.
		/// </summary>
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public sealed class Sprite : Object {
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		Sprite() { }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) {
			if (texture == null) return null;
			return new Sprite { texture = texture, rect = rect, name = "" };
		}
	}

	public class Font : Object {
		public Font() { }
		public Font(string name) { this.name = name; }
	}
}
