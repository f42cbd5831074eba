/*
 * Holds plain serializable mech definition data: a camera with distance, desired position and up,
 * down, left and right look limits, and firepoints that each pair a name and mech part with a
 * radius and share.
 */
using System;
using SimpleJSON;
using UnityEngine;

//MechDFN Data
[Serializable]
public class ZMechDFNCamera
{
    public float dist;
    public Vector3 desired_pos;
    public ZMechDFNCamLookLimits look_limits;
}

[Serializable]
public class ZMechDFNFirepoint
{
    public string actualName;
    public Critical.MechPart part;
    public float radius;
    public float share;
}

[Serializable]
public class ZMechDFNCamLookLimits
{
    public float up;
    public float down;
    public float left;
    public float right;
}
