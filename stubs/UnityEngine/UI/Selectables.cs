// Part of the stand-in for the Unity engine: uGUI controls holding their state and firing their events as Unity does.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	[Serializable] public struct ColorBlock {
		public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
		public float colorMultiplier, fadeDuration;
	}
	[Serializable] public struct SpriteState {
		public Sprite highlightedSprite, pressedSprite, selectedSprite;
	}

	public class Selectable : UIBehaviour {
		public enum Transition { None, ColorTint, SpriteSwap }
		// Set by the scripts, read by nothing: no control is drawn.
		public Transition transition;
		public ColorBlock colors;
		public SpriteState spriteState;
		public Image image;
		public bool interactable = true;
		/// <summary>
		/// Reads only the flag; Unity also returns false when an enclosing CanvasGroup blocks
		/// interaction.
		/// </summary>
		internal bool IsInteractable() => interactable;
		public virtual void Select() => EventSystem.current.SetSelectedGameObject(gameObject);
	}

	public class Button : Selectable, IPointerClickHandler {
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		/// <summary>
		/// Any pointer button clicks here, since eventData is ignored; Unity's Button reacts only
		/// to the left button.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData) {
			if (IsActive() && IsInteractable()) onClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler {
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		public Graphic graphic;
		bool m_IsOn;
		public bool isOn { get => m_IsOn; set => Set(value, true); }
		public void SetIsOnWithoutNotify(bool value) => Set(value, false);
		void Set(bool value, bool sendCallback) {
			if (m_IsOn == value) return;
			m_IsOn = value;
			// Unity fades the graphic's alpha instead of switching the graphic off.
			if (graphic != null) graphic.enabled = value;
			if (sendCallback) onValueChanged.Invoke(value);
		}
		public virtual void OnPointerClick(PointerEventData eventData) {
			if (IsActive() && IsInteractable()) isOn = !isOn;
		}
	}

	public class Slider : Selectable {
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		float m_MinValue, m_MaxValue = 1f, m_Value;
		public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); } }
		public float value { get => m_Value; set => Set(value, true); }
		public void SetValueWithoutNotify(float input) => Set(input, false);
		void Set(float input, bool sendCallback) {
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_Value == v) return;
			m_Value = v;
			if (sendCallback) onValueChanged.Invoke(v);
		}
	}

	public class Scrollbar : Selectable {
		public RectTransform handleRect;
	}

	public class InputField : Selectable {
		public enum ContentType { Standard, IntegerNumber }
		public enum LineType { SingleLine, MultiLineNewline }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		public SubmitEvent onEndEdit = new SubmitEvent();
		public SubmitEvent onSubmit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public Text textComponent;
		public ContentType contentType;
		public LineType lineType;
		public bool readOnly;
		public int characterLimit;
		string m_Text = "";
		bool m_Focused;
		public bool isFocused => m_Focused;
		public string text { get => m_Text; set => SetText(value, true); }
		public void SetTextWithoutNotify(string input) => SetText(input, false);
		void SetText(string value, bool sendCallback) {
			if (m_Text == value) return;
			value = (value ?? "").Replace("\0", "");
			if (lineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
			if (contentType == ContentType.IntegerNumber) {
				var kept = new StringBuilder();
				foreach (char c in value)
					if (char.IsDigit(c) || (c == '-' && kept.Length == 0)) kept.Append(c);
				value = kept.ToString();
			}
			m_Text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
			ForceLabelUpdate();
			if (sendCallback) onValueChanged.Invoke(m_Text);
		}
		public void ForceLabelUpdate() {
			if (textComponent != null) textComponent.text = m_Text;
		}
		public float preferredWidth => textComponent == null ? 0f : Text.Width(m_Text, textComponent.fontSize);
		public float preferredHeight => textComponent == null ? 0f : Text.Height(m_Text, textComponent.fontSize);
		/// <summary>
		/// The focus is taken at once; Unity's InputField takes it on its next update, so isFocused
		/// turns true a frame later there.
		/// </summary>
		public void ActivateInputField() { if (IsActive() && IsInteractable()) m_Focused = true; }
		public void DeactivateInputField() {
			if (!m_Focused) return;
			m_Focused = false;
			onEndEdit.Invoke(m_Text);
		}
		// What the player's `type` does: the field takes the focus, gets the text, then ends the edit and submits.
		internal void Enter(string value) {
			m_Focused = true;
			text = value;
			m_Focused = false;
			onEndEdit.Invoke(m_Text);
			onSubmit.Invoke(m_Text);
		}
	}

	public class Dropdown : Selectable {
		[Serializable] public class DropdownEvent : UnityEvent<int> { }
		[Serializable] public class OptionData {
			public string text;
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
		}
		public DropdownEvent onValueChanged = new DropdownEvent();
		public RectTransform template;
		public Text captionText, itemText;
		List<OptionData> m_Options = new List<OptionData>();
		int m_Value;
		public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
		public int value { get => m_Value; set => Set(value, true); }
		public void SetValueWithoutNotify(int input) => Set(input, false);
		void Set(int input, bool sendCallback) {
			if (input == m_Value || m_Options.Count == 0) return;
			m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
			RefreshShownValue();
			if (sendCallback) onValueChanged.Invoke(m_Value);
		}
		void RefreshShownValue() {
			if (captionText != null) captionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
		}
		public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
		public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
		internal override Object ShallowCopy() {
			var copy = (Dropdown)base.ShallowCopy();
			copy.m_Options = m_Options.ConvertAll(o => o == null ? null : new OptionData(o.text));
			return copy;
		}
	}

	public class ScrollRect : UIBehaviour {
		public enum MovementType { Unrestricted, Clamped }
		public enum ScrollbarVisibility { Permanent }
		public RectTransform content;
		public MovementType movementType;
		public float elasticity, scrollSensitivity;
		public Scrollbar verticalScrollbar;
		public ScrollbarVisibility verticalScrollbarVisibility;
		float m_Vertical = 1f;
		/// <summary>
		/// Only a stored number clamped to 0..1 here; Unity derives it from, and moves, the
		/// content's position.
		/// </summary>
		public float verticalNormalizedPosition { get => m_Vertical; set => m_Vertical = Mathf.Clamp01(value); }
	}
}
