/*
 * Serializable containers that pair a chassis with a variant string, with UserMechList holding an
 * array of these pairs.
 */
using Mech3DotNet;
using System;
using UnityEngine;

[Serializable]
public class UserMechListEntry
{
    public Mech.Chassis mech;
    public string variant;

    public UserMechListEntry(Mech.Chassis ch, string v)
    {
        mech = ch;
        variant = v;
    }

}
[Serializable]
public class UserMechList
{
    public UserMechListEntry[] variants;

    public UserMechList()
    {

    }
}
