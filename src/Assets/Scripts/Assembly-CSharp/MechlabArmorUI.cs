/*
 * Mechlab panel for spreading a variant's armor points over each body location and changing its
 * armor tonnage. SetUp clones the single-location and torso templates into the remaining rows and
 * attaches one change handler per slider; each handler calls PointsChanged with that slider's
 * location. Unassigned points live in the variant's armor entry under ArmorPointLocation.None, and
 * PointsChanged moves points between that pool and a location. Assigning labVariant after SetUp
 * copies the variant's stored totals and caps into the sliders, and Update rewrites the tonnage
 * and point labels every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MechlabArmorUI : MonoBehaviour
{
    /// <summary>
    /// Set at the end of SetUp; it keeps SetUp from cloning rows twice and blocks slider refreshes
    /// in the labVariant setter until the rows exist.
    /// </summary>
    private bool _began;

	public MainUI.MechlabLayoutDiagram labVariant
	{
		get
		{
			return _labVariant;
		}
		set
		{
			// Sliders refresh only once SetUp has run, and only for a new, non-null diagram; the
			// backing field below is assigned in every case. Totals are rounded up, so a stored
			// 12.3 shows as 13.
			if (_began && value != _labVariant && value != null)
			{
				if (head != null)
				{
					head.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.Head].total);
					if (head.valueLabel != null)
					{
						head.valueLabel.text = head.numValueRaw.ToString();
					}
					headMax.text = value.variant.MaxAllowedArmorPoints(Critical.ArmorPointLocation.Head).ToString();
				}
				if (torsoCenter != null)
				{
					torsoCenter.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.TorsoC].total);
					if (torsoCenter.valueLabel != null)
					{
						torsoCenter.valueLabel.text = torsoCenter.numValueRaw.ToString();
					}
					torsoCenterMax.text = value.variant.MaxAllowedArmorPoints(Critical.ArmorPointLocation.TorsoC).ToString();
				}
				// Rear torso rows have no Max label of their own; the front slider's row shows the
				// cap.
				if (torsoCenterB != null)
				{
					torsoCenterB.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.TorsoC_B].total);
					if (torsoCenterB.valueLabel != null)
					{
						torsoCenterB.valueLabel.text = torsoCenterB.numValueRaw.ToString();
					}
				}
				if (torsoRight != null)
				{
					torsoRight.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.TorsoR].total);
					if (torsoRight.valueLabel != null)
					{
						torsoRight.valueLabel.text = torsoRight.numValueRaw.ToString();
					}
					torsoRightMax.text = value.variant.MaxAllowedArmorPoints(Critical.ArmorPointLocation.TorsoR).ToString();
				}
				if (torsoRightB != null)
				{
					torsoRightB.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.TorsoR_B].total);
					if (torsoRightB.valueLabel != null)
					{
						torsoRightB.valueLabel.text = torsoRightB.numValueRaw.ToString();
					}
				}
				if (torsoLeft != null)
				{
					torsoLeft.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.TorsoL].total);
					if (torsoLeft.valueLabel != null)
					{
						torsoLeft.valueLabel.text = torsoLeft.numValueRaw.ToString();
					}
					torsoLeftMax.text = value.variant.MaxAllowedArmorPoints(Critical.ArmorPointLocation.TorsoL).ToString();
				}
				if (torsoLeftB != null)
				{
					torsoLeftB.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.TorsoL_B].total);
					if (torsoLeftB.valueLabel != null)
					{
						torsoLeftB.valueLabel.text = torsoLeftB.numValueRaw.ToString();
					}
				}
				if (armRight != null)
				{
					armRight.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.ArmR].total);
					if (armRight.valueLabel != null)
					{
						armRight.valueLabel.text = armRight.numValueRaw.ToString();
					}
					armRightMax.text = value.variant.MaxAllowedArmorPoints(Critical.ArmorPointLocation.ArmR).ToString();
				}
				if (armLeft != null)
				{
					armLeft.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.ArmL].total);
					if (armLeft.valueLabel != null)
					{
						armLeft.valueLabel.text = armLeft.numValueRaw.ToString();
					}
					armLeftMax.text = value.variant.MaxAllowedArmorPoints(Critical.ArmorPointLocation.ArmL).ToString();
				}
				if (legLeft != null)
				{
					legLeft.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.LegL].total);
					if (legLeft.valueLabel != null)
					{
						legLeft.valueLabel.text = legLeft.numValueRaw.ToString();
					}
					legLeftMax.text = value.variant.MaxAllowedArmorPoints(Critical.ArmorPointLocation.LegL).ToString();
				}
				if (legRight != null)
				{
					legRight.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.LegR].total);
					if (legRight.valueLabel != null)
					{
						legRight.valueLabel.text = legRight.numValueRaw.ToString();
					}
					legRightMax.text = value.variant.MaxAllowedArmorPoints(Critical.ArmorPointLocation.LegR).ToString();
				}
			}
			_labVariant = value;
		}
	}

	private MainUI.MechlabLayoutDiagram _labVariant;

	public Button decreaseArmor;

	public Button increaseArmor;

	public Text armorTonsLabel;

	public Text armorPointsLabel;

	public Text unassignedPoints;

	public RectTransform main;

	public RectTransform largeLabel;

	public RectTransform doubleLabel;

	public RectTransform partLabels;

	public RectTransform partSimple;

	public RectTransform partTorso;

	public NumericSlider head;

	public NumericSlider torsoLeft;

	public NumericSlider torsoCenter;

	public NumericSlider torsoRight;

	public NumericSlider torsoLeftB;

	public NumericSlider torsoCenterB;

	public NumericSlider torsoRightB;

	public NumericSlider armLeft;

	public NumericSlider armRight;

	public NumericSlider legLeft;

	public NumericSlider legRight;

	private Text headMax;

	private Text torsoLeftMax;

	private Text torsoCenterMax;

	private Text torsoRightMax;

	private Text armLeftMax;

	private Text armRightMax;

	private Text legLeftMax;

	private Text legRightMax;

	private void Start()
	{
		SetUp();
	}

	private void Update()
	{
		UpdateArmorLabel();
	}

	/// <summary>
	/// SetUp runs here so the returned panel works before Start; the later Start call then does
	/// nothing because _began is set.
	/// </summary>
	public static MechlabArmorUI Create()
	{
		MechlabArmorUI component = UnityEngine.Object.Instantiate(Resources.Load("UIPrefabs/Mechlab HTAL") as GameObject).GetComponent<MechlabArmorUI>();
		component.SetUp();
		return component;
	}

	public void SetUp()
	{
		if (!_began)
		{
			// The head and left-torso rows are the templates themselves, so their Max labels are
			// found on partSimple and partTorso directly.
			headMax = Main.FindByName(partSimple, "Max").gameObject.GetComponent<Text>();
			torsoLeftMax = Main.FindByName(partTorso, "Max").gameObject.GetComponent<Text>();
			// Each clone is placed under the same parent as partTorso, and its Front, Rear,
			// Location and Max children are looked up by name on that clone.
			GameObject gameObject = UnityEngine.Object.Instantiate(partTorso.gameObject, partTorso.parent);
			torsoCenter = Main.FindByName(gameObject.transform, "Front").gameObject.GetComponent<NumericSlider>();
			torsoCenterB = Main.FindByName(gameObject.transform, "Rear").gameObject.GetComponent<NumericSlider>();
			Text component = Main.FindByName(gameObject.transform, "Location").gameObject.GetComponent<Text>();
			torsoCenterMax = Main.FindByName(gameObject.transform, "Max").gameObject.GetComponent<Text>();
			component.text = "Center Torso";
			GameObject gameObject2 = UnityEngine.Object.Instantiate(partTorso.gameObject, partTorso.parent);
			torsoRight = Main.FindByName(gameObject2.transform, "Front").gameObject.GetComponent<NumericSlider>();
			torsoRightB = Main.FindByName(gameObject2.transform, "Rear").gameObject.GetComponent<NumericSlider>();
			Text component2 = Main.FindByName(gameObject2.transform, "Location").gameObject.GetComponent<Text>();
			torsoRightMax = Main.FindByName(gameObject2.transform, "Max").gameObject.GetComponent<Text>();
			component2.text = "Right Torso";
			GameObject gameObject3 = UnityEngine.Object.Instantiate(partSimple.gameObject, partTorso.parent);
			armLeft = Main.FindByName(gameObject3.transform, "Slider").gameObject.GetComponent<NumericSlider>();
			Text component3 = Main.FindByName(gameObject3.transform, "Location").gameObject.GetComponent<Text>();
			armLeftMax = Main.FindByName(gameObject3.transform, "Max").gameObject.GetComponent<Text>();
			component3.text = "Left Arm";
			GameObject gameObject4 = UnityEngine.Object.Instantiate(partSimple.gameObject, partTorso.parent);
			armRight = Main.FindByName(gameObject4.transform, "Slider").gameObject.GetComponent<NumericSlider>();
			Text component4 = Main.FindByName(gameObject4.transform, "Location").gameObject.GetComponent<Text>();
			armRightMax = Main.FindByName(gameObject4.transform, "Max").gameObject.GetComponent<Text>();
			component4.text = "Right Arm";
			GameObject gameObject5 = UnityEngine.Object.Instantiate(partSimple.gameObject, partTorso.parent);
			legLeft = Main.FindByName(gameObject5.transform, "Slider").gameObject.GetComponent<NumericSlider>();
			Text component5 = Main.FindByName(gameObject5.transform, "Location").gameObject.GetComponent<Text>();
			legLeftMax = Main.FindByName(gameObject5.transform, "Max").gameObject.GetComponent<Text>();
			component5.text = "Left Leg";
			GameObject gameObject6 = UnityEngine.Object.Instantiate(partSimple.gameObject, partTorso.parent);
			legRight = Main.FindByName(gameObject6.transform, "Slider").gameObject.GetComponent<NumericSlider>();
			Text component6 = Main.FindByName(gameObject6.transform, "Location").gameObject.GetComponent<Text>();
			legRightMax = Main.FindByName(gameObject6.transform, "Max").gameObject.GetComponent<Text>();
			component6.text = "Right Leg";
			// Each slider gets its own handler bound to its location, so a change on any slider
			// reaches PointsChanged with the right part.
			head.EitherChangeDelegate += delegate
			{
				PointsChanged(Critical.ArmorPointLocation.Head, head);
			};
			torsoCenter.EitherChangeDelegate += delegate
			{
				PointsChanged(Critical.ArmorPointLocation.TorsoC, torsoCenter);
			};
			torsoCenterB.EitherChangeDelegate += delegate
			{
				PointsChanged(Critical.ArmorPointLocation.TorsoC_B, torsoCenterB);
			};
			torsoLeft.EitherChangeDelegate += delegate
			{
				PointsChanged(Critical.ArmorPointLocation.TorsoL, torsoLeft);
			};
			torsoLeftB.EitherChangeDelegate += delegate
			{
				PointsChanged(Critical.ArmorPointLocation.TorsoL_B, torsoLeftB);
			};
			torsoRight.EitherChangeDelegate += delegate
			{
				PointsChanged(Critical.ArmorPointLocation.TorsoR, torsoRight);
			};
			torsoRightB.EitherChangeDelegate += delegate
			{
				PointsChanged(Critical.ArmorPointLocation.TorsoR_B, torsoRightB);
			};
			armRight.EitherChangeDelegate += delegate
			{
				PointsChanged(Critical.ArmorPointLocation.ArmR, armRight);
			};
			armLeft.EitherChangeDelegate += delegate
			{
				PointsChanged(Critical.ArmorPointLocation.ArmL, armLeft);
			};
			legRight.EitherChangeDelegate += delegate
			{
				PointsChanged(Critical.ArmorPointLocation.LegR, legRight);
			};
			legLeft.EitherChangeDelegate += delegate
			{
				PointsChanged(Critical.ArmorPointLocation.LegL, legLeft);
			};
			decreaseArmor.GetComponent<Image>().sprite = MainUI.mainUI.lab_arrow_left;
			increaseArmor.GetComponent<Image>().sprite = MainUI.mainUI.lab_arrow_right;
			ChangeSprites(head);
			ChangeSprites(torsoLeft);
			ChangeSprites(torsoLeftB);
			ChangeSprites(torsoRight);
			ChangeSprites(torsoRightB);
			ChangeSprites(torsoCenter);
			ChangeSprites(torsoCenterB);
			ChangeSprites(armRight);
			ChangeSprites(armLeft);
			ChangeSprites(legLeft);
			ChangeSprites(legRight);
			UpdateArmorLabel();
			// Only now will the labVariant setter push values into the sliders.
			_began = true;
		}
	}

	/// <summary>
	/// Sets the slider to 20 units high, truncates overflowing value text and swaps in the dropdown
	/// sprite.
	/// </summary>
	private static void ChangeSprites(NumericSlider sld)
	{
		(sld.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 20f);
		sld.valueLabel.textComponent.verticalOverflow = VerticalWrapMode.Truncate;
		sld.valueLabel.image.sprite = MainUI.mainUI.sprite_dropDownGraphic1;
	}

	/// <summary>
	/// Reads 0 with no variant loaded; the setter does nothing without a variant or when the value
	/// is unchanged.
	/// </summary>
	public float armorTons
	{
		get
		{
			if (labVariant != null)
			{
				return labVariant.variant.armorTons;
			}
			return 0f;
		}
		set
		{
			if (labVariant != null && value != labVariant.variant.armorTons)
			{
				labVariant.variant.armorTons = value;
				variant.CheckModifiedML();
				UpdateArmorLabel();
			}
		}
	}

	public Variant variant
	{
		get
		{
			if (labVariant != null)
			{
				return labVariant.variant;
			}
			return null;
		}
	}

	/// <summary>
	/// Needs labVariant set, because variant is read without a null check. The part's current
	/// points go back to the pool first, then the request is capped by the part's maximum and by
	/// the pool. Example: part holds 10, pool 5, slider asks 20, cap 30, paired torso side 8: pool
	/// becomes 15, 20 stays 20 under 30 minus 8, the pool cap lowers it to 15, the pool drops to 0
	/// and the part and slider both get 15.
	/// </summary>
	public void PointsChanged(Critical.ArmorPointLocation armorPart, NumericSlider fromSlider)
	{
		int num = fromSlider.numValueRaw;
		// A call with the value already stored changes nothing, not even the modified check.
		if (num == variant.armor[armorPart].total)
		{
			return;
		}
		variant.CheckModifiedML();
		Variant.ArmorSlider armorSlider = variant.armor[Critical.ArmorPointLocation.None];
		armorSlider.total += variant.armor[armorPart].total;
		int num2 = Mathf.Clamp(num, 0, variant.MaxAllowedArmorPoints(armorPart));
		Critical.ArmorPointLocation armorPointLocation = armorPart;
		Critical.ArmorPointLocation armorPointLocation2 = armorPointLocation;
		// The uint cast makes locations below 2 wrap to large numbers, so only enum values 2
		// through 7 take this branch; for them the cap is reduced by the points on the location
		// WhichRearFrontTorso pairs with this one.
		if ((uint)(armorPointLocation2 - 2) <= 5u)
		{
			num2 = Mathf.Clamp(num, 0, variant.MaxAllowedArmorPoints(armorPart) - Mathf.CeilToInt(variant.armor[Variant.WhichRearFrontTorso(armorPart)].total));
		}
		// The pool total is rounded up here, so a fractional pool can allow one point more than it
		// holds before the subtraction below.
		num2 = Mathf.Clamp(num2, 0, Mathf.CeilToInt(variant.armor[Critical.ArmorPointLocation.None].total));
		Variant.ArmorSlider armorSlider2 = variant.armor[Critical.ArmorPointLocation.None];
		armorSlider2.total -= num2;
		variant.armor[armorPart].total = num2;
		// Writes the clamped value back so the slider never shows more than was actually assigned.
		fromSlider.numValueRaw = num2;
		UpdateUnassignedLabel();
	}

	/// <summary>
	/// Adds half a ton through armorTons, whose setter marks the variant modified and refreshes the
	/// labels; the slider values are left as they are.
	/// </summary>
	public void Button_AddArmorTons()
	{
		if (labVariant != null)
		{
			armorTons += 0.5f;
			if (MainUI.mainUI.mechLab != null)
			{
				MainUI.mainUI.mechLab.OverviewText();
			}
		}
	}

	/// <summary>
	/// After the tonnage drops, every slider is read again from the variant so it shows whatever
	/// totals the variant now holds.
	/// </summary>
	public void Button_RemArmorTons()
	{
		if (labVariant != null)
		{
			armorTons -= 0.5f;
			RefreshPointsSliders();
			if (MainUI.mainUI.mechLab != null)
			{
				MainUI.mainUI.mechLab.OverviewText();
			}
		}
	}

	/// <summary>
	/// Called every frame from Update; the tons label still updates without a variant and then
	/// shows 0.
	/// </summary>
	private void UpdateArmorLabel()
	{
		if (armorTonsLabel != null)
		{
			armorTonsLabel.text = armorTons.ToString() + " Tons";
		}
		if (labVariant != null && armorPointsLabel != null)
		{
			armorPointsLabel.text = labVariant.totalArmorPoints + " Pts";
		}
		UpdateUnassignedLabel();
	}

	private void UpdateUnassignedLabel()
	{
		// The None entry is checked with ContainsKey here, whereas PointsChanged indexes it
		// directly.
		if (!(unassignedPoints != null) || labVariant == null)
		{
			return;
		}
		Dictionary<Critical.ArmorPointLocation, Variant.ArmorSlider> armor = labVariant.variant.armor;
		Critical.ArmorPointLocation key = Critical.ArmorPointLocation.None;
		if (armor.ContainsKey(key))
		{
			unassignedPoints.text = labVariant.variant.armor[key].total.ToString() + " Pts";
		}
	}

	/// <summary>
	/// Needs a variant; each slider takes the rounded-up result of GetArmor_Total for its location.
	/// </summary>
	public void RefreshPointsSliders()
	{
		head.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(Critical.ArmorPointLocation.Head));
		torsoCenter.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoC));
		torsoCenterB.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoC_B));
		torsoLeft.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoL));
		torsoLeftB.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoL_B));
		torsoRight.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoR));
		torsoRightB.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoR_B));
		armLeft.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(Critical.ArmorPointLocation.ArmL));
		armRight.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(Critical.ArmorPointLocation.ArmR));
		legRight.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(Critical.ArmorPointLocation.LegR));
		legLeft.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(Critical.ArmorPointLocation.LegL));
	}

	/// <summary>
	/// The variant chooses the split; the sliders and the unassigned label are then reread so the
	/// panel matches it.
	/// </summary>
	public void AutoDistributeArmor()
	{
		if (variant != null)
		{
			variant.AutoDistributeArmorPoints();
			RefreshPointsSliders();
			UpdateUnassignedLabel();
		}
	}
}
