/*
 * Builds and animates HUD elements nested in MainUI: a radar that plots other units around the
 * owning mech, a targeting triangle with an off-screen arrow, a heat bar, and a font table read
 * from game data. Each element is a plain class created with an owner object and driven by its own
 * Update call. They read shared state through the MainUI.mainUI singleton and Main.reader. Each
 * Destroy clears the singleton's reference when it still points at that element. RadarIcon parents
 * itself under the radar's masked area, so the radar must exist before any icon is created.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using Mech3AxInterop;
using SimpleJSON;

public partial class MainUI : MonoBehaviour
{
    public partial class RadarUI
    {
        /// <summary>
        /// Radar size preset, switched by the "Radar zoom" input in Update.
        /// </summary>
        public enum DisplayMode
        {
            Compact,
            Large
        }

        /// <summary>
        /// Slides the radar toward its target screen position, then repositions every other unit's
        /// icon relative to the owner mech and chooses its scale, rotation and sprite.
        /// </summary>
        private void UpdatePosition()
        {
            // Movement speed scales with screen size, at 2 × meanDiagScreenSize units per second,
            // so the slide takes about the same time at any resolution.
            screenPos = Vector3.MoveTowards(screenPos, screenPosTarget, Time.deltaTime * 2f * MainUI.meanDiagScreenSize);
            // Moves the origin to the top-left corner of the UI. Negating y below makes screenPos
            // read downward from the top.
            Vector3 offset = new Vector3(
                -MainUI.uiWidth / 2f,
                MainUI.uiHeight / 2f,
                0
            );
            Vector3 a = new Vector3(
                screenPos.x,
                -screenPos.y,
                0
            );
            mainCircle.rectTransform.localPosition = offset + a;
            // Places the range label at 80% of the radius toward the lower right of the circle.
            rangeLabel.transform.localPosition = new Vector3(
                diameter / 2f * 0.8f,
                -diameter / 2f * 0.8f,
                0
            );

            CustomAreaData.RadarFeed radarFeed = Radar.radarFeed;

            // With no owner, no icon is moved or resized this frame.
            if (owner != null)
            {
                foreach (UnitEntity unit in Main.reader.units)
                {
                    // Skips the owner's own unit and any unit without a built icon.
                    if (unit == owner.unit) continue;
                    if (unit.radarIcon == null) continue;
                    if (unit.radarIcon.main == null) continue;
                    // Tracks whether the icon stays visible; only visible icons get a new sprite
                    // below.
                    bool alpha = true;

                    // Converts the unit into the owner node's local space, then scales world units
                    // to radar pixels. With range 500 and diameter 200 the factor is 0.2, so a
                    // unit 250 units ahead lands at (0, 50).
                    Vector3 unitLocalPos = owner.mNode.transform.InverseTransformPoint(unit.transform.position);
                    unitLocalPos *= diameter / 2f / range;
                    // Local x and z (ground plane) become radar x and y, so forward points up on
                    // the radar.
                    unitLocalPos = new Vector3(
                        unitLocalPos.x,
                        unitLocalPos.z,
                        0
                    );
                    unit.radarIcon.main.transform.localPosition = unitLocalPos;

                    bool targeted = owner.targetUnit == unit;
                    bool detected = false;
                    // Dead units are never detected and are hidden.
                    if (unit.alive)
                    {
                        detected = owner.unit.CanDetectOnRadar(unit, radarFeed);
                    }
                    if (detected)
                    {
                        if (unit.owner is Mech)
                        {
                            Mech mech = unit.mechOwner;
                            // A detected mech shows only when it is powered or the owner has an
                            // active probe. Otherwise its scale drops to zero, which hides it.
                            if (mech.power || (!mech.power && owner.activeProbe))
                            {
                                if (!targeted)
                                    unit.radarIcon.main.transform.localScale = Vector3.one;
                                else
                                    unit.radarIcon.main.transform.localScale = Vector3.one * 1.5f;
                            }
                            else
                            {
                                alpha = false;
                                unit.radarIcon.main.transform.localScale = Vector3.zero;
                            }

                            // The targeted mech's icon is rotated 45 degrees. Other unit types
                            // keep their rotation unchanged.
                            if (targeted)
                                unit.radarIcon.main.transform.localRotation = Quaternion.Euler(0, 0, 45);
                            else
                                unit.radarIcon.main.transform.localRotation = Quaternion.identity;
                        }
                        else
                        {
                            // Non-mech units follow the same power/probe rule, using the unit's
                            // own power flag.
                            if (unit.power || (!unit.power && owner.activeProbe))
                            {
                                if (!targeted)
                                    unit.radarIcon.main.transform.localScale = Vector3.one;
                                else
                                    unit.radarIcon.main.transform.localScale = Vector3.one * 1.5f;
                            }
                            else
                            {
                                unit.radarIcon.main.transform.localScale = Vector3.zero;
                                alpha = false;
                            }
                        }
                    }
                    else
                    {
                        unit.radarIcon.main.transform.localScale = Vector3.zero;
                        alpha = false;
                    }

                    if (alpha)
                    {
                        // The check is against the full diameter, so icons up to twice the radius
                        // out still get sprites. The masked area is what clips what shows.
                        if (unitLocalPos.magnitude < diameter)
                        {
                            // Relation code: 0 allied, 1 enemy, -1 anything else. The allied test
                            // runs first, so a unit that passes both tests counts as allied.
                            int rel = -1;
                            if (owner.iff.IsAllied(unit.iff)) rel = 0;
                            else if (owner.iff.IsEnemy(unit.iff)) rel = 1;

                            switch (rel)
                            {
                                // Each case picks the small sprite by owner type. An owner that is
                                // not a Mech, Vehicle or Turret keeps its current sprite.
                                case 0:
                                    if (unit.owner is Mech) unit.radarIcon.sprite = MainUI.mainUI.sprite_hud_mech_ally_sm;
                                    if (unit.owner is Vehicle) unit.radarIcon.sprite = MainUI.mainUI.sprite_hud_veh_ally_sm;
                                    if (unit.owner is Turret) unit.radarIcon.sprite = MainUI.mainUI.sprite_hud_target_ally_sm;
                                    break;
                                case 1:
                                    if (unit.owner is Mech) unit.radarIcon.sprite = MainUI.mainUI.sprite_hud_mech_enemy_sm;
                                    if (unit.owner is Vehicle) unit.radarIcon.sprite = MainUI.mainUI.sprite_hud_veh_enemy_sm;
                                    if (unit.owner is Turret) unit.radarIcon.sprite = MainUI.mainUI.sprite_hud_target_enemy_sm;
                                    break;
                                default:
                                    if (unit.owner is Mech) unit.radarIcon.sprite = MainUI.mainUI.sprite_hud_mech_other_sm;
                                    if (unit.owner is Vehicle) unit.radarIcon.sprite = MainUI.mainUI.sprite_hud_veh_other_sm;
                                    if (unit.owner is Turret) unit.radarIcon.sprite = MainUI.mainUI.sprite_hud_target_other_sm;
                                    break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Per-frame driver: handles the zoom toggle, animates the diameter, pushes ring thickness
        /// and torso twist into the radar material, resizes the circle and mask, then repositions
        /// icons.
        /// </summary>
        public void Update()
        {
            if (Main.reader.inputs.actions["Radar zoom"].WasPressedThisFrame())
            {
                // The zoom press is ignored while MainUI reports the interface as busy.
                if (!MainUI.interfaceBusy)
                {
                    switch (displayMode)
                    {
                        case DisplayMode.Compact:
                            displayMode = DisplayMode.Large;
                            break;
                        case DisplayMode.Large:
                            displayMode = DisplayMode.Compact;
                            break;
                    }
                }
            }

            if (enable)
            {
                // The diameter grows toward targetDiameter while enabled and shrinks to 0
                // otherwise, at 0.75 × meanDiagScreenSize per second. The range label is toggled
                // only when its state differs.
                diameter = Mathf.MoveTowards(diameter, targetDiameter, Time.deltaTime * 0.75f * MainUI.meanDiagScreenSize);
                if (!rangeLabel.gameObject.activeInHierarchy)
                    rangeLabel.gameObject.SetActive(true);
            }
            else
            {
                diameter = Mathf.MoveTowards(diameter, 0f, Time.deltaTime * 0.75f * MainUI.meanDiagScreenSize);
                if (rangeLabel.gameObject.activeInHierarchy)
                    rangeLabel.gameObject.SetActive(false);
            }

            // The shader gets ring thickness as a fraction of the radius for a ring about 3 pixels
            // wide. With diameter 200: radius 100, inner radius ceil(97) = 97, thickness 1 − 0.97
            // = 0.03.
            float desiredRadius = Mathf.Ceil(diameter / 2f);
            float desiredInnerRadius = Mathf.Ceil((diameter - 6) / 2f);
            MainUI.mainUI.radarMat.SetFloat(lineThickness, 1f - (desiredInnerRadius / desiredRadius));
            // Reads owner without a null check, unlike UpdatePosition.
            MainUI.mainUI.radarMat.SetFloat(twist, owner.torsoTwistRotation.eulerAngles.y);

            MainUI.SetRectSize(mainCircle.rectTransform, diameter, diameter);
            MainUI.SetRectSize(maskedArea.rectTransform, diameter, diameter);

            UpdatePosition();
        }

        /// <summary>
        /// Tears down the radar: removes radar icons of every mech in the reader, destroys the
        /// circle object, and unregisters itself from MainUI.
        /// </summary>
        public void Destroy()
        {
            foreach (Mech mech in Main.reader.mechs)
            {
                mech.unit.DestroyRadarIcon();
            }

            UnityEngine.Object.Destroy(mainCircle.gameObject);

            if (MainUI.mainUI != null)
            {
                // Clears the shared reference only if it still points at this instance, so a newer
                // radar stays registered.
                if (MainUI.mainUI.radarUI == this)
                {
                    MainUI.mainUI.radarUI = null;
                }
            }
        }
    }

    /// <summary>
    /// Radar blip for one owner object: a RectTransform under the radar's masked area holding one
    /// Image.
    /// </summary>
    public class RadarIcon
    {
        public RectTransform main;
        internal Image mainIcon, selected;

        private Sprite _sprite;
        /// <summary>
        /// The setter updates the image and resizes the rect to the sprite only when the sprite
        /// changes. The per-frame sprite assignments in RadarUI therefore cost nothing when nothing
        /// changed.
        /// </summary>
        internal Sprite sprite
        {
            get
            {
                return _sprite;
            }
            set
            {
                if (value != _sprite)
                {
                    mainIcon.sprite = value;
                    MainUI.SetRectSizeToSprite(mainIcon);
                    _sprite = value;
                }
            }
        }
        /// <summary>
        /// The owner is untyped. The properties below return it cast to one of four types, or null
        /// when it is a different type.
        /// </summary>
        public object owner;
        public Mech ownerMech
        {
            get
            {
                if (owner is Mech)
                    return owner as Mech;
                else
                    return null;
            }
        }
        public Turret ownerTurret
        {
            get
            {
                if (owner is Turret)
                    return owner as Turret;
                else
                    return null;
            }
        }
        public Vehicle ownerVehicle
        {
            get
            {
                if (owner is Vehicle)
                    return owner as Vehicle;
                else
                    return null;
            }
        }
        public OpPointNode ownerOpPoint
        {
            get
            {
                if (owner is OpPointNode)
                    return owner as OpPointNode;
                else
                    return null;
            }
        }
    
        /// <summary>
        /// Requires MainUI.mainUI.radarUI to exist, since the icon is parented to its masked area.
        /// Starts centred, unrotated, at unit scale, with the "mech other" sprite.
        /// </summary>
        public RadarIcon(object ownr)
        {
            owner = ownr;

            main = new GameObject("Rect", typeof(RectTransform)).GetComponent<RectTransform>();
            main.SetParent(MainUI.mainUI.radarUI.maskedArea.rectTransform);
            main.localPosition = Vector3.zero;
            main.localRotation = Quaternion.identity;
            main.localScale = Vector3.one;

            mainIcon = MainUI.CreateImageRect(main);
            mainIcon.sprite = MainUI.mainUI.sprite_hud_mech_other_sm;
            MainUI.SetRectSizeToSprite(mainIcon);
        }
    }

    /// <summary>
    /// Marker drawn over the owner mech's current target, with an edge arrow when the target is off
    /// screen and a claimed-target overlay (noCan).
    /// </summary>
    public class TargetingTriangle
    {
        public GameObject noCan;

        public object owner;
        public UnitEntity claimingUnit;
        private Transform _targetTransform;
        private Vector3 offset;
        public Image triangle, outOfViewArrow;
        /// <summary>
        /// The owner cast to Mech, or null when the owner is null or some other type.
        /// </summary>
        public Mech hudOwner
        {
            get
            {
                if (owner != null)
                {
                    if (owner is Mech)
                        return owner as Mech;
                    else
                        return null;
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// The owner mech's targetUnit, or null when there is no mech owner.
        /// </summary>
        public UnitEntity targetedUnit
        {
            get
            {
                if (hudOwner != null)
                {
                    return hudOwner.targetUnit;
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Reading this property has side effects. When the target body changes, it caches the new
        /// transform and stores the target centre in that body's local space as offset. For a
        /// non-null target it also resets sizeMult to 10, so the triangle starts ten times larger
        /// and shrinks in.
        /// </summary>
        public Transform targetTransform
        {
            get
            {
                Transform newTarget = null;
                if (hudOwner != null)
                {
                    if (hudOwner.targetMainBody != null)
                    {
                        newTarget = hudOwner.targetMainBody;
                    }
                }

                if (newTarget != _targetTransform)
                {
                    Vector3 newOffset = Vector3.zero;
                    _targetTransform = newTarget;
                    if (newTarget != null)
                    {
                        sizeMult = 10f;
                        newOffset = newTarget.InverseTransformPoint(hudOwner.targetMainBodyCenter);
                    }
                    offset = newOffset;
                }

                return _targetTransform;
            }
        }

        /// <summary>
        /// sizeMult moves toward sizeMultTarget at 50 per second, so the shrink from 10 to 1 takes
        /// 0.18 s.
        /// </summary>
        private float sizeMultTarget = 1f, sizeMult = 10;
        private int lineThickness;
        private float projectedSize;

        /// <summary>
        /// Creates the triangle on the HUD with the shared targeting material, plus a hidden arrow,
        /// and instantiates prefab 25 as noCan under the triangle. Both images ignore raycasts.
        /// </summary>
        public TargetingTriangle(object ownr)
        {
            owner = ownr;

            triangle = MainUI.CreateImageRect(MainUI.mainUI.HUD.transform);
            triangle.material = MainUI.mainUI.targetingTriangleMat;
            triangle.raycastTarget = false;
            lineThickness = Shader.PropertyToID("_Thickness");

            outOfViewArrow = MainUI.CreateImageRect(MainUI.mainUI.HUD.transform);
            outOfViewArrow.raycastTarget = false;
            outOfViewArrow.sprite = MainUI.mainUI.sprite_HUD_enArrowUp;
            MainUI.SetRectSizeToSprite(outOfViewArrow);
            outOfViewArrow.gameObject.SetActive(false);

            noCan = UnityEngine.Object.Instantiate(MainUI.mainUI.prefabs[25]);
            noCan.transform.SetParent(triangle.rectTransform, false);
        }

        /// <summary>
        /// The marker is active only when the owner is a mech with sensors that is powered.
        /// </summary>
        private bool enable
        {
            get
            {
                Mech mech = hudOwner;
                if (mech != null)
                {
                    if (mech.sensors)
                        return hudOwner.power;
                    else
                        return false;
                }
                else
                    return false;
            }
        }
        /// <summary>
        /// Target centre in world space, from the cached local offset. Only valid after
        /// targetTransform has been checked as non-null, since a null transform cannot be
        /// dereferenced.
        /// </summary>
        public Vector3 currentTargetPos
        {
            get
            {
                return targetTransform.TransformPoint(offset);
            }
        }
        /// <summary>
        /// True only when a target exists, the marker is enabled, and the triangle lies strictly
        /// inside the half-width and half-height bounds. The parking spot at x = −uiWidth is beyond
        /// −uiWidth/2, so a parked triangle always reads as off screen.
        /// </summary>
        public bool onScreen
        {
            get
            {
                if (targetTransform != null && enable)
                {
                    int uiWidth = ((int)MainUI.uiWidth / 2);
                    int uiHeight = ((int)MainUI.uiHeight / 2);
                    Vector3 trPos = triangle.rectTransform.localPosition;
                    return ((trPos.x > -uiWidth && trPos.x < uiWidth) && (trPos.y > -uiHeight && trPos.y < uiHeight));
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Per frame: places and sizes the triangle, handles the reticle zoom lens, drives the
        /// off-screen arrow, colours the triangle and sets the ring thickness. projectedSize resets
        /// to 256 each frame before this work.
        /// </summary>
        public void Update()
        {
            projectedSize = 256f;
            if (enable)
            {
                if (targetTransform != null)
                {
                    // Camera-local z tells whether the target is in front of the camera. The
                    // second projection, 15 units up, gives the marker's on-screen size, with a
                    // floor of 16 pixels.
                    Vector3 localTargetPos = Camera.main.gameObject.transform.InverseTransformPoint(currentTargetPos);
                    Vector3 projectionPos = Camera.main.WorldToScreenPoint(currentTargetPos);
                    Vector3 projectionPos2 = Camera.main.WorldToScreenPoint(currentTargetPos + Camera.main.gameObject.transform.up * 15f);
                    projectedSize = Math.Max(Vector3.Distance(projectionPos, projectionPos2), 16f);

                    Vector3 screenLoc = triangle.rectTransform.parent.InverseTransformPoint(projectionPos);
                    screenLoc.z = 0;

                    int uiWidth = ((int)MainUI.uiWidth / 2);
                    int uiHeight = ((int)MainUI.uiHeight / 2);

                    // In front of the camera the triangle follows the projected point at normal
                    // size. Behind the camera it is parked off the left edge.
                    if (localTargetPos.z > 0)
                    {
                        sizeMultTarget = 1f;
                        triangle.rectTransform.localPosition = screenLoc;
                        if (retZoom != null)
                        {
                            // When the zoom lens is open and the triangle falls inside it, the
                            // target is reprojected through the zoom camera. That screen point is
                            // treated as lens-local with the origin at the lens corner, so half
                            // the lens size is subtracted to re-centre it.
                            if (retZoom.mode == ReticleZoom.Mode.Open)
                            {
                                Vector3 localPos = retZoom.lens.rectTransform.InverseTransformPoint(triangle.rectTransform.position);
                                if (localPos.x > -retZoom.lens.rectTransform.rect.width / 2 && localPos.x < retZoom.lens.rectTransform.rect.width / 2)
                                {
                                    if (localPos.y > -retZoom.lens.rectTransform.rect.height / 2 && localPos.y < retZoom.lens.rectTransform.rect.height / 2)
                                    {
                                        screenLoc = retZoom.zoomCamera.WorldToScreenPoint(currentTargetPos);
                                        screenLoc = retZoom.lens.rectTransform.TransformPoint(screenLoc);
                                        screenLoc -= retZoom.lens.rectTransform.TransformVector(retZoom.lens.rectTransform.rect.size / 2);
                                        triangle.rectTransform.position = screenLoc;

                                        localPos = retZoom.lens.rectTransform.InverseTransformPoint(triangle.rectTransform.position);
                                        // If the reprojected point falls outside the lens,
                                        // projectedSize is set to 0, which collapses the triangle
                                        // to nothing.
                                        if ((localPos.x < -retZoom.lens.rectTransform.rect.width / 2 || localPos.x > retZoom.lens.rectTransform.rect.width / 2) ||
                                            (localPos.y < -retZoom.lens.rectTransform.rect.height / 2 || localPos.y > retZoom.lens.rectTransform.rect.height / 2))
                                        {
                                            projectedSize = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        triangle.rectTransform.localPosition = new Vector3(-MainUI.uiWidth, 0, 0);
                    }

                    if (!onScreen)
                    {
                        outOfViewArrow.gameObject.SetActive(true);
                        Vector3 worldPos = currentTargetPos;
                        Vector3 screenPos = Camera.main.WorldToScreenPoint(worldPos);
                        // A projection depth of exactly zero gives no usable direction, so the
                        // arrow keeps its last position.
                        if (!Mathf.Approximately(screenPos.z, 0))
                        {
                            float width = Screen.width;
                            float height = Screen.height;
                            Vector3 screenCenter = new Vector3(width, height) / 2;

                            Vector3 offScreenScreenPos = screenPos;
                            offScreenScreenPos.z = 0;
                            Vector3 offScreenScreenVec = offScreenScreenPos - screenCenter;
                            // A point behind the camera projects mirrored, so the vector from the
                            // centre is flipped to point toward the target's real side.
                            if (screenPos.z < 0)
                            {
                                offScreenScreenVec *= -1;
                            }

                            // Any point not on screen in front of the camera is pushed out to the
                            // screen border along its direction from the centre.
                            if (!((screenPos.z >= 0 && screenPos.x <= width && screenPos.x >= 0 && screenPos.y <= height && screenPos.y >= 0)))
                            {
                                Vector3 dir = offScreenScreenVec.normalized;
                                // Zero components are nudged to 0.01 so the divisions below cannot
                                // divide by zero.
                                if (dir.x == 0) dir.x = 0.01f;
                                if (dir.y == 0) dir.y = 0.01f;
                                // The ray is scaled to hit the vertical edge (dirX) and the
                                // horizontal edge (dirY), and the nearer hit is kept. For
                                // 1920×1080 with dir (0.8, 0.6): dirX = (960, 720) and dirY =
                                // (720, 540), so dirY wins and the position is (1680, 1080),
                                // clamped below to y = 1010.
                                Vector3 dirX = dir * (screenCenter.x / Mathf.Abs(dir.x));
                                Vector3 dirY = dir * (screenCenter.y / Mathf.Abs(dir.y));
                                if (dirX.sqrMagnitude < dirY.sqrMagnitude)
                                {
                                    screenPos = screenCenter + dirX;
                                }
                                else
                                {
                                    screenPos = screenCenter + dirY;
                                }
                            }

                            // Keeps the arrow at least 70 pixels inside every screen edge.
                            float border = 70;
                            screenPos.z = 0;
                            screenPos.x = Mathf.Clamp(screenPos.x, border, width - border);
                            screenPos.y = Mathf.Clamp(screenPos.y, border, height - border);

                            outOfViewArrow.rectTransform.position = screenPos;

                            // Enemy targets use the enemy arrow sprites and others use the ally
                            // sprites. The right arrow is chosen when x is at or past half of
                            // uiWidth. The sprite and rect size change only when the sprite
                            // differs.
                            if (hudOwner != null && targetedUnit != null)
                            {
                                Sprite s1, s2;
                                if (hudOwner.iff.IsEnemy(targetedUnit.iff))
                                {
                                    s1 = MainUI.mainUI.sprite_HUD_enArrowRight;
                                    s2 = MainUI.mainUI.sprite_HUD_enArrowLeft;
                                }
                                else
                                {
                                    s1 = MainUI.mainUI.sprite_HUD_allyArrowRight;
                                    s2 = MainUI.mainUI.sprite_HUD_allyArrowLeft;
                                }

                                Sprite s3 = null;
                                if (screenPos.x >= uiWidth)
                                    s3 = s1;
                                else
                                    s3 = s2;

                                if (outOfViewArrow.sprite != s3)
                                {
                                    outOfViewArrow.sprite = s3;
                                    MainUI.SetRectSizeToSprite(outOfViewArrow);
                                }
                            }
                        }
                    }
                    else
                    {
                        outOfViewArrow.gameObject.SetActive(false);
                    }

                    // Red for an enemy or when target information is missing, blue for any other
                    // target.
                    if (hudOwner != null && targetedUnit != null)
                    {
                        if (hudOwner.iff.IsEnemy(targetedUnit.iff))
                        {
                            triangle.color = Color.red;
                        }
                        else
                        {
                            triangle.color = Color.blue;
                        }
                    }
                    else
                    {
                        triangle.color = Color.red;
                    }

                    // Moves the triangle last among its siblings so it draws over the other HUD
                    // images.
                    triangle.rectTransform.SetAsLastSibling();
                }
                else
                {
                    outOfViewArrow.gameObject.SetActive(false);
                    triangle.rectTransform.localPosition = new Vector3(-MainUI.uiWidth, 0, 0);
                }

                // Assumes hudOwner is non-null here, which enable already guarantees.
                noCan.gameObject.SetActive(hudOwner.targetClaimed);
            }
            else
            {
                noCan.gameObject.SetActive(false);
                // Disabled: the marker shrinks to zero through the sizeMult animation instead of
                // vanishing at once.
                sizeMultTarget = 0f;
            }

            sizeMult = Mathf.MoveTowards(sizeMult, sizeMultTarget, Time.deltaTime * 50f);

            MainUI.SetRectSize(triangle.rectTransform, projectedSize * sizeMult, projectedSize * sizeMult);
            // The overlay scale follows projectedSize/256, clamped to 0.125–0.25. A 48-pixel
            // projection gives 0.1875.
            noCan.transform.localScale = Vector3.one * Mathf.Clamp(projectedSize / 256f, 0.125f, 0.25f);

            // Ring thickness for a ring about 4 pixels wide. With size 100: radius 50, inner 46,
            // thickness 0.08.
            float desiredRadius = Mathf.Ceil(projectedSize * sizeMult / 2);
	        float desiredInnerRadius = Mathf.Ceil((projectedSize * sizeMult - 8) / 2);
            MainUI.mainUI.targetingTriangleMat.SetFloat(lineThickness, 1f - (desiredInnerRadius / desiredRadius));
        }

        /// <summary>
        /// The MainUI reticle zoom, or null when MainUI or its zoom is absent.
        /// </summary>
        private ReticleZoom retZoom
        {
            get
            {
                if (MainUI.mainUI != null)
                {
                    if (MainUI.mainUI.retZoom != null)
                    {
                        return MainUI.mainUI.retZoom;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Destroys the triangle, whose child noCan goes with it, and the arrow. Then unregisters
        /// from MainUI only if still registered as the active targeting marker.
        /// </summary>
        public void Destroy()
        {
            UnityEngine.Object.Destroy(triangle.gameObject);
            UnityEngine.Object.Destroy(outOfViewArrow.gameObject);

            if (MainUI.mainUI != null)
            {
                if (MainUI.mainUI.targeting == this)
                {
                    MainUI.mainUI.targeting = null;
                }
            }
        }
    }
    /// <summary>
    /// Vertical fill bar on the left of the UI showing the owner mech's heat, with a frame that
    /// fades in and a numeric label.
    /// </summary>
    public class HeatBar
    {
        private Material juiceMat, frameMat;
        private int fill;
        public object owner;
        public RawImage mainBar, frameBar;
        public Text heatLabel;
        public Mech mechOwner
        {
            get
            {
                if (owner != null)
                {
                    if (owner is Mech)
                        return owner as Mech;
                    else
                        return null;
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Both images pivot at their left-centre. Each gets its own VerticalFill material
        /// instance, so the two fill values are set independently. The frame and label are children
        /// of the bar, so they move and are destroyed with it.
        /// </summary>
        public HeatBar(object ownr)
        {
            owner = ownr;
            mainBar = MainUI.CreateRawImageRect(MainUI.mainUI.transform);
            mainBar.rectTransform.pivot = new Vector2(0, 0.5f);
            frameBar = MainUI.CreateRawImageRect(mainBar.transform);
            frameBar.rectTransform.pivot = new Vector2(0, 0.5f);
            juiceMat = new Material(Shader.Find("UnMech3/UI/VerticalFill"));
            frameMat = new Material(Shader.Find("UnMech3/UI/VerticalFill"));
            fill = Shader.PropertyToID("_Fill");
            
            mainBar.texture = ZTexture.GetTexture(MainUI.mainUI.rimageTextures, "hud_heat_bar");
            MainUI.SetRectSize(mainBar.rectTransform, mainBar.texture.width, mainBar.texture.height);
            mainBar.material = juiceMat;

            frameBar.texture = ZTexture.GetTexture(MainUI.mainUI.rimageTextures, "hud_heat_meter");
            MainUI.SetRectSize(frameBar.rectTransform, frameBar.texture.width, frameBar.texture.height);
            frameBar.material = frameMat;

            // The bar's left edge sits 16 units in from the UI's left edge, vertically centred.
            mainBar.rectTransform.localPosition = new Vector3(-MainUI.uiWidth / 2 + 16, 0, 0);
            frameBar.rectTransform.localPosition = Vector3.zero;

            heatLabel = CreateTextRect(ZFont.GetByName(MainUI.mainUI.fonts, "ia_small_green"), mainBar.rectTransform);
            heatLabel.text = "Heat:";
            heatLabel.alignment = TextAnchor.LowerLeft;
            heatLabel.rectTransform.pivot = new Vector2(0, 0);
            // The label's bottom-left pivot is placed 16 units in, at the bar's bottom edge.
            heatLabel.rectTransform.localPosition = new Vector3(16, -mainBar.rectTransform.rect.height / 2, 0);
        }

        /// <summary>
        /// show is the 0–1 reveal amount. _heat caches the last heat shown, so the text is rebuilt
        /// only when heat changes.
        /// </summary>
        private float show = 0, _heat = 0;

        public void Update()
        {
            if (mechOwner != null)
            {
                // Reveals at 2 per second while powered in game (0 to 1 in 0.5 s) and hides at the
                // same rate otherwise.
                if (mechOwner.power && MainUI.mainUI.stage == Stage.InGame)
                {
                    show = Mathf.MoveTowards(show, 1, Time.deltaTime * 2);
                    if (!heatLabel.gameObject.activeInHierarchy)
                        heatLabel.gameObject.SetActive(true);
                }
                else
                {
                    show = Mathf.MoveTowards(show, 0, Time.deltaTime * 2);
                    if (heatLabel.gameObject.activeInHierarchy)
                        heatLabel.gameObject.SetActive(false);
                }
                // The fill is heat over 55 × heatMultiplier, capped by show. With multiplier 1,
                // heat 27.5 fills half the bar. The frame fill comes from Main.Remap over the
                // 0.5–0.75 band of show, clamped to 0..1.
                juiceMat.SetFloat(fill, Math.Min(mechOwner.heat / (55 * Main.heatMultiplier), show));
                frameMat.SetFloat(fill, Mathf.Clamp01(Main.Remap(show, 0.5f, 0.75f, 0, 1)));

                // The text updates only while powered, so it freezes at the last value when power
                // is lost.
                if (_heat != mechOwner.heat && mechOwner.power)
                {
                    Color c = Color.green;
                    string str = "Heat: ";
                    if (mechOwner.shutdownOverride)
                    {
                        c = Color.red;
                        str = "(OVERRIDDEN) " + str;
                    }
                    heatLabel.color = c;
                    // Heat divided by the multiplier is rounded to one decimal and then rounded
                    // up. With heat 42.34 and multiplier 1: 423 / 10 = 42.3, shown as 43.
                    heatLabel.text = str + Mathf.CeilToInt(Mathf.RoundToInt(mechOwner.heat * 10) / 10f / Main.heatMultiplier).ToString();
                    _heat = mechOwner.heat;
                }
            }
            else
            {
                // With no mech owner the bar unregisters itself and destroys its root object,
                // which removes the frame and label too.
                MainUI.mainUI.heatBar = null;
                Destroy(mainBar.gameObject);
            }
        }
    }

    /// <summary>
    /// Font description read from the reader's "fonts" block: name, Unity font loaded from
    /// Resources/Fonts, pixel height, colour and shadow flag.
    /// </summary>
    public class ZFont
    {
        /// <summary>
        /// Returns null when there is no reader, the block does not parse, or it holds no entries.
        /// The selected list alternates name and data, so the loop steps by 2. A repeated name
        /// makes Dictionary.Add throw.
        /// </summary>
        public static Dictionary<string, ZFont> GetAllFonts()
        {
            Dictionary<string, ZFont> result = null;
            if (Main.reader != null)
            {
                JSONNode file = JSON.Parse(Mech3AxInterop.Wrapper.GetBlockEntry(Main.reader.rawMainReaderData, "fonts").dataAsText);
                if (file != null)
                {
                    file = file[0][3];

                    for (int i = 0; i < file.Count; i += 2)
                    {
                        ZFont font = new ZFont();

                        font.name = (string)file[i];

                        JSONNode fontData = file[i + 1];

                        string path = (string)ZMechDFN.ZRDnode(file, font.name + "/face")[0];
                        path.Replace(path, @"""");
                        font.typeFace = Resources.Load("Fonts/" + path) as Font;

                        // Height is stored as an absolute value, so negative values in the data
                        // become positive.
                        font.height = Mathf.Abs((int)ZMechDFN.ZRDnode(file, font.name + "/height")[0]);

                        // Colour channels are read on a 0–255 scale. Alpha is given as 255, so
                        // after the divide by 255 the font is fully opaque.
                        font.color = new Color(
                            (float)ZMechDFN.ZRDnode(file, font.name + "/color")[0],
                            (float)ZMechDFN.ZRDnode(file, font.name + "/color")[1],
                            (float)ZMechDFN.ZRDnode(file, font.name + "/color")[2], 
                            255
                        );
                        font.color /= 255f;

                        // A missing or non-boolean shadow entry is swallowed, and shadow stays
                        // false.
                        try
                        {
                            font.shadow = (bool)ZMechDFN.ZRDnode(file, font.name + "/shadow")[0];
                        }
                        catch { }
                        if (result == null)
                        {
                            result = new Dictionary<string, ZFont>();
                        }
                        result.Add(font.name, font);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Looks up a font by name. When the name is absent it falls back to the first entry the
        /// dictionary enumerates. Returns null for a null or empty list.
        /// </summary>
        public static ZFont GetByName(Dictionary<string, ZFont> fontList, string name)
        {
            ZFont result = null;
            if (fontList != null)
            {
                if (fontList.ContainsKey(name))
                {
                    result = fontList[name];
                }
                else
                {
                    foreach (var pair in fontList)
                    {
                        result = pair.Value;
                        break;
                    }
                }
            }
            return result;
        }
        public string name;
        public Font typeFace;
        public int height;
        public Color color;
        public bool shadow;
    }
}
