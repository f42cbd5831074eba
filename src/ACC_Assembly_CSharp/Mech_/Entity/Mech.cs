/*
 * Drives a mech's per-frame animation and supplies leg IK, stat-table and sound helpers.
 * AnimUpdate reads movement from mNode and the leg health flags, picks a gait, fall, get-up or
 * collapse pose for the custom animator according to its state, then calls the animator's Update
 * and pins the arm and hand bones back to stored local positions. WholeLegIK copies a leg into
 * pooled scratch transforms and clamps the foot goal to the leg's reach. IK_Matrix then bends the
 * calf by the law of cosines, and WholeLegIK re-aims the thigh and writes only the two rotations
 * back to the real bones. Internals_Defaults and TemporaryMaxSpeedValues are fixed lookups by
 * tonnage, part or chassis. CockpitSounds owns one 2D AudioSource on the torso that plays cockpit
 * cues only while the player controls the mech.
 */
using Mech3DotNet;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public partial class Mech : MonoBehaviour
{

    private bool _unitSet = false;
    private int spacedPacketTimer = 0;

    /// <summary>
    /// An order for a unit: a loosely typed target plus the kind of behaviour to apply to it. The
    /// typed accessors below return null rather than throwing when the target is missing or of
    /// another type.
    /// </summary>
    public struct Task
    {
        /// <summary>
        /// Any object to send data
        /// </summary>
        public object target;
        public TaskType taskType;
        /// <summary>
        /// The four behaviours a Task can carry; the struct itself attaches no logic to them.
        /// </summary>
        public enum TaskType
        {
            EngageAtWill,
            Escort,
            FullEngage,
            Patrol
        }

        /// <summary>
        /// Yields the target only when it is a UnitEntity; a null target and a target of any other
        /// type both give null.
        /// </summary>
        public UnitEntity mTarget
        {
            get
            {
                if (target != null)
                {
                    if (target is UnitEntity)
                    {
                        return target as UnitEntity;
                    }
                    return null;
                }
                return null;
            }
        }
        /// <summary>
        /// Goes through mTarget, so it is null whenever mTarget is null, and otherwise returns that
        /// unit's mainBody.
        /// </summary>
        public Transform mBody
        {
            get
            {
                if (mTarget != null)
                {
                    return mTarget.mainBody;
                }
                return null;
            }
        }
    }
    /// <summary>
    /// Both flags are forced to false by AnimUpdate on every frame the animator is in any state
    /// other than Motion.
    /// </summary>
    public bool footR_planted = true;
    public bool footL_planted = true;
    public Quaternion torsoRecoil = Quaternion.identity;
    private ZSound lastBettySound = null;//the weapon announcement Betty read last, so that it is not read again
    private Vector3 legSlouch = default(Vector3);

    /// <summary>
    /// Called once per frame. It first chooses and blends clips for the current animator state,
    /// then lets myAnimator.Update apply them, then restores the arm and hand local positions. A
    /// finished get-up re-enters this method once in Motion state, so the mech stands in its motion
    /// pose on that same frame.
    /// </summary>
    public void AnimUpdate()
    {
        Animation anim = myAnimator.animComp;
        // XOR: the mech limps only when exactly one leg is OK. With both legs OK, or both broken,
        // it uses the normal gait.
        bool limping= leftLegOK ^ rightLegOK;
        float velocity = Mathf.Clamp(mNode.absoluteSpeed,0,topSpeedLimit); //moving speed can be absurdly high, I suppose. Let's clamp it.
        switch (myAnimator.state)
        {
            case CustomAnimator.State.Motion:
                // A tiny threshold rather than zero, so float noise in the normalized speed does
                // not flip the mech between moving and idle.
                myAnimator.isMoving = mNode.absoluteSpeedNormalized > 0.001f;

                if (myAnimator.isMoving)
                {
                    // On the first moving frame the cycle starts at its midpoint, 0.5, which is
                    // also where the stop transition below eases back to. Stopping and starting
                    // therefore meet at the same pose.
                    if (!startMoving)
                    {
                        startMoving = true;
                        myAnimator.normalizedTime = 0.5f;
                    }

                    myAnimator.lastStateBeforeFullStop = anim[anim_Walk.name];

                    if (!mNode.airborne)
                    {
                        if (!limping)
                        {
                            // Up to run speed the playback rate comes from the inverse of the
                            // blend curve at this velocity. Above it the rate grows linearly: with
                            // a run translation of 10 and a run speed of 1, a velocity of 15 plays
                            // at 1.5.
                            if (velocity <= animation_Translation_Run)
                            {
                                myAnimator.speed = 1 / speedBlendCurve.Evaluate(velocity);
                            }
                            else
                            {
                                myAnimator.speed = (velocity * (1 / animation_Translation_Run)) / animation_Speed_Run;
                            }
                        }
                        else
                        {
                            // Limping uses its own curve, and the velocity is capped at the limp
                            // translation so faster movement cannot speed up the limp cycle.
                            myAnimator.speed = 1 / speedBlendCurveLimp.Evaluate(Mathf.Clamp(velocity, 0, animation_Translation_Limp));
                        }

                        // Reverse movement plays the same cycle backwards by flipping the sign of
                        // the playback rate.
                        if (mNode.speed < 0)
                        {
                            myAnimator.speed *= -1;
                        }
                    }
                    else
                    {
                        // In the air the cycle winds down toward a standstill at 2 rate units per
                        // second instead of stopping at once.
                        myAnimator.speed = Mathf.MoveTowards(myAnimator.speed, 0, Time.deltaTime * 2);
                    }

                    myAnimator.turnInPlace = false;
                    //Torso lean
                    bool doTorsoIK = false;
                    Quaternion torsoOldRot = Quaternion.identity;
                    float torsoBlend = 0;
                    // Only the player's chase camera gets torso stabilisation. The torso rotation
                    // is captured before any gait blend so it can be mixed back in afterwards.
                    if (cameraMode == CameraMode.Chase&& controlMode==UnitEntity.ControlMode.Player)
                    {
                        float stepLerp = Mathf.Clamp01(Main.Remap(velocity, 0, animation_Translation_Step, 0, 1));
                        myAnimator.StraightBlend(anim[anim_Step.name], anim[anim_Walk.name], 0.5f, myAnimator.normalizedTime);

                        doTorsoIK = true;
                        torsoOldRot = torso.rotation;
                        // Fraction of top forward speed, with the top speed capped at
                        // topSpeedLimit. It is then mapped so that 0.75 gives 0 and 1 gives 1,
                        // clamped: at 80% of top speed the weight is 0.2, and at or below 75% it
                        // is 0.
                        torsoBlend = velocity / System.Math.Clamp(mNode.topForwardSpeed, 0, topSpeedLimit);
                        torsoBlend = Mathf.Clamp01(Main.Remap(torsoBlend, 0.75f, 1, 0, 1));
                    }

                    if (limping)
                    {
                        // The limp reaches full weight at a tenth of the limp translation, so
                        // almost any movement shows the full limp.
                        float limpLerp = Mathf.Clamp01(Main.Remap(velocity, 0, animation_Translation_Limp / 10, 0, 1));
                        myAnimator.StraightBlend(anim[anim_Stand.name], anim[anim_Limp.name], limpLerp, myAnimator.normalizedTime);
                    }
                    else
                    {
                        // Gait ladder by velocity: Stand to Step, Step to Walk, Walk to Trot, Trot
                        // to Run, then Run alone. Each band blends its two clips by how far the
                        // velocity lies across that band. In the Stand-to-Step band the foot
                        // step-down values are not updated and keep whatever they last held.
                        if (velocity <= animation_Translation_Step)
                        {
                            float stepLerp = Mathf.Clamp01(Main.Remap(velocity, 0, animation_Translation_Step, 0, 1));
                            myAnimator.StraightBlend(anim[anim_Stand.name], anim[anim_Step.name], stepLerp, myAnimator.normalizedTime);
                        }
                        else if (velocity <= animation_Translation_Walk)
                        {
                            float walkLerp = Mathf.Clamp01(Main.Remap(velocity, animation_Translation_Step, animation_Translation_Walk, 0, 1));
                            myAnimator.StraightBlend(anim[anim_Step.name], anim[anim_Walk.name], walkLerp, myAnimator.normalizedTime);
                            // Foot step-down values are sampled from per-foot curves at the same
                            // normalized time as the clips, so they stay in phase with the blended
                            // cycle.
                            footL_stepDown = footStepCurve_walk_L.Evaluate(myAnimator.normalizedTime);
                            footR_stepDown = footStepCurve_walk_R.Evaluate(myAnimator.normalizedTime);
                        }
                        else if (velocity <= animation_Translation_Trot)
                        {
                            float trotLerp = Mathf.Clamp01(Main.Remap(velocity, animation_Translation_Walk, animation_Translation_Trot, 0, 1));
                            myAnimator.StraightBlend(anim[anim_Walk.name], anim[anim_Trot.name], trotLerp, myAnimator.normalizedTime);
                            // Across the Walk-to-Trot band the step-down values cross-fade between
                            // the walk and trot curves with the same weight as the clips.
                            footL_stepDown = Mathf.Lerp(footStepCurve_walk_L.Evaluate(myAnimator.normalizedTime), footStepCurve_trot_L.Evaluate(myAnimator.normalizedTime), trotLerp);
                            footR_stepDown = Mathf.Lerp(footStepCurve_walk_R.Evaluate(myAnimator.normalizedTime), footStepCurve_trot_R.Evaluate(myAnimator.normalizedTime), trotLerp);
                        }
                        else if (velocity <= animation_Translation_Run)
                        {
                            float runLerp = Mathf.Clamp01(Main.Remap(velocity, animation_Translation_Trot, animation_Translation_Run, 0, 1));
                            myAnimator.StraightBlend(anim[anim_Trot.name], anim[anim_Run.name], runLerp, myAnimator.normalizedTime);
                            footL_stepDown = footStepCurve_trot_L.Evaluate(myAnimator.normalizedTime);
                            footR_stepDown = footStepCurve_trot_R.Evaluate(myAnimator.normalizedTime);
                        }
                        else if (velocity > animation_Translation_Run)
                        {
                            myAnimator.Simple(anim[anim_Run.name], myAnimator.normalizedTime);
                            footL_stepDown = footStepCurve_trot_L.Evaluate(myAnimator.normalizedTime);
                            footR_stepDown = footStepCurve_trot_R.Evaluate(myAnimator.normalizedTime);
                        }
                    }
                    //RESTORE TORSO POSITION AFTER EVERYTHING IS SAID AND DONE
                    if (doTorsoIK)
                    {
                        // Slerp from the captured rotation: a weight of 0 keeps the pre-blend
                        // torso rotation, and 1 keeps the animated one. Below 75% of top speed the
                        // torso therefore ignores the gait's sway.
                        torso.rotation = Quaternion.Slerp(torsoOldRot, torso.rotation, torsoBlend);
                    }

                    // Saved every moving frame so that, when the mech stops, the stop transition
                    // can ease from the exact phase it was in.
                    animTimeBeforeStop = myAnimator.normalizedTime;
                }
                else
                {
                    // Any nonzero turning speed counts as turning in place. This also cancels a
                    // pending stop transition below.
                    myAnimator.turnInPlace = (mNode.absoluteTurningSpeed != 0);

                    if (startMoving)
                    {
                        if (myAnimator.turnInPlace)
                        {
                            startMoving = false;
                        }
                        else
                        {
                            // Eases the saved phase toward the 0.5 midpoint at half a unit per
                            // second while holding the Step clip. MoveTowards returns the target
                            // exactly once it is within one step, so the equality test below does
                            // end the transition. For example, from 0.9 it takes 0.8 s.
                            animTimeBeforeStop = Mathf.MoveTowards(animTimeBeforeStop, 0.5f, Time.deltaTime / 2);
                            myAnimator.Simple(anim[anim_Step.name], animTimeBeforeStop);

                            if (animTimeBeforeStop == 0.5f)
                            {
                                startMoving = false;
                            }
                        }
                    }

                    // Idle pose: the Step clip while turning in place, Stand otherwise, both at a
                    // fixed half rate.
                    if (!startMoving)
                    {
                        if (myAnimator.turnInPlace)
                        {
                            myAnimator.Simple(anim[anim_Step.name], myAnimator.normalizedTime);
                        }
                        else
                        {
                            myAnimator.Simple(anim[anim_Stand.name], myAnimator.normalizedTime);
                        }
                        myAnimator.speed = 0.5f;
                    }
                }
                break;
            case CustomAnimator.State.FallenForward:
            case CustomAnimator.State.FallenBackward:
                AnimationState animState = null;

                if (myAnimator.state == CustomAnimator.State.FallenBackward)
                {
                    animState = anim[anim_fallb.name];
                }
                else
                {
                    animState = anim[anim_fallf.name];
                }

                // The timer advances at deltaTime times the clip length per second, so a longer
                // clip finishes sooner. A 2 s clip reaches 1 after 0.5 s. These states never leave
                // themselves in this method; the timer just holds at 1.
                myAnimator.customTimer = Mathf.MoveTowards(myAnimator.customTimer, 1, Time.deltaTime * animState.length);

                myAnimator.Simple(animState, myAnimator.customTimer);
                break;
            case CustomAnimator.State.GetUpForward:
            case CustomAnimator.State.GetUpBackward:
                AnimationState animState1 = null;

                if (myAnimator.state == CustomAnimator.State.GetUpBackward)
                {
                    animState1 = anim[anim_getupb.name];
                }
                else
                {
                    animState1 = anim[anim_getupf.name];
                }

                // Get-up runs four times slower than a fall: a 2 s clip advances 0.5 per second
                // and completes after 2 s.
                myAnimator.customTimer = Mathf.MoveTowards(myAnimator.customTimer, 1, Time.deltaTime * animState1.length / 4f);

                myAnimator.Simple(animState1, myAnimator.customTimer);

                // When the timer reaches exactly 1 (MoveTowards lands on it), the animator
                // switches back to Motion. The get-up clip is kept as the last state before the
                // stop.
                if (myAnimator.customTimer == 1)
                {
                    if (myAnimator.state == CustomAnimator.State.GetUpForward)
                    {//if we get up forward, there's an offset
                        // Moves the node back by getupForwardOffset in its own space to account
                        // for the forward get-up offset. The backward get-up gets no such
                        // correction.
                        mNode.transform.Translate(-getupForwardOffset, Space.Self);
                    }
                    myAnimator.lastStateBeforeFullStop = animState1;
                    myAnimator.state = CustomAnimator.State.Motion;
                    // One recursive pass now that the state is Motion. This is bounded, because
                    // the Motion branch never calls AnimUpdate.
                    AnimUpdate();
                }
                break;
            case CustomAnimator.State.Collapsed:
                // If the mech's own state is Fallen, the collapse pose is left untouched.
                // Otherwise the collapse clip plays at a quarter of its length per second, like a
                // get-up.
                switch (state)
                {
                    case State.Fallen:
                        break;
                    default:
                        AnimationState animState2 = anim[anim_collapse.name];
                        myAnimator.customTimer = Mathf.MoveTowards(myAnimator.customTimer, 1, Time.deltaTime * animState2.length / 4f);

                        myAnimator.Simple(animState2, myAnimator.customTimer);
                        break;
                }
                break;
        }

        // Feet are planted only while in Motion; falls, get-ups and collapse all clear both flags.
        switch (myAnimator.state)
        {
            case CustomAnimator.State.Motion:
                break;
            default:
                footL_planted = false;
                footR_planted = false;
                break;
        }

        // Runs only after the clip choice above, so the chosen blend is what gets applied this
        // frame.
        myAnimator.Update();

        //Arm position fix
        rarm.localPosition = rarmLocPosition;
        // These assignments come after the animator update, so any translation the clips put on
        // the arms and hands is overwritten with the stored local positions every frame.
        larm.localPosition = larmLocPosition;
        rhand.localPosition = rHandLocPosition;
        lhand.localPosition = lHandLocPosition;
    }
    /// <summary>
    /// Counter and period pair for the frequent network cadence; the slow pair below uses a period
    /// of 15.
    /// </summary>
    int rapidNetworkTimer = 0;
    int rapidNetworkTimer_length=4;

    int slowNetworkTimer = 0;
    int slowNetworkTimer_length = 15;


    #region IK
    /// <summary>
    /// I don't have a realistic IK solution for the entire leg
    /// This will just make a decent lookalike for now.
    /// Doesn't really bend it backwards though.
    /// </summary>
    /// <param name="thigh"></param>
    /// <param name="calf"></param>
    /// <param name="footFKLeaf"></param>
    /// <param name="footGoal"></param>
    public static void WholeLegIK(Transform thigh, Transform calf, Transform footFKLeaf, Transform footGoal, Vector3 YZplane, bool chicken = true)
    {
        // Four scratch transforms are taken from the TransformOperator pool. Each Get has a
        // matching Release at the end of this method, and two more are taken and released around
        // the thigh stabilisation.
        TransformOperator thOp = TransformOperator.Get(); Transform crossThigh = thOp.tr;
        TransformOperator cOp = TransformOperator.Get(); Transform crossCalf = cOp.tr;
        TransformOperator fOp = TransformOperator.Get(); Transform crossFoot = fOp.tr;
        TransformOperator gOp = TransformOperator.Get(); Transform newFootGoal = gOp.tr;
        // The goal is copied into a scratch transform, so clamping it later moves the copy and
        // never the caller's goal.
        newFootGoal.position = footGoal.position;
        newFootGoal.rotation = footGoal.rotation;
        footGoal = newFootGoal;
        //
        crossThigh.position = thigh.position;
        crossThigh.rotation = thigh.rotation;
        crossCalf.position = calf.position;
        crossCalf.rotation = calf.rotation;
        crossFoot.position = footFKLeaf.position;
        crossFoot.rotation = footFKLeaf.rotation;
        //
        crossCalf.SetParent(crossFoot); //foot --> calf...
        crossThigh.SetParent(crossCalf);// calf -->thigg.

        crossThigh.localPosition = new Vector3(0, crossThigh.localPosition.y, crossThigh.localPosition.z);
        crossCalf.localPosition = new Vector3(0, crossCalf.localPosition.y, crossCalf.localPosition.z);
        //
        crossThigh.SetParent(null);//undo thighg
        crossCalf.SetParent(null);//undo calf.
        //
        crossFoot.SetParent(crossCalf);// calf-> foot.   (naturalio)
        crossCalf.SetParent(crossThigh); //calf-->thigh
        //


        //Clamp distance IK goal to whole extension of legs. We put the distance travel on the foot because
        //we put it back on the animated leaf. Later.
        newFootGoal.position = crossThigh.position + Vector3.ClampMagnitude(newFootGoal.position - crossThigh.position, (Vector3.Distance(crossThigh.position, crossCalf.position) + Vector3.Distance(crossCalf.position, crossFoot.position)) * 0.99f);

        // The max distance passed is the thigh-to-goal distance itself, because footGoal now
        // refers to the clamped copy.
        IK_Matrix(Vector3.Distance(crossThigh.position, footGoal.position), footGoal, crossThigh, crossCalf, crossFoot, chicken);

        //stabilize upper leg.
        TransformOperator thOp2 = TransformOperator.Get(); Transform upperParent = thOp2.tr;
        TransformOperator t_rOp2 = TransformOperator.Get(); Transform thOriNoMove = t_rOp2.tr;
        // upperParent sits at the thigh and first aims at the current foot. thOriNoMove records
        // the thigh's orientation relative to that aim.
        upperParent.SetParent(crossThigh);
        upperParent.localPosition = Vector3.zero;
        upperParent.LookAt(crossFoot.position, -crossThigh.up);
        thOriNoMove.SetParent(crossThigh);//Set main orientation as parent so we get a direction relative to it not including chicken walk
        thOriNoMove.localPosition = Vector3.zero;
        thOriNoMove.localRotation = Quaternion.identity;
        thOriNoMove.SetParent(upperParent);
        Vector3 ucross = Vector3.Cross(YZplane, footGoal.position - crossThigh.position); //get a cross that priorities YZ plane but has a forward direction based in IK
        // Re-aims upperParent at the goal with an up vector from the cross product of YZplane and
        // the goal direction. The captured child rotates with it, so the thigh swings the foot
        // onto the goal line while its roll follows YZplane.
        upperParent.LookAt(footGoal.position, ucross); //orient the transform with priority on the primary axis forward and secondary axis as YZ plane, including
        crossThigh.rotation = thOriNoMove.rotation; //apply final rotation with secondary YZ priority
        t_rOp2.Release(); thOp2.Release();//release.

        // Only the rotations go back to the real thigh and calf. Their positions and the foot
        // transform are left as the animation set them.
        thigh.rotation = crossThigh.rotation;
        calf.rotation = crossCalf.rotation;

        //release vars
        gOp.Release(); fOp.Release(); cOp.Release(); thOp.Release();
    }
    /// <summary>
    /// Sets only the lower limb's local X rotation from the law of cosines. Aiming the upper limb
    /// at the goal is left to the caller, as WholeLegIK does afterwards.
    /// </summary>
    public static void IK_Matrix(float ikMaxDist, Transform ikGoal, Transform upperLimb, Transform lowerLimb, Transform endOfChain, bool chicken = true)
    {
        Vector3 goal = ikGoal.position;
        float dist = Vector3.Distance(upperLimb.position, goal);
        // The offset weight is 0 while dist is at or below 0.9375 of ikMaxDist, rises along a
        // cosine ease, and reaches 1 at 1.25 of ikMaxDist. When WholeLegIK calls with ikMaxDist
        // equal to dist, the ratio is 0.8, which gives 0.2 and a weight of about 0.095.
        float inverseDistCurve = dist / (ikMaxDist * 1.25f);
        inverseDistCurve = Mathf.Clamp01(inverseDistCurve);
        inverseDistCurve -= 0.75f;
        inverseDistCurve = Mathf.Clamp01(inverseDistCurve);
        inverseDistCurve /= 0.25f;
        inverseDistCurve = CosWave(180 * inverseDistCurve);
        //close to the body, limit the affect.
        lowerLimb.Translate(0, 0.05f * inverseDistCurve, 0, Space.Self); //forward

        // Segment lengths are measured after the small calf offset, so the cosine solve uses the
        // nudged position.
        var ad = Vector3.Distance(upperLimb.position, lowerLimb.position);
        var cd = Vector3.Distance(lowerLimb.position, endOfChain.position);
        // The sign flips the knee bend direction: positive bends one way when chicken is true,
        // negative bends the other way when it is false.
        float chickenManifold = 1;
        if (!chicken)
        {
            chickenManifold = -1;
        }
        //Cosine law
        if (dist <= ad + cd)//crouch
        {
            //    (a)---(c)
            //        \-|
            //       b\|
            //c^2= a^2+b^2-2ab cos(gamma)
            // gamma = Acos[(c^2-a^2-b^2)/-2*(a*b)] radians;
            // Assumes 0,0 rotation on thigh and calve
            //  set b = dist to goal
            float gamma = (ad * ad + cd * cd - dist * dist)/(2 * ad * cd);
            // The guards skip the rotation when a zero segment length or a cosine pushed outside
            // [-1, 1] by rounding produces NaN. The calf then keeps its previous local angle.
            if (!float.IsNaN(gamma))
            {
                gamma = Mathf.Acos(gamma);
                gamma *= Mathf.Rad2Deg;

                if (!float.IsNaN(gamma))
                {
                    // An interior angle of 180 degrees means a straight leg and gives a bend of 0.
                    // With segments 2 and 3 and a goal distance of 4, the cosine is -0.25, the
                    // angle about 104.48 degrees and the bend about 75.52 degrees.
                    lowerLimb.localEulerAngles = new Vector3(chickenManifold * (180 - gamma), 0, 0); 
                }
            }
        }
        else
        {
            // Out of reach, the calf is straightened in line with the thigh.
            lowerLimb.localEulerAngles = Vector3.zero;
        }
    }
    /// <summary>
    /// Half-cosine ease in degrees: 0 gives 0, 90 gives 0.5 and 180 gives 1, with zero slope at
    /// both ends.
    /// </summary>
    public static float CosWave(float value)
    {
        return (Mathf.Cos((180 - value) * Mathf.Deg2Rad) + 1) / 2;
    }
    /// <summary>
    /// Fixed value per chassis. Madcat and Vulture share one value, and any chassis not listed gets
    /// the default.
    /// </summary>
    public static float TemporaryMaxSpeedValues(Chassis chassis)
    {
        switch (chassis)
        {
            case Chassis.Bushwacker:
                return 32.81713f;
            case Chassis.Shadowcat:
                return 28.17623f;
            case Chassis.Avatar:
                return 33.14891f;
            case Chassis.Madcat:
            case Chassis.Vulture:
                return 36.46370f;
            default:
                return 28.33336f; //variances are so low
        }

    }



    #endregion
    /// <summary>
    /// Stat tables
    /// </summary>
    /// <param name="tonnage"></param>
    /// <returns></returns>
    public static int Internals_Defaults(int tonnage, Critical.MechPart part)
    {//NT - C - L - (R) - LL,
        // The Head returns 3 at every tonnage, before the tonnage is even checked.
        switch (part)
        {
            case Critical.MechPart.Head:
                return 3;
                break;
            default:
                // Only multiples of 5 from 10 to 100 are listed. Any other tonnage, such as 52,
                // falls out of this switch and returns 0 at the end.
                switch (tonnage)
                {

                    case 10:
                        // Within a tonnage, the left and right torso, the arms and the legs each
                        // get a listed value. Every other non-head part gets the value after the
                        // inner switch, for example 16 at tonnage 50, while ArmL at 50 gives 8.
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 3;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 1;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 2;
                                break;
                        }
                        return 4;
                        break;
                    case 15:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 4;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 2;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 3;
                                break;
                        }
                        return 5;
                        break;
                    case 20:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 5;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 3;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 4;
                                break;
                        }
                        return 6;
                        break;
                    case 25:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 6;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 4;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 6;
                                break;
                        }
                        return 8;
                        break;
                    case 30:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 7;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 5;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 7;
                                break;
                        }
                        return 10;
                        break;
                    case 35:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 8;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 6;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 8;
                                break;
                        }
                        return 11;
                        break;
                    case 40:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 10;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 6;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 10;
                                break;
                        }
                        return 12;
                        break;
                    case 45:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 11;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 7;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 11;
                                break;
                        }
                        return 14;
                        break;
                    case 50:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 12;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 8;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 12;
                                break;
                        }
                        return 16;
                        break;
                    case 55:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 13;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 9;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 13;
                                break;
                        }
                        return 18;
                        break;
                    case 60:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 14;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 10;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 14;
                                break;
                        }
                        return 20;
                        break;
                    case 65:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 15;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 10;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 15;
                                break;
                        }
                        return 21;
                        break;
                    case 70:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 15;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 11;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 15;
                                break;
                        }
                        return 22;
                        break;
                    case 75:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 16;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 12;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 16;
                                break;
                        }
                        return 23;
                        break;
                    case 80:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 17;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 13;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 17;
                                break;
                        }
                        return 25;
                        break;
                    case 85:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 18;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 14;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 18;
                                break;
                        }
                        return 27;
                        break;
                    case 90:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 19;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 15;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 19;
                                break;
                        }
                        return 29;
                        break;
                    case 95:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 20;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 16;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 20;
                                break;
                        }
                        return 30;
                        break;
                    case 100:
                        switch (part)
                        {
                            case Critical.MechPart.TorsoL:
                            case Critical.MechPart.TorsoR:
                                return 21;
                                break;
                            case Critical.MechPart.ArmL:
                            case Critical.MechPart.ArmR:
                                return 17;
                                break;
                            case Critical.MechPart.LegL:
                            case Critical.MechPart.LegR:
                                return 21;
                                break;
                        }
                        return 31;
                        break;
                }
                break;
        }
        // Reached only for tonnages missing from the table.
        return 0;
    }

    /// <summary>
    /// Previous and current fire group values; Critical.Group.None is the starting value for both.
    /// </summary>
    private Critical.Group fireNeedOld = Critical.Group.None;

    private Critical.Group _fireNeed = Critical.Group.None;

    internal int leftLegActuators = 4;//C9 - E2//
    internal int rightLegActuators = 4;//
    /// <summary>
    /// These leg flags feed the limp test in AnimUpdate: the mech limps when exactly one of them is
    /// false.
    /// </summary>
    internal bool leftLegOK = true;//C9 - E2//
    internal bool rightLegOK = true;//

    /// <summary>
    /// PlayClipAtPoint plays a one-shot through a temporary source at the mech's position, so
    /// overlapping landing, fall and flush sounds do not cut each other off.
    /// </summary>
    public void Sound_Landing()
    {
        AudioSource.PlayClipAtPoint(sound_landing.clip, transform.position, reader.soundVolume);
    }
    public void Sound_Fallen()
    {
        AudioSource.PlayClipAtPoint(sound_fallen.clip, transform.position, reader.soundVolume);
    }
    public void Sound_Flush()
    {
        AudioSource.PlayClipAtPoint(sound_flush.clip, transform.position, reader.soundVolume);
    }

    /// <summary>
    /// Cache clips to prevent massive IO stalls.
    /// </summary>
    public static Dictionary<string, ZSound> cachedSounds = new Dictionary<string, ZSound>();


    public partial class CockpitSounds
    {
        /// <summary>
        /// The mech whose torso hosts the audio source and whose control mode gates playback.
        /// </summary>
        public Mech owner;

        public ZSound snd_heatWarning;
        public ZSound snd_heatWarning1;
        public ZSound snd_coreMeltdown;

        public ZSound snd_shutdownSeq;
        public ZSound snd_shuttingDown;
        public ZSound snd_shutdownOverride;
        public ZSound snd_mascEngaged;

        public ZSound snd_criticalHit;
        public ZSound snd_gyro_overload;

        public ZSound snd_weaponLocking;
        public ZSound snd_weaponLocked;

        public ZSound snd_beep1;

        public ZSound mechlab_move;

        /// <summary>
        /// A single source for all cockpit cues, so starting one cue stops whichever cue was
        /// playing.
        /// </summary>
        public AudioSource source;

        /// <summary>
        /// Needs owner.torso to exist, because the AudioSource is added to its game object. The
        /// source is fully 2D, with no doppler and no effects. All clips are loaded here once, by
        /// name and sound set, through QuickSoundLoad.
        /// </summary>
        public CockpitSounds(Mech newOwner)
        {
            owner = newOwner;

            source = owner.torso.gameObject.AddComponent<AudioSource>();
            source.bypassEffects = true;
            source.dopplerLevel = 0;
            source.spatialBlend = 0; //2d

            //get sounds

            snd_heatWarning = QuickSoundLoad("mech_heat_warning", "SETS/mech");
            snd_heatWarning1 = QuickSoundLoad("mech_heat_warning1", "SETS/mech");
            snd_coreMeltdown = QuickSoundLoad("mech_shutdown_warning", "SETS/mech");
            snd_shutdownSeq = QuickSoundLoad("mech_shutdown_init", "SETS/mech");
            snd_shuttingDown = QuickSoundLoad("mech_shutdown", "SETS/mech");
            snd_shutdownOverride = QuickSoundLoad("mech_shutdown_off", "SETS/mech");
            snd_mascEngaged = QuickSoundLoad("masc_engaged", "SETS/mech");
            snd_criticalHit = QuickSoundLoad("mech_chit_main", "SETS/mech");
            snd_gyro_overload = QuickSoundLoad("snd_gyro_overload", "SETS/mech");
            snd_weaponLocking = QuickSoundLoad("mech_acquirelock", "SETS/mech");
            snd_weaponLocked = QuickSoundLoad("mech_missilelock", "SETS/mech");
            snd_beep1 = QuickSoundLoad("pckt_select", "SETS/common");

            mechlab_move = QuickSoundLoad("mechlab_move", "SETS/MECHLAB");
        }

        /// <summary>
        /// Does nothing unless the owner is present and player-controlled, so AI mechs stay silent.
        /// Volume is re-read from Main.reader on each call, so a volume change applies from the
        /// next cue. The delay is passed straight to AudioSource.Play.
        /// </summary>
        public void Play(ZSound z, bool loop = false, ulong delay = 0)
        {
            if (owner!= null)
            { 
                if (owner.controlMode == UnitEntity.ControlMode.Player)
                {
                    Stop();
                source.clip = z.clip;
                source.loop = loop;
                source.volume = Main.reader.soundVolume;
                source.Play(delay);
                }
            }
        }

        /// <summary>
        /// Stops only a source that is currently playing, so calling it on an idle source is
        /// harmless.
        /// </summary>
        public void Stop()
        {
            if (source.isPlaying)
            {
                source.Stop();
            }
        }
    }
  
}
