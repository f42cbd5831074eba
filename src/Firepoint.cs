using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The muzzle point a weapon mounts to (Weapon.Mount): a node of the mech model named in its DFN, or a turret's "firepoint".
/// </summary>
public class Firepoint : MonoBehaviour
{
    public UnitEntity owner;
    public Critical.MechPart part;
    public Transform gun;
    public AudioManager audioManager;

    /// <summary>
    /// The sound sources at this firepoint: the weapons mounted here add theirs to its game object.
    /// </summary>
    public class AudioManager
    {
        public Firepoint firepoint;
        public List<AudioSource> aSources { get { return new List<AudioSource>(firepoint.GetComponents<AudioSource>()); } }
    }

    void Awake()
    {
        gun = transform;
        audioManager = new AudioManager { firepoint = this };
    }

    /// <summary>
    /// Without a DFN: every node under root whose name holds "firepoint" becomes one.
    /// </summary>
    public static void RecursiveSearch(Transform root, UnitEntity owner)
    {
        foreach (Transform child in root)
        {
            if (child.name.ToLowerInvariant().Contains("firepoint") && child.GetComponent<Firepoint>() == null)
            {
                child.gameObject.AddComponent<Firepoint>().owner = owner;
            }
            RecursiveSearch(child, owner);
        }
    }
}
