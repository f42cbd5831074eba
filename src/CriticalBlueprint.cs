/*
 * Describes one mech component type as a blueprint, and derives most of its behaviour from the
 * single specificType value. Switches on that value give its filter bit, broad critical category,
 * mech-lab display group, weapon and equipment families and placement kind. The many customFloat,
 * customInt and complexInt slots are generic storage whose meaning depends on that type, and the
 * named properties read and write them. Cross-references between weapons and ammo are kept as
 * semicolon-separated ids in complexInt1, resolved through Main.vault on first access and cached.
 * Two small serializable pair classes hold a total with a damage amount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MUI = MainUI.MechLab;

/// <summary>
/// Blueprint data for one component; placement checks and crit counts read the per-part fields
/// together with an optional Variant for mech-wide limits.
/// </summary>
public class CriticalBlueprint
{
    #region CriticalType
    /// <summary>
    /// The detailed kind that every derived property switches on; a value not named in a given
    /// switch falls to that switch's default.
    /// </summary>
    public enum SpecificType
    {
        //Weapons
        None, Laser, ParticleCannon, PlasmaCannon, GaussCannon, BulletCannon, MissileLauncher,   //Weapons
        Engine, Gyro, Cockpit, LifeSupport, Sensor, Actuator, JumpJet, HeatSink, TargetingComputer, BAP, ECM, C3Master, C3Slave, ArtemisFCS, MASC, CASE, AMS,                //Equipment
        BallisticAmmo, MissileAmmo, PlasmaAmmo, AMSAmmo,
        ModularInternal, ModularArmor,
        NARC, TAG, Special,
        TorsoMountWeapon, SplitWeapon, Ammo, BAPodSpace, BombBayDoors, BombBay, AmmoBallistic, AmmoMissile, AmmoPlasma, LRM, SRM, Arm_AC, Torso_AC,
        StreakLauncher, FlamingWeapon, MGArray, MGEquipment, DirectFireEnergyWeapon, FlamerWeapon, PPCapacitor, ImprovedJumpJet
    }
    /// <summary>
    /// The only stored classification; filter, criticalType, mechlabItemType, weaponType,
    /// equipmentType and ammoType are all computed from it on every read.
    /// </summary>
    public SpecificType specificType;

    /// <summary>
    /// Broad category from criticalType; it also gates which getters and setters use the custom
    /// slots.
    /// </summary>
    public enum CriticalType
    {
        Equipment, Weapon, Ammo
    }

    #region Filters
    /// <summary>
    /// Each member is a distinct bit so callers can combine or mask them; for example Equipment is
    /// 0b10_0000_0000, which is 512.
    /// </summary>
    [Flags]
    public enum Filter
    {
        None = 0b0_0000_0000, Energy    = 0b0_0000_0001, Ballistic  = 0b0_0000_0010, Missile    = 0b0_0000_0100, Engine = 0b0_0000_1000,
        Plasma = 0b0_0001_0000, BallisticAmmo = 0b0_0010_0000, MissileAmmo = 0b0_0100_0000, Gyro = 0b0_1000_0000, Structural = 0b1_0000_0000, 
        Equipment = 0b10_0000_0000, Armor = 0b100_0000_0000, PlasmaAmmo = 0b1000_0000_0000,
    }
    /// <summary>
    /// Maps specificType to exactly one flag, or to Filter.None when the type is not listed (for
    /// example LRM or BombBay), so a match test with a mask never picks those up.
    /// </summary>
    public Filter filter
    {
        get
        {
            Filter f = Filter.None;

            switch (specificType)
            {
                case SpecificType.Laser:
                case SpecificType.ParticleCannon:
                    f |= Filter.Energy;
                    break;
                case SpecificType.PlasmaCannon:
                    f |= Filter.Plasma;
                    break;
                case SpecificType.PlasmaAmmo:
                    f |= Filter.PlasmaAmmo;
                    break;
                case SpecificType.MissileLauncher:
                // NARC counts as a Missile item for filtering, although criticalType puts it under
                // Equipment.
                case SpecificType.NARC:
                    f |= Filter.Missile;
                    break;
                case SpecificType.MissileAmmo:
                    f |= Filter.MissileAmmo;
                    break;
                case SpecificType.BallisticAmmo:
                // AMS ammo is filtered together with ballistic ammo.
                case SpecificType.AMSAmmo:
                    f |= Filter.BallisticAmmo;
                    break;
                case SpecificType.GaussCannon:
                case SpecificType.BulletCannon:
                    f |= Filter.Ballistic;
                    break;
                case SpecificType.ModularInternal:
                // Actuators share the Structural bit with modular internal structure.
                case SpecificType.Actuator:
                    f |= Filter.Structural;
                    break;
                case SpecificType.ModularArmor:
                    f |= Filter.Armor;
                    break;
                case SpecificType.Engine:
                    f |= Filter.Engine;
                    break;
                case SpecificType.Gyro:
                    f |= Filter.Gyro;
                    break;
                case SpecificType.Cockpit:
                case SpecificType.LifeSupport:
                case SpecificType.Sensor:
                case SpecificType.JumpJet:
                case SpecificType.HeatSink:
                case SpecificType.TargetingComputer:
                case SpecificType.BAP:
                case SpecificType.ECM:
                case SpecificType.C3Master:
                case SpecificType.C3Slave:
                case SpecificType.ArtemisFCS:
                case SpecificType.MASC:
                case SpecificType.CASE:
                case SpecificType.AMS:
                case SpecificType.TAG:
                case SpecificType.Special:
                    f |= Filter.Equipment;
                    break;
            }

            return f;
        }
    }
    #endregion
    /// <summary>
    /// Every type not named as Equipment or Ammo, including None and all later enum members, falls
    /// to the default and counts as a Weapon.
    /// </summary>
    public CriticalType criticalType
    {
        get
        {
            switch (specificType)
            {
                case SpecificType.Engine:
                case SpecificType.Gyro:
                case SpecificType.Cockpit:
                case SpecificType.LifeSupport:
                case SpecificType.Sensor:
                case SpecificType.Actuator:
                case SpecificType.JumpJet:
                case SpecificType.HeatSink:
                case SpecificType.TargetingComputer:
                case SpecificType.BAP:
                case SpecificType.ECM:
                case SpecificType.C3Master:
                case SpecificType.C3Slave:
                case SpecificType.ArtemisFCS:
                case SpecificType.MASC:
                case SpecificType.CASE:
                case SpecificType.AMS:
                case SpecificType.ModularInternal:
                case SpecificType.ModularArmor:
                case SpecificType.NARC:
                case SpecificType.TAG:
                case SpecificType.Special:
                    return CriticalType.Equipment;
                case SpecificType.BallisticAmmo:
                case SpecificType.MissileAmmo:
                case SpecificType.PlasmaAmmo:
                case SpecificType.AMSAmmo:
                    return CriticalType.Ammo;
                default:
                    return CriticalType.Weapon;
            }
        }
    }
    /// <summary>
    /// None is handled first so it shows as Generic and not as the Weapon that criticalType would
    /// report for it.
    /// </summary>
    public MUI.ItemDisplayType mechlabItemType
    {
        get
        {
            if (specificType != SpecificType.None)
            {
                switch (criticalType)
                {
                    case CriticalType.Ammo:
                        return MUI.ItemDisplayType.Ammo;
                    case CriticalType.Equipment:

                        // Modular armor is Equipment by category but gets its own Armor display
                        // group; this also makes equipmentType return None for it.
                        switch (specificType)
                        {
                            case SpecificType.ModularArmor:
                                return MUI.ItemDisplayType.Armor;
                            default:
                                return MUI.ItemDisplayType.Equipment;
                        }
                    case CriticalType.Weapon:
                        return MUI.ItemDisplayType.Weapon;
                    default:
                        return MUI.ItemDisplayType.Generic;
                }
            }
            else
            {
                return MUI.ItemDisplayType.Generic;
            }
        }
    }
    public enum WeaponType
    {
        None, Energy, Plasma, Ballistic, Missile, Artillery
    }
    /// <summary>
    /// Only types in the Weapon category are mapped, so NARC, being Equipment, gives
    /// WeaponType.None, and so does any Weapon-category type not named in the inner switch.
    /// </summary>
    public WeaponType weaponType
    {
        get
        {
            if (criticalType == CriticalType.Weapon)
            {
                switch (specificType)
                {
                    case SpecificType.Laser:
                    case SpecificType.ParticleCannon:
                        return WeaponType.Energy;
                    case SpecificType.GaussCannon:
                    case SpecificType.BulletCannon:
                        return WeaponType.Ballistic;
                    case SpecificType.PlasmaCannon:
                        return WeaponType.Plasma;
                    case SpecificType.MissileLauncher:
                        return WeaponType.Missile;
                    default:
                        return WeaponType.None;
                }
            }
            else
            {
                return WeaponType.None;
            }
        }
    }

    #endregion
    #region Equipment
    public enum EquipmentType
    {
        None, Electronic, Engine, Gyro, All
    }
    /// <summary>
    /// Goes through mechlabItemType, so only items shown as Equipment get a family; Engine and Gyro
    /// get their own, and every other equipment item counts as Electronic.
    /// </summary>
    public EquipmentType equipmentType
    {
        get
        {
            switch (mechlabItemType)
            {
                case MainUI.MechLab.ItemDisplayType.Equipment:
                    switch (specificType)
                    {
                        case SpecificType.Engine:
                            return EquipmentType.Engine;
                        case SpecificType.Gyro:
                            return EquipmentType.Gyro;
                        default:
                            return EquipmentType.Electronic;
                    }
            }

            return EquipmentType.None;
        }
    }
    #endregion
    public string name;
    /// <summary>
    /// Backing field for weight; the property only passes the value through.
    /// </summary>
    private float _weight;
    public float weight
    {
        get
        {
            return _weight;
        }
        set
        {
            _weight = value;
        }
    }
    /// <summary>
    /// Crit count used when placement is not Fixed; placementType also reads it to choose the
    /// placement kind.
    /// </summary>
    private int _critsAny;
    public int critsAny
    {
        get
        {
            return _critsAny;
        }
        set
        {
            _critsAny = value;
        }
    }
    /// <summary>
    /// Per-body-part crit counts; a positive value here means the item occupies that location when
    /// placement is Fixed.
    /// </summary>
    public int critsHd;
    public int critsCT;
    public int critsLT;
    public int critsRT;
    public int critsLA;
    public int critsRA;
    public int critsLL;
    public int critsRL;
    /// <summary>
    /// For Fixed items this is the sum of all eight per-part counts, for example critsCT 6 plus
    /// critsLT 3 plus critsRT 3 gives 12; SemiFixed and Free items report critsAny only.
    /// </summary>
    public int critsTotal
    {
        get
        {
            switch (placementType)
            {
                case PlacementType.Fixed:
                    return critsHd + critsCT + critsLT + critsRT + critsLL + critsRL + critsRA + critsLA;
                default:
                    return critsAny;
            }
        }
    }
    //Attributes
    public enum Tech { Sphere, Clan, Both }
    /// <summary>
    /// Tech base; CriticalsNeeded uses it to choose the divisor and the MASC table.
    /// </summary>
    public Tech tech;

    /// <summary>
    /// Generic numeric slots whose meaning depends on specificType; for example customFloat1 is
    /// damage for weapons but the ton multiplier for modular armor, and customFloat2 is heat for
    /// weapons and cooling for heat sinks.
    /// </summary>
    public float customFloat1;
    public float customFloat2;
    public float customFloat3;
    public float customFloat4;
    public float customFloat5;
    public float customFloat6;
    public float customFloat7;
    public float customFloat8;
    public float customFloat9;
    public float customFloat10;
    public float customFloat11;
    public float customFloat12;
    public float recoil;
    public float impactForce;
    public float splashRad;

    /// <summary>
    /// Starts from true and lets successive rules clear it: category and type rules first, then
    /// mech-wide limits when a Variant is given, then the placement check. A cleared result is
    /// never set back to true.
    /// </summary>
    public bool AllowedInPart(Critical.MechPart p, Variant m = null)
    {
        bool b = true;

        // Weapons may not go in either leg.
        switch (criticalType)
        {
            case CriticalType.Weapon:
                switch (p)
                {
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        b = false;
                        break;
                }
                break;
        }

        // Jump jets are refused in the head and both arms; legs and torsos stay allowed.
        switch (specificType)
        {
            case SpecificType.JumpJet:
                switch (p)
                {
                    case Critical.MechPart.Head:
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        b = false;
                        break;
                }
                break;
        }

        if (m != null)
        {
            switch (specificType)
            {
                // Life support must match the fitted cockpit: its customInt1 has to equal that
                // cockpit blueprint's id.
                case SpecificType.LifeSupport:
                    if (m.cockpit != null)
                    {
                        if (m.cockpit.blueprint.id != customInt1)
                        {
                            b = false;
                        }
                    }
                    break;
                // The reverse pairing: a cockpit is only allowed if the fitted life support's
                // customInt1 points at this blueprint's id.
                case SpecificType.Cockpit:
                    if (m.lifeSupport != null)
                    {
                        if (m.lifeSupport.blueprint.customInt1 != id)
                        {
                            b = false;
                        }
                    }
                    break;
                case SpecificType.Actuator:
                    // Any non-null actuator list for this blueprint refuses the placement, even an
                    // empty one.
                    var x = m.GetActuatorListFromBP(this);
                    if (x != null)
                    {
                        b = false;
                    }
                    break;
                // MASC, active probe and gyro are one-per-mech: allowed only while the Variant has
                // none fitted. These assignments replace b outright, so they also override an
                // earlier refusal from the weapon or jump jet rules.
                case SpecificType.MASC:
                    b = m.masc == null;
                    break;
                case SpecificType.BAP:
                    b = m.activeProbe == null;
                    break;
                case SpecificType.Gyro:
                    b = m.gyro == null;
                    break;

                case SpecificType.Sensor:
                case SpecificType.JumpJet:
                case SpecificType.HeatSink:
                case SpecificType.TargetingComputer:
                default:
                    break;
            }
        }

        if (b)
        {
            switch (placementType)
            {
                case PlacementType.Fixed:
                    // Fixed items fit only where their per-part count is positive; the null mech
                    // means the per-part fields are read and no mech-wide count is made.
                    b = CriticalsNeeded(p, null) > 0;

                    if (b && m != null)
                    {
                        switch (specificType)
                        {
                            // Cockpit, life support and sensors may appear only once per mech, so
                            // any existing critical of the same specificType refuses the
                            // placement.
                            case SpecificType.Cockpit:
                            case SpecificType.LifeSupport:
                            case SpecificType.Sensor:
                                foreach (Critical c in m.criticals)
                                {
                                    if (c.blueprint.specificType == specificType)
                                    {
                                        b = false;
                                        break;
                                    }
                                }
                                break;

                            // A fixed actuator may appear once per body part: the same blueprint
                            // already in this part refuses it, while another part is still
                            // allowed.
                            case SpecificType.Actuator:
                                foreach (Critical c in m.criticals)
                                {
                                    if (c.blueprint == this && c.mechPart == p)
                                    {
                                        b = false;
                                        break;
                                    }
                                }
                                break;
                        }
                    }
                    break;
                default:
                    // Free and SemiFixed items pass once the earlier rules allowed them; no
                    // per-part capacity is checked here.
                    b = true;
                    break;
            }
        }
        
        return b;
    }

    /// <summary>
    /// Targeting computers and MASC get their count from the mech and always return from the first
    /// switch; every other type reads its counts by placement kind. A null mech gives 1 for a
    /// targeting computer and 0 for MASC.
    /// </summary>
    public int CriticalsNeeded(Critical.MechPart p, Variant mech)
    {
        switch (specificType)
        {
            case SpecificType.TargetingComputer:
                if (mech != null)
                {
                    // Sums the weight of qualifying weapons already on the mech: every laser, and
                    // PPCs, plasma, gauss and bullet cannons whose customFloat4 is above 120.
                    // Missile launchers add nothing.
                    float cumTons = 0f;

                    foreach (Critical c in mech.criticals)
                    {
                        switch (c.blueprint.specificType)
                        {
                            case CriticalBlueprint.SpecificType.Laser:
                                // Uses the Critical's own weight, not the blueprint's.
                                cumTons += c.weight;
                                break;
                            case CriticalBlueprint.SpecificType.MissileLauncher:
                                break;
                            case CriticalBlueprint.SpecificType.ParticleCannon:
                            case CriticalBlueprint.SpecificType.PlasmaCannon:
                            case CriticalBlueprint.SpecificType.GaussCannon:
                                if (c.blueprint.customFloat4 > 120f)
                                {
                                    cumTons += c.weight;
                                }
                                break;
                            case CriticalBlueprint.SpecificType.BulletCannon:
                                if (c.blueprint.customFloat4 > 120f)
                                {
                                    cumTons += c.weight;
                                }
                                break;
                        }
                    }

                    // Converts the summed tons into crits: divide by 5 for Clan and by 4
                    // otherwise, then round up. For example 9 tons gives 2.25, so 3 crits on
                    // Sphere tech, and 1.8, so 2 crits on Clan.
                    if (cumTons > 0f)
                    {
                        switch (tech)
                        {
                            case CriticalBlueprint.Tech.Clan:
                                cumTons /= 5f;
                                break;
                            default:
                                cumTons /= 4f;
                                break;
                        }

                        cumTons = Mathf.Ceil(cumTons);

                        return Mathf.RoundToInt(cumTons);
                    }
                    else
                    {
                        // No qualifying weapons still needs one crit.
                        return 1;
                    }
                }
                else
                {
                    return 1;
                }
            case SpecificType.MASC:
                if (mech != null)
                {
                    // Tonnage is rounded to a whole number and matched against exact multiples of
                    // 5, so a value such as 42 matches no case and falls to the default.
                    int tons = Mathf.RoundToInt(mech.tonnage);

                    switch (tech)
                    {
                        case CriticalBlueprint.Tech.Sphere:
                            // Sphere MASC: 1 crit for 10 to 20 tons, 2 for 25 to 40, 3 for 45 to
                            // 60, 4 for 65 to 80, and 5 for anything else, for example 100 tons.
                            switch (tons)
                            {
                                case 10:
                                case 15:
                                case 20:
                                    return 1;
                                case 25:
                                case 30:
                                case 35:
                                case 40:
                                    return 2;
                                case 45:
                                case 50:
                                case 55:
                                case 60:
                                    return 3;
                                case 65:
                                case 70:
                                case 75:
                                case 80:
                                    return 4;
                                default:
                                    return 5;
                            }
                        case CriticalBlueprint.Tech.Clan:
                            // Clan MASC: 1 crit for 10 to 25 tons, 2 for 30 to 50, 3 for 55 to 75,
                            // and 4 for anything else.
                            switch (tons)
                            {
                                case 10:
                                case 15:
                                case 20:
                                case 25:
                                    return 1;
                                case 30:
                                case 35:
                                case 40:
                                case 45:
                                case 50:
                                    return 2;
                                case 55:
                                case 60:
                                case 65:
                                case 70:
                                case 75:
                                    return 3;
                                default:
                                    return 4;
                            }
                        default:
                            // The Both tech base has no MASC table and returns 1000.
                            return 1000;
                    }
                }
                else
                {
                    return 0;
                }
        }

        // Fixed items use the count for the requested part, and a part outside the eight named
        // ones falls back to critsAny; every other placement uses critsAny.
        switch (placementType)
        {
            case PlacementType.Fixed:
                switch (p)
                {
                    case Critical.MechPart.Head:
                        return critsHd;
                    case Critical.MechPart.TorsoC:
                        return critsCT;
                    case Critical.MechPart.TorsoL:
                        return critsLT;
                    case Critical.MechPart.TorsoR:
                        return critsRT;
                    case Critical.MechPart.ArmL:
                        return critsLA;
                    case Critical.MechPart.ArmR:
                        return critsRA;
                    case Critical.MechPart.LegL:
                        return critsLL;
                    case Critical.MechPart.LegR:
                        return critsRL;
                    default:
                        return critsAny;
                }
            default:
                return critsAny;
        }
    }

    #region Blueprint & Placement Types
    /// <summary>
    /// Only Free, SemiFixed and Fixed are produced by placementType.
    /// </summary>
    public enum PlacementType
    {
        Free, SemiFixed, Fixed, SplitStatic, SplitModularCustomizable
    }
    /// <summary>
    /// Chosen from which counts are set: per-part counts with critsAny at 0 or below give Fixed,
    /// both set give SemiFixed, and anything else gives Free. For example critsAny 2 with critsCT 1
    /// is SemiFixed, and all zeros is Free.
    /// </summary>
    public PlacementType placementType
    {
        get
        {
            PlacementType t = PlacementType.Free;

            int availScaled = critsHd + critsCT + critsLT + critsRT + critsLA + critsRA + critsLL + critsRL;

            if (critsAny <= 0 && availScaled > 0)
            {
                t = PlacementType.Fixed;
            }
            else if (critsAny > 0 && availScaled > 0)
            {
                t = PlacementType.SemiFixed;
            }

            return t;
        }
    }

    #endregion
    #region Weapon Stuff

    /// <summary>
    /// Named views onto the generic slots; velocity and acceleration can also be written back.
    /// </summary>
    public float fireDelta { get { return customFloat12; } }
    public float velocity { get { return customFloat6; } set { customFloat6 = value; } }
    public float acceleration { get { return customFloat7; } set { customFloat7 = value; } }
    public float projectileBasedRecycleType { get { return customFloat5; } }
    /// <summary>
    /// Shares customInt2 with engineHeatsinkCount; which meaning applies depends on specificType.
    /// </summary>
    public int projectilesPerShot { get { return customInt2; } }
    public enum AmmoType { None, Ballistic, Missile, Liquid }
    /// <summary>
    /// Plasma ammo maps to Liquid; AMS ammo is not mapped here and gives None.
    /// </summary>
    public AmmoType ammoType
    {
        get
        {
            switch (specificType)
            {
                case SpecificType.BallisticAmmo:
                    return AmmoType.Ballistic;
                case SpecificType.MissileAmmo:
                    return AmmoType.Missile;
                case SpecificType.PlasmaAmmo:
                    return AmmoType.Liquid;
                default:
                    return AmmoType.None;
            }
        }
    }
    public float ammoDamage { get { return customFloat1; } }
    /// <summary>
    /// Reads customFloat4, the same slot that the targeting computer checks against 120 on weapons.
    /// </summary>
    public float ammoRange { get { return customFloat4; } }

    /// <summary>
    /// Gets a list of all weapons that can use this ammo.
    /// </summary>
    internal List<CriticalBlueprint> ammoUsers
    {
        // Built once and cached in _ammoUsers, so later edits to complexInt1 are not reflected.
        // Other types return null, while an empty or null id string yields an empty list.
        get
        {
            switch (specificType)
            {
                case SpecificType.MissileLauncher:
                case SpecificType.MissileAmmo:
                case SpecificType.BallisticAmmo:
                case SpecificType.PlasmaAmmo:
                case SpecificType.AMSAmmo:
                    if (_ammoUsers == null)
                    {
                        _ammoUsers = new List<CriticalBlueprint>();

                        // complexInt1 holds ids separated by semicolons; text that does not parse,
                        // and the id 0, are skipped without error.
                        switch (complexInt1)
                        {
                            case "":
                            case null:
                                break;
                            default:
                                SortedList<int, CriticalBlueprint> internalList = null;
                                char[] delimiterChars = { ';' };
                                string[] originalIDs = complexInt1.Split(delimiterChars);
                                if (originalIDs.Length > 0)
                                {
                                    foreach (string o in originalIDs)
                                    {
                                        int val = 0;
                                        int.TryParse(o, out val);
                                        if (val != 0)
                                        {
                                            // Needs the vault to be loaded before the first read,
                                            // because a missing blueprint is skipped and the
                                            // cached result keeps that gap.
                                            CriticalBlueprint loaded = Main.vault.GetFromID(val);

                                            if (loaded != null)
                                            {
                                                // Only weapons that fire ammo are kept, whatever
                                                // else the id string names.
                                                switch (loaded.specificType)
                                                {
                                                    case SpecificType.AMS:
                                                    case SpecificType.GaussCannon:
                                                    case SpecificType.BulletCannon:
                                                    case SpecificType.PlasmaCannon:
                                                    case SpecificType.MissileLauncher:
                                                        if (internalList == null)
                                                        {
                                                            internalList = new SortedList<int, CriticalBlueprint>();
                                                        }

                                                        try
                                                        {
                                                            // The SortedList removes duplicate ids, since Add
                                                            // throws on a repeated key and the exception is
                                                            // swallowed. It also orders the users by id, so
                                                            // "12;7;12" gives ids 7 then 12.
                                                            internalList.Add(loaded.id, loaded);
                                                        }
                                                        catch { }
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                }

                                if (internalList != null)
                                {
                                    _ammoUsers = new List<CriticalBlueprint>();
                                    foreach (var c in internalList)
                                    {
                                        _ammoUsers.Add(c.Value);
                                    }
                                }
                                break;
                        }
                    }
                    return _ammoUsers;
                default:
                    return null;
            }
        }
    }
    /// <summary>
    /// Marks whether ammoExplodes has been worked out; it is only set for ballistic and missile
    /// ammo.
    /// </summary>
    bool _intAmmoExpFetch;
    bool _ammoExplodes = true;
    /// <summary>
    /// Ballistic and missile ammo explode unless any of their ammo users is a gauss cannon, and the
    /// answer is computed once. Every other type never sets the flag and returns the initial true.
    /// </summary>
    internal bool ammoExplodes
    {
        get
        {
            if (!_intAmmoExpFetch)
            {
                switch (specificType)
                {
                    case SpecificType.BallisticAmmo:
                    case SpecificType.MissileAmmo:
                        _ammoExplodes = true;
                        foreach (var c in ammoUsers)
                        {
                            switch (c.specificType)
                            {
                                case SpecificType.GaussCannon:
                                    _ammoExplodes = false;
                                    break;
                            }
                            if (!_ammoExplodes)
                            {
                                break;
                            }
                        }
                        _intAmmoExpFetch = true;
                        break;
                }
            }
            return _ammoExplodes;
        }
    }

    /// <summary>
    /// The list for every ammo that this weapon can use (if applicable).
    /// </summary>
    public List<CriticalBlueprint> ammoTypesUsed
    {
        get
        {
            // Only ammo-capable weapons keep a list; for any other type a stale cache is cleared
            // and null is returned.
            if (canSometimesUseAmmo)
            {
                //If the ammoTypesUsed is empty, and it hasn't been attempted yet
                if (_ammoTypesUsed == null && !_unlimitedAmmo)
                {
                    // Parses complexInt1 the same way as ammoUsers, but from the weapon side: the
                    // ids name the ammo bins this weapon can load.
                    switch (complexInt1)
                    {
                        case "":
                        case null:
                            break;
                        default:
                            SortedList<int, CriticalBlueprint> internalList = null;
                            char[] delimiterChars = { ';' };
                            string[] originalIDs = complexInt1.Split(delimiterChars);
                            if (originalIDs.Length > 0)
                            {
                                foreach (string o in originalIDs)
                                {
                                    int val = 0;
                                    int.TryParse(o, out val);
                                    if (val != 0)
                                    {
                                        CriticalBlueprint loaded = Main.vault.GetFromID(val);

                                        if (loaded != null)
                                        {
                                            // Keeps ammo entries, and also missile launchers,
                                            // which ammoUsers itself accepts from the ammo side.
                                            switch (loaded.specificType)
                                            {
                                                case SpecificType.MissileLauncher:
                                                case SpecificType.BallisticAmmo:
                                                case SpecificType.MissileAmmo:
                                                case SpecificType.PlasmaAmmo:
                                                case SpecificType.AMSAmmo:
                                                    if (internalList == null)
                                                    {
                                                        internalList = new SortedList<int, CriticalBlueprint>();
                                                    }

                                                    try
                                                    {
                                                        // A repeated id is logged as an error instead of
                                                        // being silently dropped, and the first entry is
                                                        // kept.
                                                        internalList.Add(loaded.id, loaded);
                                                    }
                                                    catch
                                                    {
                                                        Debug.LogError("Ammo bin ID already attributed to this weapon: " + loaded.name);
                                                    }
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }

                            if (internalList != null)
                            {
                                _ammoTypesUsed = new List<CriticalBlueprint>();
                                foreach (var c in internalList)
                                {
                                    _ammoTypesUsed.Add(c.Value);
                                }
                            }
                            break;
                    }
                    // When nothing usable is found the weapon is marked as needing no ammo, so
                    // later reads skip the parse and keep returning null.
                    if (_ammoTypesUsed == null)
                    {
                        _unlimitedAmmo = true;
                    }
                }
            }
            else
            {
                if (_ammoTypesUsed != null)
                {
                    _ammoTypesUsed = null;
                }
            }

            return _ammoTypesUsed;
        }
    }
    /// <summary>
    /// Set once a weapon is found to have no ammo list; a null ammoTypesUsed then means unlimited
    /// ammo, not an attempt still pending.
    /// </summary>
    bool _unlimitedAmmo;
    private List<CriticalBlueprint> _ammoUsers, _ammoTypesUsed;

    internal string betty;
    /// <summary>
    /// Optional damage by range; when set it replaces the flat damage text in damageGradientString.
    /// </summary>
    internal AnimationCurve damageGradient;

    /// <summary>
    /// Checks if this current critical is a combatative weapon type as opposed to the other CriticalTypes.
    /// </summary>
    public bool canSometimesUseAmmo
    {
        get
        {
            switch (specificType)
            {
                case SpecificType.PlasmaCannon:
                case SpecificType.GaussCannon:
                case SpecificType.BulletCannon:
                case SpecificType.MissileLauncher:
                case SpecificType.AMS:
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// For weapons this holds the ammo ids and for ammo the weapon ids, both separated by
    /// semicolons.
    /// </summary>
    public string complexInt1;
    /// <summary>
    /// Read as a hex colour without the leading '#' for lasers, plasma cannons and plasma ammo.
    /// </summary>
    public string complexInt2;
    public string complexInt5;

    public string ingameNotes;

    /// <summary>
    /// Cache flag for weaponColor, so the hex string is parsed at most once.
    /// </summary>
    private bool _weaponColorFetched;
    private Color _weaponColor = Color.red;

    public string displayName;

    /// <summary>
    /// customInt1 is the engine family, the gyro family, or for life support the id of the cockpit
    /// it pairs with, depending on specificType.
    /// </summary>
    public int customInt1;
    public int customInt2;
    public int customInt3;
    public int customInt4;
    public int customInt5;
    public int customInt6;

    public int date;
    public int version;
    public object data1;

    /// <summary>
    /// Builds a multi-line table from the gradient keys: rounded damage, then "at" and the rounded
    /// range in metres. A single-digit damage gets an extra tab to stay aligned, so a key of 8.4 at
    /// 250 gives a line with 8, two tabs and "at 250m". Without a gradient it shows customFloat1.
    /// </summary>
    internal string damageGradientString
    {
        get
        {
            if (damageGradient != null)
            {
                string sOut = "Range based";

                foreach (Keyframe k in damageGradient.keys)
                {
                    string f1 = Mathf.RoundToInt(k.value).ToString();
                    if (f1.Length == 1)
                    {
                        f1 += "\t";
                    }

                    sOut += "\n\t" + f1 + "\tat " + Mathf.RoundToInt(k.time).ToString() + "m";
                }

                return sOut;
            }
            else
            {
                return customFloat1.ToString();
            }
        }
    }

    public Color weaponColor
    {
        get
        {
            switch (specificType)
            {
                case SpecificType.Laser:
                case SpecificType.PlasmaCannon:
                case SpecificType.PlasmaAmmo:
                    if (!_weaponColorFetched)
                    {
                        // The fetched flag is set whatever TryParseHtmlString returns, so a later
                        // change to complexInt2 is not picked up.
                        ColorUtility.TryParseHtmlString("#" + complexInt2, out _weaponColor);
                        _weaponColorFetched = true;
                    }

                    return _weaponColor;
                default:
                    // Types without their own colour always get red.
                    return Color.red;
            }
        }
    }
    #endregion
    #region Equipment
    #region Generic
    /// <summary>
    /// Flat weapon damage; ammo and equipment report 0 even though ammoDamage reads the same
    /// customFloat1 slot.
    /// </summary>
    public float damage
    {
        get
        {
            if (criticalType == CriticalType.Weapon)
            {
                return customFloat1;
            }
            else
            {
                return 0f;
            }
        }
    }
    /// <summary>
    /// Heat lives in customFloat2 for weapons and ammo; writes for other categories are ignored, so
    /// heat sinks, which use customFloat2 for cooling, are not overwritten.
    /// </summary>
    public float heat
    {
        get
        {
            if (criticalType == CriticalType.Weapon || criticalType == CriticalType.Ammo)
            {
                return customFloat2;
            }
            else
            {
                return 0f;
            }
        }
        set
        {
            if (criticalType == CriticalType.Weapon || criticalType == CriticalType.Ammo)
            {
                customFloat2 = value;
            }
        }
    }
    /// <summary>
    /// Heat dealt to the target, stored in customFloat3 for weapons and ammo only, with the same
    /// write guard as heat.
    /// </summary>
    public float heatInflict
    {
        get
        {
            if (criticalType == CriticalType.Weapon || criticalType == CriticalType.Ammo)
            {
                return customFloat3;
            }
            else
            {
                return 0f;
            }
        }
        set
        {
            if (criticalType == CriticalType.Weapon || criticalType == CriticalType.Ammo)
            {
                customFloat3 = value;
            }
        }
    }
    /// <summary>
    /// data1 is returned only when it is a ZBallistic on a weapon or ammo blueprint; any other
    /// content, or any other category, gives null. The setter ignores equipment.
    /// </summary>
    public ZBallistic weaponDfn
    {
        get
        {
            switch (criticalType)
            {
                case CriticalType.Weapon:
                case CriticalType.Ammo:
                    if (data1 != null)
                    {
                        if (data1 is ZBallistic)
                        {
                            return data1 as ZBallistic;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                default:
                    return null;
            }
        }
        set
        {
            switch (criticalType)
            {
                case CriticalType.Weapon:
                case CriticalType.Ammo:
                    data1 = value;
                    break;
            }
        }
    }

    /// <summary>
    /// Leaves name unchanged when there is no weapon definition.
    /// </summary>
    public void NameFromWeaponDefCodename()
    {
        if (weaponDfn != null)
        {
            name = weaponDfn.codename;
            // Size suffixes are replaced before the general underscore, so "ER_Laser_Medium"
            // becomes "ER Laser (M)" and not "ER Laser Medium".
            name = name.Replace("_Large", " (L)");
            name = name.Replace("_Medium", " (M)");
            name = name.Replace("_Small", " (S)");
            name = name.Replace("_", " ");
        }
    }
    #endregion
    #region Specific
    /// <summary>
    /// Heat sinks reuse customFloat2, the slot that heat uses for weapons; the category guard on
    /// heat keeps the two apart.
    /// </summary>
    public float coolingValue
    {
        get
        {
            switch (specificType)
            {
                case SpecificType.HeatSink:
                    return customFloat2;
                default:
                    return 0f;
            }
        }
        set
        {
            switch (specificType)
            {
                case SpecificType.HeatSink:
                    customFloat2 = value;
                    break;
            }
        }
    }
    public enum EngineFamily { Std, XL, Light, Comp, ICE, Fis, XXL, Cell, None }
    public EngineFamily engineFamily
    {
        get
        {
            switch (specificType)
            {
                case SpecificType.Engine:
                    // The stored int is cast directly, so a value outside the enum range comes
                    // back as an unnamed EngineFamily.
                    return (EngineFamily)customInt1;
                default:
                    return EngineFamily.None;
            }
        }
        set
        {
            switch (specificType)
            {
                case SpecificType.Engine:
                    customInt1 = (int)value;
                    break;
            }
        }
    }
    public enum GyroFamily { Std, XL, Comp, HDuty, None }
    public GyroFamily gyroFamily
    {
        get
        {
            switch (specificType)
            {
                case SpecificType.Gyro:
                    // Gyros reuse customInt1, cast to GyroFamily in the same direct way.
                    return (GyroFamily)customInt1;
                default:
                    return GyroFamily.None;
            }
        }
        set
        {
            switch (specificType)
            {
                case SpecificType.Gyro:
                    customInt1 = (int)value;
                    break;
            }
        }
    }

    /// <summary>
    /// True only for modular internal or armor with no crit counts set, so that placementType is
    /// Free.
    /// </summary>
    public bool isSplitModularCustomizable
    {
        get
        {
            switch (specificType)
            {
                case SpecificType.ModularInternal:
                case SpecificType.ModularArmor:
                    if (placementType == PlacementType.Free)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }
    }
    /// <summary>
    /// Armor per ton for modular armor, read from customFloat1; every other type gives 0.
    /// </summary>
    public float armorTonMultiplier
    {
        get
        {
            switch (specificType)
            {
                case SpecificType.ModularArmor:
                    return customFloat1;
                default:
                    return 0f;
            }
        }
    }
    /// <summary>
    /// Heat sinks built into an engine, read from customInt2; every other type gives 0.
    /// </summary>
    public int engineHeatsinkCount
    {
        get
        {
            switch (specificType)
            {
                case SpecificType.Engine:
                    return customInt2;
                default:
                    return 0;
            }
        }
    }
    #endregion
    #endregion
    /// <summary>
    /// Starts at -1 until assigned; it is used as the sorting key in the ammo lists and in the
    /// cockpit and life support pairing.
    /// </summary>
    public int id = -1;
}



/// <summary>
/// A total paired with a damage amount, both whole numbers; damage defaults to 0 when not given.
/// </summary>
[Serializable]
public class IntergerPair
{
    public int total;
    public int damage;

    public IntergerPair(int a, int b = 0)
    {
        total = a;
        damage = b;
    }

    /// <summary>
    /// Kept out of serialization, so it is 0 again after a round trip through the serializer.
    /// </summary>
    [NonSerialized]
    private float _internalDamage_smallDosage;

    /// <summary>
    /// Overwrites both values at once.
    /// </summary>
    public void Set(int a, int b)
    {
        total = a;
        damage = b;
    }
    public float internalDamage_smallDosage
    {
        get
        {
            return _internalDamage_smallDosage;
        }
        set
        {
            _internalDamage_smallDosage = value;
        }
    }
}

/// <summary>
/// A float version of the total and damage pair.
/// </summary>
[Serializable]
public class FloatPair
{
    public float total;
    public float damage;

    public FloatPair(float a, float b = 0f)
    {
        total = a;
        damage = b;
    }

    public void Set(float a, float b)
    {
        total = a;
        damage = b;
    }

    /// <summary>
    /// Returns a new instance, so changing the copy leaves this one untouched.
    /// </summary>
    public FloatPair Copy()
    {
        return new FloatPair(total, damage);
    }
}
