// Part of the stand-in for the Unity engine: RectTransform holding its layout values; rect follows from the parent's.
using System.Linq;

namespace UnityEngine {
	public sealed class RectTransform : Transform {
		public enum Axis { Horizontal, Vertical }
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100f, 100f);
		public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
		Rect parentRect => parent is RectTransform p ? p.rect : new Rect(0, 0, Screen.width, Screen.height);
		public Rect rect {
			get {
				Rect pr = parentRect;
				Vector2 size = new Vector2(pr.width * (anchorMax.x - anchorMin.x) + sizeDelta.x, pr.height * (anchorMax.y - anchorMin.y) + sizeDelta.y);
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}
		public Vector2 offsetMin {
			get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
			set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
		}
		public Vector2 offsetMax {
			get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
			set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size) {
			Rect pr = parentRect;
			if (axis == Axis.Horizontal) sizeDelta = new Vector2(size - pr.width * (anchorMax.x - anchorMin.x), sizeDelta.y);
			else sizeDelta = new Vector2(sizeDelta.x, size - pr.height * (anchorMax.y - anchorMin.y));
		}
	}
	public static class Screen {
		// the player keeps the chosen resolution in its prefs, as Unity's standalone player does
		public static int width = PlayerPrefs.GetInt("Screenmanager Resolution Width", 1280), height = PlayerPrefs.GetInt("Screenmanager Resolution Height", 720);
		public static bool fullScreen;
		public static void SetResolution(int width, int height, bool fullscreen) {
			Screen.width = width; Screen.height = height; fullScreen = fullscreen;
			PlayerPrefs.SetInt("Screenmanager Resolution Width", width); PlayerPrefs.SetInt("Screenmanager Resolution Height", height);
		}
		/// <summary>
		/// Unity gives the desktop's resolution here when windowed; this stub always gives the
		/// game's own width and height at 60 Hz.
		/// </summary>
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		/// <summary>
		/// A fixed list at 60 Hz, where Unity lists the modes the monitor supports.
		/// </summary>
		public static Resolution[] resolutions => new[] { (1024, 768), (1280, 720), (1280, 1024), (1366, 768), (1600, 900), (1920, 1080) }
			.Select(r => new Resolution { width = r.Item1, height = r.Item2, refreshRate = 60 }).ToArray();
	}
}
