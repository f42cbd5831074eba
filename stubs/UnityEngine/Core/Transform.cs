// Part of the stand-in for the Unity engine: the Transform hierarchy with local and world position, rotation, scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable {
		internal Transform parentInternal;
		internal List<Transform> children = new List<Transform>();
		Vector3 _localPosition;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;

		internal void CopyTo(Transform t) {
			t.parentInternal = parentInternal; t.children = children;
			t._localPosition = _localPosition; t._localRotation = _localRotation; t._localScale = _localScale;
			if (parentInternal != null) parentInternal.children[parentInternal.children.IndexOf(this)] = t;
			foreach (Transform c in children) c.parentInternal = t;
		}

		public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
		public Quaternion localRotation { get => _localRotation; set => _localRotation = value.normalized; }
		public Vector3 localScale { get => _localScale; set => _localScale = value; }
		public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

		public Matrix4x4 localToWorldMatrix => parentInternal == null ? Matrix4x4.TRS(_localPosition, _localRotation, _localScale) : parentInternal.localToWorldMatrix * Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		public Vector3 position {
			get => parentInternal == null ? _localPosition : parentInternal.localToWorldMatrix.MultiplyPoint3x4(_localPosition);
			set => localPosition = parentInternal == null ? value : parentInternal.worldToLocalMatrix.MultiplyPoint3x4(value);
		}
		public Quaternion rotation {
			get => parentInternal == null ? _localRotation : parentInternal.rotation * _localRotation;
			set => localRotation = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale {
			get {
				Vector3 s = _localScale;
				// Multiplies the local scales up the chain and ignores rotation; Unity derives
				// lossyScale from the world matrix, so under a rotated, non-uniformly scaled
				// parent the two differ.
				for (Transform p = parentInternal; p != null; p = p.parentInternal) s = Vector3.Scale(s, p._localScale);
				return s;
			}
		}

		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
		public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
		public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

		public Transform parent { get => parentInternal; set => SetParent(value, true); }
		public Transform root { get { Transform t = this; while (t.parentInternal != null) t = t.parentInternal; return t; } }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays) {
			if (p == parentInternal) return;
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			parentInternal?.children.Remove(this);
			parentInternal = p;
			p?.children.Add(this);
			if (worldPositionStays) {
				position = pos; rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(ps.x == 0 ? scale.x : scale.x / ps.x, ps.y == 0 ? scale.y : scale.y / ps.y, ps.z == 0 ? scale.z : scale.z / ps.z);
			}
			if (!destroyed && gameObject.activeInHierarchy != wasActive) gameObject.ActivationChanged();
		}
		public int GetSiblingIndex() => parentInternal == null ? 0 : parentInternal.children.IndexOf(this);
		public void SetSiblingIndex(int index) {
			if (parentInternal == null) return;
			List<Transform> list = parentInternal.children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		public Transform Find(string n) {
			Transform t = this;
			foreach (string part in n.Split('/')) {
				Transform next = null;
				foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
		public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
		public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);

		public void Translate(Vector3 translation) => Translate(translation, Space.Self);
		public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.World ? translation : TransformDirection(translation);
		public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);
		public void Rotate(Vector3 eulers, Space relativeTo) {
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = localRotation * q;
			else rotation = rotation * (Quaternion.Inverse(rotation) * q * rotation);
		}
		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
		public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
			Vector3 dir = worldPosition - position;
			if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
		}
	}
}
