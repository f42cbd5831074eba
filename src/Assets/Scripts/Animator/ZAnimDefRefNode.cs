using UnityEngine;

// Marks a node that an animation definition drives (a child of its manager node), pointing back to that AnimDef.
public class ZAnimDefRefNode : MonoBehaviour
{
    public AnimDef parentAnimDef;

    public static ZAnimDefRefNode AddRef(GameObject go, AnimDef def)
    {
        ZAnimDefRefNode r = go.AddComponent<ZAnimDefRefNode>();
        r.parentAnimDef = def;
        return r;
    }
}
