// Part of the stand-in for the Unity engine: the EventSystem, pointer event data, handler interfaces and EventTrigger (its entries only).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems {
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public class BaseEventData {
		public BaseEventData(EventSystem eventSystem) { }
	}
	public class PointerEventData : BaseEventData {
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public abstract class UIBehaviour : MonoBehaviour {
		// uGUI components live on a RectTransform (Unity's RequireComponent): a plain Transform becomes one when they are added.
		internal virtual bool needsRect => true;
		internal override void ActiveStateChanged(bool goActive) {
			if (needsRect && gameObject != null && !(gameObject.transform is RectTransform)) gameObject.AddComponent(typeof(RectTransform));
			base.ActiveStateChanged(goActive);
		}
		internal bool IsActive() => isActiveAndEnabled;
	}

	public class EventSystem : UIBehaviour {
		static readonly List<EventSystem> systems = new List<EventSystem>();
		internal override bool needsRect => false;
		// The scene's EventSystem: when no object holds one, the first use makes it, as the scene would have held it.
		public static EventSystem current {
			get {
				systems.RemoveAll(s => !s);
				if (systems.Count == 0) new GameObject("EventSystem").AddComponent<EventSystem>();
				return systems[systems.Count - 1];
			}
		}
		void OnEnable() { systems.Remove(this); systems.Add(this); }
		void OnDisable() => systems.Remove(this);
		public void SetSelectedGameObject(GameObject selected) { }
	}

	// The one script that names EventTrigger (RectTransformToolTip.AddEventTrigger, never called) only adds entries: nothing fires them.
	public enum EventTriggerType { }
	public class EventTrigger : MonoBehaviour {
		[Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
		[Serializable] public class Entry { public EventTriggerType eventID; public TriggerEvent callback; }
		public List<Entry> triggers = new List<Entry>();
	}
}
