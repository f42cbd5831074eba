/*
 * Holds a compact, serializable form of a Critical, with its blueprint kept as an integer id and
 * its mech part as an int. An implicit conversion rebuilds the full Critical, looking the
 * blueprint up through Main.vault.
 */
using UnityEngine;

[System.Serializable]
public class CriticalMini
{
    public int sheet;
    public int id;
    public int mechPart;

    //Unique
    public bool customFlag1;
    public bool customFlag2;
    public bool customFlag3;
    public int customInt1;
    public float customFloat1;
    public float customFloat2;
    public Critical.Group group;

    // Convert
    public static implicit operator Critical(CriticalMini cMini)
    {
        if (cMini != null)
        {
            Critical crit = new Critical();
            // The blueprint object is resolved from the stored id.
            crit.blueprint = Main.vault.GetFromID(cMini.id);
            // The stored int is cast straight back to the enum, so it must match the enum's
            // numbering.
            crit.mechPart = (Critical.MechPart)cMini.mechPart;

            crit.customFlag1 = cMini.customFlag1;
            crit.customFlag2 = cMini.customFlag2;
            crit.customFlag3 = cMini.customFlag3;
            crit.customInt1 = cMini.customInt1;
            crit.customFloat1 = cMini.customFloat1;
            crit.customFloat2 = cMini.customFloat2;
            crit.group = cMini.group;

            return crit;
        }
        else
        {
            // A null mini converts to a null Critical.
            return null;
        }
    }
}
