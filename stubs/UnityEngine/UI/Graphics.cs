// Part of the stand-in for the Unity engine: uGUI graphics (Text, Image, RawImage), effects, mask and canvas; they hold their data and draw nothing.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine {
	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }
	public enum StandaloneRenderResize { Enabled, Disabled }

	public sealed class Canvas : Behaviour {
		public delegate void WillRenderCanvases();
		// Unity keeps this event's private backing field under this name; the game reaches it by reflection.
		public static event WillRenderCanvases willRenderCanvases;
		public bool overrideSorting;
		public int sortingOrder;
		public StandaloneRenderResize updateRectTransformForStandalone;
		internal override void ActiveStateChanged(bool goActive) {
			if (gameObject != null && !(gameObject.transform is RectTransform)) gameObject.AddComponent(typeof(RectTransform));
			// A root canvas covers the screen.
			if (gameObject != null && transform.parent == null) ((RectTransform)transform).sizeDelta = new Vector2(Screen.width, Screen.height);
			base.ActiveStateChanged(goActive);
		}
	}
}

namespace UnityEngine.UI {
	public abstract class Graphic : UIBehaviour {
		static Material s_DefaultUI;
		public Color color = Color.white;
		public bool raycastTarget = true;
		Material m_Material;
		public RectTransform rectTransform => transform as RectTransform;
		public virtual Material material {
			get => m_Material != null ? m_Material : s_DefaultUI != null ? s_DefaultUI : s_DefaultUI = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
			set => m_Material = value;
		}
	}

	public class Text : Graphic {
		string m_Text = "";
		public string text { get => m_Text; set => m_Text = value ?? ""; }
		public Font font;
		public int fontSize;
		public TextAnchor alignment;
		public bool supportRichText = true;
		public HorizontalWrapMode horizontalOverflow;
		public VerticalWrapMode verticalOverflow;
		internal string plainText => supportRichText ? Regex.Replace(m_Text, "</?(b|i|size|color|material|quad)(=[^>]*)?>", "") : m_Text;
		// No glyphs are laid out: the preferred size is estimated from the characters and the font size.
		internal static float Width(string s, int size) => (s ?? "").Split('\n').Max(l => l.Length) * size * 0.5f;
		internal static float Height(string s, int size) => (s ?? "").Split('\n').Length * size * 1.15f;
		public float preferredWidth => Width(plainText, fontSize);
		public float preferredHeight => Height(plainText, fontSize);
	}

	public class Image : Graphic {
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Radial360 }
		float m_FillAmount = 1f;
		public Sprite sprite;
		public Type type;
		public FillMethod fillMethod = FillMethod.Radial360;
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
		// The scripts size an image to its sprite's texture.
		public Texture mainTexture => sprite != null ? sprite.texture : null;
	}

	public class RawImage : Graphic {
		public Texture texture;
	}

	public class Shadow : UIBehaviour {
		public Color effectColor;
		public Vector2 effectDistance;
	}
	public class Outline : Shadow { }

	public class Mask : UIBehaviour {
		public bool showMaskGraphic = true;
	}

	public class CanvasScaler : UIBehaviour {
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
		public ScaleMode uiScaleMode;
		public Vector2 referenceResolution;
	}
}
