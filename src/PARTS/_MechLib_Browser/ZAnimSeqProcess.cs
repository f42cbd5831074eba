/*
 * Starts coroutines on a single host object that is created on first use, and records each one
 * under the owner key it was started for. StopAll later stops all of that owner's coroutines and
 * forgets the key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//Runs the animation sequences' Flow coroutines on one host object, so a sequence can be stopped as a whole.
public class ZAnimSeqProcess : MonoBehaviour
{
    static ZAnimSeqProcess host;
    readonly Dictionary<object, List<Coroutine>> running = new Dictionary<object, List<Coroutine>>();

    public static void StartRutine(object owner, IEnumerator rutine)
    {
        // If the host object has been destroyed, Unity's null check makes this create a new host
        // with an empty table.
        if (host == null)
            host = new GameObject("ZAnimSeqProcess").AddComponent<ZAnimSeqProcess>();
        if (!host.running.TryGetValue(owner, out List<Coroutine> list))
            host.running[owner] = list = new List<Coroutine>();
        list.Add(host.StartCoroutine(rutine));
    }

    public static void StopAll(object owner)
    {
        if (host != null && host.running.TryGetValue(owner, out List<Coroutine> list))
        {
            // Coroutines that have already finished stay listed until StopAll removes their owner.
            foreach (Coroutine c in list)
                if (c != null)
                    host.StopCoroutine(c);
            host.running.Remove(owner);
        }
    }
}
