/*
 * Builds and drives a mech's HUD indicators: per-weapon rows with fire-group digits, a
 * progress-split name string, ammo and range text, and arrows, plus a compass tape and a radar
 * circle. WeaponInfTab owns one Wepstring and two arrow images under the rack transform. Each call
 * to its Update picks which arrow shows from the owner's fire mode, refreshes the group digits and
 * highlight, and passes recharge or beam progress into the Wepstring. Wepstring builds its layout
 * hierarchy once in its constructor; its Update then resizes two masked halves so green text
 * covers the finished fraction and red text the remainder. CompassUI scrolls a wrapped tape by
 * heading and slides its frame by power state, and RadarUI sets up a masked circle whose size and
 * position targets follow its display mode.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour {
    #region Indicators

    public partial class WeaponInfTab {
        /// <summary>
        /// When w is null only wep is assigned and no UI objects are created.
        /// </summary>
        public WeaponInfTab(Weapon w, Transform rackUi) {
            wep = w;

            if(wep != null) {
                // Two fonts are looked up by name in mainUI.fonts: the green one for the done part
                // of the name and the red one for the remainder.
                ZFont gfont = ZFont.GetByName(mainUI.fonts, "wepstring_green");
                ZFont rfont = ZFont.GetByName(mainUI.fonts, "wepstring_red");
                nameTab = new Wepstring(rackUi, gfont, rfont);

                redArrow = CreateRawImageRect(rackUi);
                redArrow.texture = ZTexture.GetTexture(mainUI.rimageTextures, "hud_weapon_select");
                SetRectSize(redArrow.rectTransform, redArrow.texture.width, redArrow.texture.height);
                // ignoreLayout keeps layout groups on rackUi from positioning the arrow, because
                // WeapArrowPlace sets its position by hand.
                redArrow.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;

                chainArrow = CreateRawImageRect(rackUi);
                chainArrow.texture = ZTexture.GetTexture(mainUI.rimageTextures, "hud_weapon_chain");
                SetRectSize(chainArrow.rectTransform, chainArrow.texture.width, chainArrow.texture.height);
                chainArrow.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;

                // All six group digits are filled here, so the labels are correct before the first
                // Update.
                nameTab.NumerizeLabel(wep, Critical.Group.Group1);
                nameTab.NumerizeLabel(wep, Critical.Group.Group2);
                nameTab.NumerizeLabel(wep, Critical.Group.Group3);
                nameTab.NumerizeLabel(wep, Critical.Group.Group4);
                nameTab.NumerizeLabel(wep, Critical.Group.Group5);
                nameTab.NumerizeLabel(wep, Critical.Group.Group6);
            }
        }

        public void Update() {
            // Without an owning mech both arrows are hidden, and the row still refreshes ammo,
            // progress and range below.
            if(wep.mechOwner != null) {
                switch(wep.mechOwner.fireMode) {
                case UnitEntity.FireMode.Group:
                    chainArrow.gameObject.SetActive(false);

                    // crit.group is a flag set, and it is ANDed with the owner's selected groups.
                    // For example, with Group1|Group3 on the weapon and Group3 selected, the
                    // result is nonzero and the red arrow shows.
                    if((wep.crit.group & wep.mechOwner.weaponGroup) != 0) {
                        redArrow.gameObject.SetActive(true);
                        WeapArrowPlace(redArrow);
                    } else {
                        redArrow.gameObject.SetActive(false);
                    }

                    // The digits are rebuilt on every call in group mode so that group
                    // reassignments appear, and then the frames of the selected groups are
                    // highlighted.
                    nameTab.NumerizeLabel(wep, Critical.Group.Group1);
                    nameTab.NumerizeLabel(wep, Critical.Group.Group2);
                    nameTab.NumerizeLabel(wep, Critical.Group.Group3);
                    nameTab.NumerizeLabel(wep, Critical.Group.Group4);
                    nameTab.NumerizeLabel(wep, Critical.Group.Group5);
                    nameTab.NumerizeLabel(wep, Critical.Group.Group6);
                    nameTab.HighlightGroup(wep.mechOwner.weaponGroup);
                    break;
                case UnitEntity.FireMode.Single:
                case UnitEntity.FireMode.Linked:
                    // In Single and Linked modes the red arrow marks only the owner's current
                    // weapon; other weapons go through the chain-arrow branch.
                    if(wep.mechOwner.currentWeapon == wep) {
                        redArrow.gameObject.SetActive(true);
                        chainArrow.gameObject.SetActive(false);
                        WeapArrowPlace(redArrow);
                    } else {
                        redArrow.gameObject.SetActive(false);
                        if(wep.mechOwner.fireMode == UnitEntity.FireMode.Linked) {
                            chainArrow.gameObject.SetActive(true);
                        } else {
                            chainArrow.gameObject.SetActive(false);
                        }
                        WeapArrowPlace(chainArrow);
                    }
                    break;
                }
            } else {
                chainArrow.gameObject.SetActive(false);
                redArrow.gameObject.SetActive(false);
            }

            if(wep.ammoUsed != null) {
                // Ammo text changes only when the loaded ammo's blueprint differs from the
                // weapon's own crit blueprint. It then shows crit.totalAmmo and the ammo's display
                // name.
                if(wep.ammoUsed.blueprint != wep.crit.blueprint) {
                    nameTab.ammo.text = wep.crit.totalAmmo.ToString();
                    nameTab.ammoType.text = wep.ammoUsed.blueprint.displayName;
                }
            }

            // Beam weapons take progress from the first burst task only, as timer over
            // laserFireTime: a timer of 0.5 with a fire time of 2 gives 0.25. If there are no
            // tasks, the Wepstring is not updated on this call.
            if(wep.soloBeam != null) {
                foreach (Weapon.BurstFireTask t in wep.burstFireTasks) {
                    nameTab.Update(t.timer / wep.laserFireTime, wep.crit.functional);
                    break;
                }
            } else {
                // Other weapons pass recharge through unchanged. The text takes the disabled
                // colour when the crit is not functional or OSdepleted is set.
                nameTab.Update(wep.recharge, wep.crit.functional && !wep.OSdepleted);
            }

            // The range is rounded to whole meters, and the string is rebuilt only when that
            // rounded value changes; 412.6 becomes 413 and shows as "413m ".
            float dispRange = Mathf.RoundToInt(wep.actualRange);
            if(dispRange != _aRangeSaved) {
                _aRangeSaved = dispRange;
                nameTab.range.text = dispRange.ToString() + "m ";
            }
        }

        /// <summary>
        /// Resets the arrow's rotation and scale, activates it, and places it left of nameTab.main.
        /// It goes 63 units left in main's local space, then half of main's width plus 13.5 further
        /// left. With a width of 100 the second offset is -63.5. TransformVector turns these local
        /// offsets into world space so that canvas scaling is respected.
        /// </summary>
        void WeapArrowPlace(RawImage arrow) {
            arrow.transform.localRotation = Quaternion.identity;
            arrow.transform.localScale = Vector3.one;
            arrow.gameObject.SetActive(true);
            Vector3 side = nameTab.main.transform.position - nameTab.main.transform.TransformVector(new Vector3(63.0f, 0, 0));
            Vector3 offset = new Vector3(-nameTab.main.rectTransform.sizeDelta.x/2-5.5f - 8.0f, 0, 0);
            offset = nameTab.main.rectTransform.TransformVector(offset);
            arrow.transform.position = side + offset;
        }
    }

    /// <summary>
    /// A generic UI element that displays a single line of text, along with a progress bar that moves along the length of the text according to its progress.
    /// </summary>
    public class Wepstring {
        /// <summary>
        /// Weapon style adds six group tiles and a blank spacer in front of the name; Equipment
        /// adds none, so the group fields stay null.
        /// </summary>
        public enum Style {
            Weapon, 
            Equipment
        }
        public Style        style;
        public RectTransform superMain;
        public Image        main;
        public Image        greenMaskImg;
        public Image        redMaskImg;
        public Text         greenText;
        public Text         redText;
        public Text         range;
        public Text         ammo;
        public Text         ammoType;
        /// <summary>
        /// Update multiplies main's width by this value to split the green and red halves; it is
        /// not clamped to the range 0 to 1 here.
        /// </summary>
        public float        progress;

        /// <summary>
        /// Both colours are read from font assets at the end of the constructor, and only greenText
        /// switches between them.
        /// </summary>
        Color     enabledColor;
        Color     disabledColor;

        public Text         group1;
        public Text         group2;
        public Text         group3;
        public Text         group4;
        public Text         group5;
        public Text         group6;
        public Image     group1_frame;
        public Image     group2_frame;
        public Image     group3_frame;
        public Image     group4_frame;
        public Image     group5_frame;
        public Image     group6_frame;

        /// <summary>
        /// Maps one exact group flag to its digit label. Combined flags or any other value give
        /// null.
        /// </summary>
        public Text LabelByGroup(Critical.Group g) {
            switch(g) {
            case Critical.Group.Group1: return group1;
            case Critical.Group.Group2: return group2;
            case Critical.Group.Group3: return group3;
            case Critical.Group.Group4: return group4;
            case Critical.Group.Group5: return group5;
            case Critical.Group.Group6: return group6;
            default:                    return null;
            }
        }

        /// <summary>
        /// Same mapping as LabelByGroup, but returning the tile's frame image, which is the label's
        /// parent.
        /// </summary>
        public Image FrameByGroup(Critical.Group g) {
            switch(g) {
            case Critical.Group.Group1: return group1_frame;
            case Critical.Group.Group2: return group2_frame;
            case Critical.Group.Group3: return group3_frame;
            case Critical.Group.Group4: return group4_frame;
            case Critical.Group.Group5: return group5_frame;
            case Critical.Group.Group6: return group6_frame;
            default:                    return null;
            }
        }

        /// <summary>
        /// Children are added to the horizontal layout in order, which sets their left-to-right
        /// order. That order is group tiles, spacer, name container, a flexible filler, ammo, a
        /// 16-wide gap, 48-wide ammo type, and range.
        /// </summary>
        public Wepstring(Transform parent, ZFont fontGreen, ZFont fontRed, Style s = Style.Weapon) {
            style = s;
            superMain = CreateEmptyRect(parent);

            HorizontalLayoutGroup lay = superMain.gameObject.AddComponent<HorizontalLayoutGroup>();
            lay.childControlHeight = true;
            lay.childControlWidth = true;
            lay.childForceExpandWidth = false;

            switch(style) {
            case Style.Weapon:
                group1 = GroupNumberTile("·");
                group2 = GroupNumberTile("·");
                group3 = GroupNumberTile("·");
                group4 = GroupNumberTile("·");
                group5 = GroupNumberTile("·");
                group6 = GroupNumberTile("·");

                // An unnamed blank tile that only adds a gap after the six digits.
                GroupNumberTile(" ");

                // Each digit's frame is found through its parent, since GroupNumberTile puts the
                // label inside the frame image.
                group1_frame = group1.rectTransform.parent.GetComponent<Image>();
                group2_frame = group2.rectTransform.parent.GetComponent<Image>();
                group3_frame = group3.rectTransform.parent.GetComponent<Image>();
                group4_frame = group4.rectTransform.parent.GetComponent<Image>();
                group5_frame = group5.rectTransform.parent.GetComponent<Image>();
                group6_frame = group6.rectTransform.parent.GetComponent<Image>();
                break;
            }

            main = CreateImageRect(superMain);
            // The container is transparent; it only holds the two masked halves and is resized in
            // Update.
            main.color = Color.clear;
            main.name = "wepstringContainer";
            LayoutElement mainLayoutElement = main.gameObject.AddComponent<LayoutElement>();
            mainLayoutElement.flexibleWidth = 0;

            // This flexibleWidth 1 filler takes the spare width, so ammo, ammo type and range are
            // pushed to the right end of the row.
            RectTransform maskCont = CreateEmptyRect(superMain);
            LayoutElement maskLayoutElement = maskCont.gameObject.AddComponent<LayoutElement>();
            maskLayoutElement.flexibleWidth = 1;

            // The green and red halves are images under main. Each gets a Mask that hides its own
            // graphic, so each shows only the part of its text that fits its current width.
            greenMaskImg = CreateImageRect(main.transform);
            redMaskImg = CreateImageRect(main.transform);

            redMaskImg.rectTransform.anchoredPosition = new Vector2(1, 0.5f);
            HorizontalLayoutGroup horizLayoutMainCont = main.gameObject.AddComponent<HorizontalLayoutGroup>();
            horizLayoutMainCont.childControlHeight = true;
            horizLayoutMainCont.childForceExpandHeight = true;
            horizLayoutMainCont.childControlWidth = false;
            horizLayoutMainCont.childForceExpandWidth = false;

            VerticalLayoutGroup greenLayout = greenMaskImg.gameObject.AddComponent<VerticalLayoutGroup>();
            greenLayout.childControlHeight = true;
            greenLayout.childForceExpandHeight = true;
            greenLayout.childControlWidth = false;
            greenLayout.childForceExpandWidth = false;

            VerticalLayoutGroup redLayout = redMaskImg.gameObject.AddComponent<VerticalLayoutGroup>();
            redLayout.childControlHeight = true;
            redLayout.childForceExpandHeight = true;
            redLayout.childControlWidth = false;
            redLayout.childForceExpandWidth = false;
            // Right-aligning the red half's content makes it show the tail of its full-width text,
            // while the green half shows the head.
            redLayout.childAlignment = TextAnchor.UpperRight;

            Mask greenMain = greenMaskImg.gameObject.AddComponent<Mask>();
            Mask redMain = redMaskImg.gameObject.AddComponent<Mask>();
            greenMain.showMaskGraphic = false;
            redMain.showMaskGraphic = false;

            greenText = CreateTextRect(fontGreen, greenMaskImg.transform);
            redText = CreateTextRect(fontRed, redMaskImg.transform);
            ammo = CreateTextRect(fontGreen, superMain);
            ammo.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
            ammo.text = "";
            ammo.raycastTarget = false;

            RectTransform ammoTypeSpacing = CreateEmptyRect(superMain);
            LayoutElement ammoTypeSpacingLE = ammoTypeSpacing.gameObject.AddComponent<LayoutElement>();
            ammoTypeSpacingLE.flexibleWidth = 0;
            ammoTypeSpacingLE.preferredWidth = 16;

            ammoType = CreateTextRect(fontGreen, superMain);
            LayoutElement ammoTypeLE = ammoType.gameObject.AddComponent<LayoutElement>();
            ammoTypeLE.flexibleWidth = 0;
            ammoTypeLE.preferredWidth = 48;
            ammoType.text = "";
            ammoType.raycastTarget = false;

            range = CreateTextRect(fontGreen, superMain);
            range.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
            range.text = "";
            range.raycastTarget = false;

            // Placeholder text; both halves must hold the same string for the split to line up.
            greenText.text = "Text line";
            redText.text = greenText.text;

            enabledColor = ZFont.GetByName(mainUI.fonts, "wepstring_green").color;
            disabledColor = ZFont.GetByName(mainUI.fonts, "wepstring_yellow").color;
        }

        /// <summary>
        /// Creates a clear, non-raycast 10x10 frame in superMain holding a centred label that may
        /// overflow vertically, and returns the label.
        /// </summary>
        Text GroupNumberTile(string g) {
            Image          frame    = CreateImageRect(superMain);
            LayoutElement  layout   = frame.gameObject.AddComponent<LayoutElement>();
            layout.preferredWidth   = 10;
            layout.preferredHeight  = 10;
            layout.flexibleWidth    = 0;
            HorizontalLayoutGroup i = frame.gameObject.AddComponent<HorizontalLayoutGroup>();
            i.childControlHeight    = true;
            i.childControlWidth     = true;
            frame.color             = Color.clear;
            frame.raycastTarget     = false;

            Text label              = CreateTextRect(ZFont.GetByName(mainUI.fonts, "wepstring_green"), frame.rectTransform);
            label.text              = g;
            label.verticalOverflow  = VerticalWrapMode.Overflow;
            label.raycastTarget     = false;
            label.alignment         = TextAnchor.MiddleCenter;

            return label;
        }

        /// <summary>
        /// Sizes main to greenText's preferred size, then gives the green mask width times progress
        /// and the red mask the rest. For a 120-wide text at 0.25 that is 30 and 90. redText gets
        /// the full text width so its right-aligned tail matches the green head. The colour is
        /// assigned only when it differs.
        /// </summary>
        public void Update(float pr, bool enabled) {
            progress = pr;
            main.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, greenText.preferredWidth);
            main.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, greenText.preferredHeight);
            greenMaskImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, main.rectTransform.sizeDelta.x * progress);
            redMaskImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, main.rectTransform.sizeDelta.x * (1.0f - progress));
            redText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, greenText.preferredWidth);

            if(enabled) {
                if(greenText.color != enabledColor) greenText.color = enabledColor;
            } else {
                if(greenText.color != disabledColor) greenText.color = disabledColor;
            }
        }

        /// <summary>
        /// Shows the group's number when the weapon belongs to that group, and otherwise a dot.
        /// </summary>
        internal void NumerizeLabel(Weapon wep, Critical.Group g) {
            if((wep.crit.group & g) != 0) {
                LabelByGroup(g).text = Critical.NumerizedGroup(g).ToString();
            }
            else {
                LabelByGroup(g).text = "·";
            }
        }

        /// <summary>
        /// Tests each of the six groups against the mask g, so several tiles can be lit at once.
        /// </summary>
        internal void HighlightGroup(Critical.Group g) {
            HighlightSpecific(Critical.Group.Group1, g);
            HighlightSpecific(Critical.Group.Group2, g);
            HighlightSpecific(Critical.Group.Group3, g);
            HighlightSpecific(Critical.Group.Group4, g);
            HighlightSpecific(Critical.Group.Group5, g);
            HighlightSpecific(Critical.Group.Group6, g);
        }

        void HighlightSpecific(Critical.Group g2, Critical.Group g) {
            if((g2 & g) != 0) {
                // A selected group gets a dark green frame and a white digit; an unselected one
                // gets a clear frame and a green digit.
                FrameByGroup(g2).color = new Color(0.0f, 0.1250f, 0.0f, 1.0f);
                LabelByGroup(g2).color = Color.white;
            } else {
                FrameByGroup(g2).color = Color.clear;
                LabelByGroup(g2).color = Color.green;
            }
        }

    }

    public class CompassUI {
        public Mech         owner;
        public Image        tapeFrame;
        public Image        mainTape;
        public Material     mainMat;

        /// <summary>
        /// powerUpPosition is the resting spot, and shutDownPosition is 256 world units higher.
        /// curPosition moves between them in Update.
        /// </summary>
        Vector3 powerUpPosition;
        Vector3 shutDownPosition;
        Vector3 curPosition;

        public CompassUI(Mech owner) {
            this.owner = owner;
            tapeFrame = CreateImageRect(mainUI.HUD.transform);
            mainTape = CreateImageRect(mainUI.HUD.transform);
            // The material is instantiated so this compass has its own copy, which Destroy
            // releases.
            mainMat = Instantiate(mainUI.defaultMaterial);
            mainTape.material = mainMat;

            mainTape.sprite = mainUI.hud_compass;
            tapeFrame.sprite = mainUI.hud_compassMask;
            mainTape.gameObject.name = "Compass";
            SetRectSizeToSprite(mainTape);
            SetRectSizeToSprite(tapeFrame);

            // Copies of the tape are placed one texture width to the left and right as its
            // children, so the strip still covers the frame after it scrolls by up to that width.
            GameObject left  = Instantiate(mainTape.gameObject);
            left.transform.SetParent(mainTape.transform);
            left.transform.Translate(-mainTape.sprite.texture.width, 0, 0);

            GameObject right = Instantiate(mainTape.gameObject);
            right.transform.SetParent(mainTape.transform);
            right.transform.Translate(mainTape.sprite.texture.width, 0, 0);

            // The frame sits 3 units above the tape near the top of the UI. The tape is then
            // parented to it and clipped by its Mask.
            tapeFrame.transform.localPosition = new Vector3(0, uiHeight/2 - 64 + 3, 0);
            mainTape.transform.localPosition = new Vector3(0, uiHeight/2 - 64, 0);
            mainTape.transform.SetParent(tapeFrame.transform);
            
            tapeFrame.gameObject.AddComponent<Mask>();

            powerUpPosition = tapeFrame.transform.localPosition;
            // The frame is moved up in world space and its resulting local position is stored as
            // the hidden position; it starts there, so it slides in when powered.
            tapeFrame.transform.Translate(0, 256, 0, Space.World);
            shutDownPosition = tapeFrame.transform.localPosition;
            curPosition = shutDownPosition;
        }

        public void Update() {
            const float compassWidth = 648;
            // The heading is the signed angle from world forward around up, plus torsoTwist.x,
            // negated and converted to radians. Atan2 of its sine and cosine wraps it into -180 to
            // 180 degrees.
            float angle = -(Main.SignedVectorAngle(owner.transform.forward, Vector3.forward, Vector3.up) + owner.torsoTwist.x) * Mathf.Deg2Rad;
            angle = Mathf.Atan2(Mathf.Sin(angle), Mathf.Cos(angle)) * Mathf.Rad2Deg;
            // Remap is given 0..180 to 0..648, so if it maps linearly, 90 degrees moves the tape
            // 324 units.
            angle = Main.Remap(angle, 0, 180, 0, compassWidth);
            mainTape.transform.localPosition = new Vector3(angle, mainTape.transform.localPosition.y, 0);

            // The frame rises at 512 units per second while the owner is powered and not
            // destroyed, and sinks at 256 per second otherwise.
            if(owner.power && owner.state != Mech.State.Destroyed) {
                curPosition = Vector3.MoveTowards(curPosition, powerUpPosition, Time.deltaTime * 256 * 2);
            } else {
                curPosition = Vector3.MoveTowards(curPosition, shutDownPosition, Time.deltaTime * 256);
            }
            tapeFrame.transform.localPosition = curPosition;
        }

        /// <summary>
        /// Destroying the frame also removes the tape, which is its child. The mainUI reference is
        /// cleared only if it still points at this compass, and the instanced material is destroyed
        /// separately.
        /// </summary>
        public void Destroy() {
            UnityEngine.Object.Destroy(tapeFrame.gameObject);
            if(mainUI != null) {
                if(mainUI.compassUI == this) {
                    mainUI.compassUI = null;
                }
            }
            UnityEngine.Object.Destroy(mainMat);
        }
    }

    public partial class RadarUI {
        public Mech         owner;
        public Image        mainCircle;
        public Image        maskedArea;

        public float        targetDiameter;
        public float        diameter;

        /// <summary>
        /// The Compact diameter, also used to size the Large mode, which is uiHeight minus this
        /// value.
        /// </summary>
        float smallDefaultDiameter = 192.0f;

        /// <summary>
        /// Shader property IDs, cached once in the constructor for SetFloat calls.
        /// </summary>
        int lineThickness;
        int twist;

        float _range;

        Text rangeLabel;

        /// <summary>
        /// True only when an owner exists with both sensors and power on.
        /// </summary>
        bool enable {
            get {
                return owner != null ? owner.sensors ? owner.power : false : false;
            }
        }

        /// <summary>
        /// On a change the label is rebuilt as kilometres plus Radar.radarFeed; 1000 gives "1km
        /// range" on the first line. The backing field is assigned in either case.
        /// </summary>
        internal float range {
            get {
                return _range;
            }
            set {
                if(value != _range) {
                    if(rangeLabel != null) {
                        rangeLabel.text = value/1000.0f + "km range\n" + Radar.radarFeed;
                    }
                }
                _range = value;
            }
        }

        Vector3 screenPosTarget;
        Vector3 screenPos;
        
        DisplayMode _displayMode;
        /// <summary>
        /// Only sets targets. Compact gives a diameter of 192 centred at 128,128 (96 + 32 margin).
        /// Large gives uiHeight minus 192, centred on the UI. Assigning the current mode changes no
        /// targets.
        /// </summary>
        public DisplayMode displayMode {
            get {
                return _displayMode;
            }
            set {
                if(value != _displayMode) {
                    switch(value) {
                    case DisplayMode.Compact:
                        targetDiameter  = smallDefaultDiameter;
                        screenPosTarget.x = targetDiameter/2 + 32;
                        screenPosTarget.y = targetDiameter/2 + 32;
                        break;
                    case DisplayMode.Large:
                        targetDiameter  = uiHeight - smallDefaultDiameter;
                        screenPosTarget = new Vector3(uiWidth/2, uiHeight/2, 0);
                        break;
                    }
                }
                _displayMode = value;
            }
        }

        /// <summary>
        /// The circle starts at size 0, and line thickness 0 is set on the shared mainUI.radarMat,
        /// which affects every image using that material. screenPos starts equal to its target, so
        /// the radar does not slide in from elsewhere.
        /// </summary>
        public RadarUI(Mech owner) {
            this.owner = owner;

            mainCircle = CreateImageRect(mainUI.HUD.transform);
            mainCircle.raycastTarget = false;
            mainCircle.material = mainUI.radarMat;
            mainCircle.color = new Color(0.0f, 1.0f, 0.0f, 1.0f);
            mainCircle.gameObject.name = "Radar";
            maskedArea = CreateImageRect(mainCircle.rectTransform);
            maskedArea.material = mainUI.radarMaskMat;
            maskedArea.color = new Color(0.0f, 1.0f, 0.0f, 1.0f);
            maskedArea.gameObject.name = "RadarMaskedContainer";

            maskedArea.gameObject.AddComponent<Mask>().showMaskGraphic = false;
            lineThickness       = Shader.PropertyToID("_Thickness");
            twist               = Shader.PropertyToID("_Twist");

            targetDiameter = smallDefaultDiameter;

            mainUI.radarMat.SetFloat(lineThickness, 0);
            SetRectSize(mainCircle.rectTransform, 0, 0);

            screenPosTarget.x = targetDiameter/2 + 32;
            screenPosTarget.y = targetDiameter/2 + 32;
            screenPos = screenPosTarget;

            rangeLabel              = CreateTextRect(ZFont.GetByName(mainUI.fonts, "wepstring_green"), mainCircle.rectTransform);
            rangeLabel.verticalOverflow = VerticalWrapMode.Overflow;
            rangeLabel.horizontalOverflow = HorizontalWrapMode.Overflow;
            // Set last, after rangeLabel exists; since _range starts at 0, the setter sees a
            // change and writes the label.
            range = 1000f;
        }
    }
    #endregion
}
