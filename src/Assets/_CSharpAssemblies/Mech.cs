/*
 * Drives one mech's torso twist from player input, cycles weapons, groups and ammo, decides which
 * enemies it can see and target, steers and aims it under AI control, and updates its heat. Under
 * AI control, AI() calls AutoPilot, which finds targets through TargetIdleSearch,
 * EnemyMechTargetCycle, GetNearestEnemyUnit and CanSeeOnRadar. It then moves through
 * EngageTowardsTaskUnit, GetPathToSubject, FollowPath, DriveTowardsPoint and SteerTowardsPoint,
 * all of which write turn flags and speedTarget on the MovementNode. ResetAllMovementNeed clears
 * those values again. Three writers share torsoTwist: player input, the leg auto-return coroutine
 * and the autopilot's target lock. Player input is skipped while the coroutine handle
 * legAutoRet_rutine is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Mech3DotNet;

public partial class Mech : MonoBehaviour
{
    /// <summary>
    /// True exactly while legAutoRet_rutine holds a coroutine handle. StartLegAutoReturn sets the
    /// handle, and both StopLegAutoReturn and the coroutine's own exit set it back to null.
    /// </summary>
    private bool _legAutoReturning
    {
        get
        {
            return (legAutoRet_rutine != null);
        }
    }

    /// <summary>
    /// Recomputes targetClaimed on every call, starting from false, so any failed condition clears
    /// an earlier claim. It becomes true only for a Clan unit whose current target is an enemy Mech
    /// not listed in this mech's own threats. The target's owner must also list another Clan Mech,
    /// neither the target nor this unit, in its threats.
    /// </summary>
    private void Zellbrigen()
    {
        bool x = false;
        if (iff.teamType == IFF.TeamType.Clan)
        {
            if (targetUnit != null)
            {
                if (targetUnit.unitType == UnitEntity.UnitType.Mech)
                {
                    if (iff.IsEnemy(targetUnit.iff))
                    {
                        if (!threats.ContainsKey(targetUnit))
                        {
                            foreach (KeyValuePair<UnitEntity, float> t in targetUnit.mechOwner.threats)
                            {
                                if (t.Key != targetUnit)
                                {
                                    if (t.Key.unitType == UnitEntity.UnitType.Mech)
                                    {
                                        if (t.Key != unit)
                                        {
                                            if (t.Key.mechOwner.iff.teamType == IFF.TeamType.Clan)
                                            {
                                                // A threat entry with a value of zero or below does
                                                // not count as a claim.
                                                if (t.Value > 0)
                                                {
                                                    x = true;
                                                }                                                
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        targetClaimed = x;
    }

    /// <summary>
    /// Updates torsoTwist from the player in two ways: stick axes on every call, then mouse delta
    /// while torsoTwistLock is on. Both are skipped unless the mech is Player-controlled and the
    /// leg auto-return coroutine is idle.
    /// </summary>
    private void LockedTorsoTwistProcess()
    {
        Vector3 oldTwist = torsoTwist;
        float reticleZoomSensMultiplier = 1f;
        // Sensitivity is halved whenever retZoom returns an object, which only happens under
        // Player control. For example, a mouse sensitivity of 2 gives finSens 1.
        if (retZoom)
        {
            reticleZoomSensMultiplier = 0.5f;
        }
        float finSens = Main.torsoTwistMouseSens * reticleZoomSensMultiplier;
        if (controlMode == UnitEntity.ControlMode.Player && !_legAutoReturning)
        {
            // Here the axes act as rates. Each call adds axis × 4.5 × finSens degrees, so a fully
            // held twist at finSens 1 adds 4.5 degrees per call, and the twist stays where it is
            // after release.
            if (!reader.quickSettings.torsoAutoReturn)
            {
                torsoTwist.x += Main.inputAxes.twistP * 0.1f * 45 * finSens;
                torsoTwist.y += Main.inputAxes.pitchP * 0.1f * 45 * finSens;
            }
            else
            {
                // Here the axes act as positions. The twist eases toward the raw axis times the
                // chassis limit, capped at 100, and drifts back toward zero once the stick is
                // released. For example, twistRaw 0.5 with a limit of 120 targets 50. The lerp
                // factor is finSens × |axisZsens| / 16, so a sensitivity of 8 at finSens 1 closes
                // half the gap per call.
                Vector3 maxRot = DFN_TorsoLimits(chassis);
                torsoTwist.x = Mathf.Lerp(
                    torsoTwist.x,
                    Main.inputAxes.twistRaw * Mathf.Min(maxRot.x, 100),
                    finSens * (Mathf.Abs(reader.quickSettings.axisZsens) * 0.0625f));

                // Pitch uses the larger magnitude of the y and z limits, also capped at 100, and
                // takes its rate from axisYsens instead.
                torsoTwist.y = Mathf.Lerp(
                    torsoTwist.y,
                    Main.inputAxes.pitchRaw * Mathf.Min(Mathf.Max(Mathf.Abs(maxRot.y), Mathf.Abs(maxRot.z)), 100),
                    finSens * (Mathf.Abs(reader.quickSettings.axisYsens) * 0.0625f));
            }
        }

        if (torsoTwistLock)
        {
            // The mouse lock is dropped as soon as a UI screen is busy or the window loses focus,
            // which hands the cursor back for menus and other applications.
            if ((MainUI.interfaceBusy == true || !Application.isFocused))
            {
                torsoTwistLock = false;
            }
            else
            {
                if (controlMode == UnitEntity.ControlMode.Player && !_legAutoReturning)
                {
                    Vector2 mDelta = new Vector2();
                    // The raw pointer delta is divided by 6 before scaling by finSens. invertY
                    // only flips the sign of the pitch change.
                    mDelta = Pointer.current.delta.ReadValue() / 6;
                    torsoTwist.x += mDelta.x * finSens;
                    if (!Main.invertY)
                    {
                        torsoTwist.y += mDelta.y * finSens;
                    }
                    else
                    {
                        torsoTwist.y -= mDelta.y * finSens;
                    }
                    // Parking the cursor at the saved reticle position on every call means each
                    // frame's delta is measured from the same point.
                    MouseWrapper.SetMouse(ui.reticle.savedMousePosition);
                    torsoTwist.z = 20;
                }
            }
        }
    }

    /// <summary>
    /// Puts the movement node into constant-throttle mode with val as its speed target;
    /// zeroAllInputs also clears allMovementNeed. For the networked local player, the new target is
    /// also sent as a reliable ConstantThrottleSpeed float packet. In every other case only the
    /// local node changes.
    /// </summary>
    internal void ThrottleSetAuto(float val, bool zeroAllInputs = false)
    {
        mNode.constantThrottle = true;
        mNode.speedTarget = val;
        if (zeroAllInputs)
        {
            mNode.allMovementNeed = false;
        }
        if (networkedLocalPlayer)
        {
            NetBenchPacket p = unit.Network_FloatPacket(
                NetWrapper.DataType.ConstantThrottleSpeed,
                mNode.speedTarget,
                -2);
            netBench.SendReliableFile(p, 1);
        }
    }

    /// <summary>
    /// Works as a toggle: a call made while the coroutine is already running stops it instead of
    /// restarting it.
    /// </summary>
    internal void StartLegAutoReturn()
    {
        if (!_legAutoReturning)
        {
            // The goal direction is the torso's facing, meaning -forward rotated by the leg
            // rotation and the twist. It is flattened by converting to local space, zeroing y and
            // converting back, so torso pitch cannot tilt it. Normalizing both before and after
            // the round trip keeps it a unit vector, because TransformVector applies the
            // transform's scale.
            legAutoReturnDirection = torsoTwistRotation * transform.rotation * -Vector3.forward;
            legAutoReturnDirection = transform.InverseTransformVector(legAutoReturnDirection);
            legAutoReturnDirection.y = 0;
            legAutoReturnDirection = legAutoReturnDirection.normalized;
            legAutoReturnDirection = transform.TransformVector(legAutoReturnDirection).normalized;
            legAutoRet_rutine = StartCoroutine(LegAutoReturn());
        }
        else
        {
            StopLegAutoReturn();
        }
    }

    internal void StopLegAutoReturn()
    {
        if (legAutoRet_rutine != null)
        {
            StopCoroutine(legAutoRet_rutine);
            legAutoRet_rutine = null;
        }
    }

    /// <summary>
    /// After its first yield, runs once per frame. It turns the legs toward the saved direction
    /// while rewriting torsoTwist.x, so the torso keeps pointing along that direction.
    /// </summary>
    private IEnumerator LegAutoReturn()
    {
        while (true)
        {
            yield return null;
            float ang = Vector3.Angle(transform.forward, -legAutoReturnDirection);
            // The finishing tolerance has two parts. range grows from 1 at 0 degrees remaining to
            // 5 at 90 degrees. The threshold then scales from 1 at standstill up to range at
            // maxTurningSpeed. For example, with 4.5 degrees left at full turning speed, range is
            // 1.2, so the loop continues until the angle is at most 1.2; a stationary mech must
            // get within 1 degree.
            float range = Main.Remap(ang, 0f, 90f, 1f, 5f);
            if (ang <= Main.Remap(mNode.absoluteTurningSpeed, 0, mNode.maxTurningSpeed, 1f, range))
            {
                break;
            }
            //create quaternion
            Quaternion q = Quaternion.LookRotation(-legAutoReturnDirection, transform.up);

            //subtract legs rotaion from quaternion
            q *= Quaternion.Inverse(transform.rotation);

            //convert quaternion to euler for torsoTwist
            Vector3 qEuler = q.eulerAngles;
            // eulerAngles returns y between 0 and 360, so values above 180 are shifted negative to
            // give a signed twist; for example, 350 becomes -10.
            if (qEuler.y > 180)
            {
                qEuler.y = -(360 - qEuler.y);
            }

            torsoTwist.x = qEuler.y;

            // Steering uses a face angle of 0, so one turn flag stays set unless the angle is
            // exactly zero. The break above is what actually ends the turn.
            SteerTowardsPoint(mNode, transform.position + legAutoReturnDirection, 0, true);
        }
        // Clearing the handle here flips _legAutoReturning back to false, which hands torso
        // control back to LockedTorsoTwistProcess.
        legAutoRet_rutine = null;
        yield return null;
    }

    private void NextWeaponOrGroup()
    {
        switch (fireMode)
        {
            case UnitEntity.FireMode.Linked:
            case UnitEntity.FireMode.OneClick:
            case UnitEntity.FireMode.Swap:
                NextWeapon();
                break;
            case UnitEntity.FireMode.Group:
                // Group mode steps through groups 1 to 6 and wraps around, with None entering at
                // Group1. It stops on the first group that holds a usable weapon. The ten-step cap
                // ends the search when no group qualifies; starting from Group1, it then stops on
                // Group5.
                int triesLeft = 10;//fail counter
                while (true)
                {
                    triesLeft--;
                    switch (weaponGroup)
                    {
                        case Critical.Group.Group1:
                            weaponGroup = Critical.Group.Group2;
                            break;
                        case Critical.Group.Group2:
                            weaponGroup = Critical.Group.Group3;
                            break;
                        case Critical.Group.Group3:
                            weaponGroup = Critical.Group.Group4;
                            break;
                        case Critical.Group.Group4:
                            weaponGroup = Critical.Group.Group5;
                            break;
                        case Critical.Group.Group5:
                            weaponGroup = Critical.Group.Group6;
                            break;
                        case Critical.Group.None:
                        case Critical.Group.Group6:
                            weaponGroup = Critical.Group.Group1;
                            break;
                    }
                    bool weaponsExist = false;
                    foreach (Weapon w in weapons.Values)
                    {
                        // Membership is a bitwise AND, so a weapon whose group carries several
                        // flags counts in each of those groups.
                        if ((w.crit.group & weaponGroup) != 0)
                        {
                            if (w.crit.functional)
                            {
                                // A weapon that uses ammo counts only if it has a current ammo,
                                // totalAmmo above zero and OSdepleted false. A weapon with
                                // unlimited ammo only needs to be functional.
                                if (!w.crit.unlimitedAmmo)
                                {
                                    if (w.crit.currentAmmo != null)
                                    {
                                        if (w.crit.totalAmmo > 0 && !w.OSdepleted)
                                        {
                                            weaponsExist = true;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    weaponsExist = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (weaponsExist)
                    {
                        break;
                    }
                    if (triesLeft <= 0)
                    {
                        break;
                    }
                }
                break;
        }
    }


    /// <summary>
    /// These input helpers return neutral values (0 or false) unless the mech is Player-controlled
    /// and no UI screen is busy, so AI mechs and open menus never read the shared input axes.
    /// InputNeedAnyButtonDown differs: it skips the busy check and reads only the keyboard.
    /// </summary>
    private float InputNeedThrottle()
    {
        if (controlMode == UnitEntity.ControlMode.Player)
        {
            if (!MainUI.interfaceBusy)
            {
                return Main.inputAxes.upDown;
            }
        }
        return 0;
    }

    private float InputNeedTurn()
    {
        if (controlMode == UnitEntity.ControlMode.Player)
        {
            if (!MainUI.interfaceBusy)
            {
                return Main.inputAxes.leftRightP;
            }
        }

        return 0;
    }

    private bool InputNeedAnyButtonDown()
    {
        if (controlMode == UnitEntity.ControlMode.Player)
        {
            return Keyboard.current.anyKey.wasPressedThisFrame;
        }

        return false;
    }

    private bool InputNeedButtonDown(string iName)
    {
        if (controlMode == UnitEntity.ControlMode.Player)
        {
            if (!MainUI.interfaceBusy)
            {
                // The action is looked up by name in reader.inputs.actions on every call.
                return reader.inputs.actions[iName].WasPressedThisFrame();
            }
        }
        return false;
    }

    private bool InputNeedButton(string iName)
    {
        if (controlMode == UnitEntity.ControlMode.Player)
        {
            if (!MainUI.interfaceBusy)
            {
                return reader.inputs.actions[iName].IsPressed();
            }
        }
        return false;
    }

   /// <summary>
   /// Switches ammo only on weapons that have an ammo in use and whose recharge equals 1. Resetting
   /// recharge to 0 makes an ammo change cost a full recharge. In Group mode, every weapon sharing
   /// a flag with weaponGroup switches at once. Returns true if at least one weapon switched.
   /// </summary>
   public bool NextAmmo()
    {

        bool r = false;
        switch (fireMode)
        {
            case UnitEntity.FireMode.Linked:
            case UnitEntity.FireMode.OneClick:
            case UnitEntity.FireMode.Swap:
                if (currentWeapon != null)
                {
                    if (currentWeapon.ammoUsed != null & currentWeapon.recharge == 1)
                    {
                        currentWeapon.crit.NextAmmo();
                        currentWeapon.recharge = 0;
                        r = true;
                    }
                }
                break;
            case UnitEntity.FireMode.Group:
                foreach (Weapon w in weapons.Values)
                {
                    if ((w.crit.group & weaponGroup) != 0)
                    {
                        if (w.ammoUsed != null & w.recharge == 1)
                        {
                            w.crit.NextAmmo();
                            w.recharge = 0;
                            r = true;
                        }
                    }
                }
                break;
        }
        return r;
    }

    /// <summary>
    /// Returns null in every non-Player control mode, so any caller that tests it is effectively
    /// testing for Player control.
    /// </summary>
    public ReticleZoom retZoom
    {
        get
        {
            if (controlMode == UnitEntity.ControlMode.Player)
            {
                return ui.retZoom;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// True only when a ReticleZoom exists and its mode is Open.
    /// </summary>
    public bool reticleZoomed
    {
        get
        {
            if (retZoom != null)
            {
                return retZoom.mode == ReticleZoom.Mode.Open;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Starts from a base of 3. A functional gyro whose customInt1 is 3 raises it 15% to 3.45; a
    /// broken gyro sets it to 0; with no gyro the base of 3 stays. The tonnage factor is clamped to
    /// 0..1, so the result ranges from r up to 1.5 × r. For example, a working type-3 gyro yields
    /// 3.45 to about 5.18, while a broken gyro always yields 0.
    /// </summary>
    public float maxInstability
    {
        get
        {
            float tonnageInstLevel = Mathf.Clamp01(Main.Remap(tonnage, 30f, 80f, 0f, 1));
            float r = 3;
            if (variant.gyro != null)
            {
                if (variant.gyro.functional)
                {
                    switch (variant.gyro.customInt1)
                    {
                        case 3:
                            r += r * 0.15f;
                            break;
                    }
                }
                else
                {
                    r = 0f;
                }
            }
            return Mathf.Lerp(r, r * 1.5f, tonnageInstLevel);
        }
    }

    /// <summary>
    /// Within 1000 units of the torso, a unit is visible if CanDetectOnRadar accepts it and it is
    /// alive. A powered-down unit also needs an active probe, or must be within 120 units. Beyond
    /// 1000 units only C3 sharing counts, through the enemies lists of linked allied masters and
    /// slaves. A unit within 1000 units that radar cannot detect returns false without any C3
    /// check.
    /// </summary>
    public bool CanSeeOnRadar(UnitEntity b)
    {
        if (Vector3.Distance(torso.position, b.mainBody.position) < 1000)
        {
            if (unit.CanDetectOnRadar(b, Radar.radarFeed))
            {
                // && binds tighter than ||, so this reads as: powered, or unpowered while this
                // mech has an active probe.
                if (b.power || !b.power && activeProbe)
                {
                    return b.alive;
                }
                else
                {
                    if (b.alive)
                    {
                        if (Vector3.Distance(torso.position, b.mainBody.position) < 120)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        else
        {
            // As a master, this mech sees b if any other allied slave with c3Slave on, or any
            // other allied master with c3Master on, lists b among its enemies.
            if (c3Master)
            {
                foreach (Mech i in variant.c3MasterComs.alliedSlaves)
                {
                    if (i != this)
                    {
                        if (i.c3Slave)
                        {
                            foreach (Mech x in i.variant.c3SlaveComs.enemies)
                            {
                                if (b == x)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                foreach (Mech i in variant.c3MasterComs.alliedMasters)
                {
                    if (i != this)
                    {
                        if (i.c3Master)
                        {
                            foreach (Mech x in i.variant.c3MasterComs.enemies)
                            {
                                if (b == x)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            // As a slave, this mech sees b through the enemies list of any other allied master
            // with c3Master on.
            if (c3Slave)
            {
                foreach (Mech i in variant.c3SlaveComs.alliedMasters)
                {
                    if (i != this)
                    {
                        if (i.c3Master)
                        {
                            foreach (Mech x in i.variant.c3MasterComs.enemies)
                            {
                                if (b == x)
                                {
                                    return true;
                                }
                            }

                            foreach (Mech x in i.variant.c3MasterComs.alliedSlaves)
                            {
                                if (b == x && x != this)
                                {
                                    foreach (Mech y in x.variant.c3SlaveComs.enemies)
                                    {
                                        if (b == y)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Does nothing without sensors. A current target that is no longer an enemy, or is no longer
    /// alive, is dropped before a new one is chosen.
    /// </summary>
    public void EnemyMechTargetCycle()
    {
        if (sensors)
        {
            if (targetUnit != null)
            {
                if (!iff.IsEnemy(targetUnit.iff))
                {
                    target = null;
                }
            }
            if (targetUnit != null)
            {
                if (!targetUnit.alive)
                {
                    target = null;
                }
            }

            // With no target, this mech first answers fire by picking the first alive, powered
            // enemy in targetedBy. Failing that, it takes the nearest radar-visible enemy, trying
            // Mechs, then Vehicles, then Turrets, so a Turret is chosen only when no Mech or
            // Vehicle qualifies.
            if (targetUnit == null)
            {
                foreach (UnitEntity t in targetedBy)
                {

                    if (t.iff.IsEnemy(iff))
                    {
                        if (t.alive)
                        {
                            if (t.power)
                            {
                                if (t != this)
                                {
                                    target = t;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (target == null)
                {
                    UnitEntity u = null;
                    u = GetNearestEnemyUnit(true, UnitEntity.UnitType.Mech);
                    
                    if (u == null)
                    {
                        u = GetNearestEnemyUnit(true, UnitEntity.UnitType.Vehicle);
                    }

                    if (u == null)
                    {
                        u = GetNearestEnemyUnit(true, UnitEntity.UnitType.Turret);
                    }

                    if (u != null)
                    {
                        target = u;
                    }
                }
            }
            else
            {
                UnitEntity currentTarget = targetUnit;

                switch (controlMode)//targets you as priority
                {
                    case UnitEntity.ControlMode.AI:
                    case UnitEntity.ControlMode.NetAILocal:
                        // An AI mech whose target is not aiming back at it switches to the first
                        // powered, non-destroyed enemy mech in reader.mechs that is targeting this
                        // unit.
                        if (targetUnit.targetUnit != unit)
                        {
                            foreach (Mech m in Main.reader.mechs)
                            {
                                if (m != this)
                                {
                                    if (iff.IsEnemy(m.iff))
                                    {
                                        if (m.state != State.Destroyed)
                                        {
                                            if (m.power)
                                            {
                                                if (m.targetUnit == unit)
                                                {
                                                    target = m;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
                
                //target is still current target?
                if (currentTarget == targetUnit)
                {
                    // Manual cycling runs only when the priority switch above left the target
                    // unchanged. The candidate list holds enemy mechs within 1000 units that are
                    // powered or visible through an active probe, in reader.mechs order.
                    LinkedList<UnitEntity> list = new LinkedList<UnitEntity>();
                    foreach (Mech m in Main.reader.mechs)
                    {
                        if (m != this)
                        {
                            if (iff.IsEnemy(m.iff))
                            {
                                if (m.power || (!m.power && activeProbe))
                                {
                                    if (Vector3.Distance(m.mNode.transform.position, mNode.transform.position) < 1000)
                                    {
                                        list.AddLast(m.unit);
                                    }
                                }
                            }
                        }
                    }

                    // If the current target is not in the list, for example a Vehicle or a mech
                    // beyond 1000 units, Find returns null and the target stays. Otherwise the
                    // loop advances with wrap-around: with enemies A, B, C and current target C,
                    // the next pick is A. When the loop comes back round to the current target,
                    // that target is kept.
                    LinkedListNode<UnitEntity> candidate = list.Find(targetUnit);

                    while (true)//find next target
                    {
                        if (candidate != null)
                        {
                            if (candidate != candidate.List.Last)
                            {
                                candidate = candidate.Next;
                            }
                            else
                            {
                                candidate = candidate.List.First;
                            }
                        }
                        else
                        {
                            break;
                        }
                        if (candidate.Value == currentTarget)//back to current value
                        {
                            break;
                        }
                        if (candidate.Value.iff.IsEnemy(iff))
                        {
                            if (candidate.Value.power || (!candidate.Value.power && activeProbe))
                            {
                                break;
                            }
                        }
                    }
                    if (candidate != null)
                    {
                        target = candidate.Value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns null until both sensors and _began are set. It scans every unit for one that is an
    /// alive enemy, is not this unit, and is powered or probe-visible; when specific is set, its
    /// type must also equal specificType. Of these, it keeps the closest one that CanSeeOnRadar
    /// accepts. The starting range of 1000 is overwritten by the first accepted distance, so it is
    /// not a limit, and C3-shared units beyond 1000 can be returned.
    /// </summary>
    public UnitEntity GetNearestEnemyUnit(bool specific = false, UnitEntity.UnitType specificType = UnitEntity.UnitType.Mech)
    {
        if (sensors && _began)
        {
            float range = 1000;
            UnitEntity r = null;
            foreach (UnitEntity u in Main.reader.units)
            {
                if (u.iff.IsEnemy(iff))
                {
                    if (u.alive)
                    {
                        if (u != unit)
                        {
                            if (u.power || !u.power && activeProbe)
                            {
                                if (!specific || (specific && specificType == u.unitType))
                                {
                                    float d = Vector3.Distance(u.transform.position, mNode.transform.position);
                                    if (CanSeeOnRadar(u))
                                    {
                                        if (r == null)
                                        {
                                            r = u;
                                            range = d;
                                        }
                                        else
                                        {
                                            if (d < range)
                                            {
                                                r = u;
                                                range = d;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return r;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Calls path.Update(), then drives mNode toward the last node of currentPath, flattened onto
    /// the node's horizontal plane so height differences do not affect steering. Returns null once
    /// currentPath is empty; the caller stores that result, which drops the finished path. A null
    /// path is returned unchanged.
    /// </summary>
    public static AStar.Path FollowPath(MovementNode mNode, AStar.Path path)
    {
        if (path != null)
        {
            mNode.allMovementNeed = false;

            path.Update();

            if (path.currentPath.Count > 0)
            {
                AStar.Node tPosNode = path.currentPath.Last.Value;

                Vector3 sPoint = mNode.transform.InverseTransformPoint(tPosNode.position);
                sPoint.y = 0;
                sPoint = mNode.transform.TransformPoint(sPoint);

                DriveTowardsPoint(mNode, sPoint, 7.5f, 0f, path.checkDistance);
            }
            else
            {
                path = null;
            }
        }
        return path;
    }

    /// <summary>
    /// Runs a full target cycle when there is no target. A target that is no longer alive is
    /// cleared, and so is the task's target when it points at the same unit, so AutoPilot stops
    /// engaging a destroyed unit.
    /// </summary>
    private void TargetIdleSearch()
    {
        if (target == null)
        {
            EnemyMechTargetCycle();
        }
        else
        {
            if (targetUnit != null)
            {
                if (!targetUnit.alive)
                {
                    if (task.mTarget == targetUnit)
                    {
                        task.target = null;
                    }
                    target = null;
                }
            }
        }
    }

    /// <summary>
    /// Only the AI and NetAILocal modes run AutoPilot.
    /// </summary>
    public void AI()
    {
        switch (controlMode)
        {
            case UnitEntity.ControlMode.AI:
            case UnitEntity.ControlMode.NetAILocal:
                AutoPilot();
                break;
        }
    }

    /// <summary>
    /// Steps on each call: power comes back on once heat drops below 30; a fallen mech gets up once
    /// its animator custom timer reaches 1; then targets are searched and copied into the task, the
    /// torso locks on, and the mech drives. Afterwards, movement needs are reset unless the mech is
    /// in Walk and has both a target and a task target. A destroyed mech only resets movement.
    /// </summary>
    private void AutoPilot()
    {
        if (state != State.Destroyed)
        {
            if (!power)
            {
                if (heat < 30)
                {
                    power = true;
                }
            }

            if (power)
            {

                switch (state)
                {
                    case State.Fallen:
                        if (myAnimator.customTimer >= 1)
                        {
                            state = State.GetUp;
                        }
                        break;
                }

                switch (task.taskType)
                {
                    case Mech.Task.TaskType.Patrol:
                    case Mech.Task.TaskType.EngageAtWill:
                    case Mech.Task.TaskType.FullEngage:
                        TargetIdleSearch();
                        break;
                }

                switch (task.taskType)
                {
                    case Mech.Task.TaskType.EngageAtWill:
                    case Mech.Task.TaskType.FullEngage:
                        if (target != null)
                        {
                            if (target != task.target)
                            {
                                task.target = target;
                            }
                        }

                        // Promoting EngageAtWill to FullEngage after its first pass keeps the mech
                        // engaging. Patrol is never promoted here.
                        if (task.taskType == Mech.Task.TaskType.EngageAtWill)
                        {
                            task.taskType = Mech.Task.TaskType.FullEngage;
                        }
                        break;
                }

                //scope lockon
                switch (task.taskType)
                {
                    case Task.TaskType.Patrol:
                    case Task.TaskType.EngageAtWill:
                    case Task.TaskType.FullEngage:
                        if (targetUnit != null)
                        {
                            // The torso rotation is saved here and restored after the lock, so
                            // this block only changes torsoTwist.
                            Quaternion aad = torso.rotation;

                            // lockRT is the signed yaw from the torso parent's front (-forward) to
                            // the target's main body. lockUD is the pitch: the angle between the
                            // target's local position and a copy with y zeroed, measured about the
                            // right axis.
                            float lockRT = Main.SignedVectorAngle(
                                    -torso.parent.forward,
                                    (targetUnit.mainBody.position - torso.parent.position)
                                        .normalized,
                                    torso.parent.up);

                            Vector3 targetLocalPos = torso.parent.InverseTransformPoint(targetUnit.mainBody.position);
                            Vector3 targetLocalPosHorizon = torso.parent.InverseTransformPoint(targetUnit.mainBody.position);

                            targetLocalPosHorizon.y = 0;

                            float lockUD = Main.SignedVectorAngle(
                                    targetLocalPosHorizon,
                                    targetLocalPos,
                                    Vector3.right);


                            // Both twist axes chase the negated lock angles at up to 240 degrees
                            // per second, which is 4 degrees in a 60 fps frame.
                            float speed = 240;

                            torsoTwist.x = Mathf.MoveTowards(torsoTwist.x, -lockRT, Time.deltaTime * speed);
                            torsoTwist.y = Mathf.MoveTowards(torsoTwist.y, -lockUD, Time.deltaTime * speed);

                            torso.rotation = aad;
                        }
                        break;
                }


                switch (task.taskType)
                {
                    case Task.TaskType.Escort:
                        EngageTowardsTaskUnit();
                        break;
                    case Task.TaskType.EngageAtWill:
                    case Task.TaskType.FullEngage:
                        if (task.mTarget != null)
                        {
                            // Beyond 90 units, the mech closes in through EngageTowardsTaskUnit.
                            // Within 90 units and with line of sight to targetMainBodyCenter, it
                            // drives toward a point 10 units from the target body, along a random
                            // blend of the target's right and forward that is picked anew on each
                            // call. Without line of sight, it closes in again.
                            float dist = Vector3.Distance(task.mBody.position, torso.position);
                            if (dist > 90)
                            {
                                EngageTowardsTaskUnit();
                            }
                            else
                            {
                                if (CanSeePoint(targetMainBodyCenter))
                                {
                                    DriveTowardsPoint(mNode,
                                        task.mBody.position - Vector3.Slerp(
                                            task.mTarget.transform.right,
                                            task.mTarget.transform.forward,
                                            UnityEngine.Random.Range(0f, 1f)) * 10
                                    , 0f, 0f, 20);
                                }
                                else
                                {
                                    EngageTowardsTaskUnit();
                                }
                            }
                        }
                        break;
                }
            }

            // Every state other than Walk clears the movement needs set above.
            switch (state)
            {
                case State.Walk:
                    break;
                default:
                    //reset
                    ResetAllMovementNeed();
                    break;
            }

            if (targetUnit == null)//clear movements on idle
            {
                ResetAllMovementNeed();
            }

            if (task.target == null)
            {
                ResetAllMovementNeed();
            }
        }
        else
        {
            ResetAllMovementNeed();
        }
    }

    private void AI_Aim()
    {
        switch (controlMode)
        {
            case UnitEntity.ControlMode.AI:
            case UnitEntity.ControlMode.NetAILocal:
                if (targetMainBody != null)
                {
                    float k = 5f;
                    // Every 0.5 to 1.5 seconds, a new random inaccuracy is drawn inside a sphere.
                    // Its radius goes from 1 at 30 units distance to 5 at 120 units and is clamped
                    // to 1..5. aimInaccuracy then slides toward this draw at 10 units per second,
                    // so the aim wanders smoothly.
                    aimInaccuracyTimer = Mathf.MoveTowards(aimInaccuracyTimer, 0, Time.deltaTime);
                    if (aimInaccuracyTimer == 0)
                    {
                        aimInaccuracyMax = UnityEngine.Random.insideUnitSphere *
                            Mathf.Clamp(
                                Main.Remap(
                                    Vector3.Distance(torso.position, targetMainBody.position), 30f, 120f, 1f, k
                                    ), 1f, k);
                        aimInaccuracyTimer = UnityEngine.Random.Range(0.5f, 1.5f);
                    }
                    aimInaccuracy = Vector3.MoveTowards(aimInaccuracy, aimInaccuracyMax, Time.deltaTime * 10);

                    Vector3 TargetPositionLocked = aimPoint.position - torso.position;

                    // Both the current aim vector and the desired one are first limited to within
                    // 90 degrees of the torso front (-torso.forward), keeping their lengths, so
                    // the aim can never swing behind the torso.
                    Quaternion A = Quaternion.LookRotation(-torso.forward, torso.up);
                    Quaternion B = Quaternion.LookRotation((TargetPositionLocked).normalized, torso.up);

                    Quaternion Rotation1 = Quaternion.RotateTowards(A, B, 90f);

                    TargetPositionLocked = (Rotation1 * Vector3.forward).normalized * TargetPositionLocked.magnitude;
                    aimPoint.position = torso.position + TargetPositionLocked;
                    Vector3 TargetPosition = (targetMainBody.transform.position + aimInaccuracy) - (torso.position);

                    Quaternion C = Quaternion.LookRotation(-torso.forward, torso.up);
                    Quaternion D = Quaternion.LookRotation((TargetPosition).normalized, torso.up);

                    Quaternion Rotation2 = Quaternion.RotateTowards(C, D, 90f);

                    TargetPosition = (Rotation2 * Vector3.forward).normalized * TargetPosition.magnitude;

                    // On each call, the aim turns toward the target by at most a quarter-pi radian
                    // (45 degrees) and changes length by at most 30 units. Neither limit scales
                    // with frame time.
                    aimPoint.position =
                        torso.position +
                        Vector3.RotateTowards(
                            aimPoint.position - torso.position,
                            TargetPosition,
                            0.25f * Mathf.PI, 30f);
                   
                }
                else
                {
                    // With no target, the aim point returns to 30 units in front of the torso at
                    // 60 units per second, and shit decays to zero at the same rate.
                    aimPoint.position = Vector3.MoveTowards(
                        aimPoint.position,
                        torso.position + -torso.forward * 30,
                        Time.deltaTime * 60);
                    shit = Vector3.MoveTowards(shit, Vector3.zero, 60f * Time.deltaTime);
                }
                break;
        }
    }

    /// <summary>
    /// Also drops the cached path, so the next blocked approach in EngageTowardsTaskUnit builds a
    /// fresh one.
    /// </summary>
    public void ResetAllMovementNeed()
    {
        mNode.allMovementNeed = false;
        path = null;
        mNode.speedTarget = 0;
    }

    public bool CanSeePoint(Vector3 point)
    {
        return CanSeePoint(point, torso.position);
    }

    /// <summary>
    /// A line-of-sight test from `from` to point against the layers in hitMask; any hit returns
    /// false. The ray stops 10 units short of the point, so colliders in that last stretch are
    /// ignored.
    /// </summary>
    public static bool CanSeePoint(Vector3 point, Vector3 from)
    {
        RaycastHit hit;
        LayerMask hitMask = ~0xFE04;
        if (Physics.Raycast(
            from,
            point - from,
            out hit,
            Vector3.Distance(from, point) - 10,
            hitMask))
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Returns the signed angle between mNode's forward and the direction to point, measured about
    /// its up axis. When apply is set, rightNeed is raised below -faceAngle and leftNeed above
    /// faceAngle, and both are cleared inside the ±faceAngle dead zone. For example, faceAngle 5
    /// with an angle of 12 sets only leftNeed. With apply off, the method only measures.
    /// </summary>
    public static float SteerTowardsPoint(
        MovementNode mNode,
        Vector3 point,
        float faceAngle,
        bool apply = true)
    {
        float angle = Main.SignedVectorAngle(
                    mNode.transform.forward,
                    (point - mNode.transform.position)
                        .normalized,
                    mNode.transform.up);
        if (apply)
        {
            mNode.rightNeed = angle < -faceAngle;
            mNode.leftNeed = angle > faceAngle;
        }
        return angle;
    }

    public static float SteerTowardsPoint(
        MovementNode mNode,
        Vector3 point,
        float faceAngle,
        float away,//shifted steer
        bool apply = true)
    {
        float angle = Main.SignedVectorAngle(
                    mNode.transform.forward,
                    (point - mNode.transform.position)
                        .normalized,
                    mNode.transform.up);


        // Adding away before the flags are set makes the node steer as if the point were rotated
        // by that many degrees, and the shifted angle is what gets returned.
        angle += away;//for obstacle avoidance

        if (apply)
        {
            mNode.rightNeed = angle < -faceAngle;
            mNode.leftNeed = angle > faceAngle;
        }
        return angle;
    }

    /// <summary>
    /// Picks the AI net nearest to followerPosition from the world's aiNets and builds a path from
    /// mNode's position to sbj's position. Returns null when no net is found. EngageTowardsTaskUnit
    /// passes the torso position as followerPosition.
    /// </summary>
    public static AStar.Path GetPathToSubject(MovementNode mNode, GameObject sbj, Vector3 followerPosition)
    {
        AStar.Path path = null;
        //ai navmesh source selection
        AStar.Net groundNavMeshSource = AStar.ClosestToPoint(
            Main.reader.world.aiNets,
            followerPosition);

        if (groundNavMeshSource != null)
        {
            path = new AStar.Path(mNode.gameObject, 20f);
            path.BuildPath(mNode.transform.position, sbj.transform.position, groundNavMeshSource);
            return path;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Moves toward task.mTarget. If the straight line from the torso to the task body hits
    /// anything in hitMask, the mech follows a path that is built once and reused until FollowPath
    /// or ResetAllMovementNeed drops it. If no path can be built, it drives straight anyway. A
    /// clear line discards any path and drives directly.
    /// </summary>
    public void EngageTowardsTaskUnit()
    {
        if (task.mTarget != null)
        {
            float range = Vector3.Distance(torso.position, task.mBody.position);

            bool hit = false;
            RaycastHit rHit;
            LayerMask hitMask = ~0x204;
            hit = Physics.Raycast(
                torso.position,
                task.mBody.position - torso .position,
                out rHit,
                range,
                hitMask);

            bool directApproachNeed = false;

            if (hit)
            {
                if (path == null)
                {
                    path = GetPathToSubject(mNode, task.mTarget.transform.gameObject, torso.position);
                }

                if (path != null)
                {
                    path = FollowPath(mNode, path);
                }
                else
                {
                    directApproachNeed = true;
                }
            }
            else
            {
                path = null;
                directApproachNeed = true;
            }

            if (directApproachNeed)
            {
                float normalizedDist = Mathf.Clamp01(Main.Remap(range, 20f, 40f, 0f, 1f));//distance from 20 to 40 meters
                float targetFaceAngl = 80f;

                // At 30 units, normalizedDist is 0.5, giving a 42.5 degree tolerance. Closer than
                // 20 units, the mech only turns toward targets more than 80 degrees off.
                targetFaceAngl = Mathf.Lerp(80f, 5f, normalizedDist);//80 to 5 degrees deviation angle

                DriveTowardsPoint(
                        mNode,
                        task.mTarget.transform.position,
                        targetFaceAngl,
                        20f,
                        20f);

            }
        }
    }

    /// <summary>
    /// Sets the turn flags through SteerTowardsPoint, and sets the throttle from how squarely the
    /// node faces the point and how far away the point is.
    /// </summary>
    public static void DriveTowardsPoint(
        MovementNode mNode,
        Vector3 point,
        float faceAngle,
        float approachMargin = 0f,
        float maxDist = 20)
    {
        float originalThrottle = mNode.speedTarget;
        float newThrottle = originalThrottle;

        float faceDist = SteerTowardsPoint(mNode, point, faceAngle, false);
        // Clamping the distance to at least approachMargin keeps it from falling below the start
        // of the distance range used further down.
        float dist = Mathf.Clamp(Vector3.Distance(point, mNode.transform.position), approachMargin, float.PositiveInfinity);

        // fwrdness is 1 when facing the point and 0 at 24.5 degrees off, going negative beyond
        // that and clamped at -1. It is then scaled by distance, from zero at approachMargin to
        // full at maxDist, so points closer than maxDist get a smaller value.
        float fwrdness = Mathf.Clamp(Main.Remap(Mathf.Abs(faceDist), 0, 24.5f, 1, 0), -1, 1);            
        float throtFac = fwrdness;

        fwrdness *= Mathf.Clamp01(Main.Remap(dist, approachMargin, maxDist, 0, 1));

        SteerTowardsPoint(mNode, point, faceAngle, true);

        // At fwrdness 0.5 or more the throttle is full forward. At -0.5 or less it is full
        // reverse, but only while speedForward exceeds speedBackward. Otherwise newThrottle keeps
        // the node's existing speedTarget.
        if (fwrdness >= 0.5f)
        {
            newThrottle = mNode.topForwardSpeed;
        }
        if (fwrdness <= -0.5f && mNode.speedForward > mNode.speedBackward)
        {
            newThrottle = -mNode.topBackwardSpeed;
        }

        // The final target is newThrottle × (throtFac + 1) / 2: facing straight gives full speed,
        // and 24.5 degrees off gives half. When neither branch above fired, the existing target is
        // scaled again on every call.
        mNode.speedTarget = newThrottle * Mathf.Lerp(throtFac, 1, 0.5f);//deviation throttle up on heavy turn
    }

    private void HeatUpdate()
    {
        // Runs only for mechs not flagged remoteAIorOnlinePlayer. When skipCoolingThisCycle is
        // set, one whole update is skipped, engine heat included, and the flag is cleared.
        if (!remoteAIorOnlinePlayer)
        {
            if (!skipCoolingThisCycle)
            {
                float delta = Time.deltaTime;
                // Positive heat changes each second by the outside heat, plus up to 3 from
                // movement at topForwardSpeed, minus heatsinkPower. When unpowered, movement heat
                // drops out and the heat sinks count double. Heat at or below 0 is reset to 0, so
                // the engine heat below still lands on a zero base.
                if (heat > 0)
                {
                    if (power)
                    {
                        heat +=
                            Outside_Heatpoints * delta +
                            (mNode.absoluteSpeed * 3 / mNode.topForwardSpeed * delta) -
                            (delta * heatsinkPower);
                    }
                    else
                    {
                        heat += Outside_Heatpoints * delta - 2 * delta * heatsinkPower;
                    }
                }
                else
                {
                    heat = 0;
                }
                Critical cr = variant.engine;
                if (cr != null)
                {
                    // Engine damage adds heat per second, from 0 with no hits up to 15 at 3 ×
                    // criticalHitMultiplier hits.
                    heat += Main.Remap(cr.hits, 0f, 3 * Critical.criticalHitMultiplier, 0, 15) * delta;
                }
            }
            else
            {
                skipCoolingThisCycle = false;
            }
        }
    }

    private float temperature
    {
        get { return Main.temperature; }
    }

    /// <summary>
    /// Heat per second from ambient temperature. It is zero between -30 and 50, negative below that
    /// range and positive above it; for example, -50 gives -2 and 70 gives 2.
    /// </summary>
    private float Outside_Heatpoints
    {
        get
        {
            //cold arctic zone
            if (temperature < -30)
            {
                return ((temperature + 30) / 10);
            }
            //hot zone
            else if (temperature > 50)
            {
                return ((temperature - 50) / 10);
            }
            //medium
            else
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Read-only view of the backing field _heatsinkNumber.
    /// </summary>
    public int heatsinkNumber
    {
        get
        {
            return _heatsinkNumber;
        }
    }

    /// <summary>
    /// Read-only view of _heatsinkPower, the per-second cooling that HeatUpdate subtracts.
    /// </summary>
    public float heatsinkPower
    {
        get
        {
            return _heatsinkPower;
        }
    }
}
