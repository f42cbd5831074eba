/*
 * Validates the Mechlab variant selection before a multiplayer launch on a custom area, and builds
 * and drives the cockpit HUD pieces: the aiming reticle, the weapon rack and the equipment rack.
 * Each HUD piece is created for one owning Mech and needs its Update called every frame. Each
 * eases on or off screen, or fills and empties, according to the owner's power. All of them reach
 * the shared MainUI.mainUI instance for sprites, prefabs, fonts and parent transforms. The reticle
 * and both racks clear their own slot on that instance when destroyed. The equipment rack reads
 * the weapon rack's height each frame so it stacks below it. The static helpers build bare
 * RectTransform-based UI objects and map area IDs to display names and world codenames.
 */
using Mech3DotNet;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour
{
    /// <summary>
    /// Shared HUD panel tint: dark green (RGB 0, .25, 0) at half alpha. The weapon rack uses it.
    /// The equipment rack sets the same value inline.
    /// </summary>
    public static Color HUDcolor1 = new Color(0,.25f,0,.5f);

    /// <summary>
    /// Launches only when a Mechlab variant exists and every variant in Main.variantSelection
    /// passes the server's critical-slot and tonnage rules. On success it stores the area's world
    /// and the custom area in reader's settings, saves them, and moves the stage to PrepareLaunch.
    /// On failure it shows a message box listing each rule that failed, and the stage is left
    /// unchanged.
    /// </summary>
    public void LaunchMP(CustomAreaData area)
    {
        if(Main.lastMechlabVariant != null)
        {
            // Called before validation, so it has already run even when the launch is refused
            // below.
            reader.netBenchWrapper.SetMyScoreLocal(0, -2);

            bool isTon = false;
            bool isCrits = false;

            // TryGetValue sets the out value to false when a flag is missing, so an absent
            // "freetonnage" or "freecriticals" flag counts as disabled.
            reader.network.serverFlags.TryGetValue("freetonnage", out isTon);
            reader.network.serverFlags.TryGetValue("freecriticals", out isCrits);

            bool legal_crits = true;
            bool legal_tonnage = true;

            // Checking stops at the first variant that breaks a rule: the next pass sees a false
            // flag and breaks. The message can therefore report one failure or two for the same
            // variant, but never failures gathered across variants.
            foreach(var v in Main.variantSelection)
            {
                if(legal_tonnage && legal_crits)
                {
                    // Irregular critical placement is rejected only when the server lacks the
                    // free-criticals flag.
                    if (v.irregularCriticals && isCrits == false)
                    {
                        legal_crits = false;
                    }

                    // Negative available weight means the variant is over its tonnage. Free
                    // tonnage lets it pass.
                    if (v.availWeight < 0 && isTon == false)
                    {
                        legal_tonnage = false;
                    }

                    if (legal_tonnage)
                    {
                        if (isTon == false)
                        {
                            // Armor points may not exceed the floored value of 2 × armor tons ×
                            // the armor type's multiplier. For example, 10 tons at a 1.12
                            // multiplier gives floor(22.4) = 22, so 23 points fails.
                            var armor = v.CurrentArmorType();
                            var amult = armor.armorTonMultiplier;
                            var aps = v.totalArmorPoints;

                            var maxAps = Mathf.FloorToInt(2 * v.armorTons * amult);

                            if (aps > maxAps)
                            {
                                legal_tonnage = false;
                            }
                        }
                    }

                    // The engine check also runs under free tonnage. The engine's stored weight
                    // must exactly equal the table weight for its rating and family, and a rating
                    // missing from Main.engines fails outright.
                    if(legal_tonnage)
                    {
                        var erate = v.engine.engineRate;
                        var eblue = v.engine.blueprint;
                        var weight = 0f;

                        var row = Main.engines.Find_Rate(erate);

                        if (row != null)
                        {
                            // A family not listed in this switch leaves weight at 0, so such an
                            // engine passes only if its own weight is also 0.
                            switch (eblue.engineFamily)
                            {
                                case CriticalBlueprint.EngineFamily.Std:
                                    weight = row.Std;
                                    break;
                                case CriticalBlueprint.EngineFamily.XL:
                                    weight = row.XL;
                                    break;
                                case CriticalBlueprint.EngineFamily.Cell:
                                    weight = row.Cell;
                                    break;
                                case CriticalBlueprint.EngineFamily.Light:
                                    weight = row.Light;
                                    break;
                                case CriticalBlueprint.EngineFamily.Comp:
                                    weight = row.Compact;
                                    break;
                                case CriticalBlueprint.EngineFamily.ICE:
                                    weight = row.ICE;
                                    break;
                                case CriticalBlueprint.EngineFamily.Fis:
                                    weight = row.Fission;
                                    break;
                                case CriticalBlueprint.EngineFamily.XXL:
                                    weight = row.XXL;
                                    break;
                            }

                            if(weight != v.engine.weight)
                            {
                                legal_tonnage = false;
                            }
                        }
                        else
                        {
                            legal_tonnage = false;
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            if(legal_tonnage && legal_crits)
            {
                // An unrecognised basedOnWorldID maps to an empty string, and that empty value is
                // what gets stored as both cWorld and quickSettings.map.
                reader.cWorld = AreaIDtoCodename(area.basedOnWorldID);
                reader.cMap = null;
                reader.quickSettings.map = reader.cWorld;
                reader.cCustomArea = area;
                reader.SaveSettings();
                stage = Stage.PrepareLaunch;
            }
            else
            {
                // The box is built on a fresh image rect under this UI, and its text starts with a
                // header line. Each failed rule then appends its own line.
                var msgbx = CreateImageRect(transform).gameObject.AddComponent<MessageBox>();
                msgbx.messageText = "Selected 'Mech errors:";
                if(!legal_tonnage)
                {
                    msgbx.messageText += "\nSome of your 'Mechs are overweight.";
                }
                if (!legal_crits)
                {
                    msgbx.messageText += "\nSome of your 'Mechs have irregular item placement.";
                }
            }
        }
        else
        {
            MessageBox.QuickMessageBox("A 'Mech must be selected on the Mechlab.");
        }
    }

    /// <summary>
    /// Cursor-following aiming reticle for one Mech. It is a radial-fill main image whose colour
    /// shows lock state, plus six child pips that report the readiness and range of weapon groups
    /// one to six.
    /// </summary>
    public class Reticle
    {
        public enum Mode
        {
            Blue, Green, Yellow, Red
        }

        public Image main;
        public Image pips;
        public Image pip1;
        public Image pip2;
        public Image pip3;
        public Image pip4;
        public Image pip5;
        public Image pip6;
        public Mech owner;

        private Mode _mode;
        /// <summary>
        /// The sprite is swapped only when the mode actually changes, which avoids reassigning it
        /// every frame. A mode with no sprite in the switch keeps the old sprite.
        /// </summary>
        public Mode mode
        {
            get
            {
                return _mode;
            }
            set
            {
                if (value != _mode)
                {
                    Sprite s = null;

                    switch (value)
                    {
                        case Mode.Blue:
                            s = MainUI.mainUI.sprite_HUD_reticleBlue;
                            break;
                        case Mode.Green:
                            s = MainUI.mainUI.sprite_HUD_reticleGreen;
                            break;
                        case Mode.Yellow:
                            s = MainUI.mainUI.sprite_HUD_reticleYellow;
                            break;
                        case Mode.Red:
                            s = MainUI.mainUI.sprite_HUD_reticleRed;
                            break;
                    }

                    if(s != null)
                    {
                        main.sprite = s;
                    }
                }

                _mode = value;
            }
        }

        /// <summary>
        /// Creates the reticle under the MainUI transform, sized to the green sprite. It starts
        /// with zero fill and zero pip scale, so it is invisible until Update grows it.
        /// </summary>
        public Reticle(Mech ownr)
        {
            owner = ownr;
            main = CreateImageRect(MainUI.mainUI.transform);
            main.sprite = MainUI.mainUI.sprite_HUD_reticleGreen;
            main.raycastTarget = false;
            SetRectSize(main.rectTransform, main.sprite.rect.width, main.sprite.rect.height);

            main.type = Image.Type.Filled;
            main.fillMethod = Image.FillMethod.Radial360;
            main.fillAmount = 0;

            // The prefab must have at least six children. Children 0 to 5 become pip1 to pip6 in
            // that order, and GetChild throws if fewer exist.
            pips = Instantiate(MainUI.mainUI.prefabs[16]).GetComponent<Image>();
            pips.rectTransform.SetParent(main.rectTransform, false);
            pips.rectTransform.localPosition = Vector3.zero;
            pips.rectTransform.localScale = Vector3.zero;

            pip1 = pips.rectTransform.GetChild(0).GetComponent<Image>();
            pip2 = pips.rectTransform.GetChild(1).GetComponent<Image>();
            pip3 = pips.rectTransform.GetChild(2).GetComponent<Image>();
            pip4 = pips.rectTransform.GetChild(3).GetComponent<Image>();
            pip5 = pips.rectTransform.GetChild(4).GetComponent<Image>();
            pip6 = pips.rectTransform.GetChild(5).GetComponent<Image>();
        }

        /// <summary>
        /// Runs each frame. It follows the mouse unless torso twist is locked, grows or shrinks
        /// with the owner's power, and recolours the pips. Once the owner is gone, the reticle
        /// destroys itself, but only if it is still MainUI's active reticle.
        /// </summary>
        public void Update()
        {
            if (owner != null)
            {
                var pos = main.transform.localPosition;

                // With torso twist locked, both the on-screen position and savedMousePosition are
                // frozen at their last values.
                if(!owner.torsoTwistLock)
                {
                    savedMousePosition = new Vector2(Main.mousePosition.x, Main.mousePosition.y);
                    pos = MainUI.mainUI.transform.InverseTransformPoint(new Vector3(Main.mousePosition.x, Main.mousePosition.y, 0));
                }

                main.transform.localPosition = pos;
                // Moving to last sibling keeps the reticle drawn above other children of the same
                // parent.
                main.transform.SetAsLastSibling();
                if(owner.power)
                {
                    // Fill moves at 2 per second, so a full radial appears in about half a second
                    // after power-on.
                    main.fillAmount = Mathf.MoveTowards(main.fillAmount, 1, Time.deltaTime * 2);

                    bool critLock = false;
                    bool weapon = false;

                    // Any weapon with a positive lockOn makes the reticle yellow. It turns red
                    // once a weapon's lockOn reaches its blueprint's customFloat9 threshold, and
                    // the scan stops at the first such weapon.
                    foreach(var w in owner.weapons.Values)
                    {
                        if(w.lockOn > 0)
                        {
                            weapon = true;
                            if(w.crit.blueprint.customFloat9 <= w.lockOn)
                            {
                                critLock = true;
                                break;
                            }
                        }
                    }

                    if(weapon)
                    {
                        if(critLock)
                        {
                            mode = Mode.Red;
                        }
                        else
                        {
                            mode = Mode.Yellow;
                        }
                    }
                    else
                    {
                        mode = Mode.Green;
                    }

                    // Pips stay at zero scale until the fill passes .5, then grow to full size as
                    // the fill reaches 1.
                    pips.rectTransform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, Main.Remap(main.fillAmount, .5f, 1, 0, 1));
                    // Every pip is cleared each frame, so a group with no functional weapon stays
                    // invisible.
                    var nc = Color.clear;
                    pip1.color = nc;
                    pip2.color = nc;
                    pip3.color = nc;
                    pip4.color = nc;
                    pip5.color = nc;
                    pip6.color = nc;

                    var dist = Vector3.Distance(owner.aimPoint.position, owner.torso.transform.position);

                    Dictionary<Critical.Group, List<Weapon>> wpns = new Dictionary<Critical.Group, List<Weapon>>();

                    // Sorts functional weapons into groups 1 to 6. A weapon whose group bits cover
                    // several groups is listed under each of them.
                    for(int i = 1; i < 7; i++)
                    {

                        foreach (var w in owner.weapons.Values)
                        {
                            if (w.crit.functional == false)
                            {
                                continue;
                            }

                            var g = Critical.NumerizedGroup(i);

                            if((w.crit.group & g) != 0)
                            {
                                List<Weapon> l;
                                if (!wpns.TryGetValue(g, out l))
                                {
                                    l = new List<Weapon>();
                                    wpns.Add(g, l);
                                }

                                l.Add(w);
                            }
                        }
                    }

                    foreach(var w in wpns)
                    {
                        Image x = null;

                        switch (w.Key)
                        {
                            case Critical.Group.Group1:
                                x = pip1;
                                break;
                            case Critical.Group.Group2:
                                x = pip2;
                                break;
                            case Critical.Group.Group3:
                                x = pip3;
                                break;
                            case Critical.Group.Group4:
                                x = pip4;
                                break;
                            case Critical.Group.Group5:
                                x = pip5;
                                break;
                            case Critical.Group.Group6:
                                x = pip6;
                                break;
                        }

                        // Keys outside Group1 to Group6 match no pip and are skipped.
                        if(x != null)
                        {
                            var recharge = 0f;
                            var range = 0f;
                            var nearestRange = 0f;
                            var count = 0;
                            var linked = false;
                            var group = false;

                            foreach (var wpn in w.Value)
                            {
                                recharge += wpn.recharge;
                                var ar = wpn.actualRange;
                                range += ar;
                                // nearestRange ends up holding the largest actualRange in the
                                // group, while range becomes the mean once divided by count.
                                if(ar > nearestRange)
                                {
                                    nearestRange = ar;
                                }
                                count++;
                                linked = (wpn.crit.group & owner.weaponGroup) != 0;

                                if(!group)
                                {
                                    group = wpn == owner.currentWeapon;
                                }
                            }

                            if (count > 0)
                            {
                                range /= count;

                                // A pip shows range only when the group's average recharge is
                                // exactly 1. Any other average paints it red.
                                if (recharge / count == 1)
                                {
                                    if (dist <= nearestRange)
                                    {
                                        // The shade goes from green at zero distance toward yellow
                                        // at the mean range. For example, distance 200 with a mean
                                        // range of 400 gives t = 0.5, halfway between the two.
                                        // Beyond the mean but within the largest range, t is
                                        // negative and Color.Lerp clamps it to pure yellow. Beyond
                                        // the largest range, the pip is black.
                                        x.color = Color.Lerp(Color.yellow, Color.green, 1 - (dist / range));
                                    }
                                    else
                                    {
                                        x.color = Color.black;
                                    }
                                }
                                else
                                {
                                    x.color = Color.red;
                                }
                            }

                            // Rotation and scale are reset first, so only the currently
                            // highlighted group keeps the 45° turn and the 1.5× size.
                            x.rectTransform.localRotation = Quaternion.identity;
                            x.rectTransform.localScale = Vector3.one;

                            // In Linked fire mode, the highlighted group is the one holding the
                            // current weapon. Otherwise it is decided by `linked`, which holds the
                            // value computed for the last weapon in the group's list.
                            if (owner.fireMode == UnitEntity.FireMode.Linked)
                            {
                                if(group)
                                {
                                    x.rectTransform.localRotation = Quaternion.Euler(0,0,45);
                                    x.rectTransform.localScale = Vector3.one * 1.5f;
                                }
                            }
                            else
                            {
                                if (linked)
                                {
                                    x.rectTransform.localRotation = Quaternion.Euler(0, 0, 45);
                                    x.rectTransform.localScale = Vector3.one * 1.5f;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without power, the fill drains at the same rate as it grows, and the pips
                    // are scaled through the reversed remap arguments.
                    main.fillAmount = Mathf.MoveTowards(main.fillAmount, 0, Time.deltaTime * 2);
                    pips.rectTransform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, Main.Remap(main.fillAmount, 1, .5f, 1, 0));
                }
            }
            else
            {
                if(MainUI.mainUI.reticle == this)
                {
                    Destroy();
                }
            }
        }

        /// <summary>
        /// Destroying the main object also removes the pips, which are parented under it. The
        /// MainUI reticle slot is cleared whether or not it points at this instance.
        /// </summary>
        public void Destroy()
        {
            GameObject.Destroy(main.gameObject);
            MainUI.mainUI.reticle = null;
        }

        internal Vector2 savedMousePosition;

        /// <summary>
        /// Puts the reticle at the centre of the MainUI transform and records the camera's pixel
        /// centre as the saved mouse position. If forceMouse is set, the cursor is moved there too.
        /// </summary>
        internal void ToCenter(bool forceMouse = false)
        {
            savedMousePosition = new Vector2(Camera.main.pixelWidth / 2f, Camera.main.pixelHeight / 2f);
            main.transform.localPosition = Vector3.zero;

            if (forceMouse)
            {
                MouseWrapper.SetMouse(savedMousePosition);
            }
        }
    }

    /// <summary>
    /// Top-right HUD panel listing the owner's equipment. It slides in while the owner has power
    /// and sits below the weapon rack when one exists.
    /// </summary>
    public class EquipmentRackUI
    {
        public Mech owner;
        public Image rack;
        public List<EquipmentInfTab> _equipments;
        float rackWidth = 229;

        private Vector3 onPosition;
        private Vector3 offPosition;

        private float verticalOffset;

        private bool enable
        {
            get
            {
                if (owner != null)
                {
                    return owner.power;
                }

                return false;
            }
        }

        /// <summary>
        /// Created lazily, so reading equipments never returns null even before the constructor
        /// adds tabs.
        /// </summary>
        public List<EquipmentInfTab> equipments
        {
            get
            {
                if (_equipments == null)
                {
                    _equipments = new List<EquipmentInfTab>();
                }

                return _equipments;
            }
        }

        /// <summary>
        /// Builds the panel with its pivot at the top left. The vertical layout stacks the tabs,
        /// and the ContentSizeFitter makes the height follow them, so the 110 set here is only a
        /// starting height.
        /// </summary>
        public EquipmentRackUI(Mech owner)
        {
            this.owner = owner;
            rack = CreateImageRect(MainUI.mainUI.HUD.transform);
            rack.color = new Color(0, .25f, 0, .5f);
            rack.rectTransform.pivot = new Vector2(0, 1);
            SetRectSize(rack.rectTransform, rackWidth, 110);

            VerticalLayoutGroup rackDist = rack.gameObject.AddComponent<VerticalLayoutGroup>();
            rackDist.spacing = 2;
            var scf = rack.gameObject.AddComponent<ContentSizeFitter>();
            scf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // Only these equipment types get a tab. Each tab's green and red text both show the
            // blueprint's display name.
            foreach (var e in owner.criticals)
            {
                switch (e.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.TargetingComputer:
                    case CriticalBlueprint.SpecificType.BAP:
                    case CriticalBlueprint.SpecificType.ECM:
                    case CriticalBlueprint.SpecificType.C3Master:
                    case CriticalBlueprint.SpecificType.C3Slave:
                    case CriticalBlueprint.SpecificType.MASC:
                    case CriticalBlueprint.SpecificType.AMS:
                        var wpn = new EquipmentInfTab(e, rack.rectTransform);
                        var name = e.blueprint.displayName;
                        wpn.nameTab.greenText.text = name;
                        wpn.nameTab.redText.text = name;
                        equipments.Add(wpn);
                        break;
                }
            }

            // The on position puts the panel's top-left corner one panel-width in from the right
            // edge and 30 down from the top of a centred UI. The off position moves it right by
            // the width plus 32. For a 1280-wide UI, that is x = 411 on and x = 672 off, which is
            // 32 past the right edge.
            onPosition = new Vector3(uiWidth/2 - rackWidth, uiHeight/2 - 30, 0);
            offPosition = onPosition;
            offPosition.x += rackWidth + 32;
            rack.transform.localPosition = offPosition;
        }

        public void Update()
        {
            verticalOffset = 0;
            if(MainUI.mainUI.weaponsRack != null)
            {
                // Takes the weapon rack's current fitted height plus a 16 gap, read every frame,
                // so this panel follows the weapon list's size.
                verticalOffset = MainUI.mainUI.weaponsRack.rack.rectTransform.rect.height + 16;
            }

            var vertOffsetVector = Vector3.down * verticalOffset;

            if (enable)
            {
                // Moves at meanDiagScreenSize units per second, so the slide time scales with the
                // UI size. At 1280×720, that is about 1469 units per second.
                rack.transform.localPosition = Vector3.MoveTowards(rack.transform.localPosition, onPosition + vertOffsetVector, Time.deltaTime * meanDiagScreenSize);
            }
            else
            {
                rack.transform.localPosition = Vector3.MoveTowards(rack.transform.localPosition, offPosition + vertOffsetVector, Time.deltaTime * meanDiagScreenSize);
            }

            foreach (var e in equipments)
            {
                e.Update();
            }
        }

        /// <summary>
        /// Clears MainUI's equipment slot only if it still refers to this instance, so destroying a
        /// stale rack leaves a newer one registered.
        /// </summary>
        public void Destroy()
        {
            GameObject.Destroy(rack.gameObject);
            if (MainUI.mainUI != null)
            {
                if (MainUI.mainUI.equipmentRack == this)
                {
                    MainUI.mainUI.equipmentRack = null;
                }
            }
        }
    }

    /// <summary>
    /// One equipment row in the rack. It wraps a Wepstring name tab and refreshes the ammo count
    /// and the active state from its critical.
    /// </summary>
    public class EquipmentInfTab
    {
        public Wepstring nameTab;
        public Critical crit;

        /// <summary>
        /// The tab uses the "wepstring_green" and "wepstring_red" fonts. With a null critical, no
        /// tab is created.
        /// </summary>
        public EquipmentInfTab(Critical w, Transform rackUi)
        {
            crit = w;
            if (crit != null)
            {
                var greenFont = MainUI.ZFont.GetByName(MainUI.mainUI.fonts, "wepstring_green");

                nameTab = new Wepstring(rackUi, greenFont, MainUI.ZFont.GetByName(MainUI.mainUI.fonts, "wepstring_red"), Wepstring.Style.Equipment);
            }
        }

        public void Update()
        {
            // The ammo text is updated only when the critical has current ammo, so it otherwise
            // keeps its last value.
            var ammo = crit.currentAmmo;

            if (ammo != null)
            {
                nameTab.ammo.text = ammo.ammoRounds.ToString();
            }

            // MASC reports whether it is engaged. Every other equipment type reports whether it is
            // still functional.
            switch (crit.blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.MASC:
                    nameTab.Update(1, crit.mascEngaged);
                    break;
                default:
                    nameTab.Update(1, crit.functional);
                    break;
            }
        }

        void WeapArrowPlace(RawImage arrow)
        {
            arrow.transform.localRotation = Quaternion.identity;
            arrow.transform.localScale = Vector3.one;

            arrow.gameObject.SetActive(true);
            // Places the arrow 63 units left of the name tab. It then shifts it further left in
            // its own space by half the tab's width plus 5.5, so it sits just past the tab's left
            // edge.
            arrow.transform.position = nameTab.main.transform.position - new Vector3(63, 0, 0);

            arrow.transform.Translate(-nameTab.main.rectTransform.sizeDelta.x / 2 - 5.5f, 0, 0, Space.Self);
        }
    }

    #region "Reticle"

    /// <summary>
    /// Top-right HUD panel with one tab per weapon of the owner. It uses the same slide-in and
    /// stacking layout as the equipment rack, but it has no vertical offset, so it is the panel the
    /// equipment rack sits under.
    /// </summary>
    public class WeaponRackUI
    {
        public Mech owner;
        public Image rack;
        public List<WeaponInfTab> _weapons;
        float rackWidth = 270;

        private Vector3 onPosition;
        private Vector3 offPosition;

        private bool enable
        {
            get
            {
                if (owner != null)
                {
                    return owner.power;
                }

                return false;
            }
        }

        public List<WeaponInfTab> weapons
        {
            get
            {
                if (_weapons == null)
                {
                    _weapons = new List<WeaponInfTab>();
                }

                return _weapons;
            }
        }

        public WeaponRackUI(Mech owner)
        {
            this.owner = owner;
            rack = CreateImageRect(MainUI.mainUI.HUD.transform);
            rack.color = HUDcolor1;
            rack.rectTransform.pivot = new Vector2(0, 1);
            SetRectSize(rack.rectTransform, rackWidth, 110);

            VerticalLayoutGroup rackDist = rack.gameObject.AddComponent<VerticalLayoutGroup>();
            rackDist.spacing = 2;
            var scf = rack.gameObject.AddComponent<ContentSizeFitter>();
            scf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // Every weapon gets a tab, in the order the weapons dictionary yields its values. The
            // tab's green and red text both show the weapon's display name.
            foreach (var w in owner.weapons.Values)
            {
                var wpn = new WeaponInfTab(w, rack.rectTransform);
                var name = w.crit.blueprint.displayName;
                wpn.nameTab.greenText.text = name;
                wpn.nameTab.redText.text = name;
                weapons.Add(wpn);
            }

            // Same on and off positions as the equipment rack, worked from this rack's 270 width.
            onPosition = new Vector3(uiWidth / 2 - rackWidth, uiHeight / 2 - 30, 0);
            offPosition = onPosition;
            offPosition.x += rackWidth + 32;
            rack.transform.localPosition = offPosition;
        }

        public void Update()
        {
            if (enable)
            {
                rack.transform.localPosition = Vector3.MoveTowards(rack.transform.localPosition, onPosition, Time.deltaTime * meanDiagScreenSize);
            }
            else
            {
                rack.transform.localPosition = Vector3.MoveTowards(rack.transform.localPosition, offPosition, Time.deltaTime * meanDiagScreenSize);
            }

            foreach(var w in weapons)
            {
                w.Update();
            }
        }

        /// <summary>
        /// Clears MainUI's weapon rack slot only when it still points here. The equipment rack
        /// reads that slot to work out its own offset.
        /// </summary>
        public void Destroy()
        {
            GameObject.Destroy(rack.gameObject);
            if (MainUI.mainUI != null)
            {
                if (MainUI.mainUI.weaponsRack == this)
                {
                    MainUI.mainUI.weaponsRack = null;
                }
            }
        }
    }

    public partial class WeaponInfTab
    {
        public Wepstring nameTab;
        public Weapon wep;
        public RawImage redArrow;
        public RawImage chainArrow;
        float _aRangeSaved;
    }
    #endregion

    public JJBar JumpJetUI { get; set; }
    public SpeedBar speedBarUI { get; set; }

    #region "Console"
    int consoleHeight = 320;
    internal Stage stage_returnFromOptions = Stage.Options_BackToMain;

    /// <summary>
    /// True while the chat input field is focused or the console is open, or during the intro
    /// playback and in-game highlight stages. A missing HUDdock skips only the chat and console
    /// check.
    /// </summary>
    public static bool interfaceBusy
    {
        get
        {
            bool flag = false;
            if (mainUI != null)
            {
                if (mainUI.HUDdock != null)
                {
                    if (mainUI.HUDdock.chatInputField.isFocused || mainUI.console)
                    {
                        flag = true;
                    }
                }

                if (!flag)
                {
                    switch (mainUI.stage)
                    {
                        case MainUI.Stage.Intro_PlayScene:
                        case MainUI.Stage.Intro_PlayScene_1:
                        case MainUI.Stage.Intro_PlayScene_2:
                        case MainUI.Stage.Intro_PlayScene_3:
                        case MainUI.Stage.InGameHighLight:
                            flag = true;
                            break;
                    }
                }
            }
            return flag;
        }
    }

    #endregion
    #region "Scaling"
    /// <summary>
    /// Length of the UI diagonal. For example, 1280×720 gives about 1468.6, and both racks use it
    /// as their slide speed per second.
    /// </summary>
    public static float meanDiagScreenSize
    {
        get
        {
            return new Vector2(uiWidth, uiHeight).magnitude;
        }
    }
    #endregion
    #region "UE-like functions"
    /// <summary>
    /// Sizes the image's rect to its sprite's rect in pixels. A null image is ignored.
    /// </summary>
    public static void SetRectSizeToSprite(Image i)
    {
        if(i != null)
        {
            SetRectSize(i.rectTransform, i.sprite.rect.width, i.sprite.rect.height);
        }
    }

    /// <summary>
    /// Sets width and height through SetSizeWithCurrentAnchors, so the current anchors and pivot
    /// are kept.
    /// </summary>
    public static void SetRectSize(RectTransform t, float x, float y)
    {
        if (t != null)
        {
            t.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x);
            t.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y);
        }
    }

    /// <summary>
    /// Starts from the rect's current size and overrides it with the full texture size of an Image
    /// or, failing that, a RawImage. The result is multiplied by mult. An Image is checked first,
    /// and its mainTexture can be larger than its sprite's region.
    /// </summary>
    public static void SetRectSizeFull(RectTransform t, float mult = 1)
    {
        if(t != null)
        {
            var x = t.rect.width;
            var y = t.rect.height;

            var img = t.gameObject.GetComponent<Image>();
            if(img != null)
            {
                x = img.mainTexture.width;
                y = img.mainTexture.height;
            }
            else
            {
                var raw = t.gameObject.GetComponent<RawImage>();
                if(raw != null)
                {
                    x = raw.texture.width;
                    y = raw.texture.height;
                }
            }

            t.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x * mult);
            t.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y * mult);
        }
    }

    /// <summary>
    /// SetParent with its default keeps the world position. The following lines then reset the
    /// local position, rotation and scale, so the new rect sits at the parent's origin unscaled.
    /// </summary>
    public static RectTransform CreateEmptyRect(Transform parent = null)
    {
        var result = new GameObject("Rect", typeof(RectTransform));

        if (parent != null)
        {
            result.transform.SetParent(parent);
            result.transform.localPosition = Vector3.zero;
            result.transform.localRotation = Quaternion.identity;
            result.transform.localScale = Vector3.one;
        }

        return result.transform as RectTransform;
    }

    /// <summary>
    /// Parents with worldPositionStays false, so the new image keeps its local defaults under the
    /// parent. With no parent, it stays at the root.
    /// </summary>
    public static Image CreateImageRect(Transform parent = null)
    {
        Image compImage = null;
        var result = new GameObject("Rect", typeof(RectTransform));
        compImage = result.AddComponent<Image>();

        if (parent != null)
        {
            result.transform.SetParent(parent, false);
        }

        return compImage;
    }

    public static RawImage CreateRawImageRect(Transform parent = null)
    {
        RawImage compImage = null;
        var result = new GameObject("Rect", typeof(RectTransform));
        compImage = result.AddComponent<RawImage>();

        if (parent != null)
        {
            result.transform.SetParent(parent, false);
        }

        return compImage;
    }

    /// <summary>
    /// Applies the ZFont's typeface, size, colour and optional black shadow, then sizes the rect to
    /// the preferred size of the placeholder "Test". Later text does not resize it, and horizontal
    /// overflow lets longer text spill past the rect.
    /// </summary>
    public static Text CreateTextRect(ZFont font, Transform parent = null)
    {
        Text compText = null;
        var result = new GameObject("Text", typeof(RectTransform));
        compText = result.AddComponent<Text>();
        compText.font = font.typeFace;
        compText.text = "Test";
        compText.fontSize = font.height;
        compText.color = font.color;

        if(font.shadow)
        {
            result.AddComponent<Shadow>().effectColor = Color.black;
        }

        compText.horizontalOverflow = HorizontalWrapMode.Overflow;

        if (parent != null)
        {
            result.transform.SetParent(parent, false);
        }

        SetRectSize(result.transform as RectTransform, compText.preferredWidth, compText.preferredHeight);

        return compText;
    }

    /// <summary>
    /// The text child is stretched over the whole field with zero offsets, and rich text is turned
    /// off. The shadow, if any, goes on the field object rather than on the text. The field is
    /// sized to its own preferred size once parented.
    /// </summary>
    public static InputField CreateInputField(ZFont font, Transform parent = null)
    {
        InputField compInput = null;
        var result = new GameObject("InputField", typeof(RectTransform));
        compInput = result.AddComponent<InputField>();

        compInput.textComponent = CreateTextRect(font, result.transform);
        compInput.textComponent.supportRichText = false;
        compInput.text = "";
        compInput.textComponent.rectTransform.anchorMin = new Vector2(0, 0);
        compInput.textComponent.rectTransform.anchorMax = new Vector2(1, 1);
        compInput.textComponent.alignment = TextAnchor.MiddleLeft;
        compInput.textComponent.rectTransform.offsetMin = new Vector2();
        compInput.textComponent.rectTransform.offsetMax = new Vector2();

        if(font.shadow)
        {
            result.AddComponent<Shadow>().effectColor = Color.black;
        }

        compInput.textComponent.horizontalOverflow = HorizontalWrapMode.Overflow;

        if (parent != null)
        {
            result.transform.SetParent(parent, false);
        }

        SetRectSize(result.transform as RectTransform, compInput.preferredWidth, compInput.preferredHeight);

        return compInput;
    }

    /// <summary>
    /// Display names for area IDs 0 to 6. Any other ID gives "Unknown".
    /// </summary>
    public static string AreaName(int id)
    {
        switch (id)
        {
            case 0:
                return "Aboard dropship";
            case 1:
                return "Desert Bay";
            case 2:
                return "Western Peninsula";
            case 3:
                return "Durgan Plains";
            case 4:
                return "Highlands";
            case 5:
                return "Jaguar HQ";
            case 6:
                return "Damocles training area";
            default:
                return "Unknown";
        }
    }

    /// <summary>
    /// World codenames for area IDs 1 to 6. ID 0 and any other value give an empty string, which
    /// LaunchMP stores unchanged as the world.
    /// </summary>
    public static string AreaIDtoCodename(int id)
    {
        switch (id)
        {
            case 1:
                return "c1";
            case 2:
                return "c2";
            case 3:
                return "c3";
            case 4:
                return "c4";
            case 5:
                return "c4b";
            case 6:
                return "t1";
            default:
                return "";
        }
    }
    #endregion
}
