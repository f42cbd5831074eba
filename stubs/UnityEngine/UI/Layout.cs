// Part of the stand-in for the Unity engine: uGUI layout components holding their values (the layout itself is not computed).
using UnityEngine.EventSystems;

namespace UnityEngine {
	[System.Serializable] public class RectOffset {
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}
}

namespace UnityEngine.UI {
	public class LayoutElement : UIBehaviour {
		public bool ignoreLayout;
		public float minHeight = -1f, preferredWidth = -1f, preferredHeight = -1f, flexibleWidth = -1f, flexibleHeight = -1f;
	}

	public abstract class LayoutGroup : UIBehaviour {
		public RectOffset padding = new RectOffset();
		public TextAnchor childAlignment;
		internal override Object ShallowCopy() {
			var copy = (LayoutGroup)base.ShallowCopy();
			copy.padding = new RectOffset(padding.left, padding.right, padding.top, padding.bottom);
			return copy;
		}
	}
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup {
		public float spacing;
		public bool childForceExpandWidth = true, childForceExpandHeight = true, childControlWidth = true, childControlHeight = true;
	}
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class GridLayoutGroup : LayoutGroup {
		public Vector2 cellSize = new Vector2(100f, 100f);
	}

	public class ContentSizeFitter : UIBehaviour {
		/// <summary>
		/// FitMode has no MinSize in this stub, so PreferredSize has the value 1, unlike Unity,
		/// where MinSize sits between and PreferredSize is 2.
		/// </summary>
		public enum FitMode { Unconstrained, PreferredSize }
		public FitMode horizontalFit, verticalFit;
	}
}
