/*
 * A world vehicle of one of five kinds, moving along a MovementNode; it takes part in the game
 * only through its UnitEntity, and iff simply reads and writes that unit's value.
 */
using UnityEngine;

public class Vehicle : MonoBehaviour
{
    public enum VehicleType
    {
        MFB,
        Harasser,
        Bulldog,
        TTruck,
        APC
    }

    public VehicleType type;

    public MovementNode mNode;

    private UnitEntity _unit;
    public UnitEntity unit
    {
        get
        {
            // The first read adds the component, marks it an AI-controlled vehicle owned by this,
            // and runs SetUp; later reads return the same one, so even reading iff creates the
            // unit.
            if (_unit == null)
            {
                _unit = gameObject.AddComponent<UnitEntity>();
                _unit.unitType = UnitEntity.UnitType.Vehicle;
                _unit.controlMode = UnitEntity.ControlMode.AI;
                _unit.owner = this;
                _unit.SetUp();
            }
            return _unit;
        }
    }

    public IFF iff
    {
        get
        {
            return unit.iff;
        }
        set
        {
            unit.iff = value;
        }
    }

    // The world models carry mesh colliders of their own; units are hit through their UnitColliderParts instead.
    public static void StripMeshColliders(Transform t)
    {
        foreach (MeshCollider mc in t.GetComponentsInChildren<MeshCollider>(true))
        {
            Destroy(mc);
        }
    }
}
