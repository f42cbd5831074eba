/*
 * Builds and animates modal pop-ups on the main UI: a click-to-dismiss message, a two-button
 * dialog, or a mini menu of labelled actions. A static Quick method creates the box and fills its
 * fields, and Start reads them to build the layout under a darkened full-screen backdrop. Update
 * then grows the box or watches for Escape. Every close path destroys the backdrop, which removes
 * the box with it because the box is the backdrop's child.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MessageBox : MonoBehaviour
{
	public PopUpType popUpType;

	/// <summary>
	/// Pairs each label with its callback for the mini menu. It is only read when popUpType is
	/// MiniMenu, and it must be non-null then or the foreach in Start throws.
	/// </summary>
	private Dictionary<string, UnityEngine.Events.UnityAction> actions;

	public UnityEngine.Events.UnityAction miniMenuClose;

	public Image main;

	public Image backDropOccluder;

	public string messageText;

	public Button accept;

	public Button cancel;

	private string acceptLabel;

	private string cancelLabel;

	public UnityEngine.Events.UnityAction acceptAction;

	public UnityEngine.Events.UnityAction cancelAction;

	private void Start()
	{
		// The backdrop is created under the box's original parent and the box is moved inside it,
		// so destroying the backdrop removes both. The quarter-alpha black tint dims whatever lies
		// behind.
		backDropOccluder = MainUI.CreateImageRect(((Component)this).transform.parent);
		((Component)this).transform.SetParent(backDropOccluder.rectTransform);
		backDropOccluder.rectTransform.localPosition = Vector3.zero;
		backDropOccluder.color = new Color(0f, 0f, 0f, 0.25f);
		MainUI.SetRectSize(backDropOccluder.rectTransform, Screen.width, Screen.height);
		((Component)this).transform.localPosition = Vector3.zero;
		main = base.gameObject.GetComponent<Image>();
		main.sprite = ui.sprite_popupBox;
		MainUI.SetRectSize(main.rectTransform, 320f, 0f);
		main.type = Image.Type.Sliced;
		switch (popUpType)
		{
		case PopUpType.Dialog:
		case PopUpType.DiscardMessage:
		{
			VerticalLayoutGroup verticalLayoutGroup = main.gameObject.AddComponent<VerticalLayoutGroup>();
			verticalLayoutGroup.childControlHeight = true;
			verticalLayoutGroup.childControlWidth = true;
			verticalLayoutGroup.childForceExpandHeight = true;
			verticalLayoutGroup.childForceExpandWidth = true;
			verticalLayoutGroup.padding.left = 32;
			verticalLayoutGroup.padding.right = verticalLayoutGroup.padding.left;
			verticalLayoutGroup.padding.top = verticalLayoutGroup.padding.left;
			verticalLayoutGroup.padding.bottom = verticalLayoutGroup.padding.left;
			Text messageLabel = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), main.rectTransform);
			messageLabel.text = messageText;
			messageLabel.raycastTarget = false;
			messageLabel.alignment = TextAnchor.MiddleCenter;
			switch (popUpType)
			{
			case PopUpType.DiscardMessage:
			{
				// A discard message closes on a click on either the box itself or the backdrop
				// around it.
				Button mainButton = main.gameObject.AddComponent<Button>();
				mainButton.onClick.AddListener(delegate
				{
					UnityEngine.Object.Destroy(backDropOccluder.gameObject);
				});
				Button occluderButton = backDropOccluder.gameObject.AddComponent<Button>();
				occluderButton.onClick.AddListener(delegate
				{
					UnityEngine.Object.Destroy(backDropOccluder.gameObject);
				});
				break;
			}
			case PopUpType.Dialog:
			{
				// Turning off forced expansion and giving only the message a flexible height lets
				// the text take the spare space. The button row keeps its own height at the
				// bottom.
				verticalLayoutGroup.childForceExpandHeight = false;
				LayoutElement messageLayout = messageLabel.gameObject.AddComponent<LayoutElement>();
				messageLayout.flexibleHeight = 1f;
				Image buttonRow = MainUI.CreateImageRect(main.rectTransform);
				HorizontalLayoutGroup buttonRowLayout = buttonRow.gameObject.AddComponent<HorizontalLayoutGroup>();
				buttonRowLayout.childControlHeight = false;
				buttonRowLayout.childControlWidth = false;
				buttonRowLayout.childForceExpandHeight = false;
				buttonRowLayout.childForceExpandWidth = false;
				buttonRowLayout.childAlignment = TextAnchor.LowerRight;
				buttonRowLayout.spacing = 42f;
				buttonRow.color = Color.clear;
				buttonRow.raycastTarget = false;
				LayoutElement buttonRowElement = buttonRow.gameObject.AddComponent<LayoutElement>();
				buttonRowElement.flexibleHeight = 0f;
				// Both buttons come from the same prefab, whose first child must carry the Text
				// that receives acceptLabel or cancelLabel.
				accept = UnityEngine.Object.Instantiate<GameObject>(MainUI.mainUI.prefabs[14], buttonRow.transform).GetComponent<Button>();
				cancel = UnityEngine.Object.Instantiate<GameObject>(MainUI.mainUI.prefabs[14], buttonRow.transform).GetComponent<Button>();
				// The caller's action is added before the closing listener, so it runs while the
				// dialog still exists.
				accept.onClick.AddListener(acceptAction);
				cancel.onClick.AddListener(cancelAction);
				accept.onClick.AddListener(delegate
				{
					UnityEngine.Object.Destroy(backDropOccluder.gameObject);
				});
				cancel.onClick.AddListener(delegate
				{
					UnityEngine.Object.Destroy(backDropOccluder.gameObject);
				});
				accept.transform.GetChild(0).gameObject.GetComponent<Text>().text = acceptLabel;
				cancel.transform.GetChild(0).gameObject.GetComponent<Text>().text = cancelLabel;
				break;
			}
			}
			break;
		}
		case PopUpType.MiniMenu:
		{
			// Each entry becomes one centred clickable label, in the dictionary's enumeration
			// order. A click runs that entry's callback and then closes the menu.
			foreach (KeyValuePair<string, UnityEngine.Events.UnityAction> action in actions)
			{
				Text itemLabel = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), main.rectTransform);
				itemLabel.text = action.Key;
				itemLabel.alignment = TextAnchor.MiddleCenter;
				Button itemButton = itemLabel.gameObject.AddComponent<Button>();
				itemButton.onClick.AddListener(action.Value);
				itemButton.onClick.AddListener(delegate
				{
					UnityEngine.Object.Destroy(backDropOccluder.gameObject);
				});
			}
			VerticalLayoutGroup menuLayout = main.gameObject.AddComponent<VerticalLayoutGroup>();
			menuLayout.childControlHeight = true;
			menuLayout.childControlWidth = true;
			menuLayout.padding.left = 32;
			menuLayout.padding.right = menuLayout.padding.left;
			menuLayout.padding.top = menuLayout.padding.left;
			menuLayout.padding.bottom = menuLayout.padding.left;
			menuLayout.spacing = 12f;
			// Preferred-size fitting makes the menu's height follow its entries. For example,
			// three entries add two 12-unit gaps plus 64 units of top and bottom padding to the
			// label heights.
			ContentSizeFitter sizeFitter = main.gameObject.AddComponent<ContentSizeFitter>();
			sizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			break;
		}
		}
		// Placing the backdrop last among its siblings draws it, and the box inside it, above the
		// other UI under the same parent.
		backDropOccluder.transform.SetAsLastSibling();
	}

	private void Update()
	{
		switch (popUpType)
		{
		case PopUpType.Dialog:
			// The height moves toward its target at eight times the target per second, so a dialog
			// reaches 256 units in about 1/8 second. The width is held at 640.
			popUp = Mathf.MoveTowards(popUp, 256f, Time.deltaTime * 256f * 8f);
			MainUI.SetRectSize(main.rectTransform, 640f, popUp);
			break;
		case PopUpType.DiscardMessage:
			popUp = Mathf.MoveTowards(popUp, 128f, Time.deltaTime * 128f * 8f);
			MainUI.SetRectSize(main.rectTransform, 640f, popUp);
			break;
		case PopUpType.MiniMenu:
			// Escape only closes mini menus, and miniMenuClose, if set, runs before the backdrop
			// is destroyed.
			if (UnityEngine.InputSystem.Keyboard.current[UnityEngine.InputSystem.Key.Escape].wasPressedThisFrame)
			{
				if (miniMenuClose != null)
				{
					miniMenuClose();
				}
				UnityEngine.Object.Destroy(backDropOccluder.gameObject);
			}
			break;
		}
	}

	/// <summary>
	/// Each Quick factory returns null when Main.minimal is set, so callers must check before
	/// touching the box. Fields assigned here are already in place when Start reads them.
	/// </summary>
	public static MessageBox QuickMiniMenu(Dictionary<string, UnityEngine.Events.UnityAction> actionsList)
	{
		if (!Main.minimal)
		{
			MessageBox box = MainUI.CreateImageRect(MainUI.mainUI.transform).gameObject.AddComponent<MessageBox>();
			box.popUpType = PopUpType.MiniMenu;
			box.actions = actionsList;
			return box;
		}
		else { return null; }
	}

	public static MessageBox QuickMessageBox(string msg = "Some message")
	{
		if (!Main.minimal)
		{
			MessageBox box = MainUI.CreateImageRect(MainUI.mainUI.transform).gameObject.AddComponent<MessageBox>();
			// popUpType is left at its default, the first enum member DiscardMessage, so this box
			// closes on any click.
			box.messageText = msg;
			return box;
		}
		else { return null; }
	}

	public static MessageBox QuickDialog(string msg, UnityEngine.Events.UnityAction acceptAction, UnityEngine.Events.UnityAction cancelAction, string acceptLabel = "OK", string cancelLabel = "CANCEL")
	{
		if (!Main.minimal)
		{
			MessageBox box = MainUI.CreateImageRect(MainUI.mainUI.transform).gameObject.AddComponent<MessageBox>();
			box.messageText = msg;
			box.popUpType = PopUpType.Dialog;
			box.acceptAction = acceptAction;
			box.cancelAction = cancelAction;
			box.acceptLabel = acceptLabel;
			box.cancelLabel = cancelLabel;
			return box;
		}
		else { return null; }
	}

	/// <summary>
	/// This is a coroutine and must be run with StartCoroutine. It checks that the main UI exists
	/// only after the wait.
	/// </summary>
	public static IEnumerator MessageBoxDelayed(float delay, string msg)
	{
		yield return new WaitForSeconds(delay);
		if (!Main.minimal)
		{
			if ((UnityEngine.Object)MainUI.mainUI != (UnityEngine.Object)null)
			{
				QuickMessageBox(msg);
			}
		}
		yield return null;
	}

	public enum PopUpType
	{
		DiscardMessage,
		MiniMenu,
		Dialog
	}

	/// <summary>
	/// Holds the current animated height for Dialog and DiscardMessage, starting at zero.
	/// </summary>
	private float popUp = 0f;

	public MainUI ui => MainUI.mainUI;
}
