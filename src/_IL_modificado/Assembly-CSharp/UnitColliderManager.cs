/*
 * Builds separate collider objects on layer 10 from a mech's torso, leg and arm meshes, or from a
 * turret's mesh hierarchy, and keeps them on the unit's moving parts. Start creates the pieces
 * through PreparePiece, which registers each one in parts. Each frame, LateUpdate copies every
 * referenced transform's pose onto its piece and, when the mech's onHTAL is set, tints the torso's
 * three boxes and the limb materials red in proportion to armor damage. RemovePart destroys pieces
 * by body-part flag, HideAll and ShowAll toggle them, and OnDestroy removes them all because they
 * are not children of this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitColliderManager : MonoBehaviour 
{
	/// <summary>
	/// Created on first access so parts is never null.
	/// </summary>
	private List<UnitColliderPart> _parts;
	public List<UnitColliderPart> parts
	{
		get
		{
			if (_parts == null) _parts = new List<UnitColliderPart>();
			return _parts;
		}
	}

	public void RemovePart(Critical.MechPart p)
	{
		List<UnitColliderPart> list = null;
		// Matches by bitwise overlap, so p may combine several MechPart flags; matches are
		// gathered first and removed afterwards because the list cannot change during foreach.
		foreach (UnitColliderPart unitColliderPart in parts)
		{
			if ((unitColliderPart.part & p) != (Critical.MechPart)0)
			{
				if (list == null) list = new List<UnitColliderPart>();
				list.Add(unitColliderPart);
			}
		}
		if (list != null)
		{
			foreach (UnitColliderPart unitColliderPart2 in list)
			{
				Destroy(unitColliderPart2.gameObject);
				parts.Remove(unitColliderPart2);
			}
		}
	}

	/// <summary>
	/// All three owner properties read through the shared UnitEntity owner; each setter stores the
	/// given unit's entity.
	/// </summary>
	public Mech mechOwner
	{
		get
		{
			if (owner != null) return owner.mechOwner;
			return null;
		}
		set
		{
			this.owner = value.unit;
		}
	}

	public Vehicle vehicleOwner
	{
		get
		{
			if (owner != null)
				return owner.vehicleOwner;
			return null;
		}
		set
		{
			this.owner = value.unit;
		}
	}

	public Turret turretOwner
	{
		get
		{
			if (owner != null) 
				return owner.turretOwner;
			return null;
		}
		set
		{
			this.owner = value.unit;
		}
	}

	private void Start()
	{
		if (mechOwner != null)
		{
			// The torso gets one mesh collider piece plus three visible boxes that split the torso
			// collider's width into left, center and right thirds.
			GameObject gameObject = new GameObject("Torso collider");
			UnitColliderPart unitColliderPart = this.PreparePiece(gameObject, this.mechActualTorso, false);
			unitColliderPart.left.center = this.mechOwner.torsoCollider.center;
			unitColliderPart.left.size = new Vector3(this.mechOwner.torsoCollider.size.x / 3f, this.mechOwner.torsoCollider.size.y, this.mechOwner.torsoCollider.size.z);
			unitColliderPart.center = unitColliderPart.left;
			unitColliderPart.right = unitColliderPart.left;
			float num = 0.5f;
			// The side boxes are widened by num: for a torso collider 6 wide, each side box is 2 +
			// 0.5 = 2.5 wide.
			unitColliderPart.left.size = new Vector3(this.mechOwner.torsoCollider.size.x / 3f + num, this.mechOwner.torsoCollider.size.y, this.mechOwner.torsoCollider.size.z);
			unitColliderPart.right.size = unitColliderPart.left.size;
			float num2 = this.mechOwner.torsoCollider.size.x / 3f;
			float num3 = num2 / 2f;
			// With width 6, the left box center sits at x = 2 - 0.25 = 1.75 and the right at
			// -1.75, keeping y and z from the torso collider.
			unitColliderPart.left.center = new Vector3(num2 - num / 2f, unitColliderPart.left.center.y, unitColliderPart.left.center.z);
			unitColliderPart.right.center = new Vector3(-num2 + num / 2f, unitColliderPart.left.center.y, unitColliderPart.left.center.z);
			unitColliderPart.leftBox = Instantiate(MainUI.mainUI.prefabs[21]);
			unitColliderPart.leftBox.layer = 10;
			unitColliderPart.leftBox.transform.SetParent(unitColliderPart.transform, false);
			unitColliderPart.leftBox.transform.localPosition = unitColliderPart.left.center;
			unitColliderPart.leftBox.transform.localScale = unitColliderPart.left.size;
			// Each box gets its own material instance so PaintDamageBoxes can color it
			// independently; each starts fully transparent.
			unitColliderPart.leftMaterial = Instantiate(UnitColliderPart.damageMaterial);
			unitColliderPart.leftBox.GetComponent<MeshRenderer>().material = unitColliderPart.leftMaterial;
			unitColliderPart.leftMaterial.color = Color.clear;
			unitColliderPart.centerBox = Instantiate(MainUI.mainUI.prefabs[21]);
			unitColliderPart.centerBox.layer = 10;
			unitColliderPart.centerBox.transform.SetParent(unitColliderPart.transform, false);
			unitColliderPart.centerBox.transform.localPosition = unitColliderPart.center.center;
			unitColliderPart.centerBox.transform.localScale = unitColliderPart.center.size;
			unitColliderPart.centerMaterial = Instantiate(UnitColliderPart.damageMaterial);
			unitColliderPart.centerBox.GetComponent<MeshRenderer>().material = unitColliderPart.centerMaterial;
			unitColliderPart.centerMaterial.color = Color.clear;
			unitColliderPart.rightBox = Instantiate(MainUI.mainUI.prefabs[21]);
			unitColliderPart.rightBox.layer = 10;
			unitColliderPart.rightBox.transform.SetParent(unitColliderPart.transform, false);
			unitColliderPart.rightBox.transform.localPosition = unitColliderPart.right.center;
			unitColliderPart.rightBox.transform.localScale = unitColliderPart.right.size;
			unitColliderPart.rightMaterial = Instantiate(UnitColliderPart.damageMaterial);
			unitColliderPart.rightBox.GetComponent<MeshRenderer>().material = unitColliderPart.rightMaterial;
			unitColliderPart.rightMaterial.color = Color.clear;
			unitColliderPart.part = Critical.MechPart.TorsoC;
			GameObject gameObject2 = new GameObject("Left thigh collider");
			UnitColliderPart unitColliderPart2 = this.PreparePiece(gameObject2, this.mechOwner.lThigh, false);
			unitColliderPart2.part = Critical.MechPart.LegL;
			unitColliderPart2.BoxSetup();
			GameObject gameObject3 = new GameObject("Left calf collider");
			UnitColliderPart unitColliderPart3 = this.PreparePiece(gameObject3, this.mechOwner.lCalf, false);
			unitColliderPart3.part = Critical.MechPart.LegL;
			unitColliderPart3.BoxSetup();
			GameObject gameObject4 = new GameObject("Right thigh collider");
			UnitColliderPart unitColliderPart4 = this.PreparePiece(gameObject4, this.mechOwner.rThigh, false);
			unitColliderPart4.part = Critical.MechPart.LegR;
			unitColliderPart4.BoxSetup();
			GameObject gameObject5 = new GameObject("Right calf collider");
			UnitColliderPart unitColliderPart5 = this.PreparePiece(gameObject5, this.mechOwner.rCalf, false);
			unitColliderPart5.part = Critical.MechPart.LegR;
			unitColliderPart5.BoxSetup();
			GameObject gameObject6 = new GameObject("Left arm collider");
			UnitColliderPart unitColliderPart6 = this.PreparePiece(gameObject6, this.mechOwner.larm, false);
			unitColliderPart6.part = Critical.MechPart.ArmL;
			unitColliderPart6.BoxSetup();
			// Lower arm pieces are added only when the hand has its own mesh.
			if (this.mechOwner.lhand.GetComponent<MeshFilter>() != null)
			{
				gameObject6 = new GameObject("Left lower arm collider");
				unitColliderPart6 = this.PreparePiece(gameObject6, this.mechOwner.lhand, false);
				unitColliderPart6.part = Critical.MechPart.ArmL;
				unitColliderPart6.BoxSetup();
			}
			GameObject gameObject7 = new GameObject("Right arm collider");
			UnitColliderPart unitColliderPart7 = this.PreparePiece(gameObject7, this.mechOwner.rarm, false);
			unitColliderPart7.part = Critical.MechPart.ArmR;
			unitColliderPart7.BoxSetup();
			if (this.mechOwner.rhand.GetComponent<MeshFilter>() != null)
			{
				gameObject6 = new GameObject("Right lower arm collider");
				unitColliderPart7 = this.PreparePiece(gameObject6, this.mechOwner.rhand, false);
				unitColliderPart7.part = Critical.MechPart.ArmR;
				unitColliderPart7.BoxSetup();
				return;
			}
		}
		else if (turretOwner != null) 
		{
			GameObject gameObject = new GameObject("Turret Collider");
			// Turrets use recursive PreparePiece so meshes on child transforms also get pieces.
			UnitColliderPart unitColliderPart = this.PreparePiece(gameObject, this.turretOwner.turret, true);
			unitColliderPart.part = Critical.MechPart.Turret4;
			unitColliderPart.BoxSetup();
		}
	}

	private void OnDestroy()
	{
		// Pieces are created as separate root objects, so they would not be destroyed along with
		// this one.
		foreach (UnitColliderPart unitColliderPart in this.parts)
		{
			if (unitColliderPart != null) Destroy(unitColliderPart.gameObject);
		}
	}

	public static Material[] defaultMatArray
	{
		get
		{
			// One shared single-element array, built on first use.
			if (_defaultMatArray == null)
			{
				_defaultMatArray = new Material[1];
				_defaultMatArray[0] = Main.dummyMaterial;
			}
			return _defaultMatArray;
		}
	}

	
	/// <summary>
	/// Copies the mesh from fromMeshedTransform onto onEmpty, adding a renderer, a MeshCollider,
	/// layer 10 and a UnitColliderPart linked back here, but only if the source has a MeshFilter;
	/// otherwise onEmpty stays bare.
	/// </summary>
	private UnitColliderPart PreparePiece(GameObject onEmpty, Transform fromMeshedTransform, bool recursive = false)
	{
		UnitColliderPart result = null;
		MeshFilter component = fromMeshedTransform.GetComponent<MeshFilter>();
		if (component != null)
		{
			MeshFilter meshFilter = onEmpty.AddComponent<MeshFilter>();
			meshFilter.mesh = component.mesh;
			MeshRenderer meshRenderer = onEmpty.AddComponent<MeshRenderer>();
			meshRenderer.materials = defaultMatArray;
			MeshCollider meshCollider = onEmpty.AddComponent<MeshCollider>();
			onEmpty.layer = 10;
			result = onEmpty.AddComponent<UnitColliderPart>();
			result.owner = this;
			result.referencedTransform = fromMeshedTransform;
			this.parts.Add(result);
		}
		if (recursive)
		{
			// Each child gets a new object named with a slash path such as "Turret
			// Collider/Barrel"; the method returns this level's own piece, or else the first
			// non-null piece from the children in order, or null if no mesh is found.
			foreach (object obj in fromMeshedTransform)
			{
				Transform transform = (Transform)obj;
				GameObject onEmpty2 = new GameObject(onEmpty.name + "/" + transform.gameObject.name);
				UnitColliderPart unitColliderPart = PreparePiece(onEmpty2, transform, true);
				if (result == null)
				{
					result = unitColliderPart;
				}
			}
		}
		return result;
	}

	private void LateUpdate()
	{
		using (List<UnitColliderPart>.Enumerator enumerator = this.parts.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				UnitColliderPart unitColliderPart = enumerator.Current;
				// Runs in LateUpdate so the pieces follow poses set during Update.
				unitColliderPart.transform.position = unitColliderPart.referencedTransform.position;
				unitColliderPart.transform.rotation = unitColliderPart.referencedTransform.rotation;
				// Painting happens only for mechs whose onHTAL is set, and only for the torso, leg
				// and arm part values listed below.
				if (mechOwner != null)
				{
					if (mechOwner.onHTAL)
					{
						switch (unitColliderPart.part)
						{
						case Critical.MechPart.TorsoC:
							PaintDamageBoxes(unitColliderPart.mechOwner.variant, Critical.MechPart.TorsoL, Critical.ArmorPointLocation.TorsoL, unitColliderPart.leftMaterial);
							PaintDamageBoxes(unitColliderPart.mechOwner.variant, Critical.MechPart.TorsoC, Critical.ArmorPointLocation.TorsoC, unitColliderPart.centerMaterial);
							PaintDamageBoxes(unitColliderPart.mechOwner.variant, Critical.MechPart.TorsoR, Critical.ArmorPointLocation.TorsoR, unitColliderPart.rightMaterial);
							break;
						case Critical.MechPart.LegL:
							PaintDamageBoxes(unitColliderPart.mechOwner.variant, Critical.MechPart.LegL, Critical.ArmorPointLocation.LegL, unitColliderPart.mainMaterial);
							break;
						case Critical.MechPart.LegR:
							PaintDamageBoxes(unitColliderPart.mechOwner.variant, Critical.MechPart.LegR, Critical.ArmorPointLocation.LegR, unitColliderPart.mainMaterial);
							break;
						case Critical.MechPart.ArmL:
							PaintDamageBoxes(unitColliderPart.mechOwner.variant, Critical.MechPart.ArmL, Critical.ArmorPointLocation.ArmL, unitColliderPart.mainMaterial);
							break;
						case Critical.MechPart.ArmR:
							PaintDamageBoxes(unitColliderPart.mechOwner.variant, Critical.MechPart.ArmR, Critical.ArmorPointLocation.ArmR, unitColliderPart.mainMaterial);
							break;
						}
					}
				}
			}
		}
	}

	private void PaintDamageBoxes(Variant subject, Critical.MechPart part, Critical.ArmorPointLocation thisPart, Material leftMaterial)
	{
		float num = (float)subject.GetInternals_Damage(part) * 1f / ((float)subject.GetInternals_Total(part) * 1f);
		float num2 = (float)subject.GetArmor_Total(thisPart) * 1f / ((float)subject.MaxAllowedArmorPoints(thisPart) * 1f) * num;
		// Damage over the maximum allowed armor for the location sets the tint: 15 of 30 gives t =
		// 0.5, a half-transparent red; Color.Lerp clamps t to the range 0 to 1.
		float t = (float)subject.GetDamage_Total(thisPart) * 1f / ((float)subject.MaxAllowedArmorPoints(thisPart) * 1f);
		leftMaterial.color = Color.Lerp(Color.clear, Color.red, t);
	}

	public Transform mechActualTorso
	{
		get
		{
			if (this.mechOwner != null)
			{
				// Returns torsoPolygons, not torsoCollider, as the mesh source for the torso
				// piece; null when no mech owns this manager.
				return this.mechOwner.torsoPolygons;
			}
			return null;
		}
	}

	internal void HideAll()
	{
		// Toggles the pieces' objects; the list itself is unchanged.
		foreach (UnitColliderPart unitColliderPart in this.parts)
		{
			unitColliderPart.gameObject.SetActive(false);
		}
	}

	internal void ShowAll()
	{
		foreach (UnitColliderPart unitColliderPart in this.parts)
		{
			unitColliderPart.gameObject.SetActive(true);
		}
	}

	private static Material[] _defaultMatArray;
	public UnitEntity owner;
}
