/*
 * Extension methods that map Mech3DotNet data types onto Unity types and onto this program's
 * AnimDef enums. Most are direct field copies; the notes below cover the cases that lose or
 * substitute data.
 */
using System;
using System.Linq;
using UnityEngine;
using Mech3DotNet.Types;
using Mech3DotNet.Types.Anim;
using System.Collections.Generic;

public static class Conversions
{
    public static Vector3 ToUnity(this Vec3 v)
    {
        return new Vector3(v.x, v.y, v.z);
    }

    /// <summary>
    /// A null Vec3 becomes the zero vector, so callers cannot tell it apart from a real origin.
    /// </summary>
    public static Vector3 ToUnity(this Vec3? v)
    {
        if (v.HasValue)
            return new Vector3(v.Value.x, v.Value.y, v.Value.z);
        else return default(Vector3);
    }

    public static UnityEngine.Quaternion ToUnity(this Mech3DotNet.Types.Quaternion v)
    {
        return new UnityEngine.Quaternion(v.x, v.y, v.z, v.w);
    }

    public static Vector2 ToUnity(this Mech3DotNet.Types.Range v)
    {
        return new Vector2(v.min, v.max);
    }

    public static UnityEngine.Color ToUnity(this Mech3DotNet.Types.Color v)
    {
        // Alpha is always set to 1; the source color carries no alpha here.
        return new UnityEngine.Color(v.r, v.g, v.b, 1f);
    }

    public static string[] ToUnity(this List<NamePad> data)
    {
        // A null list yields null rather than an empty array, so callers must still null-check the
        // result.
        if (data == null) return null;
        return data.Select(v => v.name).ToArray();
    }

    public static AnimDef.AnimActivation ToUnity(this AnimActivation data)
    {
        switch (data)
        {
            case AnimActivation.WeaponHit: return AnimDef.AnimActivation.WeaponHit;
            case AnimActivation.CollideHit: return AnimDef.AnimActivation.CollideHit;
            case AnimActivation.WeaponOrCollideHit: return AnimDef.AnimActivation.WeaponOrCollideHit;
            case AnimActivation.OnCall: return AnimDef.AnimActivation.OnCall;
            case AnimActivation.OnStartup: return AnimDef.AnimActivation.OnStartup;
        }

        // Any activation value not listed above maps to Invalid instead of throwing.
        return AnimDef.AnimActivation.Invalid;
    }

    public static AnimDef.SeqActivation ToUnity(this SeqActivation data)
    {
        switch (data)
        {
            case SeqActivation.Initial: return AnimDef.SeqActivation.Initial;
            case SeqActivation.OnCall: return AnimDef.SeqActivation.OnCall;
        }

        // Sequence activations other than Initial and OnCall fall through to Invalid.
        return AnimDef.SeqActivation.Invalid;
    }
}
