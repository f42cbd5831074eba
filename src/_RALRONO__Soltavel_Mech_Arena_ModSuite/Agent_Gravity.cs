/*
 * Moves a unit over solid ground each frame. Throttle and turn inputs ramp the speeds, and a
 * tilted helper transform turns them into a world-space step. A linecast plus a short downward
 * raycast keep the node grounded, detect falls and landings, and push it off slopes steeper than
 * the limit. Input properties change only on a new value, sending a reliable packet first for
 * networked local players or local net AI. SetUp creates the helpers Update needs; Start calls it,
 * and repeat calls do nothing.
 */
using UnityEngine;
public class MovementNode : MonoBehaviour
{
    public MovementType type = MovementType.Bipedal;
    public Mech userMech
    {
        get
        {
            return unit.mechOwner;
        }
    }
    /// <summary>
    /// Steepest ground angle in degrees from straight up that still counts as walkable; 30° is
    /// walkable, 45° is not.
    /// </summary>
    float slopeLimit = 37.5f;
    private bool _constantThrottle = false;
    /// <summary>
    /// The setter sends a packet only when the value actually changes and only for a networked
    /// local player; the new value is stored in either case.
    /// </summary>
    public bool constantThrottle
    {
        get
        {
            return _constantThrottle;
        }
        set
        {
            if (value != _constantThrottle)
            {
                if (userMech != null)
                {
                    if (userMech.networkedLocalPlayer)
                    {
                        NetBenchPacket pdu = null;
                        if (value)
                            pdu = userMech.unit.Network_TriggerPacket(NetWrapper.DataType.ConstantThrottleOn, -2);
                        else
                            pdu = userMech.unit.Network_TriggerPacket(NetWrapper.DataType.ConstantThrottleOff, -2);
                        userMech.netBench.SendReliableFile(pdu, 1);
                    }
                }

                _constantThrottle = value;
            }
        }
    }
    public bool constantTurning = false;
    public UnitEntity unit;
    Transform slopeNode;
    public Transform slopeDir;
    public float acceleration;
    public float deceleration;
    public float topForwardSpeed;
    public float topBackwardSpeed;
    private bool _leftNeed;
    private bool _rightNeed;
    /// <summary>
    /// Same change-gated pattern as constantThrottle, using the LeftNeed and LeftUnNeed packets.
    /// </summary>
    public bool leftNeed
    {
        get
        {
            return _leftNeed;
        }
        set
        {
            if (value != _leftNeed)
            {

                if (userMech != null)
                {
                    if (userMech.networkedLocalPlayer)
                    {
                        NetBenchPacket pdu;
                        if (value)
                            pdu = userMech.unit.Network_TriggerPacket(NetWrapper.DataType.LeftNeed, -2);
                        else
                            pdu = userMech.unit.Network_TriggerPacket(NetWrapper.DataType.LeftUnNeed, -2);
                        userMech.netBench.SendReliableFile(pdu, 1);
                    }
                }

                _leftNeed = value;
            }
        }
    }
    public bool rightNeed
    {
        get
        {
            return _rightNeed;
        }
        set
        {
            if (value != _rightNeed)
            {
                if (userMech != null)
                {
                    if (userMech.networkedLocalPlayer)
                    {
                        NetBenchPacket pdu;
                        if (value)
                            pdu = userMech.unit.Network_TriggerPacket(NetWrapper.DataType.RightNeed, -2);
                        else
                            pdu = userMech.unit.Network_TriggerPacket(NetWrapper.DataType.RightUnNeed, -2);
                        userMech.netBench.SendReliableFile(pdu, 1);
                    }
                }

                _rightNeed = value;
            }
        }
    }
    /// <summary>
    /// Write-only: false clears both turn flags through their setters, so each sends its release
    /// packet where needed; true does nothing.
    /// </summary>
    public bool allMovementNeed
    {
        set
        {
            if (!value)
            {
                leftNeed = false;
                rightNeed = false;
            }
        }
    }
    public bool net_fwdTarget = false;
    public bool net_bwdTarget = false;

    private float _speedTarget;
    /// <summary>
    /// Signed target speed: positive values drive speedForward and negative values drive
    /// speedBackward. On change, NetAILocal sends the value and NetAIRemote sends nothing. Both AI
    /// modes copy the sign into the mech's flags: 5 sets forward only, -3 backward only, and 0
    /// clears both. Update reassigns the clamped value every frame, so an out-of-range value sends
    /// a second packet.
    /// </summary>
    public float speedTarget {
        get
        {
            return _speedTarget;
        }
        set
        {
            if (value != _speedTarget)
            {
                if (userMech != null)
                {
                    UnitEntity.ControlMode mode = userMech.controlMode;
                    if (mode == UnitEntity.ControlMode.NetAILocal || mode == UnitEntity.ControlMode.NetAIRemote)
                    {
                        switch (userMech.controlMode)
                        {
                            case UnitEntity.ControlMode.NetAILocal:
                                NetBenchPacket pdu = userMech.unit.Network_FloatPacket(NetWrapper.DataType.ConstantThrottleSpeed, value, -2);
                                userMech.netBench.SendReliableFile(pdu, 1);
                                break;
                            case UnitEntity.ControlMode.NetAIRemote:
                                break;
                        }

                        if (value == 0)
                        {
                            userMech.net_fwdNeed = false;
                            userMech.net_bwdNeed = false;
                        } else {
                            userMech.net_fwdNeed = value > 0;
                            userMech.net_bwdNeed = value < 0;
                        }
                    }
                }

                _speedTarget = value;
            }
        }
    }
    [Space]
    public float maxTurningSpeed;
    public float turningAcceleration;
    public float turningDeceleration;
    [Space]
    public float turningDampenByForwardSpeedRatio;
    [Space]
    public float speedForward;
    public float speedBackward;
    public float speedVertical;
    /// <summary>
    /// Updated only from walkable hits, so on steep ground the movement plane keeps the last
    /// walkable tilt.
    /// </summary>
    public Vector3 slopeNormal = Vector3.up;
    /// <summary>
    /// Plane orientation used in Update to pull the node back out of steep surfaces.
    /// </summary>
    Vector3 _lastWalkableNormal = Vector3.up;
    Vector3 _realSlopeNormal = Vector3.up;
    /// <summary>
    /// Actual normal under the node, which may be steeper than slopeLimit. On a move from steep to
    /// walkable ground, both nudge vectors are flattened onto the new surface with their lengths
    /// kept, so leftover push runs along the ground rather than into it.
    /// </summary>
    public Vector3 realSlopeNormal
    {
        get
        {
            return _realSlopeNormal;
        }
        set
        {
            if (value != _realSlopeNormal)
            {
                bool isWalkable = Vector3.Angle(Vector3.up, value) <= slopeLimit;
                bool wasWalkable = Vector3.Angle(Vector3.up, _realSlopeNormal) <= slopeLimit;

                // if we were previously NOT walkable but now ARE
                if (!wasWalkable)
                {
                    if (isWalkable)
                    {
                        // set nudge vector directions to planar
                        nudgeVectorOut = Vector3.ProjectOnPlane(nudgeVectorOut, value).normalized * nudgeVectorOut.magnitude;
                        nudgeVectorDown = Vector3.ProjectOnPlane(nudgeVectorDown, value).normalized * nudgeVectorDown.magnitude;
                    }
                }

                if (isWalkable)
                {
                    _lastWalkableNormal = value;
                }
            }

            _realSlopeNormal = value;
        }
    }
    private float _turningSpeedStick = 1;
    /// <summary>
    /// Larger of the two speed magnitudes. By contrast, speed subtracts the backward magnitude:
    /// forward 10 and backward -4 give 10 here and 6 there.
    /// </summary>
    public float absoluteSpeed
    {
        get
        {
            return Mathf.Max(Mathf.Abs(speedForward), Mathf.Abs(speedBackward));
        }
    }
    public float speed
    {
        get
        {
            return Mathf.Abs(speedForward) - Mathf.Abs(speedBackward);
        }
    }
    /// <summary>
    /// Signed fraction of the top speed in each direction: forward 10 of top 20 gives 0.5, and
    /// backward -5 of top -10 gives -0.5. Both top speeds must be nonzero.
    /// </summary>
    public float speedNormalized
    {
        get
        {
            return (Mathf.Abs(speedForward) / topForwardSpeed) - (Mathf.Abs(speedBackward) / Mathf.Abs(topBackwardSpeed));
        }
    }

    /// <summary>
    /// Divides by topForwardSpeed in both directions, so backward 10 with a top forward speed of 20
    /// gives 0.5.
    /// </summary>
    public float absoluteSpeedNormalized
    {
        get
        {
            return Mathf.Max(Mathf.Abs(speedForward), Mathf.Abs(speedBackward)) / topForwardSpeed;
        }
    }
    public float absoluteTurningSpeed
    {
        get
        {
            return Mathf.Max(Mathf.Abs(turningSpeed_R), Mathf.Abs(turningSpeed_L));
        }
    }
    public float absoluteTurningSpeedNormalized
    {
        get
        {
            return Mathf.Max(Mathf.Abs(turningSpeed_R), Mathf.Abs(turningSpeed_L)) / maxTurningSpeed;
        }
    }
    /// <summary>
    /// Multiplies fwdMatch in Update, and with it both the turning cap and the turning rates.
    /// </summary>
    public float turningSpeedStick
    {
        get
        {
            return _turningSpeedStick;
        }
        set
        {
            if (value != _turningSpeedStick)
            {
                _turningSpeedStick = value;
            }
        }
    }

    /// <summary>
    /// World-space step of the latest frame, before collision bounce and nudge are added.
    /// </summary>
    public Vector3 finalTranslate;
    /// <summary>
    /// Builds up downhill push on steep ground and is applied as a per-second velocity after the
    /// main step; on walkable ground it decays to zero.
    /// </summary>
    public Vector3 nudgeVectorDown = Vector3.zero;
    public Vector3 nudgeVectorOut = Vector3.zero;

    void Start()
    {
        SetUp();
    }
    bool _began = false;
    /// <summary>
    /// SlopeNode has no parent, so it sits at the world origin with unit scale; Update relies on
    /// that when it uses TransformPoint as a direction transform. Layer 2 is Unity's built-in
    /// Ignore Raycast layer.
    /// </summary>
    internal void SetUp()
    {
        if (!_began)
        {
            slopeNode = new GameObject("SlopeNode").transform;
            slopeNode.localRotation = Quaternion.identity;
            slopeNode.localPosition = Vector3.zero;
            slopeNode.localScale = Vector3.one;

            slopeDir = new GameObject("SlopeDir").transform;
            slopeDir.SetParent(slopeNode);
            slopeDir.localRotation = Quaternion.identity;
            slopeDir.localPosition = Vector3.zero;
            slopeDir.localScale = Vector3.one;

            SphereCollider collider = gameObject.AddComponent<SphereCollider>();
            collider.radius = .25f;
            collider.isTrigger = true;

            gameObject.layer = 2;
            _began = true;
        }
    }

    /// <summary>
    /// SlopeNode is not a child of this object, so it must be destroyed here; destroying it also
    /// removes SlopeDir.
    /// </summary>
    private void OnDestroy()
    {
        if (slopeNode != null)
            Destroy(slopeNode.gameObject);
    }

    void Update()
    {
        // Throttle ramps scale with Main.throttleAcc as well as frame time; the turning ramps
        // below use frame time only.
        float accel = UnityEngine.Time.deltaTime * Main.throttleAcc;

        // The clamp takes topBackwardSpeed as zero or negative, since backward speed follows only
        // the part of the target at or below zero.
        speedTarget = Mathf.Clamp(speedTarget, topBackwardSpeed, topForwardSpeed);
        float forwardTarget = Mathf.Clamp(speedTarget, 0f, Mathf.Infinity);
        // speedForward moves at the acceleration rate both up and down. Under constant throttle, a
        // second step at the deceleration rate follows while it is still above target. For
        // example, 10 toward 0 with rates 2 and 3 and accel 1 goes to 8, then to 5.
        speedForward = Mathf.MoveTowards(speedForward, forwardTarget, acceleration * accel);

        if (constantThrottle)
        {
            if (speedForward > forwardTarget)
            {
                speedForward = Mathf.MoveTowards(speedForward, forwardTarget, deceleration * accel);
            }
        }

        float backwardTarget = Mathf.Clamp(speedTarget, Mathf.NegativeInfinity, 0f);
        // Mirrors the forward ramp with the rates swapped: deceleration first, then acceleration
        // under constant throttle while the speed is more negative than its target.
        speedBackward = Mathf.MoveTowards(speedBackward, backwardTarget, deceleration * accel);

        if (constantThrottle)
        {
            if (speedBackward < backwardTarget)
            {
                speedBackward = Mathf.MoveTowards(speedBackward, backwardTarget, acceleration * accel);
            }
        }

        // Lerp clamps its fraction to 0..1, so fwdMatch falls from the stick value at rest to
        // ratio times stick at top speed. For example, ratio 0.5 and stick 1 give 0.75 at half
        // speed.
        float fwdMatch = Mathf.Lerp(1, turningDampenByForwardSpeedRatio, absoluteSpeed / topForwardSpeed) * turningSpeedStick;

        // rightNeed drives turningSpeed_L and leftNeed drives turningSpeed_R. Yaw uses L minus R,
        // so a positive result turns clockwise when seen from above.
        if (rightNeed)
        {
            turningSpeed_L = Mathf.MoveTowards(turningSpeed_L, maxTurningSpeed * fwdMatch, turningAcceleration * fwdMatch * Time.deltaTime);
        }
        else
        {
            turningSpeed_L = Mathf.MoveTowards(turningSpeed_L, 0, turningDeceleration * fwdMatch * Time.deltaTime);
        }

        if (leftNeed)
        {
            turningSpeed_R = Mathf.MoveTowards(turningSpeed_R, maxTurningSpeed * fwdMatch, turningAcceleration * fwdMatch * Time.deltaTime);
        }
        else
        {
            turningSpeed_R = Mathf.MoveTowards(turningSpeed_R, 0, turningDeceleration * fwdMatch * Time.deltaTime);
        }

        // Vertical speed builds only while airborne and is zeroed on the following grounded frame,
        // so the landing checks below still read the fall speed.
        if (airborne)
            speedVertical += Physics.gravity.y * Time.deltaTime;
        else
            speedVertical = 0;

        // Tilt the helper to the ground normal and yaw its child by the turn. With the helper at
        // the origin, TransformPoint turns the signed forward distance into a step along the
        // slope.
        slopeNode.up = slopeNormal;

        //Turning
        slopeDir.Rotate(0, (turningSpeed_L - turningSpeed_R) * Time.deltaTime, 0, Space.Self);

        finalTranslate = slopeDir.TransformPoint(Vector3.forward * (speedForward + speedBackward) * Time.deltaTime);
        finalTranslate.y += speedVertical * Time.deltaTime;

        // prevPos lets the linecast below catch any ground that this frame's movement passed
        // through.
        var prevPos = transform.position;
        transform.Translate(finalTranslate + collisionBounce, Space.World);

        Debug.DrawRay(transform.position, this.nudgeVectorDown);

        // The slide nudge is applied after the main step, so the linecast covers both moves.
        transform.Translate(nudgeVectorDown * Time.deltaTime, Space.World);

        RaycastHit hitInfo;

        bool hit = false;

        // A hit means the movement crossed the ground surface. Only an airborne node reacts; a
        // grounded one ignores this hit.
        hit = Physics.Linecast(prevPos, transform.position, out hitInfo, (int)Main.layer_solidGround);

        if (hit)
        {
            if (airborne)
            {
                airborne = false;
                // ProjectOnPlane drops the offset along the hit normal, leaving the node on the
                // surface plane through the hit point.
                transform.position = hitInfo.point + Vector3.ProjectOnPlane(transform.position - hitInfo.point, hitInfo.normal);
                if (Vector3.Angle(Vector3.up, hitInfo.normal) <= slopeLimit)
                {
                    slopeNormal = hitInfo.normal;
                }
                this.realSlopeNormal = this.slopeNormal;
            }
        }
        else
        {
            // Otherwise probe from one unit above the node, 1.25 units down. Ground up to a
            // quarter unit below keeps the node grounded, and anything lower makes it airborne.
            hit = Physics.Raycast(transform.position + Vector3.up, Vector3.down, out hitInfo, 1.25f, (int)Main.layer_solidGround);

            if (!hit)
            {
                airborne = true;
            }
            else
            {
                if (oldHitPick != hitInfo.collider) {
                    oldHitPick = hitInfo.collider;
                }

                // Hit point in the node's local space; a negative y means the ground lies below
                // the node.
                var deltaY = transform.InverseTransformPoint(hitInfo.point);

                bool reject = false;

                // Ground below the node whose normal differs from the current slope by more than
                // 20° is rejected, leaving the node airborne instead of snapping it onto that
                // ground.
                if (deltaY.y < 0)
                {
                    if (Vector3.Angle(slopeNormal, hitInfo.normal) > 20) {
                        reject = true;
                    }
                }

                if (!reject)
                {
                    // Walkable ground: snap onto the hit point and follow its normal.
                    if (Vector3.Angle(Vector3.up, hitInfo.normal) <= slopeLimit)
                    {
                        transform.position = hitInfo.point;
                        slopeNormal = hitInfo.normal;
                        realSlopeNormal = hitInfo.normal;
                    }
                    else
                    {
                        // Steep ground above the node's position means it has sunk into the slope.
                        // The node is moved from the hit point along the downhill slide direction
                        // to the last walkable plane through its current position. If the ray
                        // misses that plane, the node goes onto the hit point instead.
                        if (transform.position.y < hitInfo.point.y)
                        {
                            // _realSlopeNormal is set directly so ComputeSlideVector sees the
                            // steep normal. It is restored before the setter runs, so the setter
                            // compares against the value from before this step.
                            var prevSlope = _realSlopeNormal;
                            _realSlopeNormal = hitInfo.normal;

                            var slideVector = ComputeSlideVector();

                            var ray = new Ray(hitInfo.point, slideVector);
                            var plane = new Plane(_lastWalkableNormal, transform.position);

                            float dist = 0;

                            if (plane.Raycast(ray, out dist))
                            {
                                var nextPoint = ray.GetPoint(dist);
                                transform.position = nextPoint;
                                Debug.DrawRay(nextPoint, Vector3.up, Color.red);
                            }
                            else {
                                transform.position = hitInfo.point;
                            }

                            _realSlopeNormal = prevSlope;
                            realSlopeNormal = hitInfo.normal;
                        }
						else
                        {
                            realSlopeNormal = hitInfo.normal;
                        }
                    }

                    // Ground found while still flagged airborne is a landing. A fall faster than
                    // 30 units per second knocks a local mech in motion onto its front or back,
                    // chosen by the sign of net speed. Slower landings push the torso down, recoil
                    // it and play the landing sound.
                    if (airborne) {
                        if (userMech != null) {
                            if (speedVertical < -30) {
                                if (!userMech.remoteAIorOnlinePlayer)
                                {
                                    if (userMech.state == Mech.State.Motion)
                                    {
                                        if (speedForward + speedBackward >= 0)
                                            userMech.myAnimator.state = CustomAnimator.State.FallenForward;
                                        else
                                            userMech.myAnimator.state = CustomAnimator.State.FallenBackward;
                                    }
                                }
                            }
                            else {
                                userMech.torsoNudge += Vector3.Lerp(Vector3.down, Vector3.down * .75f, absoluteSpeedNormalized);
                                userMech.torsoNudge = Vector3.ClampMagnitude(userMech.torsoNudge, 1);

                                // The clamp keeps the input inside the -30..-20 range given to
                                // Remap, so any slower landing uses the -20 end.
                                float bal = Main.Remap(Mathf.Clamp(speedVertical, -30, -20), -20, -30, 7, 15);

                                // The timer is set to 1 here, so another recoil happens only once
                                // it is back at zero or below.
                                if (userMech.landNudgeTimer <= 0)
                                {
                                    userMech.TorsoTwistRecoil(Quaternion.Euler(-bal, 0, 0));
                                    userMech.landNudgeTimer = 1;
                                }

                                userMech.Sound_Landing();
                            }
                        }
                    }

                    airborne = false;
                }
                else
                {
                    airborne = true;
                }
            }
        }


        // On ground steeper than slopeLimit, both nudge vectors grow each frame: one by the
        // downhill direction, the other by half the normal. At 60 frames per second, scalar is 1
        // per frame. On walkable ground both shrink toward zero by the same amount.
        if (Vector3.Angle(this.realSlopeNormal, Vector3.up) > this.slopeLimit)
        {
            float scalar = UnityEngine.Time.deltaTime * 60;

            this.nudgeVectorDown += this.ComputeSlideVector() * scalar;
            this.nudgeVectorOut += this.realSlopeNormal / 2 * scalar;
        }
        else {
            float scalar = UnityEngine.Time.deltaTime * 60;

            nudgeVectorDown = Vector3.MoveTowards(nudgeVectorDown, Vector3.zero, scalar);
            nudgeVectorOut = Vector3.MoveTowards(nudgeVectorOut, Vector3.zero, scalar);
        }

        // The node turns by the same yaw as SlopeDir, which keeps the two headings equal.
        transform.Rotate(0, (turningSpeed_L - turningSpeed_R) * Time.deltaTime, 0, Space.Self);

        collisionBounce = Vector3.MoveTowards(collisionBounce, Vector3.zero, UnityEngine.Time.deltaTime);

        if (userMech != null)
        {
            // With constant throttle off, remote AI and online players take their target from the
            // net flags. An online player gets topForwardSpeed plus topBackwardSpeed for whichever
            // flags are set, so no flags give 0. Other mechs drop to 0 when net_fwdTarget is clear
            // and are otherwise left unchanged.
            if (userMech.remoteAIorOnlinePlayer)
            {
                if (!constantThrottle) {
                    float _fwdTarget = 0;
                    float _bwdTarget = 0;

                    if (net_fwdTarget)
                    {
                        _fwdTarget = topForwardSpeed;
                        constantThrottle = false;
                    }
                    else {
                        if (!constantThrottle)
                            speedTarget = 0;
                    }

                    if (net_bwdTarget)
                    {
                        _bwdTarget = topBackwardSpeed;
                        constantThrottle = false;
                    }
                    else
                    {
                        if (!constantThrottle && userMech.onlinePlayer)
                            speedTarget = 0;
                    }

                    if (userMech.onlinePlayer) {
                        speedTarget = _fwdTarget + _bwdTarget;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Yaw of SlopeDir in degrees, or 0 before SetUp has created it.
    /// </summary>
    public float nodeDirection
    {
        get
        {
            if (slopeDir != null)
                return slopeDir.localEulerAngles.y;
            else
                return 0;
        }
    }

    /// <summary>
    /// Sets the same yaw on SlopeDir and the node so the movement heading and the visible heading
    /// match; before SetUp, only the node turns.
    /// </summary>
    internal void ForceDirection(float angle)
    {
        if (slopeDir != null)
        {
            slopeDir.localEulerAngles = new Vector3(0, angle, 0);
        }

        transform.rotation = Quaternion.Euler(0, angle, 0);
    }

    /// <summary>
    /// LookRotation makes the helper's up the part of world down that lies along the surface, which
    /// is the downhill direction. It is called only with normals steeper than slopeLimit, so the
    /// normal is not parallel to down. The helper's rotation is then restored, leaving the movement
    /// tilt unchanged.
    /// </summary>
    private Vector3 ComputeSlideVector() {
        var savedRotation = slopeNode.rotation;
        var angleTarget = Quaternion.LookRotation(realSlopeNormal, Vector3.down);
        slopeNode.rotation = angleTarget;
        var results = slopeNode.up;
        slopeNode.rotation = savedRotation;
        return results;
    }

    /// <summary>
    /// Moves the node only; speeds, airborne state and slope normals stay as they were.
    /// </summary>
    public void TeleportToPosition(Vector3 newPosition) {
        this.transform.position = newPosition;
    }

    /// <summary>
    /// For local or player mechs, each contact's collider goes to Weapon.ProjectileDef.Collide, and
    /// status keeps the last contact's result. With no status, an impact above forward speed 60
    /// stops the node dead. A local mech in motion is then knocked onto its back.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (userMech != null) {
            ZAnimDefInstance status = null;

            if (userMech.isLocalOrPlayer)
            {
                foreach (var ding in collision.contacts)
                {
                    Weapon.ProjectileDef.Collide(ding.otherCollider.gameObject, 100, out status, AnimDef.AnimActivation.HitLauncher);
                }
            }

            if (status == null) {
                if (speedForward > 60)
                {
                    speedForward = 0;
                    speedBackward = 0;
                    if (userMech.state == Mech.State.Motion && userMech.isLocalOrPlayer)
                    {
                        userMech.myAnimator.state = CustomAnimator.State.FallenBackward;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Added to each step and decayed toward zero by one unit per second.
    /// </summary>
    private Vector3 collisionBounce;

    Collider oldHitPick;

    /// <summary>
    /// Set by the ground checks in Update; while true, gravity builds speedVertical.
    /// </summary>
    public bool airborne;

    public enum MovementType { Bipedal, Wheeled, Tracked };

    /// <summary>
    /// Turn rates in degrees per second, ramped by Update toward the fwdMatch-scaled cap or toward
    /// zero.
    /// </summary>
    public float turningSpeed_L;
    public float turningSpeed_R;
}
