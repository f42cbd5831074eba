/*
 * Unregisters the attached ZNode from an animation definition, found through components on the
 * same GameObject, when the object is destroyed.
 */
using UnityEngine;

public class ZNodeInstance : MonoBehaviour
{
    public ZNode zNode;

    // Use this for initialization
    void Start () {

    }

    void OnDestroy()
    {
        var zAnimMaybe = gameObject.GetComponent<ZAnimDefInstance>();
        if (zAnimMaybe != null)
        {
            // A ref node that also carries a ZAnimDefInstance deregisters from its parent's
            // instance instead; if that parent has no instance, nothing is removed.
            var zRefMaybe = gameObject.GetComponent<ZAnimDefRefNode>();
            if (zRefMaybe != null)
            {
                if (zRefMaybe.parentAnimDef != null)
                {
                    zAnimMaybe = zRefMaybe.parentAnimDef.defInstance;
                }
            }
        }

        if (zAnimMaybe != null)
        {
            zAnimMaybe.def.RemoveNodePointer(zNode);
        }
    }
}
