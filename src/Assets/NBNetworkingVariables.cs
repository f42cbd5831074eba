using UnityEngine;

// The last values a networked local mech sent, so that its movement packets carry only what changed.
public class NBNetworkingVariables
{
    public Mech owner;
    public float oldNodeDirection;
    public float oldTorsoX;
    public float oldTorsoY;
    public float oldYSpeed;
    public float oldTSspeed;
    public float oldHeat;
    public float oldPosX;
    public float oldPosY;
    public float oldPosZ;
    public Vector3 oldAimPoint;
}
