// Part of the stand-in for the Unity engine: Camera holds its settings and projects points for real (it renders nothing).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Camera : Behaviour {
		static readonly List<Camera> enabledCameras = new List<Camera>();
		float? _aspect;
		Rect _rect = new Rect(0f, 0f, 1f, 1f);
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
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
		Vector2 TargetSize => targetTexture != null ? new Vector2(targetTexture.width, targetTexture.height) : new Vector2(Screen.width, Screen.height);
		public Rect pixelRect {
			get { Vector2 s = TargetSize; return new Rect(_rect.x * s.x, _rect.y * s.y, _rect.width * s.x, _rect.height * s.y); }
			set { Vector2 s = TargetSize; rect = new Rect(value.x / s.x, value.y / s.y, value.width / s.x, value.height / s.y); }
		}
		public int pixelWidth => (int)pixelRect.width;
		public int pixelHeight => (int)pixelRect.height;
		public float aspect { get => _aspect ?? (pixelHeight > 0 ? pixelRect.width / pixelRect.height : 1f); set => _aspect = value; }

		public void Render() { }

		// Half extents of the view at distance 1 (perspective) or of the view box (orthographic).
		Vector2 HalfExtent(float z) {
			float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
			return new Vector2(h * aspect, h);
		}
		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 e = HalfExtent(local.z);
			return new Vector3((local.x / e.x + 1f) * 0.5f, (local.y / e.y + 1f) * 0.5f, local.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position) {
			Vector2 e = HalfExtent(position.z);
			Vector3 local = new Vector3((position.x * 2f - 1f) * e.x, (position.y * 2f - 1f) * e.y, position.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 ViewportToScreenPoint(Vector3 position) { Rect p = pixelRect; return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z); }
		public Vector3 ScreenToViewportPoint(Vector3 position) { Rect p = pixelRect; return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z); }
		public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
		public Ray ViewportPointToRay(Vector3 position) {
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
		}
		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
	}
}
