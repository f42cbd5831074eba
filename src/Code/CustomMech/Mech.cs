/*
 * Extends the mech component with its network messages, firepoint rotation, forwarded target and
 * variant accessors, and its power and heat rules. Outgoing messages are built by writing fields
 * into a MemoryStream with a BinaryWriter. The bytes go into an NBPCustomData, its sequenced form
 * becomes a NetBenchPacket, and netBench sends it reliably or unreliably.
 * SendVariantAndRespawnData replays the whole local state in a fixed order and ends with a forced
 * state bundle. Firepoint lists are built lazily for each mech part and cycled round-robin until
 * FirepointsReset clears them. The heat setter drives alarms, forced shutdown and power changes,
 * and the power setter stops movement, plays sounds and broadcasts the change, so the two
 * properties call into each other.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;
using System.IO;

public partial class Mech : MonoBehaviour
{
    /// <summary>
    /// Sends the heat inflicted on this mech as one reliable InfHeatData packet. The payload is the
    /// sender's client id, the net sub id and the heat float, in that order, and a reader has to
    /// take them in that order. The destiny value goes unchanged into the packet's to field.
    /// </summary>
    public void Network_InflictedHeatSend(float inflictedHeat, int destiny = -2)
    {
        // The data type and the sub id are set on the custom data, not in the payload; its
        // sequenced form becomes data1 below.
        NBPCustomData customData = new NBPCustomData
        {
            dType = NetWrapper.DataType.InfHeatData,
            subID = myNetSubID
        };
        // ToArray is read after the writer is disposed; disposing the BinaryWriter closes the
        // stream, but a closed MemoryStream still returns its bytes through ToArray.
        MemoryStream stream = new MemoryStream();
        NetBenchPacket packet;
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            writer.Write(myNetworkController.myClientData.id);
            writer.Write(this.myNetSubID);
            writer.Write(inflictedHeat);
        }
        customData.data = stream.ToArray();
        // from is this client's own netBench id and to is the requested destiny.
        packet = new NetBenchPacket
        {
            data1 = customData.sequenced,
            from = reader.netBenchWrapper.netBench.myClientID,
            to = destiny
        };
        netBench.SendReliableFile(packet);
    }
    /// <summary>
    /// The sub id is stored on unit, so the mech and its unit always report the same value, and
    /// every packet built here is tagged with it.
    /// </summary>
    public int myNetSubID
    {
        get
        {
            return unit.myNetSubID;
        }
        set
        {
            unit.myNetSubID = value;
        }
    }
    /// <summary>
    /// Sends two reliable packets per hit, in order: DamageData carries the damage and the armor
    /// location, then KnockData carries the knock vector, the same location and the local hit
    /// point. Both payloads start with the client id and the sub id.
    /// </summary>
    public void Network_DamageSend(float damage, Vector3 knock, Critical.ArmorPointLocation part, Vector3 locPoint, int destiny = -2)
    {
        NBPCustomData customData = new NBPCustomData
        {
            dType = NetWrapper.DataType.DamageData,
            subID = this.myNetSubID
        };
        MemoryStream stream = new MemoryStream();
        NetBenchPacket packet;
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            writer.Write(myNetworkController.myClientData.id);
            writer.Write(this.myNetSubID);
            writer.Write(damage);
            // The location enum is written as its int value, so it has to be cast back to
            // Critical.ArmorPointLocation when read.
            writer.Write((int)part);
        }
        customData.data = stream.ToArray();
        packet = new NetBenchPacket
        {
            data1 = customData.sequenced,
            from = reader.netBenchWrapper.netBench.myClientID,
            to = destiny
        };
        netBench.SendReliableFile(packet);

        customData = new NBPCustomData
        {
            dType = NetWrapper.DataType.KnockData,
            subID = this.myNetSubID
        };
        // A new stream is needed because disposing the first writer closed the previous stream.
        stream = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            writer.Write(myNetworkController.myClientData.id);
            writer.Write(this.myNetSubID);
            // The knock payload after the two ids is three knock floats, the int location and
            // three locPoint floats, which is 28 bytes.
            writer.Write(knock.x);
            writer.Write(knock.y);
            writer.Write(knock.z);

            writer.Write((int)part);
            writer.Write(locPoint.x);
            writer.Write(locPoint.y);
            writer.Write(locPoint.z);
        }
        customData.data = stream.ToArray();
        packet = new NetBenchPacket
        {
            data1 = customData.sequenced,
            from = reader.netBenchWrapper.netBench.myClientID,
            to = destiny
        };
        netBench.SendReliableFile(packet);
    }
    /// <summary>
    /// A lazily created list of packets that are collected instead of sent at once;
    /// Network_CriticalHitInfo appends to it rather than calling netBench.
    /// </summary>
    public List<NetBenchPacket> spacedReliablePackets
    {
        get
        {
            if (_spacedReliablePackets == null)
            {
                _spacedReliablePackets = new List<NetBenchPacket>();
            }
            return _spacedReliablePackets;
        }
    }
    /// <summary>
    /// Queues a CriticalHitInfo packet whose payload is only the critical index as an Int32 and the
    /// added damage as a float. Unlike the other senders, the client id and sub id are not written
    /// into the payload; the sub id travels only on the custom data.
    /// </summary>
    public void Network_CriticalHitInfo(int critIndex, float critDamageAdded, int destiny = -2)
    {
        NBPCustomData customData = new NBPCustomData
        {
            dType = NetWrapper.DataType.CriticalHitInfo,
            subID = this.myNetSubID,
        };
        MemoryStream stream = new MemoryStream();
        NetBenchPacket packet;
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            writer.Write((Int32)critIndex);
            writer.Write(critDamageAdded);
        }
        customData.data = stream.ToArray();
        packet = new NetBenchPacket
        {
            data1 = customData.sequenced,
            from = reader.netBenchWrapper.netBench.myClientID,
            to = destiny
        };
        // Queued, not sent: this is the only builder in this class that does not call netBench.
        spacedReliablePackets.Add(packet);
    }

    /// <summary>
    /// Concatenates the arrays in list order into one byte array by boxing each byte into an
    /// ArrayList and then copying them back; for example {1,2} followed by {3} gives {1,2,3}. A
    /// null list returns null, an empty list returns an empty array, and a null element inside the
    /// list throws when it is enumerated.
    /// </summary>
    public static byte[] JoinArray(LinkedList<byte[]> arrays)
    {
        if (arrays != null)
        {
            System.Collections.ArrayList joined = new System.Collections.ArrayList();
            foreach (byte[] array in arrays)
            {
                foreach (byte b in array)
                {
                    joined.Add(b);
                }
            }

            byte[] result = new byte[joined.Count];
            joined.CopyTo(result, 0);
            return result;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// slow is passed on as forceUpdate, so a slow update is sent reliably and a normal one
    /// unreliably, always to the default destiny.
    /// </summary>
    private void NetworkUpdate(bool slow = false) // update autonomous mech game objects everyone can see
    {
        SendMainStateBundle(-2, slow);
    }

    /// <summary>
    /// Only the locally controlled networked mech sends anything. Network_StateBundle may return
    /// null, and then nothing goes out. Forced bundles use SendReliableFile; all others use
    /// SendUnreliableOnlyLast.
    /// </summary>
    public void SendMainStateBundle(int destiny = -2, bool forceUpdate = false)
    {
        if (networkedLocalPlayer)
        {
            NetBenchPacket statePacket = Network_StateBundle(destiny, forceUpdate);
            if (statePacket != null)
            {
                if (forceUpdate)
                {
                    netBench.SendReliableFile(statePacket);
                }
                else
                {
                    netBench.SendUnreliableOnlyLast(statePacket);
                }
            }
        }
    }

    public void SendMainStateBundleForced(int destiny = -2)
    {

        SendMainStateBundle(destiny, true);

    }
    /// <summary>
    /// Replays the full local state in a fixed order: variant first, then IFF, power, headlights,
    /// MASC, the backward and forward needs, speed, constant throttle, weapon selection, fire mode
    /// and group, target, destruction, and finally a forced state bundle. Only SendVariant and the
    /// final bundle use destiny; every other packet here is built with -2.
    /// </summary>
    public void SendVariantAndRespawnData(int destiny = -2)
    {
        if (networkedLocalPlayer)
        {
            SendVariant(destiny);
            netBench.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.IFF, iff.id, -2));

            // Power, headlights, MASC and both movement needs are each sent as one trigger from an
            // on/off pair, so an explicit state goes out whichever way the flag stands.
            if (!power)
            {
                netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.ShutDown, -2));
            }
            else
            {
                netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.PowerUp, -2));
            }
            if (!headlightState)
            {
                netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.HeadLightsOff, -2));
            }
            else
            {
                netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.HeadLightsOn, -2));
            }
            if (mascEngaged)
            {
                netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.MASCon, -2));
            }
            else
            {
                netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.MASCoff, -2));
            }
            if (net_bwdNeed)
            {
                NetBenchPacket packet = unit.Network_TriggerPacket(NetWrapper.DataType.BackwardNeed, -2);
                netBench.SendReliableFile(packet);
            }
            else
            {
                NetBenchPacket packet = unit.Network_TriggerPacket(NetWrapper.DataType.BackwardUnNeed, -2);
                netBench.SendReliableFile(packet);
            }
            if (net_fwdNeed)
            {
                NetBenchPacket packet = unit.Network_TriggerPacket(NetWrapper.DataType.ForwardNeed, -2);
                netBench.SendReliableFile(packet);
            }
            else
            {
                NetBenchPacket packet = unit.Network_TriggerPacket(NetWrapper.DataType.ForwardUnNeed, -2);
                netBench.SendReliableFile(packet);
            }
            netBench.SendReliableFile(unit.Network_FloatPacket(NetWrapper.DataType.Speed, mNode.speed, -2)); // best to send speed in the 1st iteration
            // ConstantThrottleSpeed is sent before ConstantThrottleOn, and neither is sent while
            // constant throttle is off.
            if (mNode.constantThrottle)
            {
                netBench.SendReliableFile(unit.Network_FloatPacket(NetWrapper.DataType.ConstantThrottleSpeed, mNode.speedTarget, -2));
                netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.ConstantThrottleOn, -2));
            }
            // Reverse lookup of the key that holds currentWeapon. If several entries hold it, the
            // last match in enumeration order wins; -1 means no match, and then no WeapSelect
            // packet is sent.
            int weapNum = -1;
            foreach (KeyValuePair<int, Weapon> entry in weapons)
            {
                if (entry.Value == currentWeapon)
                {
                    weapNum = entry.Key;
                }
            }
            if (weapNum != -1)
            {
                netBench.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.WeapSelect, weapNum, -2));
            }
            // fireMode and fireNeed are sent as their int values.
            netBench.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.FireMode, (int)fireMode, -2));
            netBench.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.FireWeapG, (int)fireNeed, -2));
            Network_TargetState();

            // DestroyImmediate is sent after all other state and before the closing bundle.
            if (state == State.Destroyed)
            {
                netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.DestroyImmediate, -2));
            }
            // The bundle is requested with forceUpdate true and sent reliably, like every packet
            // above it.
            var statePacket = Network_StateBundle(destiny, true);
            if (statePacket != null)
            {
                netBench.SendReliableFile(statePacket);
            }
        }
    }

    public void Network_TargetState(int destiny = -2)
    {
        unit.Network_TargetState(destiny);
    }

    public bool remoteAIorOnlinePlayer
    {
        get { return unit.remoteAIorOnlinePlayer; }
    }
    /// <summary>
    /// True only for ControlMode.Networked; it is computed from controlMode here, while
    /// remoteAIorOnlinePlayer is read from unit.
    /// </summary>
    public bool onlinePlayer
    {
        get { return controlMode == UnitEntity.ControlMode.Networked; }
    }

    /// <summary>
    /// Sends the variant header when Network_VariantHeader returns one, then criticals, armor,
    /// internal damage and damage, and last a compile trigger, so the compile packet always comes
    /// after the part data.
    /// </summary>
    private void SendVariant(int destiny = -2) // the data we send only once or every time configuration changes
    {
        if (networkedLocalPlayer)
        {
            NetBenchPacket data = Network_VariantHeader(destiny);
            if (data != null)
            {
                netBench.SendReliableFile(data);
            }
            Network_SendVariantCriticals(destiny);
            Network_VariantArmor(destiny);
            Network_VariantInternalDamage(destiny);
            Network_VariantDamage(destiny);

            // A local AI mech sends CompileVariantBot with localCamek.pdu.id; every other control
            // mode sends CompileVariant with -1.
            if (controlMode == UnitEntity.ControlMode.NetAILocal)
            {
                netBench.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.CompileVariantBot, localCamek.pdu.id, destiny));
            }
            else
            {
                netBench.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.CompileVariant, -1, destiny));
            }
        }
    }

    /// <summary>
    /// Clears every cached firepoint list and every round-robin cursor. The next read of a
    /// firePoints_ property rebuilds its list from the current definition, and NextAvailFirepoint
    /// starts again at the first node.
    /// </summary>
    public void FirepointsReset()
    {
        _firePoints_Head = null;
        _firePoints_armL = null;
        _firePoints_armR = null;
        _firePoints_TorC = null;
        _firePoints_TorL = null;
        _firePoints_TorR = null;
        lastUsed_Head = null;
        lastUsed_ArmL = null;
        lastUsed_ArmR = null;
        lastUsed_TorC = null;
        lastUsed_TorL = null;
        lastUsed_TorR = null;
    }

    /// <summary>
    /// Built on first read and cached. An empty result is cached too, so it is not retried until
    /// FirepointsReset.
    /// </summary>
    public LinkedList<Firepoint> firePoints_Head
    {
        get
        {
            if (_firePoints_Head == null)
            {
                _firePoints_Head = new LinkedList<Firepoint>();
                FirepointListFill(_firePoints_Head, Critical.MechPart.Head);
            }
            return _firePoints_Head;
        }
    }
    public LinkedList<Firepoint> firePoints_armL
    {
        get
        {
            if (_firePoints_armL == null)
            {
                _firePoints_armL = new LinkedList<Firepoint>();
                FirepointListFill(_firePoints_armL, Critical.MechPart.ArmL);
            }
            return _firePoints_armL;
        }
    }
    public LinkedList<Firepoint> firePoints_armR
    {
        get
        {
            if (_firePoints_armR == null)
            {
                _firePoints_armR = new LinkedList<Firepoint>();
                FirepointListFill(_firePoints_armR, Critical.MechPart.ArmR);
            }
            return _firePoints_armR;
        }
    }
    public LinkedList<Firepoint> firePoints_TorC
    {
        get
        {
            if (_firePoints_TorC == null)
            {
                _firePoints_TorC = new LinkedList<Firepoint>();
                FirepointListFill(_firePoints_TorC, Critical.MechPart.TorsoC);
                // When the centre torso yields no firepoints, the list is filled from the left
                // torso's firepoints instead.
                if (_firePoints_TorC.Count == 0) // backup
                {
                    FirepointListFill(_firePoints_TorC, Critical.MechPart.TorsoL);
                }
            }
            return _firePoints_TorC;
        }
    }
    public LinkedList<Firepoint> firePoints_TorL
    {
        get
        {
            if (_firePoints_TorL == null)
            {
                _firePoints_TorL = new LinkedList<Firepoint>();
                FirepointListFill(_firePoints_TorL, Critical.MechPart.TorsoL);
            }
            return _firePoints_TorL;
        }
    }
    public LinkedList<Firepoint> firePoints_TorR
    {
        get
        {
            if (_firePoints_TorR == null)
            {
                _firePoints_TorR = new LinkedList<Firepoint>();
                FirepointListFill(_firePoints_TorR, Critical.MechPart.TorsoR);
            }
            return _firePoints_TorR;
        }
    }
    /// <summary>
    /// Fills the list from one of two sources. With a mech definition, each firepoint entry for the
    /// part is looked up by name under torso and gets a new Firepoint component owned by unit.
    /// Without a definition, Firepoint.RecursiveSearch runs over this transform and every child
    /// Firepoint of the matching part, inactive ones included, is taken and given unit as owner.
    /// Nothing is added while inDeletionProcess is set, so the list stays empty.
    /// </summary>
    private void FirepointListFill(LinkedList<Firepoint> firePointsList, Critical.MechPart sPart)
    {
        if (!inDeletionProcess)// can't add to visually inactive object. Should be LinkedListNode v/o linkedList, really. 
        {
            if (mechDfn != null)
            {
                if (mechDfn.firePoints.ContainsKey(sPart))
                {
                    foreach (ZMechDFNFirepoint fpdef in mechDfn.firePoints[sPart])
                    {
                        // An entry whose named transform is not found under torso is skipped
                        // without a log.
                        Transform tFires = Main.FindByName(torso, fpdef.actualName);
                        if (tFires != null)
                        {
                            // If AddComponent throws while the object is being destroyed, the
                            // error is caught and logged and that firepoint is left out.
                            try
                            {
                                Firepoint fp = tFires.gameObject.AddComponent<Firepoint>();
                                fp.owner = unit;
                                fp.part = fpdef.part;
                                firePointsList.AddLast(fp);
                            }
                            catch
                            {
                                Debug.Log("Cannot add firepoints to a mech that's being destroyed.");
                            }
                        }
                    }
                }
                else
                {
                    // A definition with no entry for this part logs an error and leaves the list
                    // empty.
                    Debug.LogError(chassis.ToString() + " has some issues establishing firepoints for " + sPart.ToString());
                }
            }
            else
            {
                Firepoint.RecursiveSearch(base.transform, unit);
                // The true argument includes inactive children in the search.
                foreach (Firepoint fp in GetComponentsInChildren<Firepoint>(true))
                    if (fp.part == sPart) { fp.owner = unit; firePointsList.AddLast(fp); }
            }
        }
    }
    /// <summary>
    /// Round-robin per part: the first call returns the list's first firepoint, each later call
    /// moves one node forward and wraps from last to first, and a one-entry list keeps returning
    /// that entry. With firepoints A, B and C the calls return A, B, C, A. An empty list returns
    /// null and leaves the cursor null, so later calls try First again; any part outside the six
    /// cases also returns null.
    /// </summary>
    public Firepoint NextAvailFirepoint(Critical.MechPart onPart)
    {
        switch (onPart)
        {
            case Critical.MechPart.Head:
                if (lastUsed_Head == null)
                {
                    lastUsed_Head = firePoints_Head.First;
                }
                else
                {
                    if (firePoints_Head.Count > 1)
                    {
                        if (lastUsed_Head == firePoints_Head.Last)
                        {
                            lastUsed_Head = firePoints_Head.First;
                        }
                        else
                        {
                            lastUsed_Head = lastUsed_Head.Next;
                        }
                    }
                }
                if (lastUsed_Head != null)
                {
                    return lastUsed_Head.Value;
                }
                return null;
            // The remaining parts repeat the Head logic, each with its own list and cursor.
            case Critical.MechPart.ArmR:
                if (lastUsed_ArmR == null)
                {
                    lastUsed_ArmR = firePoints_armR.First;
                }
                else
                {
                    if (firePoints_armR.Count > 1)
                    {
                        if (lastUsed_ArmR == firePoints_armR.Last)
                        {
                            lastUsed_ArmR = firePoints_armR.First;
                        }
                        else
                        {
                            lastUsed_ArmR = lastUsed_ArmR.Next;
                        }
                    }
                }
                return lastUsed_ArmR?.Value;
            case Critical.MechPart.ArmL:
                if (lastUsed_ArmL == null)
                {
                    lastUsed_ArmL = firePoints_armL.First;
                }
                else
                {
                    if (firePoints_armL.Count > 1)
                    {
                        if (lastUsed_ArmL == firePoints_armL.Last)
                        {
                            lastUsed_ArmL = firePoints_armL.First;
                        }
                        else
                        {
                            lastUsed_ArmL = lastUsed_ArmL.Next;
                        }
                    }
                }
                return lastUsed_ArmL?.Value;
            case Critical.MechPart.TorsoC:
                if (lastUsed_TorC == null)
                {
                    lastUsed_TorC = firePoints_TorC.First;
                }
                else
                {
                    if (firePoints_TorC.Count > 1)
                    {
                        if (lastUsed_TorC == firePoints_TorC.Last)
                        {
                            lastUsed_TorC = firePoints_TorC.First;
                        }
                        else
                        {
                            lastUsed_TorC = lastUsed_TorC.Next;
                        }
                    }
                }
                return lastUsed_TorC?.Value;
            case Critical.MechPart.TorsoL:
                if (lastUsed_TorL == null)
                {
                    lastUsed_TorL = firePoints_TorL.First;
                }
                else
                {
                    if (firePoints_TorL.Count > 1)
                    {
                        if (lastUsed_TorL == firePoints_TorL.Last)
                        {
                            lastUsed_TorL = firePoints_TorL.First;
                        }
                        else
                        {
                            lastUsed_TorL = lastUsed_TorL.Next;
                        }
                    }
                }
                return lastUsed_TorL?.Value;
            case Critical.MechPart.TorsoR:
                if (lastUsed_TorR == null)
                {
                    lastUsed_TorR = firePoints_TorR.First;
                }
                else
                {
                    if (firePoints_TorR.Count > 1)
                    {
                        if (lastUsed_TorR == firePoints_TorR.Last)
                        {
                            lastUsed_TorR = firePoints_TorR.First;
                        }
                        else
                        {
                            lastUsed_TorR = lastUsed_TorR.Next;
                        }
                    }
                }
                return lastUsed_TorR?.Value;
        }
        return null;
    }

    public IFF iff
    {
        get { return unit.iff; }
        set { unit.iff = value; }
    }

    /// <summary>
    /// The stored value is kept, not reset, when writes are refused, so it stays at its last value
    /// from motion.
    /// </summary>
    public float instability
    {
        get { return _instability; }
        set
        {
            if (state == State.Motion) // only accepts new instability during live operation
            {
                _instability = value;
            }
        }
    } // mech's sharp pitch and roll movement instability

    /// <summary>
    /// The locked alarm takes over from the locking alarm by stopping a running locking coroutine
    /// first. A call while the locked alarm is already running does nothing, so repeated calls do
    /// not restart its 4-second timer.
    /// </summary>
    public void LockMissileAlarm() //play beep-beep sound
    {
        if (missileLockCoroutine == null)
        {
            if (missileLockingCoroutine != null)
            {
                StopCoroutine(missileLockingCoroutine);
                missileLockingCoroutine = null;
            }
            missileLockCoroutine = StartCoroutine(MissileLocked());
        }
    }

    /// <summary>
    /// Mirror of LockMissileAlarm: it cancels a running locked alarm and starts the 2-second
    /// locking alarm, unless a locking alarm is already running.
    /// </summary>
    public void LockingMissileAlarm()
    {
        if (missileLockingCoroutine == null)
        {
            if (missileLockCoroutine != null)
            {
                StopCoroutine(missileLockCoroutine);
                missileLockCoroutine = null;
            }
            missileLockingCoroutine = StartCoroutine(MissileLocking());
        }
    }

    /// <summary>
    /// Loops the locked sound for 4 seconds, then stops the cockpit sounds and clears the handle so
    /// a later lock can start a new alarm.
    /// </summary>
    private IEnumerator MissileLocked()
    {
        cockpitSounds.Play(cockpitSounds.snd_weaponLocked, loop: true);
        yield return new WaitForSeconds(4f);
        cockpitSounds.Stop();
        missileLockCoroutine = null;
        yield return null;
    }

    private IEnumerator MissileLocking()
    {
        cockpitSounds.Play(cockpitSounds.snd_weaponLocking, loop: true);
        yield return new WaitForSeconds(2f);
        // Stops playback only if the locking clip is still the one playing, so a different clip
        // started in the meantime keeps running.
        if (cockpitSounds.source.isPlaying)
        {
            if (cockpitSounds.source.clip == cockpitSounds.snd_weaponLocking.clip)
            {
                cockpitSounds.Stop();
            }
        }
        missileLockingCoroutine = null;
        yield return null;
    }

    public MainUI.RadarIcon radarIcon
    {
        get { return unit.radarIcon; }
    }

    /// <summary>
    /// These target accessors forward to unit, so the mech and its unit share one target state.
    /// </summary>
    public List<UnitEntity> targetedBy
    {
        get { return unit.targetedBy; }
    }
    public object target
    {
        get { return unit.target; }
        set { unit.target = value; }
    }
    public UnitEntity targetUnit // if target is a vehicle
    {
        get { return unit.targetUnit; }
    }
    public ZAnimDefRefNode targetStructure // if target is a structure
    {
        get { return unit.targetStructure; }
    }
    public Transform targetMainBody
    {
        get { return unit.targetMainBody; }
    }
    public Vector3 targetMainBodyCenter
    {
        get { return unit.targetMainBodyCenter; }
    }

    /// <summary>
    /// The getter creates a Variant for the current chassis on first read and binds it to this
    /// mech. The setter keeps one mech per variant: it releases the old variant only if that
    /// variant points at this mech, and accepts the new one only if no mech owns it. On acceptance,
    /// chassis is taken from the new variant and its actuators are reset.
    /// </summary>
    public Variant variant
    {
        get
        {
            if (_variant == null)
            {
                _variant = new Variant(chassis, true);
                _variant.mechUser = this;
            }
            return _variant;
        }
        set
        {
            if (value != _variant)
            {
                if (_variant != null)
                {
                    if (_variant.mechUser == this)
                    {
                        _variant.mechUser = null;
                    }
                }
                if (value.mechUser == null)
                {
                    _variant = value;
                    _variant.mechUser = this;
                    chassis = _variant.chassis;
                    value.ActuatorsReset();
                }
                else
                {
                    Debug.LogError("Another mech is using a variant you're trying to assign to this 'Mech!");
                }
            }
        }
    }

    /// <summary>
    /// Reading this creates the variant if none exists yet.
    /// </summary>
    private ZMechDFN mechDfn
    {
        get { return variant.mechDefinition; }
    }

    public float tonnage
    {
        get { return TonnageFromDFN(chassis, mechDfn); }
    }

    /// <summary>
    /// Eight chassis have a fixed tonnage that ignores the definition; for example an Atlas gives
    /// 100 whatever max_mass says. Any other chassis uses dfn.max_mass, or 0 when dfn is null.
    /// </summary>
    public static float TonnageFromDFN(Chassis chassis, ZMechDFN dfn)
    {
        switch (chassis)
        {
            case Chassis.Puma:
                return 35f;
            case Chassis.Atlas:
                return 100f;
            case Chassis.Clint:
                return 40f;
            case Chassis.Awesome:
                return 80f;
            case Chassis.Masakari:
                return 85f;
            case Chassis.Ryoken:
                return 55f;
            case Chassis.Centurion:
                return 50f;
            case Chassis.Catapult:
                return 65f;
        }
        if (dfn != null)
        {
            return dfn.max_mass;
        }
        return 0f;
    }

    /// <summary>
    /// Returns an alternative name for some chassis when the team type is Clan and the enum name
    /// otherwise. Clint gets its fixed name for every team type. For example Puma returns its clan
    /// name for Clan and "Puma" for InnerSphere.
    /// </summary>
    public static string ChassisLoreName(Chassis chassis, IFF.TeamType tType = IFF.TeamType.InnerSphere)
    {
        bool clan = tType == IFF.TeamType.Clan;
        switch (chassis)
        {
            case Chassis.Avatar:
                if (clan) return "Ripoff";
                break;
            case Chassis.Blackhawk:
                if (clan) return "Nova";
                break;
            case Chassis.Cauldron:
                if (clan) return "Ebon Jaguar";
                break;
            case Chassis.Daishi:
                if (clan) return "Dire Wolf";
                break;
            case Chassis.Madcat:
                if (clan) return "Timber Wolf";
                break;
            case Chassis.Puma:
                if (clan) return "Adder";
                break;
            case Chassis.Sunder:
                if (clan) return "Blasphemy";
                break;
            case Chassis.Thor:
                if (clan) return "Summoner";
                break;
            case Chassis.Vulture:
                if (clan) return "Mad Dog";
                break;
            case Chassis.Clint:
                return "Clint IIc";
            case Chassis.Masakari:
                if (clan) return "Warhawk";
                break;
            case Chassis.Ryoken:
                if (clan) return "Stormcrow";
                break;
            case Chassis.Loki:
                if (clan) return "Hellbringer";
                break;
        }
        return chassis.ToString();
    }

    /// <summary>
    /// False when the variant has no sensors part, otherwise that part's functional flag;
    /// activeProbe follows the same rule.
    /// </summary>
    public bool sensors
    {
        get
        {
            if (variant.sensors != null)
            {
                return variant.sensors.functional;
            }
            return false;
        }
    }
    public bool activeProbe
    {
        get
        {
            if (variant.activeProbe != null)
            {
                return variant.activeProbe.functional;
            }
            return false;
        }
    }
    /// <summary>
    /// True only with a functional c3Slave part, a mech that is not destroyed, power on and working
    /// sensors; c3Master uses the same four conditions.
    /// </summary>
    public bool c3Slave
    {
        get
        {
            if (variant.c3Slave != null)
            {
                return variant.c3Slave.functional && state != State.Destroyed && power && sensors;
            }
            return false;
        }
    }
    public bool c3Master
    {
        get
        {
            if (variant.c3Master != null)
            {
                return variant.c3Master.functional && state != State.Destroyed && power && sensors;
            }
            return false;
        }
    }

    public List<Critical> criticals
    {
        get { return variant.criticals; }
    }

    /// <summary>
    /// The getter forces _power to false once the mech is destroyed. The setter runs three stages
    /// against the old value. First, a locally simulated mech refuses to power up at high heat.
    /// Then a real change plays the power-up or shutdown sound, clears forcedShutdown on power-up
    /// and stops movement on shutdown. Last, the local networked player broadcasts PowerUp or
    /// ShutDown.
    /// </summary>
    public bool power //outside/inside box/bot
    {
        get
        {
            if (state == State.Destroyed)
            {
                _power = false;
            }
            return _power;
        }
        set
        {
            if (!remoteAIorOnlinePlayer)
            {
                if (value != _power)
                {
                    if (value)
                    {
                        // The limit is 30 × heatMultiplier; with a multiplier of 1, a power-up at
                        // heat 30 is turned into staying off, while at 29.9 it goes through.
                        if (heat >= (30 * Main.heatMultiplier))
                        {
                            value = false;
                        }
                    }
                }
            }
            // Remote mechs skip the heat check above and apply whatever value arrives.
            if (value != _power)
            {
                if (value)
                {
                    forcedShutdown = false;
                    if (sound_powerup != null)
                    {
                        AudioSource.PlayClipAtPoint(sound_powerup.clip, torso.position, reader.soundVolume);
                        // _firstPowerup is set on the first power-up that has a sound, even when
                        // betty is missing or the mech is not the player's, so the voice line
                        // plays at most once.
                        if (!_firstPowerup)
                        {
                            if (betty != null && controlMode == UnitEntity.ControlMode.Player)
                            {
                                betty.Play(betty.snd_firstPowerup);
                            }
                            _firstPowerup = true;
                        }
                    }
                }
                else
                {
                    // Shutting down cancels constant throttle and zeroes both the target speed and
                    // the movement need.
                    if (mNode.constantThrottle)
                    {
                        mNode.constantThrottle = false;
                    }
                    mNode.speedTarget = 0;
                    mNode.allMovementNeed = false;
                    if (sound_shutDown != null)
                    {
                        AudioSource.PlayClipAtPoint(sound_shutDown.clip, torso.position, reader.soundVolume);
                    }
                }
            }
            // Every stage compares against the old _power, which is overwritten only on the last
            // line.
            if (value != _power)
            {
                if (networkedLocalPlayer)
                {
                    if (!value)
                    {
                        netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.ShutDown, -2));
                    }
                    else
                    {
                        netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.PowerUp, -2));
                    }
                }
            }
            _power = value;

        }
    }

    public float timeOverheated
    {
        get { return _timeOverheated; }
        set { _timeOverheated = value; }
    }

    /// <summary>
    /// Heat is stored on unit; this property only forwards to it.
    /// </summary>
    private float _heat
    {
        get { return unit.heat; }
        set { unit.heat = value; }
    }
    /// <summary>
    /// In iceMode the setter does nothing, so heat stays where it is. For a remote mech the value
    /// is stored with no alarm or shutdown logic. Locally, warnings fire on crossings by testing
    /// the new value against the thresholds, while flags such as heatLevelHighest still read the
    /// old heat, because _heat is assigned only at the end.
    /// </summary>
    public float heat
    {
        get { return _heat; }
        set
        {
            if (!iceMode)
            {
                if (!remoteAIorOnlinePlayer)
                {
                    if (value != _heat)
                    {
                        bool bettyPresent = betty != null;
                        bool sounds = cockpitSounds != null;

                        // Thresholds are 25 for warning, 35 for core warning and 55 for highest,
                        // each times heatMultiplier. With a multiplier of 1, a rise from 30 to 36
                        // sets heatLevelCoreWarningNext but not enterHighest.
                        bool heatLevelHighestNext = IsheatLevelHighest(value);
                        bool heatLevelWarningNext = !heatLevelWarning && IsheatLevelWarning(value);
                        bool heatLevelCoreWarningNext = !heatLevelCoreWarning && IsheatCoreWarning(value);
                        bool enterHighest = !heatLevelHighest && heatLevelHighestNext;
                        bool leaveHighest = heatLevelHighest && !heatLevelHighestNext;
                        if (value > _heat) // heat rises
                        {
                            // Alrms first
                            if (sounds)
                            {
                                if (heatLevelCoreWarningNext)
                                {
                                    cockpitSounds.Play(cockpitSounds.snd_heatWarning, true);
                                }
                                if (enterHighest)
                                {
                                    cockpitSounds.Play(cockpitSounds.snd_heatWarning1, true);
                                }
                            }

                            // These branches test the old heat. With a multiplier of 1, a rise
                            // from 50 to 60 enters highest and starts its alarm, but on that call
                            // heatLevelHighest reads 50, so the core-warning branch only sets
                            // forcedShutdown. The power-off happens on a later rise made while
                            // heat is already 55 or more.
                            if (heatLevelHighest && !shutdownOverride) //shutdown
                            {
                                power = false;
                                forcedShutdown = true;
                                if (bettyPresent)
                                {
                                    betty.Play(betty.snd_shuttingDown, forcedPriority: false);
                                }
                            }
                            else if (heatLevelCoreWarning && !shutdownOverride)
                            {
                                forcedShutdown = true;
                            }
                            else if (heatLevelWarningNext)
                            {
                                if (bettyPresent)
                                {
                                    betty.Play(betty.snd_heatLevelCritical, flush: true);
                                }
                            }
                            if (heatLevelCoreWarningNext)
                            {
                                if (bettyPresent)
                                {
                                    betty.Play(betty.snd_coreMeltdown, forcedPriority: false);
                                }
                            }
                            // Lethal heat, 50 × heatMultiplier, is checked only while the old heat
                            // is already at core warning. Without an active override, or with
                            // power already off, it forces power off. With the override on and
                            // power on, the first functional autocannon critical whose ammo
                            // explodes gains criticalHitMultiplier × heat hits; at heat 52 that is
                            // 52 × criticalHitMultiplier.
                            if (isLocalOrPlayer)
                            {
                                if (heatLevelCoreWarning)
                                {
                                    float lethalHeat = 50 * Main.heatMultiplier;

                                    if (value >= lethalHeat)
                                    {
                                        if (shutdownOverride && power)
                                        {
                                            bool ammoExploded = false;
                                            foreach (Critical c in variant.criticals) //override on
                                            {
                                                if (c.functional)
                                                {
                                                    switch (c.blueprint.specificType)
                                                    {
                                                        case CriticalBlueprint.SpecificType.Arm_AC:
                                                        case CriticalBlueprint.SpecificType.Torso_AC:
                                                            {
                                                                if (c.blueprint.ammoExplodes)
                                                                {
                                                                    c.hits += Critical.criticalHitMultiplier * value;
                                                                    ammoExploded = true;
                                                                }
                                                                break;
                                                            }
                                                    }
                                                }
                                                // The break is inside the loop, so at most one
                                                // critical explodes per heat change.
                                                if (ammoExploded)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            power = false;
                                        }
                                    }
                                }
                            }
                        }
                        else if (value < _heat) // heat cools
                        {
                            // leaveHighest compares the old heat with the new value, so the top
                            // alarm stops once the new heat falls below 55 × heatMultiplier.
                            if (leaveHighest)
                            {
                                if (sounds)
                                {
                                    if (cockpitSounds.topHeatAlarm)
                                    {
                                        cockpitSounds.Stop();
                                    }
                                }
                            }
                            // This again tests the old heat, so recovery runs on a drop that
                            // starts below the core warning, for example from 34 to 33 with a
                            // multiplier of 1.
                            if (!heatLevelCoreWarning)
                            {

                                // A forced shutdown that has already been undone by powering up is
                                // cleared here, so it is not treated as forced any more.
                                if (forcedShutdown)
                                {
                                    if (power) // player turned it back on forcefully 
                                    {
                                        forcedShutdown = false;
                                    }
                                }

                                if (sounds) // Heat managed to drop below core warning threshold
                                {
                                    if (cockpitSounds.topHeatAlarm)
                                    {
                                        cockpitSounds.Stop();
                                    }
                                    if (cockpitSounds.anyHeatAlarm)
                                    {
                                        cockpitSounds.Stop();
                                    }
                                }

                                // Only a shutdown still flagged as forced is reversed here, and
                                // power = true also clears the flag through the power setter.
                                if (forcedShutdown)
                                {
                                    power = true;
                                }
                            }
                        }
                    }
                }
                // Stored for local and remote mechs alike after all the checks, which is why the
                // checks above saw the previous heat.
                _heat = value;
            }
        }
    }
    /// <summary>
    /// Maps a skin index to a suffix: 0 gives an empty suffix, 1 to 7 give lettered suffixes, and
    /// any other index, negatives included, falls back to index 7's suffix.
    /// </summary>
    internal static string SkinPrefix(int s)
    {
        return s switch
        {
            0 => "",
            1 => "_b",
            2 => "_c",
            3 => "_d",
            4 => "_e",
            5 => "_f",
            6 => "_g",
            7 => "_h",
            _ => "_h",
        };
    }
    /// <summary>
    /// Uses the same index mapping and the same fallback to index 7 as SkinPrefix, so a suffix and
    /// its name always come from the same index.
    /// </summary>
    internal static string SkinName(int s)
    {
        return s switch
        {
            0 => "GUNMETAL",
            1 => "SUNFIRE",
            2 => "DESERT",
            3 => "WASP",
            4 => "SLATE",
            5 => "JUNGLE",
            6 => "ARCTIC",
            7 => "SPECTRE",
            _ => "SPECTRE",
        };
    }
    /// <summary>
    /// Tests the stored heat against 35 × heatMultiplier; IsheatCoreWarning applies the same test
    /// to a value that has not been stored yet.
    /// </summary>
    public bool heatLevelCoreWarning
    {
        get { return heat >= 35 * Main.heatMultiplier; } //Heat core alarm
    }
    public bool IsheatCoreWarning(float val)
    {
        return val >= 35 * Main.heatMultiplier;
    }
    /// <summary>
    /// HeatWarningCheck and IsheatLevelWarning apply the same 25 × heatMultiplier test to a given
    /// value.
    /// </summary>
    public bool heatLevelWarning
    {
        get { return heat >= 25 * Main.heatMultiplier; } //Heat warning alarm
    }
    public bool HeatWarningCheck(float inHeat)
    {
        return inHeat >= 25 * Main.heatMultiplier;
    }
    public bool IsheatLevelWarning(float val)
    {
        return val >= 25 * Main.heatMultiplier; //Heat warning alarm
    }
    /// <summary>
    /// Tests the stored heat against 55 × heatMultiplier, which is above the lethal 50 ×
    /// heatMultiplier used in the heat setter.
    /// </summary>
    public bool heatLevelHighest
    {
        get { return heat >= 55 * Main.heatMultiplier; } //Heat warning high, shutdown
    }

    public bool IsheatLevelHighest(float val) //Heat warning high, shutdown
    {
        return val >= 55 * Main.heatMultiplier;
    }

    /// <summary>
    /// While shutdownOverride is on, reading this clears the flag and returns false, and writes
    /// skip the timer reset. With the override off, clearing the flag resets forcedShutdownTimer to
    /// 0. The value is stored in every case.
    /// </summary>
    private bool forcedShutdown
    {
        get
        {
            if (shutdownOverride)
            {
                _forcedShutdown = false;
            }
            return _forcedShutdown;
        }
        set
        {
            if (!shutdownOverride)
            {
                if (value != _forcedShutdown)
                {
                    if (!value)
                    {
                        forcedShutdownTimer = 0;
                    }
                }
            }
            _forcedShutdown = value;

        }
    }

    /// <summary>
    /// Turning the override on clears forcedShutdown before the new value is stored, so the
    /// override is still off then and the timer reset applies. The voice line plays on every
    /// assignment, on or off, even when the value does not change.
    /// </summary>
    public bool shutdownOverride
    {
        get { return _shutdownOverride; }
        set
        {
            if (value)
            {
                forcedShutdown = false;
            }
            if (betty != null)
            {
                betty.Play(betty.snd_shutdownOverride, flush: true);
            }
            _shutdownOverride = value;
        }
    }
}
