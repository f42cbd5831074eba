/*
 * Keeps a non-negative integer shown in an InputField and changed by increase and decrease buttons
 * or by typing. Setting numValue fires the change delegates and refreshes the field, while
 * numValueRaw updates the value and the field silently. Start wires the buttons and the field's
 * end-edit handler, and typed values go back through numValue so listeners see them.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class NumericSlider : MonoBehaviour 
{
	public delegate void MultiDelegate();
	public MultiDelegate IncreaseDelegate;
	public MultiDelegate DecreaseDelegate;
	public MultiDelegate EitherChangeDelegate;

	private int _numValue = 0;

	public InputField valueLabel;
	public int maxValue = 32;

	public int numValue
	{
		get
		{
			return this._numValue;
		}
		set
		{
			// Equal or negative values are ignored, so no delegate fires for them.
			if (value != this._numValue && value >= 0)
			{
				int num = this._numValue;
				this._numValue = value;
				// EitherChangeDelegate runs before the direction-specific delegate.
				if (this.EitherChangeDelegate != null)
				{
					this.EitherChangeDelegate();
				}
				if (this.IncreaseDelegate != null && this._numValue > num)
				{
					this.IncreaseDelegate();
				}
				if (this.DecreaseDelegate != null && this._numValue < num)
				{
					this.DecreaseDelegate();
				}
				if (this.valueLabel != null)
				{
					this.valueLabel.text = this._numValue.ToString();
				}
			}
		}
	}

	/// <summary>
	/// Skips the delegates and the negative check, for setting the value from code without
	/// notifying listeners.
	/// </summary>
	public int numValueRaw
	{
		get
		{
			return this._numValue;
		}
		set
		{
			if (value != this._numValue)
			{
				this._numValue = value;
				if (this.valueLabel != null)
				{
					this.valueLabel.text = this._numValue.ToString();
				}
			}
		}
	}

	private void Start()
	{
		if (decrease != null)
		{
			// Removes earlier runtime listeners first so each click steps the value only once.
			decrease.onClick.RemoveAllListeners();
			decrease.onClick.AddListener(new UnityAction(Decrease));
		}
		if (increase != null)
		{
			increase.onClick.RemoveAllListeners();
			increase.onClick.AddListener(new UnityAction(Increase));
		}
		if (valueLabel != null)
		{
			valueLabel.contentType = InputField.ContentType.IntegerNumber;
			valueLabel.characterLimit = 3;
			valueLabel.text = this._numValue.ToString();
			valueLabel.textComponent.text = valueLabel.text;
			valueLabel.onEndEdit.AddListener(delegate(string a)
			{
				// int.TryParse sets num to 0 on failure, so unparseable text becomes 0; a negative
				// result is refused by numValue, and the field is then rewritten with the stored
				// value.
				int num = this.numValueRaw;
				int.TryParse(valueLabel.text, out num);
				if (num != this.numValueRaw)
				{
					this.numValue = num;
					valueLabel.text = this.numValueRaw.ToString();
				}
			});
		}
	}

	public void InputFieldForceUpdate()
	{
		if (valueLabel != null)
		{
			this.valueLabel.text = this.numValueRaw.ToString();
		}
	}

	public void Increase()
	{
		// Increase stops at maxValue and Decrease stops at 0, both going through numValue so the
		// delegates fire.
		if (this.numValue < this.maxValue)
		{
			this.numValue++;
		}
	}

	public void Decrease()
	{
		if (this.numValue > 0)
		{
			this.numValue--;
		}
	}

	public Button increase;
	public Button decrease;
}
