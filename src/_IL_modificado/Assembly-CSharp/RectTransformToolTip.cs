/*
 * Shows hover text for UI elements through one shared tooltip object, built lazily from a prefab
 * under the main UI. Create attaches this component to a RectTransform and points it at the shared
 * object's first child Text. Pointer enter and exit show and hide the shared object, and while the
 * pointer is inside, Update keeps it at the cursor, drawn above its siblings, shifted by
 * offsetPosition. The AddEventTrigger overloads add a callback entry of the given type to an
 * EventTrigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class RectTransformToolTip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler 
{
	private static GameObject _globalTipGraphic;

	public static GameObject globalTipGraphic
	{
		get
		{
			// Made once and kept across scene loads; it is parked far to the right of the screen
			// until Update positions it.
			if (_globalTipGraphic == null)
			{
				_globalTipGraphic = Instantiate(MainUI.mainUI.prefabs[20]);
				_globalTipGraphic.transform.SetParent(MainUI.mainUI.transform, false);
				DontDestroyOnLoad(_globalTipGraphic);
				_globalTipGraphic.transform.localPosition = new Vector3(Screen.width * 10f, 0, 0);
			}
			return _globalTipGraphic;
		}
	}

	public static RectTransformToolTip Create(string tip, RectTransform rt, Vector3 offset = default(Vector3))
	{
		RectTransformToolTip result = null;
		// Returns null when rt is null.
		if (rt != null)
		{
			result = rt.gameObject.AddComponent<RectTransformToolTip>();
			result.textObject = globalTipGraphic.transform.GetChild(0).gameObject.GetComponent<Text>();
			result.originalString = tip;
			result.offsetPosition = offset;
		}
		return result;
	}

	public static void AddEventTrigger(EventTrigger eventTrigger, UnityAction action, EventTriggerType triggerType)
	{
		EventTrigger.TriggerEvent triggerEvent = new EventTrigger.TriggerEvent();
		triggerEvent.AddListener(delegate(BaseEventData eventData)
		{
			action();
		});
		EventTrigger.Entry item = new EventTrigger.Entry
		{
			callback = triggerEvent,
			eventID = triggerType
		};
		eventTrigger.triggers.Add(item);
	}

	public static void AddEventTrigger(EventTrigger eventTrigger, UnityAction<BaseEventData> action, EventTriggerType triggerType)
	{
		EventTrigger.TriggerEvent triggerEvent = new EventTrigger.TriggerEvent();
		triggerEvent.AddListener(delegate(BaseEventData eventData)
		{
			action(eventData);
		});
		EventTrigger.Entry item = new EventTrigger.Entry
		{
			callback = triggerEvent,
			eventID = triggerType
		};
		eventTrigger.triggers.Add(item);
	}

	public void EnterRect()
	{
		globalTipGraphic.SetActive(true);
		if (textObject != null)
		{
			textObject.text = originalString;
		}
		inRect = true;
	}

	public void ExitRect()
	{
		globalTipGraphic.SetActive(false);
		inRect = false;
	}

	private void Update()
	{
		if (inRect)
		{
			globalTipGraphic.transform.localRotation = Quaternion.identity;
			globalTipGraphic.transform.localScale = Vector3.one;
			RectTransform obj = globalTipGraphic.transform as RectTransform;
			// Example: the default pivot (0,1) plus (0,-1) gives (0,0); with offset (20,10) and a
			// 200x50 tip the pivot becomes (-0.1,-0.2), placing the tip's bottom-left corner 20
			// right of and 10 above the cursor.
			obj.pivot = pivot + (new Vector2(0, -1) - new Vector2(offsetPosition.x / obj.rect.width, offsetPosition.y / obj.rect.height));
			globalTipGraphic.transform.position = ui.cursorUI.transform.position;
			globalTipGraphic.gameObject.SetActive(true);
			globalTipGraphic.transform.SetAsLastSibling();
		}
	}

	private void OnDestroy()
	{
		// Hides the shared object only if this instance was showing it, so another element's
		// visible tip stays open.
		if (inRect)
		{
			globalTipGraphic.SetActive(false);
		}
	}

	private void OnDisable()
	{
		// Unlike OnDestroy, this hides the shared object whether or not this instance was showing
		// it.
		globalTipGraphic.SetActive(false);
		inRect = false;
	}


	internal MainUI ui
	{
		get
		{
			return MainUI.mainUI;
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		EnterRect();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		ExitRect();
	}

	public Vector2 pivot = new Vector2(0f, 1f);
	public Vector3 offsetPosition;
	public Text textObject;

	public string originalString;

	private bool inRect;
}
