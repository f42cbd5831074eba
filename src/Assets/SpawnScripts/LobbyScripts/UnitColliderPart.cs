using System.Collections.Generic;
using UnityEngine;
using static Critical;

/// <summary>
/// Collider piece of a unit that turns hits on its mesh into armor damage on the owning mech, or
/// health loss on a turret, and batches networked hits per weapon for periodic sending.
/// </summary>
public class UnitColliderPart : MonoBehaviour
{
    [Header("Reference")]
    public Transform referencedTransform = null;

    /// <summary>
    /// Manager this piece belongs to; each owner property below reads through it and returns null
    /// while it is unset.
    /// </summary>
    public UnitColliderManager owner = null;
    public UnitEntity unit
    {
        get
        {
            if(owner != null)
                return owner.owner;
            else
                return null;
        }
    }

    public Mech mechOwner
    {
        get
        {
            if(owner != null)
                return owner.mechOwner;
            else
                return null;
        }
    }

    public Turret turretOwner
    {
        get
        {
            if(owner != null)
                return owner.turretOwner;
            else
                return null;
        }
    }

    public Vehicle vehicleOwner
    {
        get
        {
            if(owner != null)
                return owner.vehicleOwner;
            else
                return null;
        }
    }

    /// <summary>
    /// Body section this collider stands for; Damage receives the hit section as onPart instead of
    /// reading this field.
    /// </summary>
    public MechPart part = MechPart.None;

    /// <summary>
    /// One shared source material, created when the class is first used; BoxSetup gives each part
    /// its own copy.
    /// </summary>
    public static Material damageMaterial = new Material(Shader.Find("UnMech3/UI/DamagePart"));

    /// <summary>
    /// Sub-regions in this transform's local space, used only to split center-torso hits into left,
    /// right or center armor locations.
    /// </summary>
    public Bounds left = new Bounds();
    public Bounds center = new Bounds();
    public Bounds right = new Bounds();

    /// <summary>
    /// localizedPoint is in this transform's local space; it is tested against the bounds and later
    /// converted to world space.
    /// </summary>
    public void Damage(Weapon fromWeapon, float damage, float heat, Vector3 knockVector, MechPart onPart, Vector3 localizedPoint, bool broadcast = true, bool overflowToInternals = true)
    {
        if(mechOwner)
        {
            ArmorPointLocation apl = ArmorPointLocation.None;

            // The global multiplier applies before the armor reduction, so with 20 damage, a
            // multiplier of 1 and a laser against armor type 1, the armor takes 10.
            damage *= Main.damageMultiplier;

            Critical armor = mechOwner.variant.armorType;
            // The halving applies only when the attacking weapon has a crit entry; hits without a
            // weapon always take full damage.
            if(armor != null)
            {
                if(fromWeapon != null)
                {
                    if(fromWeapon.crit != null)
                    {
                        CriticalBlueprint.SpecificType weaponType;
                        switch(armor.blueprint.customInt2)
                        {
                            case 1:
                                weaponType = fromWeapon.crit.blueprint.specificType;
                                if(weaponType == CriticalBlueprint.SpecificType.Laser)
                                    damage *= 0.5f;
                                break;
                            case 2:
                                weaponType = fromWeapon.crit.blueprint.specificType;
                                if(weaponType == CriticalBlueprint.SpecificType.SRM || weaponType == CriticalBlueprint.SpecificType.LRM || weaponType == CriticalBlueprint.SpecificType.MissileAmmo)
                                    damage *= 0.5f;
                                break;
                            case 3:
                                damage *= 0.5f;
                                break;
                        }
                    }
                }
            }

            // Heat is added even when no armor location is resolved below.
            mechOwner.heat += heat * Main.heatMultiplier;

            switch(onPart)
            {

                // Left and right regions are checked before center, so a point inside overlapping
                // boxes goes to the side; a point outside all three leaves apl at None and nothing
                // further happens.
                case MechPart.TorsoC:
                    bool done = false;
                    if(left.Contains(localizedPoint))
                    {
                        // A point counts as rear when its local z is at or beyond the region's
                        // center z, i.e. in the +z half.
                        if(RearContains(left, localizedPoint))
                            apl = ArmorPointLocation.TorsoL_B;
                        else
                            apl = ArmorPointLocation.TorsoL;
                        mechOwner.variant.AddArmor_Damage(apl, damage, overflowToInternals);
                        done = true;
                    }
                    else if(right.Contains(localizedPoint))
                    {
                        if (RearContains(right, localizedPoint))
                            apl = ArmorPointLocation.TorsoR_B;
                        else
                            apl = ArmorPointLocation.TorsoR;
                        mechOwner.variant.AddArmor_Damage(apl, damage, overflowToInternals);
                        done = true;
                    }
                    if(!done)
                    {
                        if(center.Contains(localizedPoint))
                        {
                            if (RearContains(center, localizedPoint))
                                apl = ArmorPointLocation.TorsoC_B;
                            else
                                apl = ArmorPointLocation.TorsoC;
                            mechOwner.variant.AddArmor_Damage(apl, damage, overflowToInternals);
                        }
                    }
                    break;
                case MechPart.TorsoL:
                    apl = ArmorPointLocation.TorsoL;
                    mechOwner.variant.AddArmor_Damage(apl, damage, overflowToInternals);
                    break;
                case MechPart.TorsoR:
                    apl = ArmorPointLocation.TorsoR;
                    mechOwner.variant.AddArmor_Damage(apl, damage, overflowToInternals);
                    break;
                case MechPart.LegL:
                    apl = ArmorPointLocation.LegL;
                    mechOwner.variant.AddArmor_Damage(apl, damage, overflowToInternals);
                    break;
                case MechPart.LegR:
                    apl = ArmorPointLocation.LegR;
                    mechOwner.variant.AddArmor_Damage(apl, damage, overflowToInternals);
                    break;
                case MechPart.ArmL:
                    apl = ArmorPointLocation.ArmL;
                    mechOwner.variant.AddArmor_Damage(apl, damage, overflowToInternals);
                    break;
                case MechPart.ArmR:
                    apl = ArmorPointLocation.ArmR;
                    mechOwner.variant.AddArmor_Damage(apl, damage, overflowToInternals);
                    break;
                case MechPart.Head:
                    apl = ArmorPointLocation.Head;
                    mechOwner.variant.AddArmor_Damage(apl, damage, overflowToInternals);
                    break;
            }

            // Knockback and network sending happen only once an armor location was hit.
            if(apl != ArmorPointLocation.None)
            {
                Vector3 bp = transform.TransformPoint(localizedPoint);
                // In a networked game the force is applied locally only to remote-AI or
                // online-player mechs; offline every hit pushes the mech.
                if(Main.reader.networked)
                {
                    if(mechOwner.remoteAIorOnlinePlayer)
                    {
                        mechOwner.ImpactForceApply(bp, knockVector);
                    }
                }
                else
                {
                    mechOwner.ImpactForceApply(bp, knockVector);
                }
                if(broadcast)
                {
                    // Hits with no weapon are sent at once; weapon hits are buffered and sent in
                    // batches by FixedUpdate.
                    if(unit.remoteAIorOnlinePlayer && fromWeapon == null)
                    {
                        mechOwner.Network_DamageSend(damage, knockVector, apl, bp, -2);
                        if(heat != 0)
                            mechOwner.Network_InflictedHeatSend(heat, -2);
                    }
                    else if(unit.remoteAIorOnlinePlayer)
                    {
                        Dictionary<ArmorPointLocation, WeaponHitInfo> partHits = null;
                        // Hits are grouped first by weapon, then by armor location, so rapid hits
                        // from one weapon on one location merge into a single record.
                        accumulatedHits.TryGetValue(fromWeapon, out partHits);
                        if(partHits == null)
                        {
                            partHits = new Dictionary<ArmorPointLocation, WeaponHitInfo>();
                            partHits.Add(apl, new WeaponHitInfo() { part = apl, damage = damage, heatInflicted = heat, knockBack = knockVector, localizedPoint = bp, weapon = fromWeapon });
                            accumulatedHits.Add(fromWeapon, partHits);
                        }
                        else
                        {
                            WeaponHitInfo hInfo = null;
                            partHits.TryGetValue(apl, out hInfo);
                            if(hInfo == null)
                            {
                                hInfo = new WeaponHitInfo()
                                {
                                    part = apl,
                                    damage = damage,
                                    heatInflicted = heat,
                                    knockBack = knockVector,
                                    localizedPoint = bp,
                                    weapon = fromWeapon,
                                };
                                partHits.Add(apl, hInfo);
                            }
                            else
                            {
                                // Values are summed, and the world-space points too; FixedUpdate
                                // divides the point sum by stack, so hits at y=1 and y=3 are sent
                                // as one hit at y=2 with their summed damage.
                                hInfo.stack++;
                                hInfo.damage += damage;
                                hInfo.heatInflicted += heat;
                                hInfo.knockBack += knockVector;
                                hInfo.localizedPoint += bp;
                            }
                        }
                    }
                }
            }
        }
        // A turret loses health via MoveTowards, which never passes zero: 30 health and 50 damage
        // leave 0. This damage is not scaled unless a mech owner also exists.
        if(turretOwner != null)
        {
            if(turretOwner.health > 0)
            {
                turretOwner.health = Mathf.MoveTowards(turretOwner.health, 0, damage);
            }
        }
    }

    /// <summary>
    /// Needs referencedTransform to carry a MeshRenderer; the box is parented without keeping world
    /// pose, then sized and placed to that mesh's local bounds.
    /// </summary>
    internal void BoxSetup()
    {
        Bounds b = referencedTransform.GetComponent<MeshRenderer>().localBounds;
        mainBox = Instantiate(MainUI.mainUI.prefabs[21]);
        mainBox.layer = 10;
        mainBox.transform.SetParent(transform, false);
        mainBox.transform.localPosition = b.center;
        mainBox.transform.localScale = b.size;
        // A per-part copy lets each part change its own color without touching the shared static
        // material.
        mainMaterial = Instantiate(damageMaterial);
        mainBox.GetComponent<MeshRenderer>().material = mainMaterial;
        // Starts fully transparent, so the box is invisible until its color is changed.
        mainMaterial.color = Color.clear;
    }

    private static bool RearContains(Bounds entire, Vector3 localizedPoint)
    {
        Bounds b = RearBounds(entire);
        return b.Contains(localizedPoint);
    }

    /// <summary>
    /// Moves the box along +z by half its depth, so it covers only the +z half of the original box
    /// plus space beyond it; callers only test points already inside the original.
    /// </summary>
    private static Bounds RearBounds(Bounds entire)
    {
        Bounds b = entire;
        b.center += new Vector3(0, 0, b.extents.z);
        b.size = new Vector3(b.size.x, b.size.y, b.size.z);
        return b;
    }

    /// <summary>
    /// Visual boxes and their per-part materials; only mainBox and mainMaterial are set up in
    /// BoxSetup.
    /// </summary>
    public GameObject leftBox = null;
    public GameObject centerBox = null;
    public GameObject rightBox = null;
    public GameObject mainBox = null;

    public Material leftMaterial = null;
    public Material centerMaterial = null;
    public Material rightMaterial = null;
    public Material mainMaterial = null;

    /// <summary>
    /// One merged record of hits from one weapon on one armor location; localizedPoint holds a sum
    /// of world points until divided by stack.
    /// </summary>
    public class WeaponHitInfo
    {
        public Weapon weapon;
        public ArmorPointLocation part;
        public float damage;
        public float heatInflicted;
        public Vector3 knockBack;
        public Vector3 localizedPoint;
        /// <summary>
        /// Counts merged hits and starts at 1 for the first hit, so the averaging divisor is never
        /// zero.
        /// </summary>
        public int stack = 1;
    }

    /// <summary>
    /// Created lazily on first access, so a part that is never hit by a buffered weapon allocates
    /// nothing.
    /// </summary>
    Dictionary<Weapon, Dictionary<ArmorPointLocation, WeaponHitInfo>> _accumulatedHits = null;
    public Dictionary<Weapon, Dictionary<ArmorPointLocation, WeaponHitInfo>> accumulatedHits
    {
        get
        {
            if(_accumulatedHits == null)
                _accumulatedHits = new Dictionary<Weapon, Dictionary<ArmorPointLocation, WeaponHitInfo>>();
            return _accumulatedHits;
        }
    }

    /// <summary>
    /// Counts fixed steps between flushes: it climbs 0 to 8 and flushes on the step it reads 8, so
    /// one send happens every 9 fixed steps.
    /// </summary>
    int netTimer = 0;
    void FixedUpdate()
    {
        if(Main.reader != null)
        {
            if(Main.reader.networked)
            {
                if(netTimer > 7)
                {
                    if(mechOwner != null)
                    {
                        // Sends damage, knockback and heat as totals for the batch, and the hit
                        // point averaged over the merged hits.
                        foreach(var weaponHits in accumulatedHits.Values)
                        {
                            foreach(var hitInfo in weaponHits.Values)
                            {
                                mechOwner.Network_DamageSend(hitInfo.damage, hitInfo.knockBack, hitInfo.part, hitInfo.localizedPoint / hitInfo.stack, -2);
                                if(hitInfo.heatInflicted != 0)
                                    mechOwner.Network_InflictedHeatSend(hitInfo.heatInflicted, -2);
                            }
                        }
                        // Clearing happens only when a mech owner exists; without one, buffered
                        // hits stay while the timer still resets.
                        accumulatedHits.Clear();
                    }
                    netTimer = 0;
                }
                else
                {
                    netTimer++;
                }
            }
        }
    }
}
