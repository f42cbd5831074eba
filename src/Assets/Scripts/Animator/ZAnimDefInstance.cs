using UnityEngine;

// Marks the manager node of a world animation definition: the object that owns the AnimDef.
public class ZAnimDefInstance : MonoBehaviour
{
    public AnimDef def;
}
