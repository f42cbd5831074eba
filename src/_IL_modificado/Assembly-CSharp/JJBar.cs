/*
 * Builds and drives the HUD gauge that shows a mech's jump-jet fuel as a vertically scaled bar.
 * CreateNew assembles a dark frame, a green fill and a label and attaches the component. Update
 * then rescales the fill each frame, parks the gauge off-screen while the mech is unpowered or has
 * no jets, and destroys it once the owner is gone.
 */
using UnityEngine;
using UnityEngine.UI;

// The jump-jet fuel gauge of the player's HUD: a vertical bar beside the speed bar, full when the jets are recharged.
public class JJBar : MonoBehaviour 
{
	public MainUI ui
	{
		get
		{
			return MainUI.mainUI;
		}
	}

	public static JJBar CreateNew(Mech owner)
	{
		if (owner != null && MainUI.mainUI != null)
		{
			Image frame = MainUI.CreateImageRect(MainUI.mainUI.HUD.transform);
			frame.gameObject.name = "Jumpjet fuel";
			frame.color = new Color(0f, 0f, 0f, 0.5f);
			frame.raycastTarget = false;
			MainUI.SetRectSize(frame.rectTransform, 16f, 128f);

			Image fill = MainUI.CreateImageRect(frame.rectTransform);
			fill.color = Color.green;
			fill.raycastTarget = false;
			fill.rectTransform.pivot = new Vector2(0.5f, 0f);
			MainUI.SetRectSize(fill.rectTransform, 12f, 124f);
			// With the pivot on its bottom edge, -62 puts the fill's base 2 units above the
			// frame's bottom (-64), so scaling Y shortens it from the top.
			fill.rectTransform.localPosition = new Vector3(0f, -62f, 0f);

			Text label = MainUI.CreateTextRect(MainUI.ZFont.GetByName(MainUI.mainUI.fonts, "ia_small_green"), frame.rectTransform);
			label.text = "JJ";
			label.raycastTarget = false;
			label.rectTransform.localPosition = new Vector3(0f, -64f - label.rectTransform.rect.height / 2f, 0f);

			JJBar bar = frame.gameObject.AddComponent<JJBar>();
			bar.owner = owner;
			bar.fillBar = fill.rectTransform;
			return bar;
		}
		return null;
	}

	private void Update()
	{
		if (owner != null)
		{
			if (owner.power && owner.maxjumpjets > 0)
			{
				// Fuel 30 of 60 gives a Y scale of 0.5, and Clamp01 keeps the scale within 0 to 1.
				fillBar.localScale = new Vector3(1f, Mathf.Clamp01(owner.jumpjetFuel / owner.maxjumpjets), 1f);
				transform.localPosition = new Vector3(MainUI.uiWidth / 2f - 100f, 0, 0);
				return;
			}
			transform.localPosition = new Vector3(MainUI.uiWidth, 0, 0);
			return;
		}
		Destroy(base.gameObject);
		if (ui.JumpJetUI == this)
		{
			ui.JumpJetUI = null;
		}
	}

	public RectTransform fillBar;

	public Mech owner;
}
