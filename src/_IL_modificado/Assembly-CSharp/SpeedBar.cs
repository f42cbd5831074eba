/*
 * Displays the player mech's speed in km/h, plus forward and backward fill bars, on the HUD. While
 * the mech has power, Update refreshes the label and bars. Without power it moves the bar off to
 * the right, and once the owner is gone it destroys the bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpeedBar : MonoBehaviour 
{
	public Main reader
	{
		get
		{
			return Main.reader;
		}
	}

	public MainUI ui
	{
		get
		{
			return MainUI.mainUI;
		}
	}

	public static SpeedBar CreateNew(Mech owner)
	{
		if (owner != null && MainUI.mainUI != null)
		{
			GameObject obj = Instantiate(MainUI.mainUI.prefabs[23]);
			obj.GetComponent<RectTransform>().SetParent(MainUI.mainUI.HUD.transform, false);
			obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(-65, 0);
			obj.GetComponent<SpeedBar>().owner = owner;
			return obj.GetComponent<SpeedBar>();
		}
		return null;
	}

	private void Start()
	{
		// Replaces any owner set by CreateNew with the player's mech.
		this.owner = reader.playerMech;
		if (this.owner == null)
		{
			Destroy(base.gameObject);
			return;
		}
		this.speedLabel.text = "0.0\nKMPH";
	}

	private void Update()
	{
		if (owner != null)
		{
			if (owner.power)
			{
				float num = owner.mNode.absoluteSpeed;
				// Converts to km/h (times 3600, divided by 1000) and rounds to one decimal: 12.345
				// becomes 44.442, then 444 tenths, shown as 44.4.
				num = num * 60f * 60f / 1000f;
				num *= 10f;
				num = Mathf.Round(num) / 10f;
				// The label text is rebuilt only when the rounded value changes.
				if (curSpeed != num)
				{
					curSpeed = num;
					speedLabel.text = curSpeed + "\nKMPH";
				}
				fillBarPos.localScale = new Vector3(1f, 1f * (owner.mNode.speedForward / owner.mNode.topForwardSpeed), 1f);
				fillBarNeg.localScale = new Vector3(1f, 1f * (owner.mNode.speedBackward / owner.mNode.topBackwardSpeed), 1f);
				transform.localPosition = new Vector3(MainUI.uiWidth / 2f - 65f, 0, 0);
				return;
			}
			transform.localPosition = new Vector3(MainUI.uiWidth, 0, 0);
			return;
		}
		Destroy(base.gameObject);
		// Clears the UI's reference so it does not keep pointing at this destroyed bar.
		if (ui.speedBarUI == this)
		{
			ui.speedBarUI = null;
		}
	}

	private float curSpeed = 0f;

	public RectTransform fillBarPos;
	public RectTransform fillBarNeg;

	public Text speedLabel;

	public Mech owner;
}
