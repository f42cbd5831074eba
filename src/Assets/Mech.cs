/*
 * Extends the Mech component with its lazily created UnitEntity, per-attacker threat totals that
 * can retarget mechs not under player control, a queue of special criticals served one at a time
 * as the active coolant pod, chassis availability rules and the encoding of mech data into network
 * packets. Each packet builder follows one pattern: an NBPCustomData with a data type and
 * myNetSubID, a payload written with a BinaryWriter, then a NetBenchPacket from this client's ID
 * to a destination. Armor, damage, internal damage and criticals are sent at once, while the
 * header and the state bundle are returned to the caller. Network_StateBundle keeps a cursor in
 * _lastPacketType across calls and compares values against caches in netVars, so it writes only
 * changed values and resumes where the last call stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using System;
using UnityEngine.Networking;
using System.IO;
using System.Linq;

public partial class Mech : MonoBehaviour
{
    //Personalization
    public GameObject headLight;
    public Light selfLightComponent;
    public Light headLightComponent;
    public Light cockpitLightComponent;

    /// <summary>
    /// Creates the UnitEntity on the first read. If _unit is still null, a component is added,
    /// typed as Mech, owned by this mech and set up. If _unit was already assigned before the first
    /// read, it is kept and SetUp is not called here. After that, _unitSet skips the check, so
    /// later reads return _unit without testing it again.
    /// </summary>
    public UnitEntity unit
    {
        get
        {
            if (!_unitSet)
            {
                if (_unit == null)
                {
                    _unit = gameObject.AddComponent<UnitEntity>();
                    _unit.unitType = UnitEntity.UnitType.Mech;
                    _unit.owner = this;
                    _unit.SetUp();
                }
                _unitSet = true;
            }
            return _unit;
        }
    }

    UnitEntity _unit;
    /// <summary>
    /// Running threat per attacking unit. Threat only adds to these totals and never lowers them.
    /// </summary>
    Dictionary<UnitEntity, float> _threats;
    public Dictionary<UnitEntity, float> threats
    {
        get
        {
            if (_threats == null)
            {
                _threats = new Dictionary<UnitEntity, float>();
            }
            return _threats;
        }
    }
    internal UnitEntity lastHit;
    /// <summary>
    /// Adds threat to fromUnit's running total and, for mechs not under player control, may switch
    /// target to fromUnit. A switch needs a current target other than fromUnit, both units to be
    /// enemies of this mech's IFF, and either no threat entry for the current target or a strictly
    /// larger total for fromUnit. Example: the target holds 5, and fromUnit had 3 and receives 4; 7
    /// &gt; 5, so fromUnit becomes the target. At exactly 5 the current target is kept.
    /// </summary>
    public void Threat(UnitEntity fromUnit, float threat)
    {
        if (fromUnit != this)
        {
            if (!threats.ContainsKey(fromUnit))
            {
                threats.Add(fromUnit, 0f);
            }
            lastHit = fromUnit;

            threats[fromUnit] += threat;

            // With no current target, nothing is retargeted here, so a first attacker does not
            // become the target through this method.
            if(fromUnit != targetUnit && targetUnit != null)
            {
                if (iff.IsEnemy(fromUnit.iff))
                {
                    if (iff.IsEnemy(targetUnit.iff))
                    {
                        // Player-controlled mechs keep the target they already have.
                        if(controlMode != UnitEntity.ControlMode.Player)
                        {
                            if (threats.ContainsKey(targetUnit))
                            {
                                if (threats[fromUnit] > threats[targetUnit])
                                {
                                    target = fromUnit;
                                }
                            }
                            else
                            {
                                // A target that never dealt threat has no entry, so it loses to
                                // any enemy attacker.
                                target = fromUnit;
                            }
                        }
                    }
                }
            }
        }
    }

    float _respawnTimer;
    /// <summary>
    /// The setter acts only when the value changes. When the timer reaches exactly zero for a
    /// networked local player under player control, it posts the respawn prompt through HDock with
    /// float.PositiveInfinity as the last argument. Assigning zero again while it is already zero
    /// posts nothing.
    /// </summary>
    private float respawnTimer
    {
        get
        {
            return _respawnTimer;
        }
        set
        {
            if(value != _respawnTimer)
            {
                if(value == 0f)
                {
                    if (networkedLocalPlayer && controlMode == UnitEntity.ControlMode.Player)
                    {
                        HDock.AddEntry("Press fire button to respawn.", 2, float.PositiveInfinity);
                    }
                }
                _respawnTimer = value;
            }
        }
    }

    /// <summary>
    /// Maps a mech part to its fire point list. LegL, LegR and any other part not listed return
    /// null, so callers must handle null.
    /// </summary>
    internal LinkedList<Firepoint> FirepointListFromPart(Critical.MechPart part)
    {
        switch(part)
        {
            case Critical.MechPart.Head:
                return firePoints_Head;
            case Critical.MechPart.TorsoC:
                return firePoints_TorC;
            case Critical.MechPart.TorsoL:
                return firePoints_TorL;
            case Critical.MechPart.TorsoR:
                return firePoints_TorR;
            case Critical.MechPart.ArmL:
                return firePoints_armL;
            case Critical.MechPart.ArmR:
                return firePoints_armR;
        }
        return null;
    }
    /// <summary>
    /// Sorts a chassis into a ChassisGame group. A chassis not named in any case falls to default
    /// and gives Mech3; for example, Atlas gives PM and Raven gives UnMech3.
    /// </summary>
    internal static ChassisGame ChassisFromGame(Chassis chas)
    {
        switch(chas)
        {
            default:
                return ChassisGame.Mech3;
            case Chassis.Atlas:
            case Chassis.Awesome:
            case Chassis.Centurion:
            case Chassis.Clint:
            case Chassis.Masakari:
            case Chassis.Ryoken:
                return ChassisGame.PM;
            case Chassis.Catapult:
            case Chassis.Raven:
            case Chassis.Loki:
            case Chassis.Hollander:
            case Chassis.BlackHawkKU:
            case Chassis.ClintIS:
            case Chassis.BlackHawkSd:
            case Chassis.CenturionOM:
                return ChassisGame.UnMech3;

        }
    }
    /// <summary>
    /// Decides whether a chassis may be chosen. The year check comes first: a chassis whose
    /// ChasYear is later than Main.year is rejected whatever its group. After that, Mech3 chassis
    /// pass and PM chassis depend on the usePMData flags. In the default branch only Catapult
    /// passes, so Raven returns false while Catapult returns true once its year is reached.
    /// </summary>
    internal static bool ChassisAvailable(Chassis chas)
    {
        if(ChasYear(chas) > Main.year)
        {
            return false;
        }
        switch(ChassisFromGame(chas))
        {
            case ChassisGame.Mech3:
                return true;
            case ChassisGame.PM:
                // When networked with fullAuthLocal, both the net bench wrapper's flag and the
                // local flag must be set. When networked without it, PM chassis pass regardless of
                // either flag. Offline, only the local flag counts.
                if(Main.reader.networked)
                {
                    if(Main.reader.network.fullAuthLocal)
                    {
                        return Main.reader.netBenchWrapper.usePMData && Main.reader.usePMData;
                    }
                    return true;
                }
                else
                {
                    return Main.reader.usePMData;
                }
            default:
                return chas == Chassis.Catapult;
        }
    }

    /// <summary>
    /// Plays Betty's clip for the new fire mode. A null betty, or any mode other than these three,
    /// plays nothing.
    /// </summary>
    internal void Betty_FireModeChangeNotify(UnitEntity.FireMode value, UnitEntity.FireMode previousFireMode)
    {
        if (betty != null)
        {
            switch (value)
            {
                case UnitEntity.FireMode.Linked:
                    betty.Play(betty.snd_linkFire);
                    break;
                case UnitEntity.FireMode.Single:
                    betty.Play(betty.snd_singleFire);
                    break;
                case UnitEntity.FireMode.Group:
                    betty.Play(betty.snd_groupFire);
                    break;
            }
        }
    }

    List<Critical> _coolantPods;
    /// <summary>
    /// Built once from the variant's criticals whose blueprint has SpecificType.Special, in variant
    /// order, with each one's customInt1 reset to 0. _coolantFetch stops the scan from running
    /// twice. If the variant is null at the first read, or _coolantPods is null again later, the
    /// getter returns an empty list without scanning.
    /// </summary>
    public List<Critical> coolantPods
    {
        get
        {
            if(_coolantPods == null)
            {
                _coolantPods = new List<Critical>();
                if(!_coolantFetch)
                {
                    _coolantFetch = true;
                    if(variant != null)
                    {
                        foreach(Critical c in variant.criticals)
                        {
                            if(c.blueprint.specificType == CriticalBlueprint.SpecificType.Special)
                            {
                                // coolantPod drops a pod once this counter reaches 4, so each
                                // queued pod starts with a fresh count.
                                c.customInt1 = 0;
                                _coolantPods.Add(c);
                            }
                        }
                    }
                }
            }
            return _coolantPods;
        }
    }
    /// <summary>
    /// Runs only while powered and not destroyed. It restarts the cockpit move sound, then cancels
    /// any pending group announcement, so rapid group changes leave only the latest one. The Betty
    /// announcement starts only when the bettyWeapons quick setting is on.
    /// </summary>
    internal void BettyAndCockpit_WeaponGroupChange(Critical.Group newG)
    {
        if(power && state != State.Destroyed)
        {
            if(cockpitSounds.source.isPlaying)
            {
                cockpitSounds.Stop();
            }
            cockpitSounds.Play(cockpitSounds.mechlab_move);
            if(changeGroupSay_rutine != null)
            {
                StopCoroutine(changeGroupSay_rutine);
                changeGroupSay_rutine = null;
            }
            if (reader.quickSettings.bettyWeapons)
            {
                betty.Stop();
                changeGroupSay_rutine = StartCoroutine(ChangeGroup_Say(newG));
            }
        }
    }

    bool _coolantFetch;
    Critical _coolantPod;
    /// <summary>
    /// Returns the active coolant pod, advancing through coolantPods as needed. The current pod is
    /// dropped when its customInt1 reaches 4 or it stops being functional, and the next pod is then
    /// taken from the front of the queue. A functional pod ends the loop; a non-functional one is
    /// dropped on the next pass. Example: with no current pod and a queue of [A broken, B working],
    /// pass one takes A and loops, and pass two drops A and returns B. Each pass either removes an
    /// entry or breaks, so an empty queue yields null.
    /// </summary>
    public Critical coolantPod
    {
        get
        {
            while (true)
            {
                if (_coolantPod != null)
                {
                    if (_coolantPod.customInt1 >= 4 ||
                        !_coolantPod.functional)
                    {
                        _coolantPod = null;
                    }
                }
                if (_coolantPod == null)
                {
                    if (coolantPods.Count > 0)
                    {
                        _coolantPod = coolantPods[0];
                        coolantPods.RemoveAt(0);
                    }
                }
                if (_coolantPod != null)
                {
                    if (_coolantPod.functional)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            return _coolantPod;
        }
    }

    public bool net_jumpNeed;
    public Main reader
    {
        get
        {
            return Main.reader;
        }
    }
    NBNetworkingVariables _netvars;
    /// <summary>
    /// Created lazily only when this mech is a networked local player. Otherwise it returns
    /// _netvars unchanged, which is null unless it was created earlier. Network_StateBundle
    /// dereferences it, so that method needs a networked local player.
    /// </summary>
    private NBNetworkingVariables netVars
    {
        get
        {
            if (networkedLocalPlayer)
            {
                if (_netvars == null)
                {
                    _netvars = new NBNetworkingVariables();
                    _netvars.owner = this;
                }
            }
            return _netvars;
        }
    }
    public NetBenchCharacter myNetworkController
    {
        get
        {
            return unit.myNetworkController;
        }
    }
    /// <summary>
    /// Ignores a zero-magnitude knock. Otherwise a coroutine applies the recoil at the end of the
    /// frame.
    /// </summary>
    internal void ImpactForceApply(Vector3 localizedPoint, Vector3 knockVector)
    {
        if (knockVector.magnitude > 0)
        {
            StartCoroutine(ImpactForceApply_AfterFrame(localizedPoint, knockVector));
        }
    }
    /// <summary>
    /// The state check runs after the wait, so a mech destroyed during the same frame gets no
    /// recoil.
    /// </summary>
    IEnumerator ImpactForceApply_AfterFrame(Vector3 localizedPoint, Vector3 knockVector)
    {
        yield return new WaitForEndOfFrame();
        if (state != State.Destroyed)
        {
            TorsoTwistRecoil(localizedPoint, knockVector, true);
        }
    }
    /// <summary>
    /// Spawns a bot in a new GameObject at the given position. Variant, control mode and IFF are
    /// set before SetUp, and RespawnOnRemote runs after it, so peers receive the set-up variant and
    /// a forced state bundle.
    /// </summary>
    internal static Mech SpawnNetAILocal(VariantMini vari, IFF iFF, Vector3 position, CustomAreaMechSpawner camek = null)
    {
        GameObject go = new GameObject("Online bot");
        go.transform.position = position;
        Mech mech = go.AddComponent<Mech>();
        mech.localCamek = camek;
        mech.variant = (Variant)vari;
        mech.controlMode = UnitEntity.ControlMode.NetAILocal;
        mech.iff = iFF;
        mech.SetUp();
        mech.RespawnOnRemote();
        return mech;
    }
    /// <summary>
    /// Sends variant and respawn data, then a forced state bundle, both to from. When appendIFF is
    /// set, a reliable IFF packet carrying iff.id follows; it is built with -2 as its last
    /// argument, not from.
    /// </summary>
    internal void RespawnOnRemote(int from = -2, bool appendIFF = false)
    {
        SendVariantAndRespawnData(from);
        SendMainStateBundleForced(from);
        if (appendIFF)
        {
            netBench.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.IFF, iff.id, -2));
        }
    }
    public NetBenchCharacter myNetworkControllerRaw
    {
        get
        {
            return unit.myNetworkControllerRaw;
        }
        set
        {
            unit.myNetworkControllerRaw = value;
        }
    }
    /// <summary>
    /// Null when Main.reader has no net bench wrapper.
    /// </summary>
    public NetBench netBench
    {
        get
        {
            NetBench ret = null;
            if (reader.netBenchWrapper != null)
            {
                ret = reader.netBenchWrapper.netBench;
            }
            return ret;
        }
    }
    /// <summary>
    /// validNetworkID, networkedLocalPlayer and isLocalOrPlayer all forward to unit, so the first
    /// read of any of them creates the UnitEntity.
    /// </summary>
    public int validNetworkID
    {
        get
        {
            return unit.validNetworkID;
        }
    }
    public bool networkedLocalPlayer
    {
        get
        {
            return unit.networkedLocalPlayer;
        }
    }
    public bool isLocalOrPlayer
    {
        get
        {
            return unit.isLocalOrPlayer;
        }
    }
    bool _net_jumping;
    /// <summary>
    /// The setter sends a JumpNeed packet when the flag turns on and a JumpUnNeed packet when it
    /// turns off. Packets go only for networked local players and only on a real change, but the
    /// new value is always stored. Setting true twice sends one packet.
    /// </summary>
    bool net_jumping
    {
        get
        {
            return _net_jumping;
        }
        set
        {
            if(value != _net_jumping)
            {
                if(value)
                {
                    if (networkedLocalPlayer)
                    {
                        var p = unit.Network_TriggerPacket(NetWrapper.DataType.JumpNeed);
                        netBench.SendReliableFile(p);
                    }
                }
                else
                {
                    if (networkedLocalPlayer)
                    {
                        var p = unit.Network_TriggerPacket(NetWrapper.DataType.JumpUnNeed);
                        netBench.SendReliableFile(p);
                    }
                }

                _net_jumping = value;
            }
        }
    }

    bool _net_fwdNeed;
    /// <summary>
    /// Follows the same change-only pattern as net_jumping, with ForwardNeed and ForwardUnNeed
    /// packets.
    /// </summary>
    public bool net_fwdNeed
    {
        get
        {
            return _net_fwdNeed;
        }
        set
        {
            if (value != _net_fwdNeed)
            {
                if (value)
                {
                    if (networkedLocalPlayer)
                    {
                        var p = unit.Network_TriggerPacket(NetWrapper.DataType.ForwardNeed);
                        netBench.SendReliableFile(p);
                    }
                }
                else
                {
                    if (networkedLocalPlayer)
                    {
                        var p = unit.Network_TriggerPacket(NetWrapper.DataType.ForwardUnNeed);
                        netBench.SendReliableFile(p);
                    }
                }
                _net_fwdNeed = value;
            }
        }
    }

    bool _net_bwdNeed;
    /// <summary>
    /// Mirrors net_fwdNeed, with BackwardNeed and BackwardUnNeed packets.
    /// </summary>
    public bool net_bwdNeed
    {
        get
        {
            return _net_bwdNeed;
        }
        set
        {
            if (value != _net_bwdNeed)
            {
                if (value)
                {
                    if (networkedLocalPlayer)
                    {
                        var p = unit.Network_TriggerPacket(NetWrapper.DataType.BackwardNeed);
                        netBench.SendReliableFile(p);
                    }
                }
                else
                {
                    if (networkedLocalPlayer)
                    {
                        var p = unit.Network_TriggerPacket(NetWrapper.DataType.BackwardUnNeed);
                        netBench.SendReliableFile(p);
                    }
                }

                _net_bwdNeed = value;
            }
        }
    }
    /// <summary>
    /// Cursor for Network_StateBundle. It persists between calls, so each bundle resumes at the
    /// category where the last one stopped.
    /// </summary>
    LastPacketType _lastPacketType;
    private List<NetBenchPacket> _spacedReliablePackets = new List<NetBenchPacket>();
    /// <summary>
    /// Builds the variant header without sending it: int 10, the chassis as an int, then
    /// variant.skin. Its framing matches the criticals packets, which share the VariantData type
    /// but start with 11.
    /// </summary>
    public NetBenchPacket Network_VariantHeader(int destiny = -2)
    {
        NBPCustomData packet = new NBPCustomData();
        packet.dType = NetWrapper.DataType.VariantData;
        packet.subID = myNetSubID;

        // Disposing the BinaryWriter closes ms, but MemoryStream.ToArray still returns the written
        // bytes after the stream is closed.
        MemoryStream ms = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(ms))
        {
            writer.Write(10);
            writer.Write((int)variant.chassis);
            writer.Write(variant.skin);
        }
        packet.data = ms.ToArray();
        NetBenchPacket ret = new NetBenchPacket()
        {
            data1 = packet.sequenced,
            from = reader.netBenchWrapper.netBench.myClientID,
            to = destiny,
        };
        return ret;
    }
    /// <summary>
    /// Sends internal damage per part at once, as eight values in a fixed order that the reader
    /// must follow. ArmL is followed by LegL, and only then by ArmR and LegR.
    /// </summary>
    public void Network_VariantInternalDamage(int destiny = -2)
    {
        NBPCustomData packet = new NBPCustomData();
        packet.dType = NetWrapper.DataType.VariantInternalDamage;
        packet.subID = myNetSubID;

        MemoryStream ms = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(ms))
        {
            writer.Write(variant.GetInternals_Damage(Critical.MechPart.Head));
            writer.Write(variant.GetInternals_Damage(Critical.MechPart.TorsoC));
            writer.Write(variant.GetInternals_Damage(Critical.MechPart.TorsoL));
            writer.Write(variant.GetInternals_Damage(Critical.MechPart.TorsoR));
            writer.Write(variant.GetInternals_Damage(Critical.MechPart.ArmL));
            writer.Write(variant.GetInternals_Damage(Critical.MechPart.LegL));
            writer.Write(variant.GetInternals_Damage(Critical.MechPart.ArmR));
            writer.Write(variant.GetInternals_Damage(Critical.MechPart.LegR));
        }
        packet.data = ms.ToArray();
        NetBenchPacket np = new NetBenchPacket()
        {
            data1 = packet.sequenced,
            from = reader.netBenchWrapper.netBench.myClientID,
            to = destiny,
        };
        netBench.SendReliableFile(np);
    }
    /// <summary>
    /// Sends armorTons, then armor totals for eleven locations, with each torso front value next to
    /// its back value. Network_VariantDamage uses the same order.
    /// </summary>
    public void Network_VariantArmor(int destiny = -2)
    {
        NBPCustomData packet = new NBPCustomData();
        packet.dType = NetWrapper.DataType.VariantArmor;
        packet.subID = myNetSubID;

        MemoryStream ms = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(ms))
        {
            writer.Write(variant.armorTons);

            writer.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.Head));
            writer.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoC));
            writer.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoC_B));
            writer.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoL));
            writer.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoL_B));
            writer.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoR));
            writer.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoR_B));
            writer.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.ArmL));
            writer.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.LegL));
            writer.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.ArmR));
            writer.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.LegR));
        }
        packet.data = ms.ToArray();
        NetBenchPacket np = new NetBenchPacket()
        {
            data1 = packet.sequenced,
            from = reader.netBenchWrapper.netBench.myClientID,
            to = destiny,
        };
        netBench.SendReliableFile(np);
    }
    /// <summary>
    /// Uses the same layout as Network_VariantArmor, including the leading armorTons, but with
    /// damage totals per location.
    /// </summary>
    public void Network_VariantDamage(int destiny = -2)
    {
        NBPCustomData packet = new NBPCustomData();
        packet.dType = NetWrapper.DataType.VariantDamage;
        packet.subID = myNetSubID;

        MemoryStream ms = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(ms))
        {
            writer.Write(variant.armorTons);

            writer.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.Head));
            writer.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.TorsoC));
            writer.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.TorsoC_B));
            writer.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.TorsoL));
            writer.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.TorsoL_B));
            writer.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.TorsoR));
            writer.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.TorsoR_B));
            writer.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.ArmL));
            writer.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.LegL));
            writer.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.ArmR));
            writer.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.LegR));
        }
        packet.data = ms.ToArray();
        NetBenchPacket np = new NetBenchPacket()
        {
            data1 = packet.sequenced,
            from = reader.netBenchWrapper.netBench.myClientID,
            to = destiny,
        };
        netBench.SendReliableFile(np);
    }
    /// <summary>
    /// For networked local players, sends one reliable VariantData packet per critical. Each starts
    /// with int 11, then the blueprint id, part, customInt1, group, three flags and two floats. A
    /// failed send is logged and the loop moves on to the next critical.
    /// </summary>
    public void Network_SendVariantCriticals(int destiny = -2)
    {
        if (networkedLocalPlayer)
        {
            foreach (Critical crit in variant.criticals)
            {
                NBPCustomData packet = new NBPCustomData();
                packet.dType = NetWrapper.DataType.VariantData;
                packet.subID = myNetSubID;

                MemoryStream ms = new MemoryStream();
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    writer.Write(11);
                    writer.Write(crit.blueprint.id);
                    writer.Write((int)crit.mechPart);
                    writer.Write(crit.customInt1);
                    writer.Write((int)crit.group);
                    writer.Write(crit.customFlag1);
                    writer.Write(crit.customFlag2);
                    writer.Write(crit.customFlag3);
                    writer.Write(crit.customFloat1);
                    writer.Write(crit.customFloat2);
                }
                packet.data = ms.ToArray();
                NetBenchPacket np = new NetBenchPacket()
                {
                    data1 = packet.sequenced,
                    from = reader.netBenchWrapper.netBench.myClientID,
                    to = destiny,
                };
                NetworkError error = netBench.SendReliableFile(np, 1);
                if (error != NetworkError.Ok)
                {
                    Debug.LogError("Error: " + error.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Encodes changed state as tagged values, cycling through Rotation, Torso, VerticalSpeed,
    /// TurnSpeedStick, Heat, Coordinates and Aim. Each category runs only while currentSize is
    /// under maxSize or forceUpdate is set. It writes an int tag and a value only when the value
    /// differs from its netVars cache, then advances the cursor. The cursor never wraps within a
    /// call: after Aim it becomes Movement, which the next call turns back into Rotation. A forced
    /// call covers only the categories from the cursor through Aim.
    /// </summary>
    public NetBenchPacket Network_StateBundle(int destiny = -2, bool forceUpdate = false)
    {
        NBPCustomData packet = new NBPCustomData();
        packet.dType = NetWrapper.DataType.Vectors;
        packet.subID = myNetSubID;

        // The budget is checked before each category, not after, so one category can push the
        // payload past 32 bytes. Example: starting at Coordinates with all three axes changed
        // writes 3 × (4 + 4) = 24 bytes; since 24 < 32, Aim adds 4 + 12 = 16, giving 40.
        long maxSize = 32;//total packet + header
        long currentSize = 0;

        MemoryStream ms = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(ms);
        // Movement only marks a finished cycle, so a new cycle begins at Rotation.
        if(_lastPacketType == LastPacketType.Movement)
        {
            _lastPacketType = LastPacketType.Rotation;
        }
        if (_lastPacketType == LastPacketType.Rotation)
        {
            // currentSize is still 0 here, so this category is never skipped for size.
            if (currentSize < maxSize || forceUpdate)
            {
                var newV = mNode.nodeDirection;
                if (newV != netVars.oldNodeDirection || forceUpdate)
                {
                    var oldS = ms.Length;
                    writer.Write(2);
                    writer.Write(newV); //4
                    currentSize += ms.Length - oldS;

                    netVars.oldNodeDirection = newV;
                }
                _lastPacketType = LastPacketType.Torso;
            }
        }
        if (_lastPacketType == LastPacketType.Torso)
        {
            // When a size check fails, the cursor stays put and every later block is skipped
            // because its cursor test fails. The next call resumes at this category.
            if (currentSize < maxSize || forceUpdate)
            {
                if (torsoTwist.x != netVars.oldTorsoX || torsoTwist.y != netVars.oldTorsoY || forceUpdate)
                {
                    var oldS = ms.Length;
                    writer.Write(9);
                    writer.Write(torsoTwist.x);
                    writer.Write(torsoTwist.y);
                    currentSize += ms.Length - oldS;

                    netVars.oldTorsoX = torsoTwist.x;
                    netVars.oldTorsoY = torsoTwist.y;
                }
                _lastPacketType = LastPacketType.VerticalSpeed;
            }
        }
        if (_lastPacketType == LastPacketType.VerticalSpeed)
        {
            if (currentSize < maxSize || forceUpdate)
            {
                // && binds tighter than ||, so this reads as (airborne and changed) or forced. A
                // grounded mech sends no vertical speed unless forced.
                if (mNode.airborne && mNode.speedVertical != netVars.oldYSpeed || forceUpdate)
                {
                    var oldS = ms.Length;
                    writer.Write(4);
                    writer.Write(mNode.speedVertical); //4
                    currentSize += ms.Length - oldS;

                    netVars.oldYSpeed = mNode.speedVertical;
                }
                _lastPacketType = LastPacketType.TurnSpeedStick;
            }
        }
        if (_lastPacketType == LastPacketType.TurnSpeedStick)
        {
            if (currentSize < maxSize || forceUpdate)
            {
                if (mNode.turningSpeedStick != netVars.oldTSspeed || forceUpdate)
                {
                    var oldS = ms.Length;
                    writer.Write(12);
                    writer.Write(mNode.turningSpeedStick); //4
                    currentSize += ms.Length - oldS;

                    netVars.oldTSspeed = mNode.turningSpeedStick;
                }
                _lastPacketType = LastPacketType.Heat;
            }
        }
        if (_lastPacketType == LastPacketType.Heat)
        {
            if (currentSize < maxSize || forceUpdate)
            {
                if (heat != netVars.oldHeat || forceUpdate)
                {
                    var oldS = ms.Length;
                    writer.Write(8);
                    writer.Write(heat); //4
                    currentSize += ms.Length - oldS;

                    netVars.oldHeat = heat;
                }
                _lastPacketType = LastPacketType.Coordinates;
            }
        }
        if (_lastPacketType == LastPacketType.Coordinates)
        {
            // Each axis is compared and tagged separately (5, 6, 7), so a move along one axis
            // costs 8 bytes rather than 24.
            if (currentSize < maxSize || forceUpdate)
            {
                if (mNode.transform.position.x != netVars.oldPosX || forceUpdate)
                {
                    var oldS = ms.Length;
                    writer.Write(5);
                    writer.Write(mNode.transform.position.x);
                    currentSize += ms.Length - oldS;

                    netVars.oldPosX = mNode.transform.position.x;
                }
                if (mNode.transform.position.y != netVars.oldPosY || forceUpdate)
                {
                    var oldS = ms.Length;
                    writer.Write(6);
                    writer.Write(mNode.transform.position.y);
                    currentSize += ms.Length - oldS;

                    netVars.oldPosY = mNode.transform.position.y;
                }
                if (mNode.transform.position.z != netVars.oldPosZ || forceUpdate)
                {
                    var oldS = ms.Length;
                    writer.Write(7);
                    writer.Write(mNode.transform.position.z);
                    currentSize += ms.Length - oldS;

                    netVars.oldPosZ = mNode.transform.position.z;
                }
                _lastPacketType = LastPacketType.Aim;
            }
        }
        if (_lastPacketType == LastPacketType.Aim)
        {
            if (currentSize < maxSize || forceUpdate)
            {
                if (netVars.oldAimPoint != aimPoint.position || forceUpdate)
                {
                    var oldS = ms.Length;
                    writer.Write(3);
                    writer.Write(aimPoint.position.x);//4*3
                    writer.Write(aimPoint.position.y);
                    writer.Write(aimPoint.position.z);
                    currentSize += ms.Length - oldS;

                    netVars.oldAimPoint = aimPoint.position;
                }
                _lastPacketType = LastPacketType.Movement;
            }
        }

        // An empty stream means every category visited was unchanged, so null is returned instead
        // of an empty packet, and callers must check for it.
        if (ms.Length != 0)
        {
            packet.data = ms.ToArray();
            NetBenchPacket np = new NetBenchPacket()
            {
                data1 = packet.sequenced,
                from = reader.netBenchWrapper.netBench.myClientID,
                to = destiny,
            };
            return np;
        }
        return null;
    }

    LinkedList<Firepoint> _firePoints_Head, _firePoints_armL, _firePoints_armR, _firePoints_TorC, _firePoints_TorL, _firePoints_TorR;
    LinkedListNode<Firepoint> lastUsed_ArmR, lastUsed_ArmL, lastUsed_TorC, lastUsed_TorL, lastUsed_TorR, lastUsed_Head;
    public Task task;
    public AudioSource engineSound;
    public AudioSource jumpJetSound;
    public Betty betty;
    public CockpitSounds cockpitSounds;
    public AStar.Path path;
    float _instability = 0;
    private Variant _variant;
    bool _firstPowerup = false;
    bool _power = false;
    float _timeOverheated = 0;
    public bool iceMode;
    bool _forcedShutdown;
    float forcedShutdownTimer;
    bool _shutdownOverride;
    public bool skipCoolingThisCycle = false;
    public float jumpjetFuel = 7;
    Coroutine missileLockingCoroutine, missileLockCoroutine;

    private ZMechDFN _mechDfn;
    public Chassis chassis;
    State _state = State.Motion;
    public MovementNode mNode;
    public CustomAnimator myAnimator;
    [Space]
    public AnimationClip
        anim_Stand,
        anim_Step,
        anim_Walk,
        anim_Trot,
        anim_Run,
        anim_Limp,
        anim_LimpB,
        anim_fallf,
        anim_fallb,
        anim_getupf,
        anim_getupb,
        anim_collapse;
    public AnimationCurve speedBlendCurve, speedBlendCurveLimp;

    public AnimationCurve footStepCurve_walk_L, footStepCurve_walk_R, footStepCurve_trot_L, footStepCurve_trot_R;
    ZSound footTestSound;
    ZSound sound_destroyed;
    ZSound sound_powerup;
    ZSound sound_shutDown, sound_landing, sound_fallen, sound_flush;

    float _footR_stepDown, _footL_stepDown;
    Quaternion footL_plantedRot, footR_plantedRot;
    CameraMode _cameraMode = CameraMode.NORMAL;
    Vector2 _torsoLock_mousePosition = Vector2.zero;

    bool _torsoTwistLock = false;
    float torsoTwistLockToggleTimer = 0f;
    public Quaternion torsoTwistRotation;
    public Quaternion torsoTwistCameraRotation;
    public Vector3 torsoTwist;
    public Vector3 torsoNudge;
    public Quaternion turningRotationPush;
    Transform cameraNodes_center;
    Transform cameraNode_2;
    Transform cameraNode_3;
    public Vector3 hipStandPosition;
    public Vector3 getupForwardOffset;

    public float
        animation_Translation_Step,
        animation_Translation_Walk,
        animation_Translation_Trot,
        animation_Translation_Run,
        animation_Translation_Limp,
        animation_Translation_Limpb,
        animation_Speed_Step,
        animation_Speed_Walk,
        animation_Speed_Trot,
        animation_Speed_Run,
        animation_Speed_Limp,
        animation_Speed_Limpb;
    Transform head, cockpit, _torsoPolygons, _torsoShadowCaster;
    public Transform torso;
    MeshRenderer _torsoMesh;
    public Transform rThigh, rCalf, rFoot, rFootLeaf, rarm, rhand, larm, lhand;
    Vector3 rarmLocPosition,
            larmLocPosition,
            rHandLocPosition,
            lHandLocPosition;
    Quaternion lhandRotation, rhandRotation;
    public Transform lThigh, lCalf, lFoot, lFootLeaf;
    string _chassisCodename;
    GameObject _aimedObject;
    public ZAnimDefRefNode aimedZAnimRef;
    /// <summary>
    /// Handles for pending announcement coroutines. BettyAndCockpit_WeaponGroupChange stops
    /// changeGroupSay_rutine before starting a new one.
    /// </summary>
    Coroutine changeGroupSay_rutine, changeWeaponSay_rutine;
    public BoxCollider torsoCollider;
    public Rigidbody rBody;
    public UnitColliderManager unitColliderManager;
    /// <summary>
    /// Static, so one map from Chassis to ZMechDFN is shared by every Mech instance.
    /// </summary>
    static Dictionary<Chassis, ZMechDFN> _mechDefinitions;

    bool _began;
    bool _mascEngaged = false;
    float oldThrottleStick;
    Vector3 legAutoReturnDirection;
    Coroutine legAutoRet_rutine;
    int _heatsinkNumber;
    public int maxjumpjets = 0;
    float _heatsinkPower;
    public bool headlightState = false;
    private static LinkedList<CachedMechAnimation> _cachedMechAnimations;

    bool startMoving = false;
    float animTimeBeforeStop = 3;
    public RegionCollidee regCol;
    float aimInaccuracyTimer;
    Vector3 aimInaccuracyMax, aimInaccuracy;
    internal OpPointNode selOpPoint;
    float camEjectAccel;
    Quaternion cameraBanking;
    Vector3 shit;
    internal bool onHTAL = false;//on hill top and link
    internal float landNudgeTimer = 0f;
    float topSpeedLimit;
    internal Critical hipActuatorL, hipActuatorR;
    internal Quaternion extraCameraRotation = Quaternion.identity;
    internal bool targetClaimed = false;
}
