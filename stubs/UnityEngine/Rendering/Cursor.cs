// Part of the stand-in for the Unity engine: the cursor state (nothing is drawn) and ColorUtility.
using System.Globalization;

namespace UnityEngine {
	public enum CursorLockMode { None, Locked, Confined }
	public static class Cursor {
		public static CursorLockMode lockState;
		public static bool visible = true;
	}
	public static class ColorUtility {
		// "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA", as Unity parses them.
		public static bool TryParseHtmlString(string htmlString, out Color color) {
			color = Color.black;
			if (string.IsNullOrEmpty(htmlString)) return false;
			if (htmlString[0] != '#') return false;
			string h = htmlString.Substring(1);
			if (h.Length == 3 || h.Length == 4) { var b = new System.Text.StringBuilder(); foreach (char c in h) b.Append(c).Append(c); h = b.ToString(); }
			if ((h.Length != 6 && h.Length != 8) || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
			if (h.Length == 6) v = (v << 8) | 0xff;
			color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
			return true;
		}
	}
}
