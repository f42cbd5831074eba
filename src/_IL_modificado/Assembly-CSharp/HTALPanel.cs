/*
 * Create builds the panel: a half-transparent black 96 by 128 backing with one Image per layout
 * entry, kept in parts by location. Nothing is drawn until subject is set. From then on, Update
 * recolours every box each frame through PartColor. PartColor reads the variant's armour and
 * damage totals for the location, and once the armour is gone it reads the internal structure of
 * the matching mech part. No damage state is kept between frames, so the colours always follow the
 * variant's current values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The HUD damage display (Head, Torso, Arms, Legs) of a variant: a mech outline, front and rear torso boxes included,
// each location green to yellow as its armour wears down, orange to red on internal structure, grey once destroyed.
public class HTALPanel : MonoBehaviour
{
	public Variant subject;

	public RectTransform rectTransform
	{
		get
		{
			return transform as RectTransform;
		}
	}

	/// <summary>
	/// Only Create fills this, so a panel added any other way has no boxes to colour.
	/// </summary>
	private Dictionary<Critical.ArmorPointLocation, Image> parts = new Dictionary<Critical.ArmorPointLocation, Image>();

	// each location's box in the outline, as seen from behind: centre x, centre y, width, height
	private static readonly Dictionary<Critical.ArmorPointLocation, Rect> layout = new Dictionary<Critical.ArmorPointLocation, Rect>
	{
		{ Critical.ArmorPointLocation.Head, new Rect(0f, 48f, 16f, 16f) },
		{ Critical.ArmorPointLocation.TorsoL, new Rect(-20f, 22f, 20f, 28f) },
		{ Critical.ArmorPointLocation.TorsoC, new Rect(0f, 22f, 18f, 28f) },
		{ Critical.ArmorPointLocation.TorsoR, new Rect(20f, 22f, 20f, 28f) },
		{ Critical.ArmorPointLocation.TorsoL_B, new Rect(-20f, 2f, 20f, 8f) },
		{ Critical.ArmorPointLocation.TorsoC_B, new Rect(0f, 2f, 18f, 8f) },
		{ Critical.ArmorPointLocation.TorsoR_B, new Rect(20f, 2f, 20f, 8f) },
		{ Critical.ArmorPointLocation.ArmL, new Rect(-38f, 16f, 12f, 40f) },
		{ Critical.ArmorPointLocation.ArmR, new Rect(38f, 16f, 12f, 40f) },
		{ Critical.ArmorPointLocation.LegL, new Rect(-12f, -30f, 16f, 52f) },
		{ Critical.ArmorPointLocation.LegR, new Rect(12f, -30f, 16f, 52f) }
	};

	public static HTALPanel Create()
	{
		Image back = MainUI.CreateImageRect();
		back.gameObject.name = "HTAL";
		back.color = new Color(0f, 0f, 0f, 0.5f);
		back.raycastTarget = false;
		MainUI.SetRectSize(back.rectTransform, 96f, 128f);

		HTALPanel panel = back.gameObject.AddComponent<HTALPanel>();
		foreach (KeyValuePair<Critical.ArmorPointLocation, Rect> l in layout)
		{
			Image box = MainUI.CreateImageRect(back.rectTransform);
			box.gameObject.name = l.Key.ToString();
			box.raycastTarget = false;
			MainUI.SetRectSize(box.rectTransform, l.Value.width, l.Value.height);
			box.rectTransform.anchoredPosition = new Vector2(l.Value.x, l.Value.y);
			panel.parts.Add(l.Key, box);
		}
		return panel;
	}

	private void Update()
	{
		// With no subject, the boxes keep whatever colour they last had.
		if (subject != null)
		{
			foreach (KeyValuePair<Critical.ArmorPointLocation, Image> p in parts)
			{
				p.Value.color = PartColor(subject, p.Key);
			}
		}
	}

	private static Color PartColor(Variant v, Critical.ArmorPointLocation apl)
	{
		float armor = v.GetArmor_Total(apl);
		float armorLeft = armor - v.GetDamage_Total(apl);
		// For example, armour 40 with 10 damage leaves 30, so t is 0.75, three quarters of the way
		// from yellow to green. A location with no armour fails this test and moves on to
		// internals, so this division never divides by zero.
		if (armorLeft > 0f)
		{
			return Color.Lerp(Color.yellow, Color.green, armorLeft / armor);
		}
		Critical.MechPart part = Variant.ArmorPointToMechpart(apl);
		float internals = v.GetInternals_Total(part);
		float internalsLeft = internals - v.GetInternals_Damage(part);
		// For example, internals 20 with 15 damage leaves 5, a quarter of the way from red to
		// orange. No structure left, or none to begin with, falls through to grey.
		if (internalsLeft > 0f)
		{
			return Color.Lerp(Color.red, new Color(1f, 0.5f, 0f), internalsLeft / internals);
		}
		return Color.gray;
	}
}
