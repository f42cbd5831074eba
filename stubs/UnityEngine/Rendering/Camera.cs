// Part of the stand-in for the Unity engine: Camera holds its settings and projects points for real (it renders nothing).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Camera : Behaviour {
		static readonly List<Camera> enabledCameras = new List<Camera>();
		Rect _rect = new Rect(0f, 0f, 1f, 1f);
		public float fieldOfView { get; set; } = 60f;
		public float farClipPlane { get; set; } = 1000f;
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }
		public bool forceIntoRenderTexture { get; set; }

		public static Camera main => enabledCameras.FirstOrDefault(c => c && c.isEnabledNow && c.gameObject.CompareTag("MainCamera"));
		internal override void ActiveStateChanged(bool goActive) {
			base.ActiveStateChanged(goActive);
			enabledCameras.Remove(this);
			if (isEnabledNow && !destroyed) enabledCameras.Add(this);
		}

		// The viewport rect, clamped to 0..1 as Unity does; pixel sizes come from the target texture or the screen.
		public Rect rect {
			get => _rect;
			set => _rect = Rect.MinMaxRect(Mathf.Clamp01(value.xMin), Mathf.Clamp01(value.yMin), Mathf.Clamp01(value.xMax), Mathf.Clamp01(value.yMax));
		}
		Rect PixelRect {
			get {
				Vector2 s = targetTexture != null ? new Vector2(targetTexture.width, targetTexture.height) : new Vector2(Screen.width, Screen.height);
				return new Rect(_rect.x * s.x, _rect.y * s.y, _rect.width * s.x, _rect.height * s.y);
			}
		}
		public int pixelWidth => (int)PixelRect.width;
		public int pixelHeight => (int)PixelRect.height;

		/// <summary>
		/// Draws nothing, unlike Unity's Camera.Render.
		/// </summary>
		public void Render() { }

		// Half extents of the view at distance z, and points between the world, the viewport (0..1) and the screen (pixels).
		Vector2 HalfExtent(float z) {
			Rect p = PixelRect;
			float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
			return new Vector2(p.height > 0f ? h * p.width / p.height : h, h);
		}
		Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 e = HalfExtent(local.z);
			return new Vector3((local.x / e.x + 1f) * 0.5f, (local.y / e.y + 1f) * 0.5f, local.z);
		}
		Vector3 ViewportToWorldPoint(Vector3 position) {
			Vector2 e = HalfExtent(position.z);
			Vector3 local = new Vector3((position.x * 2f - 1f) * e.x, (position.y * 2f - 1f) * e.y, position.z);
			return transform.position + transform.rotation * local;
		}
		Vector3 ScreenToViewportPoint(Vector3 position) { Rect p = PixelRect; return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z); }
		public Vector3 WorldToScreenPoint(Vector3 position) {
			Rect p = PixelRect;
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
		// From the camera through the point, one unit deep in the view.
		public Ray ScreenPointToRay(Vector3 position) {
			Vector3 v = ScreenToViewportPoint(position);
			// The ray starts at the camera's position, while Unity's starts on the near clip
			// plane.
			return new Ray(transform.position, ViewportToWorldPoint(new Vector3(v.x, v.y, 1f)) - transform.position);
		}
	}
}
