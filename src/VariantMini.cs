/*
 * Holds a mech's savable state as plain fields and rebuilds a Variant from it through an implicit
 * conversion. The conversion makes a Variant for the chassis, attaches each critical that has a
 * blueprint, resets actuators, then applies armour totals, armour damage and nonzero internal
 * damage, in that order. FullRepair only clears the damage arrays, so armour totals and criticals
 * stay as saved.
 */
using System.Collections.Generic;
using UnityEngine;

// The save form of a Variant (persistentDataPath/variants/<Chassis>/*.json, Resources/Variants/<Chassis>/).
[System.Serializable]
public class VariantMini
{
    public string name;
    public string description;
    public Mech.Chassis chassis;
    public int skin;

    // Armour tons, then points and damage by Critical.ArmorPointLocation ([0] = None, the unassigned pool)
    public float armorTons;
    public float[] armor;
    public float[] armorDamage;
    // Internal structure damage in Variant.parts order: Head, TorsoC, TorsoL, TorsoR, ArmL, ArmR, LegL, LegR
    public int[] internalDamage;

    public List<CriticalMini> criticals = new List<CriticalMini>();

    public void FullRepair()
    {
        // Fresh zero-filled arrays, so a later conversion passes zero armour damage and skips
        // every internal damage entry.
        armorDamage = new float[12];
        internalDamage = new int[Variant.parts.Length];
    }

    // Convert
    public static implicit operator Variant(VariantMini vMini)
    {
        if (vMini != null)
        {
            Variant v = new Variant(vMini.chassis, false);
            v.name = vMini.name;
            v.description = vMini.description;
            v.skin = vMini.skin;

            foreach (CriticalMini cMini in vMini.criticals)
            {
                Critical crit = cMini;
                // A critical whose blueprint comes back null is dropped from the Variant without
                // error.
                if (crit.blueprint != null)
                {
                    crit.ownerForced = v;
                    crit.SpecificItemSetup_OnAddToVariant(v);
                }
            }
            v.ActuatorsReset();

            v.armorTons = vMini.armorTons;
            // Index 0, the unassigned pool, is skipped, and totals are set before damage is
            // applied to them.
            for (int i = 1; i < vMini.armor.Length; i++)
            {
                v.SetArmor_Total((Critical.ArmorPointLocation)i, vMini.armor[i]);
            }
            for (int i = 1; i < vMini.armorDamage.Length; i++)
            {
                v.SetArmor_Damage((Critical.ArmorPointLocation)i, vMini.armorDamage[i]);
            }
            for (int i = 0; i < vMini.internalDamage.Length; i++)
            {
                // Zero entries are skipped: {0, 3, 0, ...} calls SetInternals_Damage only once,
                // for Variant.parts[1] with 3.
                if (vMini.internalDamage[i] != 0)
                {
                    v.SetInternals_Damage(Variant.parts[i], vMini.internalDamage[i]);
                }
            }
            return v;
        }
        else
        {
            return null;
        }
    }
}
