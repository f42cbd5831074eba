/*
 * Holds part of a mech's runtime behaviour: weapon cycling, an IMGUI column listing critical slots
 * per body part, and the conversion of named Motion data into looping Unity AnimationClips.
 * GenerateMechAnimation is the central piece. It first checks a static list of CachedMechAnimation
 * entries shared by every Mech; on a miss it mirrors and edits the motion's frames, measures hip
 * travel to set this mech's animation_Speed_* and animation_Translation_* fields, builds the clip,
 * and caches both. Several steps read instance fields written by earlier calls (hipStandPosition,
 * the Trot values), so the order in which animation types are generated matters. OffsetStep and
 * LoopCheap reorder and extend frame lists for the walking cycles.
 */
using Mech3DotNet.Types.Motion;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

public partial class Mech : MonoBehaviour
{
    /// <summary>
    /// Chassis that ChassisFromGame reports as UnMech3 take the flag from reader.GetNewMechDFN;
    /// every other chassis uses the already loaded mechDfn.
    /// </summary>
    private System.Boolean chicken
    {
        get
        {
            if(ChassisFromGame(chassis) == ChassisGame.UnMech3)
                return reader.GetNewMechDFN(chassis).chickenWalker;

            return mechDfn.chicken;
        }
    }

    /// <summary>
    /// Reads and writes the backing field _state directly, with no other work on either side.
    /// </summary>
    internal State stateQuick
    {
        get { return _state; }
        set { _state = value; }
    }


    internal ChassisGame chasGame
    {
        get { return ChassisFromGame(chassis); }
    }

    /// <summary>
    /// Scales banking by normalized speed. For example, a banking of 0.4 at speedNormalized 0.5
    /// gives 0.2, and a standing mech gives 0.
    /// </summary>
    internal float bankingBySpeed
    {
        get
        {
            return banking * mNode.speedNormalized;
        }
    }

    /// <summary>
    /// Takes a quarter of the difference between left and right turning speeds. For example,
    /// turningSpeed_L 2 and turningSpeed_R 0.4 give 1.6 × 0.25 = 0.4, which is positive when
    /// turning left outpaces turning right.
    /// </summary>
    internal float banking
    {
        get
        {
            return (mNode.turningSpeed_L - mNode.turningSpeed_R) * 0.25f;
        }
    }

    /// <summary>
    /// Forwards both get and set to unit.localCamek, so the value lives on unit and not on this
    /// component.
    /// </summary>
    internal CustomAreaMechSpawner localCamek
    {
        get
        {
            return unit.localCamek;
        }
        set
        {
            unit.localCamek = value;
        }
    }

    /// <summary>
    /// Puts the animator straight into the Collapsed state. customTimer is set to 1 before Simple
    /// reads it together with the collapse clip's AnimationState.
    /// </summary>
    public void QuickCollapse()
    {
        myAnimator.state = CustomAnimator.State.Collapsed;
        AnimationState collapseState = myAnimator.animComp[anim_collapse.name];
        myAnimator.customTimer = 1f;
        myAnimator.Simple(collapseState, myAnimator.customTimer);
    }

    /// <summary>
    /// Advances currentWeapon to the next weapon that is functional and has ammo, or unlimited
    /// ammo, and skips unusable ones. With inGroup it only cycles among weapons sharing a group bit
    /// with the current one. With forceChange false it does nothing while the current weapon has a
    /// solo beam and burst tasks. A spoken or announced selection happens only if the weapon
    /// actually changed.
    /// </summary>
    private void NextWeapon(bool forceChange = true, bool inGroup = false)
    {
        if (weapons.Count > 1)
        {
            bool ok = true;
            // While a solo beam is active, each burst task whose weapon is a laser that has fired
            // longer than 0.25 s has its laserFiring cleared. This runs even when the change is
            // then refused.
            if (currentWeapon.soloBeam != null)
            {
                foreach (Weapon.BurstFireTask burst in currentWeapon.burstFireTasks)
                {
                    if (burst.weap.crit.blueprint.specificType == CriticalBlueprint.SpecificType.Laser)
                    {
                        if (burst.weap.laserFireTime > 0.25f)
                        {
                            burst.laserFiring = false;
                        }
                    }

                    // Any single burst task is enough to block the switch when forceChange is
                    // false. With no burst tasks, ok stays true.
                    if (!forceChange)
                    {
                            ok = false;
                    }
                }
            }

            if (ok)
            {
                if (weapons.Count > 1)
                {
                    Weapon prev = currentWeapon;
                    // By default the full weapons dictionary is iterated. The grouped case builds
                    // a filtered copy instead, so weapons itself is never modified.
                    var weaponsIterate = weapons;

                    if (inGroup)
                    {
                        weaponsIterate = new Dictionary<int, Weapon>();
                        foreach (KeyValuePair<System.Int32, Weapon> keyVal in weapons)
                        {
                            // Keeps weapons whose group bitmask overlaps the previous weapon's and
                            // that are functional. The previous weapon is always kept so it can be
                            // found as the starting point.
                            if ((keyVal.Value.crit.group & prev.crit.group) != 0)
                            {
                                if (keyVal.Value.crit.functional || keyVal.Value == prev)
                                    weaponsIterate.Add(keyVal.Key, keyVal.Value);
                            }
                        }
                    }

                    // Steps one weapon at a time until a usable one is found or the cycle comes
                    // back to prev. With three weapons where only prev is usable, it visits the
                    // other two and stops on prev.
                    while (true)
                    {
                        if (inGroup)
                        {
                            Weapon nextweap = null;
                            Weapon firstWeap = null;
                            bool ok2 = false;
                            // Marks when the current weapon is passed and takes the entry right
                            // after it. If current is last, nextweap stays null and the first
                            // entry is used.
                            foreach (KeyValuePair<System.Int32, Weapon> keyVal in weaponsIterate)
                            {
                                if (firstWeap == null)
                                    firstWeap = keyVal.Value;
                                if (keyVal.Value == currentWeapon)
                                {
                                    if (!ok2)
                                        ok2 = true;
                                }
                                else if (ok2)
                                {
                                    nextweap = keyVal.Value;
                                    break;
                                }
                            }
                            //didn't find next, wrap around.

                            if (nextweap == null)
                            {
                                if(firstWeap!=null)
                                currentWeapon = firstWeap;
                            }
                            else
                            {
                                currentWeapon = nextweap;
                            }


                        }
                        else
                        {
                            // Assumes keys run 0..Count-1, because it indexes weapons[key + 1] and
                            // weapons[0]. For example, with three weapons and current at key 2, 2
                            // is not less than 2, so it wraps to weapons[0].
                            foreach (KeyValuePair<System.Int32, Weapon> keyVal in weapons)
                            {
                                if (keyVal.Value == currentWeapon)
                                {
                                    if (keyVal.Key < weapons.Count - 1)
                                        currentWeapon = weapons[keyVal.Key + 1];
                                    else
                                        currentWeapon = weapons[0];
                                    break;
                                }
                            }
                        }

                        // A weapon counts as usable when its critical is functional and either has
                        // unlimited ammo or has an ammo entry with totalAmmo above zero and is not
                        // OSdepleted.
                        if ((currentWeapon.crit.functional) && ((currentWeapon.crit.unlimitedAmmo) || (currentWeapon.crit.currentAmmo != null && currentWeapon.crit.totalAmmo > 0 && !currentWeapon.OSdepleted)))
                        {
                            break;
                        }

                        // Stops after a full circle so that a loadout with no usable weapon does
                        // not spin forever. currentWeapon is then back on prev.
                        if (currentWeapon == prev)
                            break;
                    }

                    if (prev != currentWeapon)
                    {
                        NewWeaponSelect_Say(currentWeapon);
                    }
                }

            }
        }
    }

    /// <summary>
    /// Draws a fixed 160-pixel column for one body part. Each installed critical gets a box sized
    /// to its slot count, and the leftover slots are drawn as "--" boxes.
    /// </summary>
    private void GUICriticalBox(Critical.MechPart part)
    {
        GUILayout.BeginVertical(GUI.skin.box, GUILayout.MaxWidth(160), GUILayout.MinWidth(160));
        // Starts from the part's default slot capacity. Each critical found in this part subtracts
        // its needed slots from it.
        int rem = Critical.DefaultCriticalSpace(part, null);
        foreach (var crit in criticals)
        {
            // mechPart is a bitmask, so a critical spanning several parts appears in each column
            // whose flag it shares.
            if ((crit.mechPart & part) != 0)
            {
                int need = crit.blueprint.CriticalsNeeded(part, variant);

                // Heatsinks stored in the engine take no slots, so they get no box and do not
                // reduce the remaining count.
                if (crit.engineStoredHeatsink)
                    need = 0;

                if (need >= 1)
                {
                    GUILayout.BeginVertical(GUI.skin.box);
                    GUILayout.Label(crit.blueprint.name);
                    // The engine's rate and stored-heatsink count are shown only in the centre
                    // torso column. The count skips the engine itself, and the maximum is computed
                    // from the engine rate and the blueprint's heatsink count.
                    if(crit.blueprint.specificType == CriticalBlueprint.SpecificType.Engine && part == Critical.MechPart.TorsoC)
                    {
                        GUILayout.Label("Rate: " + variant.engine.engineRate.ToString());
                        int heatSink = 0;
                        foreach (var c in criticals)
                        {
                            if (c == crit)
                                continue;
                            if (c.engineStoredHeatsink)
                                heatSink++;
                        }
                        if (heatSink > 0)
                            GUILayout.Label(heatSink.ToString() + "/" + Critical.EngineHeatsinksMax(variant.engine.engineRate, variant.engine.blueprint.engineHeatsinkCount) + " heatsinks");

                    }
                    // Pads 24 pixels per extra slot so a critical's box is as tall as the slots it
                    // occupies. A three-slot weapon, for example, gets 48 pixels of padding.
                    if (need > 1)
                        GUILayout.Space(24 * (need - 1));
                    GUILayout.EndVertical();
                }

                // Criticals needing 0 slots still pass through here but subtract nothing.
                rem -= need;
            }
        }

        // Draws one placeholder per free slot. If the criticals need more than the default space,
        // rem is negative and nothing is drawn.
        for (int i = 0; i < rem; i++)
        {
            GUILayout.Label("--", GUI.skin.box);
        }

        GUILayout.EndVertical();
    }

    /// <summary>
    /// Created on first access and shared by every Mech, so a clip generated for one mech of a
    /// chassis is reused by the others.
    /// </summary>
    public static LinkedList<CachedMechAnimation> cachedMechAnimations
    {
        get
        {
            if (_cachedMechAnimations == null)
            {
                _cachedMechAnimations = new LinkedList<CachedMechAnimation>();
            }
            return _cachedMechAnimations;
        }
    }

    /// <summary>
    /// Returns an AnimationClip for the named motion, or null when the name is missing. A cached
    /// clip is reused when chassis, name and type match. Otherwise the motion's frames are edited
    /// in place on the object taken from motions, then turned into a looping clip that is appended
    /// to the cache. Both paths set this mech's speed and translation fields for locomotion types.
    /// </summary>
    public AnimationClip GenerateMechAnimation(MechAnimType animType, String motionName, Dictionary<string, Mech3DotNet.Types.Motion.Motion<Quaternion, Vector3>> motions, string customName = null, bool mirror = false)
    {
        Mech3DotNet.Types.Motion.Motion<UnityEngine.Quaternion, Vector3> motion = null;
        try
        {
            motion = motions[motionName];
        }
        catch (KeyNotFoundException)
        {
            // A missing motion name is logged and yields null rather than throwing to the caller.
            Debug.LogErrorFormat("Motion '{0}' not found", motionName);
            return null;
        }


        // The cache key uses the enum name unless customName is given, so two custom clips of the
        // same type stay distinct.
        string animationName = animType.ToString();
        if (customName != null)
            animationName = customName;



        foreach (CachedMechAnimation cma in cachedMechAnimations)
        {

            bool chassisMatches = cma.mechChassis == chassis;

            if (customName == null)
            {
                switch (animType)
                {
                    case MechAnimType.Step:
                    case MechAnimType.Walk:
                    case MechAnimType.Trot:
                    case MechAnimType.Run:
                        // Without a custom name, a Vulture reuses cached Madcat Step, Walk, Trot
                        // and Run clips. Other types still need an exact chassis match.
                        if (chassis == Chassis.Vulture && cma.mechChassis == Chassis.Madcat)
                            chassisMatches = true;
                        break;
                }
            }


            // On a hit, only the values stored with that entry are copied back into this mech. The
            // fields left null at creation leave the mech's current values alone.
            if (chassisMatches && cma.animationName == animationName && cma.mechAnimType == animType)
            {
                if (cma.hipStandPosition != null)
                    hipStandPosition = cma.hipStandPosition.position;
                if (cma.getupForwardOffset != null)
                    getupForwardOffset = cma.getupForwardOffset.position;

               
                if (cma.stepOffset != null)
                    animation_Translation_Step = cma.stepOffset.distance;
                if (cma.walkOffset != null)
                    animation_Translation_Walk = cma.walkOffset.distance;
                if (cma.trotOffset != null)
                    animation_Translation_Trot = cma.trotOffset.distance;
                if (cma.runOffset != null)
                    animation_Translation_Run = cma.runOffset.distance;

                if (cma.limpOffset != null)
                    animation_Translation_Limp = cma.limpOffset.distance;
                if (cma.limpbOffset != null)
                    animation_Translation_Limpb = cma.limpbOffset.distance;

                if (cma.stepSpeed != null)
                    animation_Speed_Step = cma.stepSpeed.distance;
                if (cma.walkSpeed != null)
                    animation_Speed_Walk = cma.walkSpeed.distance;
                if (cma.trotSpeed != null)
                    animation_Speed_Trot = cma.trotSpeed.distance;
                if (cma.runSpeed != null)
                    animation_Speed_Run = cma.runSpeed.distance;

                if (cma.limpSpeed != null)
                    animation_Speed_Limp = cma.limpSpeed.distance;
                if (cma.limpbSpeed != null)
                    animation_Speed_Limpb = cma.limpbSpeed.distance;

                // The cached clip object itself is returned and shared between mechs, not
                // duplicated.
                return cma.finalClip;
            }

        }

        // These start null and are filled only for the values this animType computes. A cache
        // entry therefore holds just the offsets and speeds its own type produced.
        CachedMechAnimation.CustomVectorOffset cma_hipStandPosition = null;
        CachedMechAnimation.CustomVectorOffset cma_getupForwardOffset = null;

        CachedMechAnimation.CustomFloat cma_stepOffset = null;
        CachedMechAnimation.CustomFloat cma_walkOffset = null;
        CachedMechAnimation.CustomFloat cma_trotOffset = null;
        CachedMechAnimation.CustomFloat cma_runOffset = null;

        CachedMechAnimation.CustomFloat cma_limpOffset = null;
        CachedMechAnimation.CustomFloat cma_limpbOffset = null;
        CachedMechAnimation.CustomFloat cma_stepSpeed = null;
        CachedMechAnimation.CustomFloat cma_walkSpeed = null;
        CachedMechAnimation.CustomFloat cma_trotSpeed = null;
        CachedMechAnimation.CustomFloat cma_runSpeed = null;

        CachedMechAnimation.CustomFloat cma_limpSpeed = null;
        CachedMechAnimation.CustomFloat cma_limpbSpeed = null;

        // Mirroring reflects every part's frames across the X axis, then swaps the l and r
        // prefixes of the limb bones. Vector3.Reflect with Vector3.right negates x, so a
        // translation (1, 2, 3) becomes (-1, 2, 3).
        if (mirror)
        {
            List<MotionPart<UnityEngine.Quaternion, Vector3>> right = new List<MotionPart<UnityEngine.Quaternion, Vector3>>();
            List<MotionPart<UnityEngine.Quaternion, Vector3>> left = new List<MotionPart<UnityEngine.Quaternion, Vector3>>();
            List<MotionPart<UnityEngine.Quaternion, Vector3>> error = new List<MotionPart<UnityEngine.Quaternion, Vector3>>();

            foreach (var part in motion.parts)
            {
                // Only these limb and toe bones are renamed. Any other part, such as hip or torso,
                // is put in a separate list, keeps its name, and is still reflected below.
                switch (part.name)
                {
                    case "lfoot":
                    case "rfoot":
                    case "lthigh":
                    case "rthigh":
                    case "lcalf":
                    case "rcalf":

                    case "larm":
                    case "lhand":
                    case "rarm":
                    case "rhand":

                    case "rtoe01":
                    case "rtoe02":
                    case "rtoe03":
                    case "rtoe04":
                    case "ltoe01":
                    case "ltoe02":
                    case "ltoe03":
                    case "ltoe04":
                        if (part.name.Substring(0, 1) == "l")
                        {
                            left.Add(part);
                        }
                        else
                        {
                            right.Add(part);
                        }

                        break;
                    default:
                        {
                            error.Add(part);
                            break;
                        }
                }

                foreach (var frame in part.frames)
                {
                    frame.rotation = Main.ReflectRotation(frame.rotation, Vector3.right).normalized;
                    frame.translation = Vector3.Reflect(frame.translation, Vector3.right);
                }
            }
            // Names are swapped after the loop so that each part is renamed exactly once. For
            // example, lfoot becomes rfoot and rfoot becomes lfoot.
            foreach (var part in left)
            {
                part.name = "r" + part.name.Substring(1);
            }
            foreach (var part in right)
            {
                part.name = "l" + part.name.Substring(1);
            }
        }

        foreach (var part in motion.parts)
        {
            switch (animType)
            {
                case MechAnimType.Stand:
                case MechAnimType.Step:
                case MechAnimType.Walk:
                case MechAnimType.Trot:
                case MechAnimType.Run:
                case MechAnimType.Limp:
                case MechAnimType.LimpB:
                case MechAnimType.Collapser:
                    switch (part.name)
                    {
                        case "hip":

                            // Hip travel is the z distance between the first frame and the
                            // second-to-last frame. With fewer than two frames the indexing
                            // throws, the empty catch swallows it, and walkDist stays 0.
                            float walkDist = 0f;
                            try
                            {
                                walkDist = Mathf.Abs(part.frames[part.frames.Count-2].translation.z - part.frames[0].translation.z);
                            }
                            catch { }
                            // Speed is loopTime / 1.5 and translation is walkDist divided by that
                            // speed. For example, loopTime 3 and walkDist 4 give speed 2 and
                            // translation 2.
                            float divisor = 1.5f;
                            switch (animType)
                            {
                                case MechAnimType.Step:
                                    animation_Speed_Step = motion.loopTime / divisor;
                                    animation_Translation_Step = walkDist / animation_Speed_Step;
                                    cma_stepOffset = new CachedMechAnimation.CustomFloat(animation_Translation_Step);
                                    cma_stepSpeed = new CachedMechAnimation.CustomFloat(animation_Speed_Step);
                                    break;
                                case MechAnimType.Walk:
                                    animation_Speed_Walk = motion.loopTime / divisor;
                                    animation_Translation_Walk = walkDist / animation_Speed_Walk;
                                    cma_walkOffset = new CachedMechAnimation.CustomFloat(animation_Translation_Walk);
                                    cma_walkSpeed = new CachedMechAnimation.CustomFloat(animation_Speed_Walk);
                                    break;
                                case MechAnimType.Limp:
                                    // Limp halves the speed again, so loopTime 3 gives 1 and
                                    // walkDist 4 then gives translation 4.
                                    animation_Speed_Limp = motion.loopTime / divisor / 2f;
                                    animation_Translation_Limp = walkDist / animation_Speed_Limp;
                                    cma_limpOffset = new CachedMechAnimation.CustomFloat(animation_Translation_Limp);
                                    cma_limpSpeed = new CachedMechAnimation.CustomFloat(animation_Speed_Limp);
                                    break;
                                case MechAnimType.LimpB:
                                    animation_Speed_Limpb = motion.loopTime / divisor;
                                    animation_Translation_Limpb = walkDist / animation_Speed_Limpb;
                                    cma_limpbOffset = new CachedMechAnimation.CustomFloat(animation_Translation_Limpb);
                                    cma_limpbSpeed = new CachedMechAnimation.CustomFloat(animation_Speed_Limpb);
                                    break;
                                case MechAnimType.Trot:
                                    animation_Speed_Trot = motion.loopTime / divisor;
                                    animation_Translation_Trot = walkDist / animation_Speed_Trot;
                                    cma_trotOffset = new CachedMechAnimation.CustomFloat(animation_Translation_Trot);
                                    cma_trotSpeed = new CachedMechAnimation.CustomFloat(animation_Speed_Trot);
                                    break;
                                case MechAnimType.Run:
                                    // For these three chassis, Run copies whatever Trot values the
                                    // mech currently holds. Trot therefore needs to be generated
                                    // or loaded from cache first for Run to get meaningful
                                    // numbers.
                                    switch (chassis)
                                    {
                                        case Chassis.Daishi:
                                        case Chassis.Supernova:
                                        case Chassis.Masakari:
                                            animation_Speed_Run = animation_Speed_Trot;
                                            animation_Translation_Run = animation_Translation_Trot;
                                            break;
                                        default:
                                            animation_Speed_Run = motion.loopTime / divisor;
                                            animation_Translation_Run = walkDist / animation_Speed_Run;
                                            break;
                                    }
                                    cma_runOffset = new CachedMechAnimation.CustomFloat(animation_Translation_Run);
                                    cma_runSpeed = new CachedMechAnimation.CustomFloat(animation_Speed_Run);
                                    break;
                            }

                            // Zeroes hip z in every frame, removing forward travel from the clip
                            // itself. The measured travel is kept in the animation_Translation_*
                            // fields instead.
                            foreach (var f in part.frames)
                            {
                                f.translation.z = 0;
                            }
                            // The Stand hip pose is stored on the mech. FallenF and GetUpF later
                            // subtract it, so generating Stand first gives them a standing
                            // reference.
                            if (animType == MechAnimType.Stand)
                            {
                                hipStandPosition = part.frames[0].translation;

                                cma_hipStandPosition = new CachedMechAnimation.CustomVectorOffset(hipStandPosition);
                            }

                            break;


                    }

                    // LoopCheap runs before the OffsetStep calls below, so their frame counts
                    // include the appended closing frame.
                    switch (animType)
                    {
                        case MechAnimType.Step:
                        case MechAnimType.Walk:
                        case MechAnimType.Trot:
                        case MechAnimType.Run:
                        case MechAnimType.Limp:
                        case MechAnimType.LimpB:
                            LoopCheap(part);
                            break;
                    }

                    // Walk starts at the half-cycle. For example, 30 frames become 31 after
                    // LoopCheap, 31 / 2 = 15, and the list is rotated by 14 frames.
                    if (animType == MechAnimType.Walk)
                    {
                        OffsetStep(part, part.frames.Count / 2);
                    }

                    if (animType == MechAnimType.Trot)
                    {
                        switch (chassis)
                        {
                            case Chassis.Atlas:
                            case Chassis.Awesome:
                                OffsetStep(part, 41);
                                break;
                        }
                    }

                    if (animType == MechAnimType.Run)
                    {
                        switch (chassis)
                        {
                            case Chassis.Atlas:
                            case Chassis.Awesome:
                                OffsetStep(part, 41);
                                break;
                            default:
                                // Integer arithmetic is used here: with 31 frames, 31 / 4 = 7, 7 ×
                                // 3 + 7 = 28, so the list is rotated by 27 frames.
                                OffsetStep(part, part.frames.Count / 4 * 3 + 7);
                                break;
                        }
                    }

                    break;
                case MechAnimType.FallenF:
                case MechAnimType.GetUpF:
                    {
                        MotionPart<UnityEngine.Quaternion, Vector3> hipPart = null;
                        // Every part of a fall or get-up clip loses its final frame, which stops
                        // it before the clip loops.
                        part.frames.RemoveAt(part.frames.Count - 1);
                        if (part.name == "hip")
                        {
                            hipPart = part;
                        }

                        if (hipPart != null)
                        {
                            // The forward offset is the hip's last remaining frame minus
                            // hipStandPosition. Only the hip part sets it, because hipPart is
                            // reset for each part.
                            getupForwardOffset = hipPart.frames[hipPart.frames.Count - 1].translation - hipStandPosition;
                            cma_getupForwardOffset = new CachedMechAnimation.CustomVectorOffset(getupForwardOffset);
                        }
                    }
                    break;
                case MechAnimType.FallenB:
                case MechAnimType.GetUpB:
                    part.frames.RemoveAt(part.frames.Count - 1);
                    break;
            }

            switch (animType)
            {
                // Stand and Step lock the torso to the model's current local pose in every frame,
                // so the torso does not move in these clips.
                case MechAnimType.Stand:
                case MechAnimType.Step:
                    switch (part.name)
                    {
                        case "torso":
                            var t = Main.FindByName(transform, "torso");
                            if (t != null)
                            {
                                foreach (var tr in part.frames)
                                {
                                    tr.translation = t.localPosition;
                                    tr.rotation = t.localRotation;
                                }
                            }
                            break;
                    }
                    break;
                case MechAnimType.Limp:
                case MechAnimType.LimpB:
                case MechAnimType.Trot:
                case MechAnimType.Walk:
                case MechAnimType.Run:
                    // Moving gaits freeze the arm and hand bones at the model's current local
                    // pose. Only parts whose bone is found under this transform are changed.
                    switch (part.name)
                    {
                        case "larm":
                        case "lhand":
                        case "rarm":
                        case "rhand":
                            var arm2 = Main.FindByName(transform, part.name);
                            if (arm2 != null)
                            {
                                foreach (var tr in part.frames)
                                {
                                    tr.translation = arm2.localPosition;
                                    tr.rotation = arm2.localRotation;
                                }
                            }
                            break;
                    }
                    break;
            }


            // For these bones, every frame's translation is replaced by the model's local
            // position, so only their rotations stay animated. The hip is not listed and keeps its
            // translation, apart from the z already zeroed.
            switch (part.name)
            {
                case "rtoe01":
                case "rtoe02":
                case "rtoe03":
                case "rtoe04":
                case "ltoe01":
                case "ltoe02":
                case "ltoe03":
                case "ltoe04":
                case "torso":
                case "larm":
                case "lhand":
                case "lthigh":
                case "rthigh":
                case "lcalf":
                case "rcalf":
                case "rarm":
                case "rhand":
                    var item = Main.FindByName(transform, part.name);
                    if (item != null)
                    {
                        foreach (var tr in part.frames)
                        {
                            tr.translation = item.localPosition;
                        }
                    }
                    break;
            }

        }



        // Clips are generated against the child named chassisCodename. Bone paths in the clip are
        // therefore relative to that object, not to the Mech root.
        GameObject mechGO = Main.FindByName(transform, chassisCodename).gameObject;
        AnimationClip animation = Main.GenerateClip(motion, mechGO.transform);
        // Every generated clip loops, including fall and get-up clips.
        animation.wrapMode = WrapMode.Loop;
        animation.name = animationName;


        CachedMechAnimation cachedItem = new CachedMechAnimation()
        {
            finalClip = animation,
            mechChassis = chassis,
            mechAnimType = animType,
            animationName = animationName,
            hipStandPosition = cma_hipStandPosition,
            getupForwardOffset = cma_getupForwardOffset,

            stepOffset = cma_stepOffset,
            walkOffset = cma_walkOffset,
            trotOffset = cma_trotOffset,
            runOffset = cma_runOffset,

            stepSpeed = cma_stepSpeed,
            walkSpeed = cma_walkSpeed,
            trotSpeed = cma_trotSpeed,
            runSpeed = cma_runSpeed,

            limpOffset = cma_limpOffset,
            limpbOffset = cma_limpbOffset,

            limpSpeed = cma_limpSpeed,
            limpbSpeed = cma_limpbSpeed,
        };

        // Entries are only ever appended, never replaced. The foreach above returns the first
        // match it finds.
        cachedMechAnimations.AddLast(cachedItem);

        return animation;
    }

    /// <summary>
    /// Rotates the frame list left by amount - 1 positions. For example, [A, B, C, D, E] with
    /// amount 3 moves A and B to the end and gives [C, D, E, A, B]. An amount of 1 or less leaves
    /// the order unchanged, and an amount of Count + 1 or more also returns the original order.
    /// </summary>
    private void OffsetStep(MotionPart<UnityEngine.Quaternion, Vector3> clip, int amount)
    {
        List<MotionFrame<UnityEngine.Quaternion, Vector3>> toAdd = new List<MotionFrame<UnityEngine.Quaternion, Vector3>>();
        List<MotionFrame<UnityEngine.Quaternion, Vector3>> toShift = new List<MotionFrame<UnityEngine.Quaternion, Vector3>>();
        // amount is counted down per frame. Frames seen while it is still above 1 are moved behind
        // the others.
        foreach (var frame in clip.frames)
        {
            if (amount > 1)
            {
                toShift.Add(frame);
            }
            else
            {
                toAdd.Add(frame);
            }

            amount--;
        }
        toAdd.AddRange(toShift);
        // Replaces the part's frame list with a new one. The frame objects themselves are kept,
        // not copied.
        clip.frames = toAdd;
    }

    /// <summary>
    /// Appends the first frame again so the clip ends where it began. For example, [A, B, C]
    /// becomes [A, B, C, A], with both ends referencing the same frame object.
    /// </summary>
    private void LoopCheap(MotionPart<UnityEngine.Quaternion, Vector3> clip)
    {
        List<MotionFrame<UnityEngine.Quaternion, Vector3>> toAdd = new List<MotionFrame<UnityEngine.Quaternion, Vector3>>();
        foreach (var frame in clip.frames)
        {
            toAdd.Add(frame);
        }
        // Needs at least one frame, because frames[0] throws on an empty list.
        toAdd.Add(clip.frames[0]);

        clip.frames = toAdd;
    }
}
