/*
 * Wraps a mech, vehicle or turret held in owner as one combat unit: properties such as mNode,
 * currentWeapon, weapons, power, criticals and mainBody forward to the Mech or Vehicle when
 * unitType matches, and otherwise fall back to local fields or defaults. SetUp lists the unit in
 * reader.units, adds SelfCamera and Radar components and starts the LOSChecks coroutine, which
 * moves radar contacts into inLOS and removes them again after they stay out of sight. OnDestroy
 * undoes this and restarts the scan of every other unit. The target setter keeps each target's
 * targetedBy list in step, and target and fire mode changes are sent over NetBench when the unit
 * is a networked local player. The Network_* helpers pack typed payloads tagged with myNetSubID
 * into NetBenchPackets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class UnitEntity : MonoBehaviour
{
    /// <summary>
    /// Guards SetUp, so components are added and the unit is listed in reader.units once, even when
    /// SetUp is called before Start.
    /// </summary>
    bool _began = false;

    //types of unitEntity
    public enum ControlMode
    {
        Player,
        AI,
        Networked,		//direct link to an online human player
        NetAILocal,		//AI whose program the local player controls
        NetAIRemote,	//AI whose program is on the server side -- so we don't control it
        Empty			//an AI Camek for a mech that is not yet spawned or synced
    }

    public enum FireMode
    {
        Linked,
        Single,
        Group,
        OneClick,
        Swap
    }

    public enum UnitType
    {
        Mech,
        Vehicle,
        Turret,
        BattleArmor,
        Aircraft
    }

    // world data
    public object owner = null;
    public ControlMode controlMode = ControlMode.AI;
    public UnitType unitType = UnitType.Mech;
    /// <summary>
    /// Only mechs and vehicles have a movement node; other types give null, which CanDetectOnRadar
    /// treats as seismically detectable once the unit is inside the radar.
    /// </summary>
    public MovementNode mNode
    {
        get
        {
            switch (unitType)
            {
                case UnitType.Mech:
                    return mechOwner.mNode;
                case UnitType.Vehicle:
                    return vehicleOwner.mNode;
            }
            return null;
        }
    }
    /// <summary>
    /// Units this one currently sees. LOSChecks fills it, FadeOutContact empties it after a
    /// two-second grace, and OnDestroy of another unit removes that unit from it.
    /// </summary>
    public List<UnitEntity> inLOS = new List<UnitEntity>();

    // my data
    public SelfCamera selfCam;
    internal float heat = 0.0f;
    public Radar radar;
    /// <summary>
    /// Handle of the running LOSChecks coroutine, kept so BeginLOSScanning can stop it before
    /// starting another.
    /// </summary>
    internal Coroutine losRutine = null;

    //weaponry & firemodes
    Weapon _currentWeapon = null;
    Dictionary<int, Weapon> _weapons;
    /// <summary>
    /// Static, so every Player-controlled unit shares one fire mode, and the mode outlives any
    /// single unit; other control modes use the per-instance _fireMode.
    /// </summary>
    static FireMode _fireModePlayer = FireMode.Linked;
    FireMode _fireMode = FireMode.Linked;
    Critical.Group _weaponGroup = Critical.Group.Group1;

    //mech grab and team
    MainUI.RadarIcon _radarIcon = null;
    IFF _iff = null;

    //combat
    public float accumulatedDamageDumpTimer = 0.0f;
    /// <summary>
    /// Damage per weapon within the current one-second window; AccumulatedDamageUpdate clears it.
    /// </summary>
    Dictionary<Weapon, float> _accumulatedDamage;

    //LOS and targeting 
    bool _aimPointSet = false;
    NetBenchCharacter _myNetworkController = null;
    Transform _aimPoint;
    object _target = null;
    /// <summary>
    /// Units whose target is this unit; only the target setter adds or removes entries.
    /// </summary>
    List<UnitEntity> _targetedBy = null;

    //misc status
    bool _subIDEstablished = false;
    int _myNetSubID = 0;
    List<Critical> _criticals = new List<Critical>();

    // World helpers
    public Main reader { get { return Main.reader; } }
    public NetBench netBench { get { return reader.network; } }

    public Mech mechOwner
    {
        get
        {
            if (unitType == UnitType.Mech) {return owner as Mech;}
            else return null;
        }
    }

    public Vehicle vehicleOwner
    {
        get
        {
            if (unitType == UnitType.Vehicle) {return owner as Vehicle;}
            else return null;
        }
    }

    public Turret turretOwner
    {
        get
        {
            if (unitType == UnitType.Turret) {return owner as Turret;}
            else return null;
        }
    }

    /// <summary>
    /// Non-mech units always report powered, and writes to them are ignored.
    /// </summary>
    public bool power
    {
        get
        {
            switch (unitType)
            {
                case UnitType.Mech:
                    return mechOwner.power;
            }
            return true;
        }
        set
        {
            switch (unitType)
            {
                case UnitType.Mech:
                    mechOwner.power = value;
                    break;
            }
        }
    }

    void Start()
    {
        SetUp();
    }

    /// <summary>
    /// SetUp can run before Start, because the _began flag turns any later call into a no-op.
    /// </summary>
    internal void SetUp()
    {
        if (!_began)
        {
            selfCam = gameObject.AddComponent<SelfCamera>();
            selfCam.owner = this;
            reader.units.Add(this);
            radar = gameObject.AddComponent<Radar>();

            radar.EntryCommands += delegate ()
            {

            };
            radar.ExitCommands += delegate ()
            {
                
            };
            // Must follow the Radar AddComponent: StartCoroutine runs LOSChecks at once up to its
            // first yield, and that code reads radar.inside.
            BeginLOSScanning();
            _began = true;
        }
    }

    /// <summary>
    /// Stopping the previous coroutine keeps a single scan per unit. OnDestroy of other units calls
    /// this to restart the scan with fresh snapshots.
    /// </summary>
    internal void BeginLOSScanning()
    {
        if (losRutine != null)
        {
            StopCoroutine(losRutine);
        }
        losRutine = StartCoroutine(LOSChecks());
    }

    /// <summary>
    /// Passes Mech.CanSeePoint a point 5 units above the other entity's transform and this unit's
    /// mainBody position. Returns false when the entity is null or this unit has no mainBody, as
    /// with BattleArmor or Aircraft.
    /// </summary>
    private bool Raw_LOS(UnitEntity entity)
    {
        if (entity != null)
        {
            if (mainBody != null)
            {
                return Mech.CanSeePoint(entity.transform.position + (Vector3.up * 5), mainBody.position);
            }
        }
        return false;
    }

    void OnDestroy()
    {
        // Drops this unit from every other unit's inLOS and restarts their scans, so no scan goes
        // on walking a snapshot that still holds it. reader.units is changed only after the loop,
        // because removing from it during the foreach would throw.
        foreach (UnitEntity e in reader.units) {
            if (e != this) {
                e.inLOS.Remove(this);
                e.BeginLOSScanning();
            }
        }
        StopAllCoroutines();
        DestroyRadarIcon();
        reader.units.Remove(this);
    }

    /// <summary>
    /// Mechs keep their current weapon on the Mech; other types keep it here.
    /// </summary>
    public Weapon currentWeapon
    {
        get
        {
            if (unitType == UnitType.Mech)
            {
                return mechOwner.currentWeapon;
            }
            else
            {
                return _currentWeapon;
            }
        }
        set
        {
            if (unitType == UnitType.Mech)
            {
                mechOwner.currentWeapon = value;
            }
            else
            {
                _currentWeapon = value;
            }
        }
    }
    /// <summary>
    /// For mechs, returns the Mech's own dictionary, keyed by int.
    /// </summary>
    public Dictionary<int, Weapon> weapons
    {
        get
        {
            if (unitType == UnitType.Mech)
            {
                return mechOwner.weapons;
            }
            else
            {
                return _weapons;
            }
        }
    }
    public FireMode fireMode
    {
        // The Player reads the shared static mode; every other control mode reads its own field.
        get
        {
            if (controlMode == ControlMode.Player)
            {
                return _fireModePlayer;
            }
            else
            {
                return _fireMode;
            }
        }
        set
        {
            // The old mode comes from whichever store controlMode uses, and nothing happens when
            // the requested mode equals it.
            FireMode newFireMode = value;
            FireMode oldFireMode = _fireMode;
            if (controlMode == ControlMode.Player)
            {
                oldFireMode = _fireModePlayer;
            }
            
            if (newFireMode != oldFireMode)
            {
                // Switching to Group while the instance _fireMode is Linked sets the weapon's mech
                // group from the current weapon's critical flags. The checks run Group1 to Group6
                // and each overwrites the last, so the highest flag wins: flags Group2|Group5
                // leave Group5.
                if ((newFireMode == FireMode.Group) && (_fireMode == FireMode.Linked))    // we need to reconcile with the previously selected group, if any 
                {
                    if (currentWeapon != null) 
                    {
                        if ((currentWeapon.crit.group & Critical.Group.Group1) != 0)
                        {
                            currentWeapon.mechOwner.weaponGroup = Critical.Group.Group1;
                        }
                        if ((currentWeapon.crit.group & Critical.Group.Group2) != 0)
                        {
                            currentWeapon.mechOwner.weaponGroup = Critical.Group.Group2;
                        }
                        if ((currentWeapon.crit.group & Critical.Group.Group3) != 0)
                        {
                            currentWeapon.mechOwner.weaponGroup = Critical.Group.Group3;
                        }
                        if ((currentWeapon.crit.group & Critical.Group.Group4) != 0)
                        {
                            currentWeapon.mechOwner.weaponGroup = Critical.Group.Group4;
                        }
                        if ((currentWeapon.crit.group & Critical.Group.Group5) != 0)
                        {
                            currentWeapon.mechOwner.weaponGroup = Critical.Group.Group5;
                        }
                        if ((currentWeapon.crit.group & Critical.Group.Group6) != 0)
                        {
                            currentWeapon.mechOwner.weaponGroup = Critical.Group.Group6;
                        }
                    }
                }
                else if (currentWeapon != null) // we need to establish a group by finding the first weapon that is a member of the previously selected group
                {
                    // For any other change, the current weapon becomes the first entry in weapons
                    // whose critical shares a flag with the mech's weaponGroup. Dictionary
                    // enumeration order decides which weapon is first.
                    foreach (Weapon w in weapons.Values)
                    {
                        if ((w.crit.group & currentWeapon.mechOwner.weaponGroup) != 0)
                        {
                            currentWeapon = w;
                            break;
                        }
                    }
                }

                if (unitType == UnitType.Mech)
                {
                    // Betty receives both the new and the old mode, because the new mode is stored
                    // only at the end of the setter.
                    mechOwner.Betty_FireModeChangeNotify(value, oldFireMode);
                    if (networkedLocalPlayer)
                    {
                        if (newFireMode != oldFireMode)   // change is networked
                        {
                            // Builds a reliable int packet of type FireMode for destination -2 and
                            // sends it on channel 1.
                            NetBenchPacket p = Network_IntPacket(NetWrapper.DataType.FireMode, (int)value, -2);
                            mechOwner.netBench.SendReliableFile(p, 1);
                        }
                    }
                }

                if (controlMode == ControlMode.Player) 
                {
                    _fireModePlayer = value;
                }
                else
                {
                    _fireMode = value;
                }
            }            
        }
    }

    /// <summary>
    /// The Betty and cockpit side effect runs only for a Player mech in Group fire mode. It runs
    /// before _weaponGroup is written, so during that call this property still returns the old
    /// group.
    /// </summary>
    public Critical.Group weaponGroup
    {
        get { return _weaponGroup; }
        set
        {
            if (controlMode == ControlMode.Player)  // apply side effects of adjusting weapon group
            {
                if (fireMode == FireMode.Group)
                {
                    if (unitType == UnitType.Mech)
                    {
                        mechOwner.BettyAndCockpit_WeaponGroupChange(value);
                    }
                }
            }
            _weaponGroup = value;
        }
    }

    public MainUI.RadarIcon radarIcon
    {
        // The icon is built on first read. DestroyRadarIcon removes its game object and clears the
        // field, so the next read builds a new one.
        get
        {
            if (_radarIcon == null)
            {
                _radarIcon = new MainUI.RadarIcon(this);
            }
            return _radarIcon;
        }
    }

    public void DestroyRadarIcon()
    {
        if (_radarIcon != null)
        {
            if (_radarIcon.main != null)
            {
                Destroy(_radarIcon.main.gameObject);
            }
            _radarIcon = null;
        }
    }

    public IFF iff
    {
        get
        {
            return _iff;
        }
        set
        {
            if (value != _iff)
            {
                _iff = value;
            }
        }
    }

    public Dictionary<Weapon,float> accumulatedDamage
    {
        get
        {
            if (_accumulatedDamage == null)
            {
                _accumulatedDamage = new Dictionary<Weapon, float>();
            }
            return _accumulatedDamage;
        }
    }

    // Combat helpers

    internal void AccumulatedDamageUpdate()
    {
        // Called from LateUpdate. The timer counts down by frame time; at zero, the totals are
        // logged to HDock when reader.debugDamage is set, then cleared, and the timer restarts at
        // 1 s. Example: with 0.3 s left and 0.2 s frames, the second frame reaches 0 and the third
        // does the dump.
        if (accumulatedDamageDumpTimer <= 0)
        {
            if (accumulatedDamage.Count > 0)
            {
                if (reader.debugDamage)
                {
                    foreach (KeyValuePair<Weapon, float> kvp in accumulatedDamage)
                    {
                        HDock.AddEntry(kvp.Key.crit.blueprint.displayName+" damage: "+kvp.Value.ToString(), 0f, float.PositiveInfinity);
                    }
                }

                accumulatedDamage.Clear();
            }
            accumulatedDamageDumpTimer = 1.0f;
        }
        else
        {
            accumulatedDamageDumpTimer = Mathf.MoveTowards(accumulatedDamageDumpTimer, 0, Time.deltaTime);
        }
    }

    internal UnitEntity targetUnit
    {
        get
        {
            // Gives the target only when it is a UnitEntity; structures and other objects give
            // null.
            if (target != null)
            {
                if (target is UnitEntity)
                {
                    return target as UnitEntity;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }

    public object target
    {
        get
        {
            return _target;
        }
        set
        {
            // Assigning the same value does nothing, so targetedBy never gets a duplicate entry.
            // The old target must be unlinked before _target changes, because targetUnit reads
            // _target, and the new target is linked only after the assignment.
            if (value != _target)
            {
                if (targetUnit != null)
                {
                    targetUnit.targetedBy.Remove(this);
                }

                // Cleared on every change. It is set again only for a ZAnimDefRefNode target whose
                // game object carries a ZNodeInstance.
                targetStructureNode = null;
                if (value != null)
                {
                    if (value is ZAnimDefRefNode)
                    {
                        ZAnimDefRefNode n = value as ZAnimDefRefNode;
                        if (n.gameObject != null)
                        {
                            ZNodeInstance i = n.gameObject.GetComponent<ZNodeInstance>();
                            if (i != null)
                            {
                                targetStructureNode = i.zNode;
                            }
                        }
                    }
                }

                _target = value;

                // A networked local player sends its new target, including null, to destination
                // -2.
                if (networkedLocalPlayer)
                {
                    Network_TargetState(-2);
                }

                if (targetUnit != null)
                {
                    targetUnit.targetedBy.Add(this);
                }
            }
            
        }
    }

    public List<UnitEntity> targetedBy
    {
        get
        {
            if (_targetedBy == null)
            {
                _targetedBy = new List<UnitEntity>();
            }
            return _targetedBy;
        }
    }

    public Transform targetMainBody
    {
        // Gives the target unit's mainBody, or the structure's own transform, or null when there
        // is no target.
        get
        {
            if (targetUnit != null)
            {
                return targetUnit.mainBody;
            }
            else if (targetStructure != null)
            {
                return targetStructure.gameObject.transform;
            }
            else return null;
        }
    }

    public Transform mainBody
    {
        get
        {
            // BattleArmor and Aircraft fall to the default branch and have no body; Raw_LOS and
            // targeting then treat them as unseen or absent.
            switch (unitType)
            {
                default:
                    return null;
                case UnitType.Mech:
                    return mechOwner.torso;
                case UnitType.Vehicle:
                    return vehicleOwner.transform;
                case UnitType.Turret:
                    return turretOwner.turret;
            }
        }
    }

    public ZNode targetStructureNode
    {
        get;
        set;
    }

    public ZAnimDefRefNode targetStructure
    {
        get
        {
            if (target != null)
            {
                if (target is ZAnimDefRefNode)
                {
                    return target as ZAnimDefRefNode;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }

    public Vector3 targetMainBodyCenter
    {
        // Unit targets use their body position. Structure targets with a node that has object3D
        // map bboxes.unk140.center from the structure's local space into world space; otherwise
        // they use the transform position. With no target body, the result is Vector3.zero.
        get
        {
            if (targetMainBody != null)
            {
                if (targetUnit != null)
                {
                    return targetMainBody.position;
                }
                else
                {
                    if (targetStructureNode != null)
                    {
                        Vector3 pos = Vector3.zero;
                        if (targetStructureNode.object3D != null)
                        {
                            pos = targetStructure.transform.TransformPoint(targetStructureNode.object3D.bboxes.unk140.center);
                        }
                        else { pos = targetStructure.transform.position; }
                        return pos;
                    }
                    else return targetMainBody.position;
                }
            }
            else
            {
                return Vector3.zero;
            }
        }
    }

    internal Transform aimPoint
    {
        get
        {
            // Creates a standalone "Aim point" GameObject on first read. After that, _aimPointSet
            // skips the check, and the same transform is returned.
            if (!_aimPointSet) 
            {
                if (_aimPoint == null)
                {
                    _aimPoint = new GameObject("Aim point").transform;
                }
                _aimPointSet = true;
            }
            return _aimPoint;
        }
    }

    internal bool remoteAIorOnlinePlayer
    {
        get
        {
            // True only for modes whose unit is driven from another machine: Networked and
            // NetAIRemote.
            switch (controlMode)
            {
                case (ControlMode.Networked):
                case (         ControlMode.NetAIRemote):
                    return true;
            }
            return false;
        }
    }

    public NetBenchCharacter myNetworkController
    {
        // Syncs the controller with network state on every read. For Player and the three
        // networked modes, it is created with owner set to this only while netBenchWrapper exists
        // and its netBench is running, and it is cleared and dropped once either stops. For AI and
        // Empty, any controller is cleared and dropped. When reader is null, the stored field is
        // returned unchanged.
        get
        {
            if (reader != null)
            {
                switch (controlMode)
                {
                    case (ControlMode.NetAIRemote):
                    case (ControlMode.NetAILocal):
                    case (ControlMode.Networked):
                    case (ControlMode.Player):
                        if (_myNetworkController == null)
                        {
                            if (reader.netBenchWrapper != null)
                            {
                                if (reader.netBenchWrapper.netBench.running)
                                {
                                    _myNetworkController = new NetBenchCharacter
                                    {
                                        owner = this
                                    };

                                }
                            }
                        }
                        else
                        {
                            if (reader.netBenchWrapper == null)
                            {
                                _myNetworkController.Clear();
                                _myNetworkController = null;
                                break;
                            }

                            if (!reader.netBenchWrapper.netBench.running)
                            {
                                _myNetworkController.Clear();
                                _myNetworkController = null;
                                break;
                            }
                        }
                        break;
                    default:
                        if (_myNetworkController != null)
                        {
                            _myNetworkController.Clear();
                            _myNetworkController = null;
                        }
                        break;
                }
            }
            return _myNetworkController;
        }
    }

    public NetBenchCharacter myNetworkControllerRaw
    {
        // Skips the sync done by myNetworkController; ResetSubID uses it to drop the controller
        // without calling Clear.
        get
        {
            return _myNetworkController;
        }
        set
        {
            _myNetworkController = value;
        }
    }

    public bool networkedLocalPlayer
    {
        get
        {
            // True only for Player or NetAILocal units that have a controller, while the netBench
            // is running and has a client ID other than -1.
            bool answer = false;
            if (myNetworkController != null)
            {
                if (reader.netBenchWrapper.netBench.running && reader.netBenchWrapper.netBench.myClientID != -1)
                {
                    switch (controlMode)
                    {
                        case (ControlMode.Player):
                        case (ControlMode.NetAILocal):
                            answer = true;
                            break;
                    }
                }
            }
            return answer;
        }
    }

    internal bool subIDEstablished
    {
        get
        {
            return _subIDEstablished;
        }
    }
    
    internal string pilotName
    {
        get
        {
            // The connected client's name comes first, then the player name from quick settings
            // for the Player; any other unit gets a fixed name string.
            if (myNetworkController != null)
            {
                if (myNetworkController.myClientData != null)
                {
                    return myNetworkController.myClientData.clientName;
                }
            }
            if (controlMode == ControlMode.Player)
            {
                return reader.quickSettings.playerName;
            }
            else return "J. Doe";
        }
    }

    internal List<Critical> criticals
    {
        get
        {
            // A mech reads its criticals from its variant; other types use the local list.
            switch (unitType)
            {
                case (UnitType.Mech):
                    return mechOwner.variant.criticals;
            }
            return _criticals;
        }
    }

    internal bool alive
    {
        get
        {
            // Only a mech can report itself dead, through Mech.State.Destroyed; all other types
            // always count as alive.
            switch (unitType)
            {
                case (UnitType.Mech):
                    return mechOwner.state!=Mech.State.Destroyed;
            }
            return true;
        }
    }

    CustomAreaMechSpawner _localCamek = null;
    internal CustomAreaMechSpawner localCamek
    {
        get
        {
            return _localCamek;
        }
        set
        {
            if (value != _localCamek)
            {
                _localCamek = value;
            }
        }
    }

    public int myNetSubID
    {
        // For NetAILocal, the first read takes localCamek.pdu.id and marks the sub ID as
        // established, so until then a read replaces any value the setter stored. NetAIRemote
        // keeps what the setter stored. Every other mode resets the value to -1 on each read.
        // Writes only apply in the two NetAI modes.
        get
        {
            switch (controlMode)
            {
                case (ControlMode.NetAILocal):
                case (ControlMode.NetAIRemote):
                    {
                        if (controlMode == ControlMode.NetAILocal)
                        {
                            if (!_subIDEstablished)
                            {
                                _myNetSubID = localCamek.pdu.id;
                                _subIDEstablished = true;
                            }
                        }
                    }
                    break;

                default:
                    _subIDEstablished = false;
                    _myNetSubID = -1;
                    break;
            }
            return _myNetSubID;
        }
        set
        {
            switch (controlMode)
            {
                case (ControlMode.NetAILocal):
                case (ControlMode.NetAIRemote):

                    _myNetSubID = value;
                    break;
            }
        }
    }

    /// <summary>
    /// Sets the ID to 0 and clears the flag, so the next NetAILocal read takes it again from
    /// localCamek. resetController also drops the controller without calling Clear, so the next
    /// myNetworkController read can create a new one.
    /// </summary>
    internal void ResetSubID(bool resetController = false)
    {
        _subIDEstablished = false;
        _myNetSubID = 0;
        if (resetController)
        {
            myNetworkControllerRaw = null;
        }
    }

    public int validNetworkID
    {
        get
        {
            // A networked local player reports this machine's client ID, and a remote unit reports
            // its controller's client ID. Any other case, or missing client data, gives -1.
            int id = -1;
            if (networkedLocalPlayer)
            {
                id = netBench.myClientID;
            }
            else
            {
                if (remoteAIorOnlinePlayer)
                {
                    if (myNetworkController != null)
                    {
                        if (myNetworkController.myClientData != null)
                        {
                            id = myNetworkController.myClientData.id;
                        }
                    }
                }
            }
            return id;
        }
    }

    public bool isLocalOrPlayer
    {
        get
        {
            // AI and Player always count as local; NetAILocal counts only while it has a network
            // controller.
            if (controlMode == ControlMode.Player || controlMode == ControlMode.AI || (controlMode == ControlMode.NetAILocal && myNetworkController != null))
            {
                return true;
            }
            else return false;
        }
    }

    void LateUpdate()
    {
        AccumulatedDamageUpdate();
    }

    IEnumerator LOSChecks()
    {
        // Runs across frames for the unit's whole life, and outside the InGame stage it waits a
        // frame. In game, it snapshots radar.inside and adds each visible contact to inLOS. It
        // then snapshots inLOS and starts a delayed fade for each entry out of sight. The
        // snapshots are needed because the yields let the radar and other coroutines change both
        // lists during the walk.
        while (true)
        {
            if (MainUI.mainUI.stage == MainUI.Stage.InGame)
            {
                if (radar.inside.Count > 0)
                {
                    // gotta get around "A foreach loop cannot modify the contents being enumerated"
                    List<UnitEntity> extras = new List<UnitEntity>();
                    foreach (UnitEntity entity in radar.inside)
                    {
                        extras.Add(entity);
                    }
                    foreach (UnitEntity entity in extras)
                    {
                        if (Raw_LOS(entity))
                        {
                            if (!inLOS.Contains(entity))
                            {
                                inLOS.Add(entity);
                            }
                            // Yields only after a visible contact, so one frame checks contacts
                            // out of sight until it reaches the next visible one.
                            yield return null;
                        }
                    }
                }
                yield return null;
                {
                    // gotta get around "A foreach loop cannot modify the contents being enumerated"
                    List<UnitEntity> extras = new List<UnitEntity>();
                    foreach (UnitEntity entity in inLOS)
                    {
                        extras.Add(entity);
                    }
                    foreach (UnitEntity entity in extras)
                    {
                        if (!Raw_LOS(entity))
                        {
                            // A contact that stays out of sight gets a new FadeOutContact on every
                            // pass, and each of them checks it again on its own.
                            FadeUnit(entity);
                        }
                        yield return null;
                    }
                }
            }
            else
            {
                yield return null;
            }
        }
    }

    void FadeUnit(UnitEntity entity)
    {
        if (entity  != null)
        {
            StartCoroutine(FadeOutContact(entity));
        }
    }

    IEnumerator FadeOutContact(UnitEntity entity)
    {
        // After 2 s, the entity is removed only if it is still out of sight, so a short break in
        // sight keeps it in inLOS. Destroyed entities are left to OnDestroy, which removes them.
        yield return new WaitForSeconds(2);
        if (entity != null)
        {
            if (!Raw_LOS(entity))
            {
                inLOS.Remove(entity);
            }
        }
    }

    // Networking

    public void Network_TargetState(int destiny = -2)
    {
        // The payload holds two ints, id then subID. Both stay -1 and 0 when there is no unit
        // target, or when the target is neither remote nor a networked local player. A remote
        // target gives its validNetworkID; a networked local target gives this machine's client
        // ID. Example: a NetAIRemote target with ID 3 and sub ID 7 writes 3, 7 as 8 bytes.
        int id = -1;
        int subID = 0;
        if (targetUnit != null)
        {
            if (targetUnit.remoteAIorOnlinePlayer)
            {
                id = targetUnit.validNetworkID;
                subID = targetUnit.myNetSubID;
            }
            else if (targetUnit.networkedLocalPlayer)
            {
                id = netBench.myClientID;
                subID = targetUnit.myNetSubID;
            }
        }

        NBPCustomData d = new NBPCustomData
        {
            dType = NetWrapper.DataType.TargetChange,
            subID = myNetSubID
        };

        // ToArray runs after the using block has closed the stream, which MemoryStream allows.
        MemoryStream m = new MemoryStream();
        using (BinaryWriter w = new BinaryWriter(m))
        {
            w.Write(id);
            w.Write(subID);
        }
        d.data = m.ToArray();
        NetBenchPacket p1 = new NetBenchPacket
        {
            data1 = d.sequenced,
            from = reader.netBenchWrapper.netBench.myClientID,
            to = destiny,
        };

        netBench.SendReliableFile(p1, 1);
    }

    /// <summary>
    /// Returns the packet without sending it; the caller sends it, as the fireMode setter does. The
    /// int becomes 4 bytes from BitConverter, in machine byte order.
    /// </summary>
    public NetBenchPacket Network_IntPacket(NetWrapper.DataType t, int number, int destiny = -2)
    {
        NBPCustomData d = new NBPCustomData
        {
            dType = t,
            subID = myNetSubID
        };
        d.data = System.BitConverter.GetBytes(number);

        NetBenchPacket p = new NetBenchPacket
        {
            data1 = d.sequenced,
            from = reader.netBenchWrapper.netBench.myClientID,
            to = destiny,
        };
        return p;
    }

    /// <summary>
    /// Carries no data bytes; the data type and this unit's sub ID make up the whole message.
    /// </summary>
    public NetBenchPacket Network_TriggerPacket(NetWrapper.DataType t, int destiny = -2)
    {
        NBPCustomData d = new NBPCustomData
        {
            dType = t,
            subID = myNetSubID
        };

        NetBenchPacket p = new NetBenchPacket
        {
            data1 = d.sequenced,
            from = reader.netBenchWrapper.netBench.myClientID,
            to = destiny,
        };
        return p;
    }

    /// <summary>
    /// Same as Network_IntPacket, with a 4-byte float payload.
    /// </summary>
    public NetBenchPacket Network_FloatPacket(NetWrapper.DataType t, float number, int destiny = -2)
    {
        NBPCustomData d = new NBPCustomData
        {
            dType = t,
            subID = myNetSubID
        };
        d.data = System.BitConverter.GetBytes(number);

        NetBenchPacket p = new NetBenchPacket
        {
            data1 = d.sequenced,
            from = reader.netBenchWrapper.netBench.myClientID,
            to = destiny,
        };
        return p;
    }

    // Misc helpers

    internal bool OnLOSList(UnitEntity b)
    {
        return inLOS.Contains(b);
    }

    internal bool CanDetectOnRadar(UnitEntity u, CustomAreaData.RadarFeed feed)
    {
        // The ComStar feed reveals every unit. Otherwise, the LOS feed accepts units on inLOS;
        // failing that, the Seismic feed accepts units inside the radar that have no movement
        // node, or that move on the ground while this unit stands still on the ground. Example:
        // seismic only, target at speed 4 and grounded, this unit at speed 0 gives true; if this
        // unit moves at 1, the result is false.
        if ((feed & CustomAreaData.RadarFeed.ComStar) != 0)
        {
            return true;
        }
        else
        {
            bool clear = false;
            if ((feed & CustomAreaData.RadarFeed.LOS) != 0)
            {
                clear = OnLOSList(u);
            }

            if (!clear)
            {
                if ((feed & CustomAreaData.RadarFeed.Seismic) !=0)
                {
                    if (radar.inside.Contains(u))
                    {
                        if (u.mNode != null)
                        {
                            bool onGround = true;
                            if (mNode != null)
                            {
                                onGround = Mathf.Approximately(mNode.absoluteSpeed, 0) && !mNode.airborne;
                            }
                            clear = u.mNode.absoluteSpeed > 0 && !u.mNode.airborne && onGround;
                        }
                        else
                        {
                            clear = true;
                        }
                    }
                }
                
            }

            return clear;
        }
    }
}
