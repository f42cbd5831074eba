/*
 * Holds one battle log event, either damage or a critical hit, between an owning unit and another
 * unit.
 */
using UnityEngine;

public class BattleLogEntry
{
    public enum EntryType
    {
        Damage,
        CriticalHit
    }

    public UnitEntity owner;
    public UnitEntity other;
    public EntryType entryType;

    /// <summary>
    /// Returns null rather than throwing when the unit is unset.
    /// </summary>
    public Mech mechOwner { get { return owner != null ? owner.mechOwner : null; } }
    public Mech mechOther { get { return other != null ? other.mechOwner : null; } }
}
