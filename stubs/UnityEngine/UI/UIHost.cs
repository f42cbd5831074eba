// Part of the stand-in for the Unity engine: what the player does with the uGUI (click, type, select, slide) and what it reads off it (screen).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public static class UIHost {
		// Every live object in hierarchy order (roots in creation order, then children in sibling order).
		static IEnumerable<GameObject> Hierarchy() {
			foreach (GameObject root in GameObject.all.Where(g => g && g.transform.parent == null).ToArray())
				foreach (GameObject g in Walk(root)) yield return g;
		}
		static IEnumerable<GameObject> Walk(GameObject g) {
			yield return g;
			foreach (Transform c in g.transform.children.ToArray())
				foreach (GameObject d in Walk(c.gameObject)) yield return d;
		}
		static string Path(GameObject g) => g.transform.parent == null ? g.name : Path(g.transform.parent.gameObject) + "/" + g.name;
		// A path whose segment "name[N]" names the N-th (from 0) of the same-named siblings: rows laid out alike differ only so.
		static bool PathIs(Transform t, string[] seg) {
			for (int i = seg.Length - 1; i >= 0; i--, t = t.parent) {
				int b = seg[i].EndsWith("]") ? seg[i].LastIndexOf('[') : -1;
				if (t == null || !(b > 0 && int.TryParse(seg[i].Substring(b + 1, seg[i].Length - b - 2), out int n) ? t.name == seg[i].Substring(0, b) && SameNamed(t) == n : t.name == seg[i])) return false;
			}
			return t == null;
		}
		static int SameNamed(Transform t) => t.parent == null ? 0 : t.parent.children.Take(t.GetSiblingIndex()).Count(s => s.name == t.name);
		static string Norm(string s) => (s ?? "").Trim().TrimEnd(':').Trim().ToLowerInvariant();
		static bool Shown(Graphic t) => t && t.IsActive();
		static IEnumerable<Text> TextsIn(Component c) => c.GetComponentsInChildren<Text>().Where(t => Shown(t) && Owns(c, t));
		static bool Owns(Component c, Component part) => part.GetComponentInParent<Selectable>()?.gameObject == c.gameObject; // what lies in a nested control is that control's
		static string Label(Component c) => string.Join(" ", TextsIn(c).Select(t => t.plainText).Where(s => s.Length > 0));

		// The words of a control: its own texts; for fields, also the label laid out just before it (a sibling that is no control).
		static IEnumerable<string> Labels(Component c, bool beside) {
			foreach (Text t in TextsIn(c)) yield return t.plainText;
			yield return Label(c);
			Transform p = c.transform.parent;
			int i = c.transform.GetSiblingIndex();
			if (!beside || p == null || i == 0) yield break;
			Transform before = p.GetChild(i - 1);
			if (before.gameObject.activeInHierarchy && before.GetComponentInChildren<Selectable>() == null)
				foreach (Text t in before.GetComponentsInChildren<Text>().Where(Shown)) yield return t.plainText;
		}

		static T Find<T>(string key, Func<T, bool> usable, bool isButton) where T : Selectable {
			if (string.IsNullOrEmpty(key)) return null;
			T[] live = Hierarchy().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).Where(c => c.IsActive() && c.IsInteractable() && usable(c)).OrderBy(c => OnScreen(c.gameObject) && c.GetComponentInParent<Canvas>() != null ? 0 : 1).ToArray(); // what the player sees (on a canvas) comes first
			string path = key.TrimStart('/');
			Func<T, bool> byPath = c => Path(c.gameObject) == path || PathIs(c.transform, path.Split('/')) || c.name == key;
			Func<T, bool> byLabel = c => Labels(c, !isButton).Any(l => l == key);
			Func<T, bool> byNorm = c => Labels(c, !isButton).Any(l => Norm(l) == Norm(key)) || Norm(c.name) == Norm(key);
			// last, a control whose only words are hidden (a tooltip that shows on hover)
			Func<T, bool> byHidden = c => c.GetComponentsInChildren<Text>(true).Any(t => Norm(t.plainText) == Norm(key));
			return (isButton ? live.FirstOrDefault(byLabel) ?? live.FirstOrDefault(byPath) : live.FirstOrDefault(byPath) ?? live.FirstOrDefault(byLabel)) ?? live.FirstOrDefault(byNorm) ?? live.FirstOrDefault(byHidden);
		}

		static Selectable hovered; // the control the pointer rests on since it clicked it
		// Clicks an active, interactable Button or Toggle by its label, its object path from the root, or its name.
		// The pointer goes there first: the control it leaves gets pointer-exit, the clicked one pointer-enter.
		public static bool Click(string labelOrPath) {
			Selectable target = Find<Selectable>(labelOrPath, c => c is Button || c is Toggle, true);
			if (target == null) return false;
			var data = new PointerEventData(EventSystem.current);
			if (hovered != target) {
				if (hovered) foreach (Component c in hovered.GetComponents<Component>()) if (c is IPointerExitHandler x) x.OnPointerExit(data);
				foreach (Component c in target.GetComponents<Component>()) if (c is IPointerEnterHandler e) e.OnPointerEnter(data);
				hovered = target;
			}
			foreach (Component c in target.GetComponents<Component>())
				if (c is IPointerClickHandler h && (!(c is Behaviour b) || b.isActiveAndEnabled)) h.OnPointerClick(data);
			return true;
		}
		// Types into an active InputField found by path, name, placeholder or label; then ends the edit and submits.
		public static bool Type(string path, string text) {
			InputField field = Find<InputField>(path, f => !f.readOnly, false);
			if (field == null) return false;
			field.Enter(text ?? "");
			return true;
		}
		public static bool Select(string path, int index) {
			Dropdown d = Find<Dropdown>(path, _ => true, false);
			if (d == null) return false;
			d.value = index;
			return true;
		}
		public static bool Slide(string path, float value) {
			Slider s = Find<Slider>(path, _ => true, false);
			if (s == null) return false;
			s.value = value;
			return true;
		}

		// The screen: every shown text in hierarchy order; controls as "[label]", "[x] label", "name=<value>".
		// When the scene holds a Canvas, only what lies under an enabled one is on screen (templates kept elsewhere are not).
		public static IEnumerable<string> ScreenTexts() {
			var lines = new List<string>();
			var done = new HashSet<GameObject>();
			bool canvases = Hierarchy().Any(g => g.activeInHierarchy && g.GetComponent<Canvas>() is Canvas cv && cv.enabled);
			foreach (GameObject root in GameObject.all.Where(g => g && g.transform.parent == null && g.activeInHierarchy).ToArray())
				Read(root, !canvases, lines, done);
			return lines;
		}
		// What lies outside the root canvas (a page slid off to the side) is not on the screen.
		static bool OnScreen(GameObject g) {
			Transform root = g.transform.root, t = g.transform;
			for (Transform a = t; a.parent != null; a = a.parent) if (a.parent.GetComponent<LayoutGroup>() != null) t = a; // the outermost object a layout group places
			while (t.parent != null && t.parent.GetComponent<LayoutGroup>() != null) t = t.parent; // a layout group places its children
			if (!(t is RectTransform rt) || !(root is RectTransform canvas) || root.GetComponent<Canvas>() == null) return true;
			Vector3 c = canvas.InverseTransformPoint(rt.TransformPoint(rt.rect.center));
			Vector2 half = canvas.sizeDelta / 2f + Vector2.one;
			return Mathf.Abs(c.x) <= half.x && Mathf.Abs(c.y) <= half.y;
		}
		static void Read(GameObject g, bool onCanvas, List<string> lines, HashSet<GameObject> done) {
			if (!g.activeInHierarchy) return;
			if (g.GetComponent<Canvas>() is Canvas cv) { if (!cv.enabled) return; onCanvas = true; }
			if (onCanvas && !done.Contains(g) && OnScreen(g)) {
				string line = null;
				Selectable s = g.GetComponents<Selectable>().FirstOrDefault(x => x.IsActive());
				switch (s) {
					case Button b: string l = Label(b); line = "[" + (l.Length > 0 ? l : b.name) + "]"; break;
					case Toggle t: line = (t.isOn ? "[x] " : "[ ] ") + Label(t); break;
					case InputField f: line = f.name + "=<" + f.text + ">"; break;
					case Dropdown d: line = d.name + "=<" + (d.value < d.options.Count ? d.options[d.value].text : "") + " v>"; break;
					case Slider sl: line = sl.name + "=<" + sl.value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + ">"; break;
				}
				if (line != null) {
					lines.Add(line.Replace("\n", " ").Trim());
					foreach (Transform d in g.GetComponentsInChildren<Transform>(true)) if (Owns(s, d)) done.Add(d.gameObject);
				} else if (g.GetComponent<Text>() is Text tx && Shown(tx) && tx.text.Length > 0)
					lines.AddRange(tx.plainText.Split('\n'));
			}
			foreach (Transform c in g.transform.children.ToArray()) Read(c.gameObject, onCanvas, lines, done);
		}
	}
}
