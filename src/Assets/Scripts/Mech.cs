/*
 * Drives a mech each frame and each physics step: the per-frame pass builds its final body pose,
 * places the player camera, updates weapons, headlights and heat, and the physics-step pass paces
 * network traffic. LateUpdate first blends the animated torso toward a smoothed, clamped twist
 * that includes recoil, then aims the hands, shifts the torso from foot positions on slopes and
 * re-solves the legs. After the pose is set it calls WeaponUpdate, HeadLightUpdate, the camera
 * modes and HeatUpdate. Weapon firing goes from player input or AIWeaponTriggerHandling into the
 * fireNeed property, which keeps the current weapon in the selected groups and sends a packet on
 * change. torsoRecoil is shared: the recoil coroutines multiply into it every frame, and
 * LateUpdate consumes it and resets it to identity. FixedUpdate counts physics steps to send fast
 * and slow network updates and to space out queued reliable packets.
 */
using System.Collections;
using System.Collections.Generic;
using Mech3DotNet;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

public partial class Mech : MonoBehaviour
{
    /// <summary>
    /// Runs after the animator has posed the rig, so every rotation and position written here
    /// overrides this frame's animated pose.
    /// </summary>
    private void LateUpdate()
    {
        if (power)
        {
            LockedTorsoTwistProcess();
        }

        if (networkedLocalPlayer)
        {
            // Counts respawnTimer down in seconds and stops at 0; only the networked local
            // player's timer advances.
            this.respawnTimer = Mathf.MoveTowards(this.respawnTimer, 0f, Time.deltaTime);
        }

        // The first child is reset to identity before rolling it by bankingBySpeed, so the roll is
        // set fresh each frame instead of accumulating.
        this.transform.GetChild(0).localRotation = Quaternion.identity;
        this.transform.GetChild(0).Rotate(0, 0, bankingBySpeed, Space.Self);
        // landNudgeTimer falls toward 0 at one unit per second and never goes below it.
        landNudgeTimer = Mathf.MoveTowards(landNudgeTimer, 0f, Time.deltaTime);
        if (cameraMode == CameraMode.First && controlMode == UnitEntity.ControlMode.Player)
        {
            //stop the "snapping", add a counter-rotattion to the torso
            //then unwind the unnudger. This eliminates inherited nudging,
            //lets it brush off what happens when the main body lurches during crossing slopes
            //which upsets the camera
            if (myAnimator.fallenBlend < 1)
            {
                // The rotation from before the correction is kept so the result can be blended
                // halfway back to it, and fully back to it as the mech falls.
                Quaternion old = torso.rotation;
                torso.localRotation =
                    Quaternion.Slerp(torso.localRotation, torso.localRotation * Quaternion.Inverse(torso.parent.localRotation),
                        0.5f);
                torso.localRotation = Quaternion.SlerpUnclamped(torso.localRotation, torso.localRotation * torso.localRotation, -1f);
                // Pulls the torso toward the body node's facing turned 180 degrees, with weight (1
                // - speed) * (1 - fallenBlend) * 0.5: standing upright and still gives 0.5, half
                // speed gives 0.25, full speed gives 0.
                torso.rotation = Quaternion.Slerp(torso.rotation, mNode.transform.rotation * Quaternion.Euler(0, 180, 0),
                    (1 - mNode.absoluteSpeedNormalized) * (1 - myAnimator.fallenBlend) * 0.5f);
                // Flattening the torso's forward onto the body node's up plane and looking along
                // it with that up removes pitch and roll relative to the body, leaving only yaw.
                Vector3 projFwd = Vector3.ProjectOnPlane(torso.forward, mNode.transform.up);

                torso.LookAt(torso.position + projFwd, mNode.transform.up);
                torso.rotation = Quaternion.Slerp(old, torso.rotation, 0.5f);
                // Only reached while fallenBlend is below 1, so a partly fallen mech keeps a
                // matching share of its uncorrected torso rotation.
                torso.rotation = Quaternion.Slerp(torso.rotation, old, myAnimator.fallenBlend);
            }
        }

        // torsoNudge decays toward zero by a deltaTime fraction each frame, so the decay speed
        // depends on frame time.
        torsoNudge = Vector3.Lerp(torsoNudge, Vector3.zero, Time.deltaTime);
        // Main.appliedTorsoTwist sets how fast both the twist and the camera twist catch up with
        // their targets.
        float slew = Main.appliedTorsoTwist;
        // torsoTwist.x is used as yaw and torsoTwist.y as pitch; the recoil gathered this frame is
        // multiplied on top of the target.
        Quaternion desired = Quaternion.Euler(torsoTwist.y, torsoTwist.x, 0);

        desired *= torsoRecoil;
        torsoTwistRotation = Quaternion.Slerp(torsoTwistRotation, desired, Time.deltaTime * slew);
        // Recoil is consumed once per frame, so the recoil coroutines must multiply their share in
        // again every frame for it to persist.
        torsoRecoil = Quaternion.identity;

        // eulerAngles gives angles in 0 to 360, which is why pitch below 180 is treated as one
        // side and 180 or more as the other.
        Vector3 locked = torsoTwistRotation.eulerAngles;
        float lockingHorizontal = 180;
        float lockingClamp_Up = 90;
        float lockingClamp_Down = -90;

        if (locked.y < 360 - lockingHorizontal && locked.y > lockingHorizontal)
        {
            if (locked.y >= 180)
            {
                locked.y = -lockingHorizontal;
            }
            else
            {
                locked.y = lockingHorizontal;
            }
        }

        // MoveTowards from 0 toward x by at most 90 limits this side to 90 degrees: x = 120
        // becomes 90, x = 40 stays 40.
        if (locked.x < 180)
        {
            locked.x = Mathf.MoveTowards(0, locked.x, Mathf.Abs(lockingClamp_Up));
        }
        else
        {
            // Moves from 360 down toward x by at most 90: x = 200 becomes 270, x = 300 stays 300.
            locked.x = Mathf.MoveTowards(360, locked.x, Mathf.Abs(lockingClamp_Down));
        }

        torsoTwistRotation = Quaternion.Euler(locked);

        // The camera twist is a second smoothing stage behind the torso twist at the same rate, so
        // the view lags slightly behind the torso.
        torsoTwistCameraRotation = Quaternion.Slerp(torsoTwistCameraRotation, torsoTwistRotation, Time.deltaTime * slew);

        // Any extra camera rotation eases back to identity at a rate of 3 per second.
        extraCameraRotation = Quaternion.Slerp(extraCameraRotation, Quaternion.identity, 3f * Time.deltaTime);

        // The components are used as limits in degrees: x for yaw, z for pitch in the 0 to 180
        // range, y for pitch in the 180 to 360 range.
        Vector3 clamps = DFN_TorsoLimits(chassis);

        //here we need to process how the torsoTwist is done by splitting it into two axes
        //we already have them separate, so just detect the approprate axes
        Quaternion use = Quaternion.Slerp(Quaternion.Normalize(torsoTwistRotation), Quaternion.identity, myAnimator.fallenBlend);
        // Only the yaw part is kept here; pitch is rebuilt separately below so each axis can get
        // its own limit.
        Quaternion halfUp = Quaternion.Euler(0, use.eulerAngles.y, 0);
        Quaternion halfDown = Quaternion.identity;
        if (use.eulerAngles.x >= 0 && use.eulerAngles.x < 180)
        {
            // For example, with clamps.z = 30, a pitch of 45 becomes 30.
            halfDown = Quaternion.Euler(Mathf.Clamp(use.eulerAngles.x, 0, Mathf.Abs(clamps.z)), 0, 0);
        }
        else if (use.eulerAngles.x >= 180 && use.eulerAngles.x <= 360)
        {
            // For example, with clamps.y = 20, a pitch of 300 is raised to 340.
            halfDown = Quaternion.Euler(Mathf.Clamp(use.eulerAngles.x, (360 - Mathf.Abs(clamps.y)), 360), 0, 0);
        }

        // Limits the yaw to at most clamps.x degrees from rest in either direction.
        halfUp = Quaternion.RotateTowards(Quaternion.identity, halfUp, clamps.x);
        // Yaw is applied first and pitch second, so pitch turns about the already yawed axes.
        use = halfUp * halfDown;
        // Added on top of the animated local rotation rather than replacing it.
        torso.localRotation *= use;

        //arms follow this;
        //rotate each palm towards the aim point
        //lerp the rotation over time
        if (power)
        {
            // After LookAt the hand faces the aim point; the 180 degree turn leaves its local -z
            // pointing at it.
            rhand.LookAt(aimPoint.position, torso.up);
            rhand.Rotate(0, 180, 0, Space.Self);
            // rhandRotation carries the smoothed hand pose between frames, because the animator
            // overwrites localRotation; the target eases to identity as the mech falls, and the
            // rate is 2 per second.
            rhandRotation = Quaternion.Slerp(rhandRotation, Quaternion.Slerp(rhand.localRotation, Quaternion.identity, myAnimator.fallenBlend), Time.deltaTime*2);
            rhand.localRotation = rhandRotation;

            lhand.LookAt(aimPoint.position, torso.up);
            lhand.Rotate(0, 180, 0, Space.Self);
            lhandRotation = Quaternion.Slerp(lhandRotation, Quaternion.Slerp(lhand.localRotation, Quaternion.identity, myAnimator.fallenBlend), Time.deltaTime*2);
            lhand.localRotation = lhandRotation;
        }

        //project the distance of each foot to the pelvis
        //modify torso height
        var holderA = TransformOperator.Get();
        Transform pivotAdjust = holderA.tr;
        var holderB = TransformOperator.Get();
        Transform projLfoot = holderB.tr;
        var holderC = TransformOperator.Get();
        Transform projRfoot = holderC.tr;

        // Turns world up toward the slope normal by at most 0.5235988 radians (30 degrees); on a
        // 45 degree slope the result tilts only 30.
        Vector3 slopeForward = Vector3.RotateTowards(Vector3.up, mNode.slopeNormal, 0.5235988f,
            Mathf.Infinity);
        
        // Foot offsets from the body flattened onto the body's own horizontal plane, measured
        // before any tilt.
        Vector3 orgL = Vector3.ProjectOnPlane(lFoot.transform.position - mNode.transform.position, mNode.transform.up);
        Vector3 orgR = Vector3.ProjectOnPlane(rFoot.transform.position - mNode.transform.position, mNode.transform.up);
        
        pivotAdjust.SetParent(mNode.transform);
        pivotAdjust.localPosition = Vector3.zero;
        pivotAdjust.localRotation = Quaternion.identity;
        
        projLfoot.position = lFoot.transform.position;
        projLfoot.rotation = lFoot.transform.rotation;
        projRfoot.position = rFoot.transform.position;
        projRfoot.rotation = rFoot.transform.rotation;
        
        projLfoot.SetParent(pivotAdjust);
        projRfoot.SetParent(pivotAdjust);
        
        // After LookAt plus the 90 degree pitch and 180 degree yaw, the pivot's up lies along
        // slopeForward and its forward stays close to the body's forward.
        pivotAdjust.LookAt(mNode.transform.position + slopeForward, mNode.transform.forward);
        pivotAdjust.Rotate(90f, 0f, 0f, Space.Self);
        pivotAdjust.Rotate(0, 180, 0, Space.Self);
        
        lFoot.transform.position = projLfoot.transform.position;
        lFoot.transform.rotation = projLfoot.transform.rotation;
        
        rFoot.transform.position = projRfoot.transform.position;
        rFoot.transform.rotation = projRfoot.transform.rotation;
        
        // Offsets after tilting, flattened onto the plane at right angles to slopeForward.
        Vector3 newL = Vector3.ProjectOnPlane(lFoot.transform.position - mNode.transform.position, slopeForward);
        Vector3 newR = Vector3.ProjectOnPlane(rFoot.transform.position - mNode.transform.position, slopeForward);
        
        Vector3 prevL = lFoot.transform.position;
        Vector3 prevR = rFoot.transform.position;
        
        // If the left foot's measured height dropped, its change drives the slouch, otherwise the
        // right foot's; legSlouch moves toward that change at 2 units per second.
        if (newL.y < orgL.y)
        {
            legSlouch = Vector3.MoveTowards(legSlouch, (newL - orgL), Time.deltaTime * 2);
        }
        else
        {
            legSlouch = Vector3.MoveTowards(legSlouch, (newR - orgR), Time.deltaTime * 2);
        }

        torso.parent.Translate(legSlouch + torsoNudge, Space.World); //barely working; it's something
        
        lFoot.transform.position = prevL;
        rFoot.transform.position = prevR;
        
        // The temporaries are unparented before they are released.
        projLfoot.SetParent(null);
        projRfoot.SetParent(null);
        pivotAdjust.SetParent(null);
        
        // Thighs and calves start from identity so the leg IK solves from the same rest pose each
        // frame instead of building on last frame's result.
        rThigh.localRotation = Quaternion.identity;
        lThigh.localRotation = Quaternion.identity;
        rCalf.localRotation = Quaternion.identity;
        lCalf.localRotation = Quaternion.identity;

        // Sets the knee bend direction: for UnMech3 the body's right is negated when chicken is
        // set, for every other chassis game when it is not.
        Vector3 legAim = mNode.transform.right;
        switch (chasGame)
        {
            case ChassisGame.UnMech3:
                if (chicken)
                {
                    legAim = -legAim;
                }

                break;
            default:
                if (!chicken)
                {
                    legAim = -legAim;
                }

                break;
        }

        WholeLegIK(rThigh, rCalf, rFootLeaf, rFoot, legAim, chicken);
        WholeLegIK(lThigh, lCalf, lFootLeaf, lFoot, legAim, chicken);

        // Released in reverse order of the Get calls.
        holderC.Release();
        holderB.Release();
        holderA.Release();

        // An unplanted foot eases toward the IK result at rate 5; a planted one keeps its stored
        // rotation so it stays fixed on the ground.
        if (!footR_planted)
            footR_plantedRot = Quaternion.Slerp(footR_plantedRot, rFoot.rotation, Time.deltaTime * 5f);

        rFoot.transform.rotation = footR_plantedRot;
        if (!footL_planted)
            footL_plantedRot = Quaternion.Slerp(footL_plantedRot, lFoot.rotation, Time.deltaTime * 5f);

        lFoot.transform.rotation = footL_plantedRot;

        // Weapons and headlights are updated after the pose is final for this frame.
        WeaponUpdate();
        HeadLightUpdate();
        if (controlMode == UnitEntity.ControlMode.Player)
        {
            Camera cam = Camera.main;
            // Yaw of (L - R) * 0.25 degrees, smoothed at rate 2: turning speeds of 40 and 0 give
            // 10 degrees.
            turningRotationPush = Quaternion.Slerp(turningRotationPush,
                Quaternion.Euler(0f, (mNode.turningSpeed_L - mNode.turningSpeed_R) * 0.25f, 0f), Time.deltaTime * 2f);

            if (cam != null)
            {
                // During the highlight stage the camera is handed to the highlighted unit instead
                // of following cameraMode.
                if (ui.stage != MainUI.Stage.InGameHighLight)
                {
                    switch (cameraMode)
                    {
                        case CameraMode.First:
                            var camTransform = Vector3.zero;
                            // The cockpit offset is given in torso space, so the camera moves with
                            // the torso while its rotation starts from the body node.
                            camTransform = DFN_CockpitCameraPos(chassis);
                            cam.transform.position = torso.TransformPoint(camTransform);
                            cam.transform.rotation = mNode.transform.rotation;
                            cam.transform.localRotation *= turningRotationPush;

                            // A fixed 0.125 factor per frame, not scaled by deltaTime, eases the
                            // camera toward a quarter of the banking roll.
                            cameraBanking = Quaternion.Slerp(cameraBanking, Quaternion.Euler(0f, 0f, banking / 4f), 0.125f);
                            cam.transform.localRotation *= cameraBanking;

                            // Undoes the smoothed torso twist, mirrored by
                            // Main.MirrorQuaternionAxis across -up, so the view separates from the
                            // twist.
                            cam.transform.localRotation *=
                                Quaternion.Inverse(Main.MirrorQuaternionAxis(torsoTwistCameraRotation, -Vector3.up));

                            cam.transform.localRotation *= extraCameraRotation;

                            // The torso is turned 180 degrees only to read a reversed orientation
                            // as the fallen view, then turned back so its pose is unchanged.
                            torso.Rotate(0, 180, 0, Space.Self);
                            cam.transform.rotation =
                                Quaternion.Slerp(cam.transform.rotation, torso.rotation, myAnimator.fallenBlend);
                            torso.Rotate(0, 180, 0, Space.Self);
                            break;

                        case CameraMode.ThirdSide:
                            // The centre node yaws with torsoTwist.x, and cameraNode_2 is rebuilt
                            // from identity: turned 180, pitched by -torsoTwist.y and then a fixed
                            // -7 degrees.
                            cameraNodes_center.localRotation = Quaternion.identity;
                            cameraNodes_center.Rotate(0, torsoTwist.x, 0, Space.Self);
                            cameraNode_2.localRotation = Quaternion.identity;
                            cameraNode_2.Rotate(0, 180, 0, Space.Self);
                            cameraNode_2.Rotate(-torsoTwist.y, 0, 0, Space.Self);
                            cameraNode_2.Rotate(-7, 0, 0, Space.Self);
                            // The camera's offset in the node's local space eases toward zero at
                            // rate 4, so the camera glides onto the node.
                            cam.transform.position = cameraNode_2.TransformPoint(
                                Vector3.Slerp(cameraNode_2.InverseTransformPoint(cam.transform.position), Vector3.zero,
                                    Time.deltaTime * 4f));
                            cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, cameraNode_2.rotation, Time.deltaTime * 4f);
                            break;

                        case CameraMode.ThirdHigh:
                            // The same steps as the side view, using cameraNode_3.
                            cameraNodes_center.localRotation = Quaternion.identity;
                            cameraNodes_center.Rotate(0, torsoTwist.x, 0, Space.Self);
                            cameraNode_3.localRotation = Quaternion.identity;
                            cameraNode_3.Rotate(0, 180, 0, Space.Self);
                            cameraNode_3.Rotate(-torsoTwist.y, 0, 0, Space.Self);
                            cameraNode_3.Rotate(-7, 0, 0, Space.Self);
                            cam.transform.position = cameraNode_3.TransformPoint(
                                Vector3.Slerp(cameraNode_3.InverseTransformPoint(cam.transform.position), Vector3.zero,
                                    Time.deltaTime * 4f));
                            cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, cameraNode_3.rotation, Time.deltaTime * 4f);
                            break;

                        case CameraMode.Ejected:
                            // camEjectAccel falls toward 0 by the gravity magnitude each second.
                            camEjectAccel =
                                Mathf.MoveTowards(camEjectAccel, 0f, Time.deltaTime * Mathf.Abs(Physics.gravity.y));
                            // Rises at 30 units per second while camEjectAccel is 1 or more,
                            // slowing to 1 unit per second as it reaches 0.
                            cam.transform.Translate(
                                Vector3.Lerp(new Vector3(0f, 30f, 0f), new Vector3(0f, 1f, 0f), 1f - camEjectAccel) *
                                Time.deltaTime, Space.World);
                            // The camera also carries the body's movement for this step.
                            cam.transform.Translate(mNode.finalTranslate, Space.World);
                            // Eases toward looking straight down, yawed 180 degrees from the mech.
                            cam.transform.rotation =
                                Quaternion.Slerp(cam.transform.rotation,
                                    Quaternion.Euler(90, base.transform.rotation.eulerAngles.y + 180, 0f),
                                    Time.deltaTime * 4f);
                            break;
                    }
                }
                else //if in the graveyard
                {
                    // Each link may be null, so each is checked before the highlighted mech places
                    // the camera.
                    if (ui.highLightScreen != null)
                    {
                        if (ui.highLightScreen.unit != null)
                        {
                            if (ui.highLightScreen.unit.mechOwner != null)
                            {
                                ui.highLightScreen.unit.mechOwner.HighLightCamera(cam);
                            }
                        }
                    }
                }
            }
        }

        else
        {
            // Mechs that are not player controlled hide their cockpit object every frame.
            cockpit.gameObject.SetActive(false);
        }

        HeatUpdate();
    }

    /// <summary>
    /// Places the camera on a highlight shot whose distance grows with ui.highLightScreen.progress:
    /// 0 to 0.5 maps to 10 to 15, above 0.5 up to 1 maps to 30 to 35, above 1 maps progress 1 to
    /// 1.3 onto 35 to 240, so the distance jumps from 15 to 30 at 0.5.
    /// </summary>
    void HighLightCamera(Camera cam)
    {
        if (controlMode == UnitEntity.ControlMode.Player)
        {
            // A player-controlled highlighted mech is left in third-person side view.
            cameraMode = CameraMode.ThirdSide;
        }

        float normalizedTime = ui.highLightScreen.progress;

        float distance = 10;
        
        distance = Main.Remap(normalizedTime, 0f, 0.5f, 10, 15);

        if (normalizedTime > 0.5f && normalizedTime <= 1f)
        {
            distance = Main.Remap(normalizedTime, 0.5f, 1f, 30, 35);
        }
        else if (normalizedTime > 1f)
        {
            distance = Main.Remap(normalizedTime, 1f, 1.3f, 35, 240);
        }

        // The cockpit's forward flattened to the horizontal plane, normalized, and then turned 20
        // degrees about the world x axis.
        Vector3 projectedUpwards = Quaternion.Euler(20, 0, 0) *
                                   (Vector3.ProjectOnPlane(this.cockpit.transform.forward, Vector3.up).normalized);
        // The camera sits 8 units above the mech's origin and distance units back along that
        // direction, looking along it.
        Vector3 outputPoint = this.transform.position + new Vector3(0, 8f, 0) - projectedUpwards * distance;
        cam.transform.position = outputPoint;
        cam.transform.rotation = Quaternion.LookRotation(projectedUpwards, Vector3.up);
    }
    //modify the head light to reflect arm's direction
    void HeadLightUpdate()
    {
        //if we have authority, send it to the bench
        if (InputNeedButtonDown("Headlights"))
        {
            // The toggle flips the local state at once; only the networked local player also sends
            // the change.
            headlightState = !headlightState;
            if (reader.networked)
            {
                if (networkedLocalPlayer)
                {
                    if (headlightState)
                    {
                        netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.HeadLightsOn, -2), 1);
                    }
                    else
                    {
                        netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.HeadLightsOff, -2), 1);
                    }
                }
            }
        }

        // The headlight turns toward the aim point at most 180 degrees per second.
        headLight.transform.rotation = Quaternion.RotateTowards(headLight.transform.rotation,
            Quaternion.LookRotation(aimPoint.position - headLight.gameObject.transform.position),
            Time.deltaTime * 180f);

        if (headlightState && power)
        {
            // While on and powered, intensity climbs to 3 at 3 per second, so about one second
            // from dark.
            headLightComponent.enabled = true;
            selfLightComponent.enabled = true;
            headLightComponent.intensity =
                Mathf.MoveTowards(headLightComponent.intensity, 3f, Time.deltaTime * 3f);
            selfLightComponent.intensity = headLightComponent.intensity;
        }
        else
        {
            // Otherwise the intensity fades at the same rate and both lights are disabled only
            // once it reaches 0, so the fade stays visible.
            headLightComponent.intensity =
                Mathf.MoveTowards(headLightComponent.intensity, 0f, Time.deltaTime * 3f);
            selfLightComponent.intensity = headLightComponent.intensity;
            if (Mathf.Approximately(headLightComponent.intensity, 0f))
            {
                headLightComponent.enabled = false;
                selfLightComponent.enabled = false;
            }
        }
    }

    /// <summary>
    /// Each counter sends when it equals its length and then resets, so an update goes out every
    /// length + 1 physics steps: a length of 2 sends on every third step.
    /// </summary>
    private void FixedUpdate()
    {
        if (rapidNetworkTimer == rapidNetworkTimer_length)
        {
            NetworkUpdate(slow: false);
            rapidNetworkTimer = 0;
        }
        else
        {
            rapidNetworkTimer++;
        }

        if (slowNetworkTimer == slowNetworkTimer_length)
        {
            NetworkUpdate(slow: true);
            slowNetworkTimer = 0;
        }
        else
        {
            slowNetworkTimer++;
        }

        // Once the counter reaches 2, the first queued packet is tried on every step until it is
        // accepted; on success it is removed and the count restarts, otherwise the counter stays
        // at 2 for a retry.
        if (this.spacedReliablePackets.Count > 0)
        {
            if (spacedPacketTimer == 2)
            {
                NetBenchPacket toSend = spacedReliablePackets[0];
                NetworkError err = netBench.SendReliableFile(toSend, 1);
                if (err == NetworkError.Ok)
                {
                    //clear it away
                    spacedReliablePackets.Remove(toSend);
                    spacedPacketTimer = 0;
                }
            }
            else
            {
                spacedPacketTimer++;
            }
        }
        else
        {
            // An empty queue keeps the counter at 0.
            spacedPacketTimer = 0;
        }
    }

    /// <summary>
    /// The setter acts only when the value changes: outside Group mode it moves currentWeapon to
    /// the first weapon in weapons.Values sharing a group with the new value, keeping it if none
    /// does, and the networked local player sends the new mask. The value is stored in every case.
    /// </summary>
    public Critical.Group fireNeed
    {
        get { return _fireNeed; }
        set
        {
            if (value != _fireNeed)
            {
                if (fireMode != UnitEntity.FireMode.Group)
                {
                    if (currentWeapon != null)
                    {
                        //make sure this one is in your current group
                        if ((value & currentWeapon.crit.group) == Critical.Group.None)
                        {
                            //if it's not, change to one that IS
                            foreach (Weapon sw in weapons.Values)
                            {
                                if ((value & sw.crit.group) != Critical.Group.None)
                                {
                                    currentWeapon = sw;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (networkedLocalPlayer)
                {
                    //send it!
                    NetBenchPacket packet = unit.Network_IntPacket(NetWrapper.DataType.FireWeapG, (int)value, -2);
                    netBench.SendReliableFile(packet, 1);
                }
            }

            _fireNeed = value;
        }
    }

    /// <summary>
    /// Acts only when powered, controlled by AI or NetAILocal, and with a visible target. It forces
    /// Group mode and picks a group if none is set. Below the heat warning it fires when any weapon
    /// of the group is functional, recharged, in range, has a lock of 0 or at least customFloat9,
    /// and passes GunCentered(5f); otherwise it cycles to the next group. With the heat warning on,
    /// fireNeed is cleared.
    /// </summary>
    void AIWeaponTriggerHandling()
    {
        bool trigger = false;

        if (this.power)
        {
            if (this.targetUnit != null && this.targetMainBody != null)
            {
                if (this.CanSeePoint(this.targetMainBodyCenter))
                {
                    switch (controlMode)
                    {
                        case UnitEntity.ControlMode.AI:
                        case UnitEntity.ControlMode.NetAILocal:
                            if (this.fireMode != UnitEntity.FireMode.Group)
                            {
                                this.fireMode = UnitEntity.FireMode.Group;
                            }

                            if (this.weaponGroup == Critical.Group.None)
                            {
                                this.NextWeaponOrGroup();
                            }

                            float dist = Vector3.Distance(this.transform.position, this.targetMainBodyCenter);

                            if (!this.heatLevelWarning)
                            {
                                //auto-cycle groups if they're not in distance
                                bool weaponGroupInRange = false;
                                foreach (Weapon sw in this.weapons.Values)
                                {
                                    if ((sw.crit.group & this.weaponGroup) != Critical.Group.None)
                                    {
                                        if (sw.crit.functional)
                                        {
                                            if (sw.recharge >= 1f)
                                            {
                                                if (sw.def.range >= dist)
                                                {
                                                    bool isMissile = true;
                                                    if (sw.lockOn > 0f)
                                                    {
                                                        if (!(sw.crit.blueprint.customFloat9 <= sw.lockOn))
                                                        {
                                                            isMissile = false;
                                                        }
                                                    }

                                                    if (isMissile)
                                                    {
                                                        if (sw.GunCentered(5f))
                                                        {
                                                            weaponGroupInRange = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                if (!weaponGroupInRange)
                                {
                                    this.NextWeaponOrGroup();
                                }
                                else
                                {
                                    trigger = true;
                                }
                            }

                            if (trigger)
                            {
                                this.fireNeed = this.weaponGroup;
                            }
                            else
                            {
                                this.fireNeed = Critical.Group.None;
                            }

                            break;
                    }
                }
            }
        }

        // When no trigger was set, NetAILocal clears fireNeed here; plain AI keeps its previous
        // value when the earlier checks failed.
        if (!trigger)
        {
            switch (controlMode)
            {
                case UnitEntity.ControlMode.NetAILocal:
                    this.fireNeed = Critical.Group.None;
                    break;
            }
        }
    }

    /// <summary>
    /// The same checks as the AI scan without lock or centring; returns true at the first matching
    /// weapon and false when none match or there are no weapons.
    /// </summary>
    internal bool GroupInRange(Critical.Group weaponGroup, float distance)
    {
        foreach (Weapon w in weapons.Values)
        {
            if ((w.crit.group & weaponGroup) != Critical.Group.None)
            {
                if (w.crit.functional)
                {
                    if (w.recharge >= 1f)
                    {
                        if (w.def.range >= distance)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A player builds a group mask from input: Fire gives the current weapon's group, or
    /// weaponGroup in Group mode, and each numbered key ORs in its group. Fire in Group mode with
    /// weaponGroup Group2 plus Fire group 1 gives Group1 | Group2.
    /// </summary>
    void WeaponUpdate()
    {
        if (power)
        {
            switch (controlMode)
            {
                case UnitEntity.ControlMode.Player:
                    Critical.Group fire = Critical.Group.None;
                    if (fireMode != UnitEntity.FireMode.Group)
                    {
                        if (InputNeedButton("Fire"))
                        {
                            if (currentWeapon != null)
                            {
                                fire = currentWeapon.crit.group;
                            }
                        }
                        else
                        {
                            fire = Critical.Group.None;
                        }
                    }
                    else
                    {
                        if (InputNeedButton("Fire"))
                        {
                            fire = weaponGroup;
                        }
                    }

                    if (InputNeedButton("Fire group 1"))
                    {
                        if (fire == Critical.Group.None)
                        {
                            fire = Critical.Group.Group1;
                        }
                        else
                        {
                            fire |= Critical.Group.Group1;
                        }
                    }

                    if (InputNeedButton("Fire group 2"))
                    {
                        if (fire == Critical.Group.None)
                        {
                            fire = Critical.Group.Group2;
                        }
                        else
                        {
                            fire |= Critical.Group.Group2;
                        }
                    }

                    if (InputNeedButton("Fire group 3"))
                    {
                        if (fire == Critical.Group.None)
                        {
                            fire = Critical.Group.Group3;
                        }
                        else
                        {
                            fire |= Critical.Group.Group3;
                        }
                    }

                    if (InputNeedButton("Fire group 4"))
                    {
                        if (fire == Critical.Group.None)
                        {
                            fire = Critical.Group.Group4;
                        }
                        else
                        {
                            fire |= Critical.Group.Group4;
                        }
                    }

                    if (InputNeedButton("Fire group 5"))
                    {
                        if (fire == Critical.Group.None)
                        {
                            fire = Critical.Group.Group5;
                        }
                        else
                        {
                            fire |= Critical.Group.Group5;
                        }
                    }

                    if (InputNeedButton("Fire group 6"))
                    {
                        if (fire == Critical.Group.None)
                        {
                            fire = Critical.Group.Group6;
                        }
                        else
                        {
                            fire |= Critical.Group.Group6;
                        }
                    }

                    fireNeed = fire;
                    break;
                case UnitEntity.ControlMode.AI:
                    this.AIWeaponTriggerHandling();
                    break;
                case UnitEntity.ControlMode.NetAILocal:
                    this.AIWeaponTriggerHandling();
                    break;
            }
        }
        else
        {
            // An unpowered mech requests no fire.
            fireNeed = Critical.Group.None;
        }

        // Every weapon is updated each frame, powered or not, before any firing.
        foreach (Weapon w in weapons.Values)
        {
            w.Update();
        }

        switch (fireMode)
        {
            // Linked mode fires only the current weapon, and only when its group overlaps the
            // request.
            case UnitEntity.FireMode.Linked:
                if (currentWeapon != null)
                {
                    if (fireNeed != Critical.Group.None)
                    {
                        if (fireNeed != Critical.Group.None)
                        {
                            if (currentWeapon != null)
                            {
                                if ((currentWeapon.crit.group & fireNeed) != Critical.Group.None)
                                {
                                    currentWeapon.Fire();
                                }
                            }
                        }
                    }
                }

                break;
            // Group mode fires every weapon whose group overlaps the request; any other fire mode
            // fires nothing here.
            case UnitEntity.FireMode.Group:
                foreach (Weapon sw in weapons.Values)
                {
                    if ((sw.crit.group & fireNeed) != Critical.Group.None)
                    {
                        sw.Fire();
                    }
                }

                break;
        }

        if (power && controlMode == UnitEntity.ControlMode.Player)
        {
            // When the player releases fire outside Group mode, the selection advances to the next
            // weapon.
            if (fireNeedOld != Critical.Group.None && fireNeed == Critical.Group.None)
            {
                if (fireMode != UnitEntity.FireMode.Group)
                {
                    NextWeapon(true, true);
                }
            }
        }

        // The previous request is kept so the release can be detected next frame.
        fireNeedOld = fireNeed;
    }

    public void TorsoTwistRecoil(Quaternion rot)
    {
        StartCoroutine(ApplyRecoil(rot));
    }

    public void TorsoTwistRecoil(float angle)
    {
        // Yaw recoil is capped at 30 degrees: an angle of 50 applies 30.
        Quaternion want = Quaternion.Euler(0f, angle, 0f);
        var applied = Quaternion.RotateTowards(Quaternion.identity, want, 30f);
        StartCoroutine(ApplyRecoil(applied));
    }

    public void TorsoTwistRecoil(Vector3 influencePoint, Vector3 direction, bool vertical = false)
    {
        // Only the vertical form has any effect; otherwise nothing is started.
        if (vertical)
        {
            Vector3 normalizedDirectionToTarget = (influencePoint - torso.position).normalized;
            Quaternion faceTarget = Quaternion.LookRotation(normalizedDirectionToTarget, Vector3.up);
            Vector3 perpendicularCrossVertical = Vector3.Cross(normalizedDirectionToTarget, torso.up);

            // Tilts about the axis at right angles to both the line toward the influence point and
            // torso up, by -0.125 degrees per unit of direction length: a length of 80 gives -10
            // degrees.
            var apply = Quaternion.AngleAxis(-0.125f * direction.magnitude, perpendicularCrossVertical);
            faceTarget = apply;
            Quaternion applied = Quaternion.RotateTowards(Quaternion.identity, faceTarget, 30f);

            StartCoroutine(ApplyRecoil(applied));

            // Any angle past the 30 degree cap becomes a rattle: a length of 400 gives 50 degrees,
            // 30 as recoil and 20 as rattle.
            float returned = Quaternion.Angle(applied, faceTarget);
            if (returned > 0f)
            {
                StartCoroutine(ApplyRattle(Quaternion.RotateTowards(Quaternion.identity, faceTarget, returned)));
            }
        }
    }

    /// <summary>
    /// The timer climbs from 0 to 1 at 0.5 per second, about two seconds. Each frame the curves[0]
    /// share of the rotation is multiplied into torsoRecoil, which LateUpdate consumes, so the
    /// curve sets the offset frame by frame rather than adding up. Several running coroutines
    /// combine by multiplication.
    /// </summary>
    IEnumerator ApplyRecoil(Quaternion apply)
    {
        Quaternion additive = Quaternion.identity;
        float recoilTimer = 0f;

        while (true)
        {
            recoilTimer = Mathf.MoveTowards(recoilTimer, 1f, Time.deltaTime * 0.5f);
            additive = Quaternion.Slerp(Quaternion.identity, apply, reader.curves[0].Evaluate(recoilTimer));
            torsoRecoil = torsoRecoil * additive;
            if (Mathf.Approximately(recoilTimer, 1f))
            {
                break;
            }

            yield return null;
        }
    }

    IEnumerator ApplyRattle(Quaternion apply)
    {
        // Main.Remap turns the rattle angle, in the range 0 to 180 degrees, into a duration in the
        // range 0 to 8 seconds.
        float maxTime = Main.Remap(Quaternion.Angle(Quaternion.identity, apply), 0f, 180f, 0, 8f);
        float recoilTimer = 0f;

        float oscillate = 0;
        while (true)
        {
            recoilTimer = Mathf.MoveTowards(recoilTimer, maxTime, Time.deltaTime);
            oscillate += Time.deltaTime * 3f;

            // curves[1] repeats every third of a second and gives the oscillation, curves[2] over
            // elapsed time shapes the envelope, and the rotation is capped at 7 degrees.
            Quaternion additive = Quaternion.Slerp(Quaternion.identity,
                Quaternion.RotateTowards(Quaternion.identity, apply, 7f),
                reader.curves[1].Evaluate(Mathf.Repeat(oscillate, 1f)) *
                reader.curves[2].Evaluate(recoilTimer / maxTime)
            );

            torsoRecoil = torsoRecoil * additive;
            // Ends once the timer reaches maxTime, after the last frame's value has been applied.
            if (Mathf.Approximately(recoilTimer, maxTime))
            {
                break;
            }

            yield return null;
        }
    }
}
