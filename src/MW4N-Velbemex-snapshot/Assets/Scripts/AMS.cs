using UnityEngine;

//Anti-missile system: the holder of an installed AMS critical (Mech.cs mounts one for each).
public class AMS : MonoBehaviour
{
    public Critical critical;
}
