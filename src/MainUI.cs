/*
 * Drives the rows of the mech lab item lists and the cache of sprites the UI draws with. Each
 * CriticalLabItem is one row, for either a critical fitted to the mech or a blueprint in the
 * stockpile. Its per-frame Update eases the row's height toward a target set by the lab page and
 * display mode, and recolours its labels to show whether the item is usable. ShowInfo fills the
 * one tooltip shared through mechLab with stats and an optional grid of weapon/ammo rows, and
 * HideInfo tears that grid down again. CachedSprites builds sprites from named textures on first
 * request and reuses them, keyed by name and nine-slice borders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public partial class MainUI : MonoBehaviour
{
    /// <summary>
    /// Stages of the menu and game flow; the values follow declaration order from zero, so
    /// inserting a member shifts the number of every member after it.
    /// </summary>
    public enum Stage
    {
        Splash,
        Main_GoTo,
        Main,
        PrepareLaunch,
        LoadWorld_GoTo,
        LoadWorld,
        WorldReady,
        InGame,
        BackToMain,
        MultiplayerSetup_Goto,
        MultiplayerSetup,
        MultiplayerJoining,
        MultiplayerLobby_Goto,
        MultiplayerLobby,
        MultiplayerAreaSetup,
        ChangeRes,
        Options_Goto,
        Options,
        Options_BackToMain,
        Pause,
        MultiplayerSetup_BackToMain,
        InGameHighLight,
        Intro_PlayScene,
        Intro_PlayScene_1,
        Intro_PlayScene_2,
        Intro_PlayScene_3
    }



    //================================CLASSES=================================\\


    public partial class CriticalLabItem
    {
        /// <summary>
        /// Where the row lives. Installed rows wrap a placed critical and open their tooltip to the
        /// right. Stockpile rows show a blueprint and open it to the left.
        /// </summary>
        public enum Storage
        {
            Installed,
            Stockpile
        }


        /// <summary>
        /// Collapsed height, expanded height and the gap between slots for a row; for installed
        /// rows Update rewrites maxSize each frame from the slot count.
        /// </summary>
        public struct ItemTabSizes
        {
            public float minSize, maxSize, itemSpacing;

            public ItemTabSizes(float sizeMin, float sizeMax, float spacing)
            {
                minSize     = sizeMin;
                maxSize     = sizeMax;
                itemSpacing = spacing;
            }
        }


        /// <summary>
        /// Detaches every jump jet from the variant being edited, and shows a notice only when v is
        /// true and at least one was found. Matches are gathered in a first pass and detached in a
        /// second, so the loop over the variant's criticals never runs while owners are being
        /// changed; the list is allocated only on the first match.
        /// </summary>
        private void EngineJJRemoval(bool v)
        {
            List<Critical> removed = null;

            foreach (Critical c in mechLab.diagram.variant.criticals)
            {
                if (c.blueprint.specificType == CriticalBlueprint.SpecificType.JumpJet)
                {
                    if (removed == null) removed = new List<Critical>();

                    removed.Add(c);
                }
            }

            if (removed != null)
            {
                foreach (Critical crit in removed)
                {
                    crit.owner = null;
                }

                if (v)
                {
                    MessageBox.QuickMessageBox("Engine changes require jumpjet re-install.");
                }
            }

        }


        
        /// <summary>
        /// Fills and positions the shared tooltip: a title of specific and critical type, an
        /// optional grid of weapon/ammo rows, then stat lines that depend on the critical type and
        /// storage, and finally notes. It is paired with HideInfo, which removes the grid and
        /// restores the width this method may widen.
        /// </summary>
        private void ShowInfo()
        {
            info.gameObject.SetActive(true);
            // Moving to last sibling makes the tooltip draw above the other rows under the same
            // parent.
            info.rectTransform.SetAsLastSibling();

            if (storage == Storage.Installed)
            {
                // The pivot (0,1) puts the tooltip's top-left corner at the row's right edge plus
                // 12 units, level with the row's top; a 200×40 row gives a local offset of (112,
                // 20), which TransformVector converts to world space.
                info.rectTransform.pivot    = new Vector2(0, 1);
                info.rectTransform.position = main.rectTransform.position + (main.rectTransform.TransformVector(new Vector3(main.rectTransform.rect.width / 2 + 12f, main.rectTransform.rect.height / 2, 0)));
            }
            else
            {
                // Mirror of the installed case: the pivot (1,1) pins the top-right corner 12 units
                // left of the row's left edge.
                info.rectTransform.pivot    = new Vector2(1, 1);
                info.rectTransform.position = main.rectTransform.position + (main.rectTransform.TransformVector(new Vector3(-(main.rectTransform.rect.width / 2 + 12f), main.rectTransform.rect.height / 2, 0)));
            }
            
            info.color = main.color;

            if (blueprint != null)
            {
                string nl = "\n";
                string tabstr = "\t";
                string text = blueprint.specificType.ToString() + " " + blueprint.criticalType.ToString();

                // ammo is set only when the blueprint can use ammo and lists its ammo types; the
                // Weapon case below then omits its own damage and range lines, because the ammo
                // grid supplies them per ammo type.
                bool ammo = false;
                List<CriticalBlueprint> ammoUsed = null;

                if (blueprint.canSometimesUseAmmo)
                {
                    if (blueprint.ammoTypesUsed != null)
                    {
                        ammo = true;
                        ammoUsed = blueprint.ammoTypesUsed;
                    }
                }

                var green = MainUI.ZFont.GetByName(MainUI.mainUI.fonts, "wepstring_green");
                var yellow = MainUI.ZFont.GetByName(MainUI.mainUI.fonts, "wepstring_yellow");

                if (ammoUsed != null)
                {
                    // The grid is only built for a non-empty ammo list; the tooltip is widened to
                    // 288 to fit its four columns.
                    if (ammoUsed.Count > 0)
                    {
                        info.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 288f);

                        var grid = MainUI.CreateImageRect(info.rectTransform);
                        // HideInfo looks the grid up by this exact name to destroy it, so the two
                        // must stay in step.
                        grid.name = "DRHHiGrid";
                        // Multiplying a Color by 0.5 halves alpha as well as RGB, so the grid is a
                        // darker, half-transparent tint of the tooltip.
                        grid.color = info.color * 0.5f;
                        grid.raycastTarget = false;

                        var gridgroup = grid.gameObject.AddComponent<VerticalLayoutGroup>();
                        gridgroup.childControlWidth = true;
                        gridgroup.childControlHeight = true;
                        gridgroup.childForceExpandHeight = false;
                        gridgroup.childForceExpandWidth = false;

                        // Stockpile rows list every ammo type the weapon could take; installed
                        // rows list only the bins the fitted critical is actually fed from.
                        if (storage == Storage.Stockpile)
                        {
                            WeaponAmmoInfoRow("Compatible Ammo:", "Damage", "Range", "Heat inflicted", yellow, grid.rectTransform);

                            foreach (CriticalBlueprint a in ammoUsed)
                            {
                                // Rows are only written when the weapon has a definition, since
                                // the default range comes from it.
                                if (blueprint.weaponDfn != null)
                                {
                                    var wepRange = blueprint.weaponDfn.range;

                                    // Missile launchers take their range from the ammo rather than
                                    // from the weapon definition.
                                    switch (blueprint.specificType)
                                    {
                                        case CriticalBlueprint.SpecificType.MissileLauncher:
                                            wepRange = a.ammoRange;
                                            break;
                                    }

                                    string textDmg = a.ammoDamage.ToString();

                                    // With a damage gradient the shown damage is the mean of its
                                    // key values, prefixed "≈"; keys of 10, 6 and 2 give "≈6".
                                    if (a.damageGradient != null)
                                    {
                                        float avg = 0f;

                                        foreach (var k in a.damageGradient.keys) avg += k.value;

                                        avg /= a.damageGradient.keys.Length;
                                        textDmg = "≈" + avg.ToString();
                                    }

                                    // A name ending in " Ammo" loses that suffix so the row fits
                                    // the narrow name column.
                                    WeaponAmmoInfoRow(a.name.Replace(" Ammo", ""), textDmg, wepRange.ToString(), a.heatInflict.ToString(),
                                        green, grid.rectTransform);
                                }
                            }
                        }
                        else
                        if (storage == Storage.Installed)
                        {
                            if (critical != null)
                            {
                                // The ammo links are refreshed before ammoBins is read, so the
                                // rows show the bins as they stand now.
                                critical.RefetchAmmo();
                                
                                WeaponAmmoInfoRow("Using Ammo:", "Damage", "Range", "Heat inflicted", yellow, grid.rectTransform);

                                if (critical.currentAmmo != null && critical.ammoBins != null)
                                {
                                    if (critical.ammoBins.Count > 0)
                                    {
                                        foreach (Critical cb in critical.ammoBins)
                                        {
                                            CriticalBlueprint a = cb.blueprint;

                                            if (blueprint.weaponDfn != null)
                                            {
                                                var wepRange = blueprint.weaponDfn.range;

                                                if (blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher)
                                                {
                                                    wepRange = a.ammoRange;
                                                }

                                                string textDmg = a.ammoDamage.ToString();

                                                if (a.damageGradient != null)
                                                {
                                                    float avg = 0f;

                                                    foreach (var k in a.damageGradient.keys) avg += k.value;

                                                    avg /= a.damageGradient.keys.Length;
                                                    textDmg = "≈" + avg.ToString();
                                                }

                                                WeaponAmmoInfoRow(a.name.Replace(" Ammo", ""), textDmg, wepRange.ToString(), a.heatInflict.ToString(),
                                                    green, grid.rectTransform);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                switch (blueprint.criticalType)
                {
                    case CriticalBlueprint.CriticalType.Ammo:

                        info.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 288f);

                        var grid = MainUI.CreateImageRect(info.rectTransform);
                        grid.name = "DRHHiGrid";
                        grid.color = info.color * 0.5f;
                        grid.raycastTarget = false;

                        var gridgroup = grid.gameObject.AddComponent<VerticalLayoutGroup>();
                        gridgroup.childControlWidth = true;
                        gridgroup.childControlHeight = true;
                        gridgroup.childForceExpandHeight = false;
                        gridgroup.childForceExpandWidth = false;

                        var blp = blueprint;
                        // Keyed by blueprint id, so a weapon type fitted several times appears
                        // once; it is only filled for installed ammo, to limit the "Used by" list
                        // to weapons on this mech.
                        var allowedWeaps = new Dictionary<int, CriticalBlueprint>();


                        if (storage == Storage.Installed)
                        {
                            foreach (Critical c in subjectMech.criticals)
                            {
                                if (c.blueprint.canSometimesUseAmmo)
                                {
                                    if (c.blueprint.criticalType == CriticalBlueprint.CriticalType.Weapon)
                                    {
                                        if (!allowedWeaps.ContainsKey(c.blueprint.id))
                                        {
                                            allowedWeaps.Add(c.blueprint.id, c.blueprint);
                                        }
                                    }
                                }
                            }
                        }


                        if (blp.ammoUsers.Count > 0)
                        {
                            WeaponAmmoInfoRow("Used by:", "Damage", "Range", "Heat inflicted", yellow, grid.rectTransform);

                            foreach (var a in blp.ammoUsers)
                            {
                                bool show = true;

                                if (storage == Storage.Installed)
                                {
                                    // Stockpile ammo lists every weapon that can use it; installed
                                    // ammo only those present on subjectMech.
                                    show = allowedWeaps.ContainsKey(a.id);
                                }

                                if (show)
                                {
                                    var wepRange = 0f;
                                    var dmg = 0f;
                                    var heat = 0f;

                                    string signs    = "";

                                    // Weapon types not handled here leave range, damage and heat
                                    // at zero, and their row still shows those zeros.
                                    switch (a.specificType)
                                    {
                                        case CriticalBlueprint.SpecificType.MissileLauncher: // SRM or LRM
                                            // Missile figures scale the ammo's per-projectile
                                            // values by the launcher's projectilesPerShot: ammo
                                            // damage 2 in a launcher firing 6 shows 12, and heat
                                            // inflicted scales the same way.
                                            wepRange = blp.ammoRange;

                                            if (blp.damageGradient != null)
                                            {
                                                foreach (var k in blp.damageGradient.keys) dmg += k.value;
                                                
                                                dmg = (dmg / blp.damageGradient.keys.Length) * a.projectilesPerShot; // avg

                                                signs = "≈";
                                            }
                                            else
                                                dmg = blp.ammoDamage * a.projectilesPerShot;


                                            heat = blp.heatInflict * a.projectilesPerShot;

                                            break;

                                        case CriticalBlueprint.SpecificType.MGArray:
                                        case CriticalBlueprint.SpecificType.MGEquipment:
                                            // For machine guns the range comes from the weapon,
                                            // the damage multiplier from the ammo's own
                                            // projectilesPerShot, and heat is not multiplied.
                                            wepRange = a.ammoRange;

                                            if (blp.damageGradient != null)
                                            {
                                                foreach (var k in blp.damageGradient.keys) dmg += k.value;

                                                dmg = (dmg / blp.damageGradient.keys.Length) * blp.projectilesPerShot; // avg
                                                
                                                signs = "≈";
                                            }
                                            else
                                                dmg = blp.ammoDamage * blp.projectilesPerShot;
                                            heat = blp.heatInflict;

                                            break;

                                    }



                                    WeaponAmmoInfoRow(a.displayName, signs + dmg.ToString(), wepRange.ToString(), heat.ToString(),
                                        green, grid.rectTransform);

                                }
                            }
                        }
                        break;

                    case CriticalBlueprint.CriticalType.Weapon:

                        // Weapons with an ammo grid skip damage and range here, because the grid
                        // already lists them per ammo type.
                        if (!ammo)
                        {
                            if (blueprint.damageGradient != null)
                            {
                                // With a gradient, the blueprint's preformatted gradient string
                                // replaces the single damage figure.
                                text = text + nl + "Damage:" +
                                tabstr + tabstr + tabstr + blueprint.damageGradientString;
                            }
                            else
                                text = text + nl + "Damage:" +
                                tabstr + tabstr + tabstr + blueprint.damage.ToString();


                        }

                        text = text + nl + "Heat:  " +
                        tabstr + tabstr + tabstr + tabstr + blueprint.heat.ToString();

                        text = text + nl + "Recycle time: " +
                        tabstr + blueprint.projectileBasedRecycleType.ToString();

                        if (!ammo)
                        {
                            text = text + nl + "Range: " +
                            tabstr + tabstr + tabstr + blueprint.weaponDfn.range.ToString();
                        }

                        break;
                }

                if (storage == Storage.Stockpile)
                {


                    // The worth line is only added for a non-empty value; null and "" both fall
                    // into the first case.
                    switch (blueprint.complexInt5)
                    {
                        case null:
                        case "":
                            break;

                        default:
                            text = text + nl + "Worth: " +
                            tabstr + tabstr + tabstr + tabstr + blueprint.complexInt5;
                            break;
                    }
                    text = text + nl + "Date:  " +
                    tabstr + tabstr + tabstr + tabstr + blueprint.date.ToString();

                }



                // Notes are set off from the stats by a blank line and are added in every storage
                // mode.
                switch (blueprint.ingameNotes)
                {
                    case null:
                    case "":
                        break;

                    default:
                        text = text + nl + nl + blueprint.ingameNotes;
                        break;
                }


                // The text is assigned once, at the end, after every branch has appended to it.
                infoText.text = text;
            }

        }

        /// <summary>
        /// Adds one four-column row to the grid. The name column is flexible and the damage, range
        /// and heat columns are fixed at 48, 48 and 60, so with three 8-unit gaps the fixed part is
        /// 180 wide and the name takes whatever width remains.
        /// </summary>
        private void WeaponAmmoInfoRow(string name, string dmg, string range, string heatInf, ZFont font, RectTransform parent)
        {
            var line = MainUI.CreateImageRect(parent);
            // The row's own image is transparent, so only the grid tint behind it shows.
            line.color = Color.clear;
            line.raycastTarget = false;

            var linegroup = line.gameObject.AddComponent<HorizontalLayoutGroup>();
            linegroup.childControlWidth = true;
            linegroup.childControlHeight = true;
            linegroup.childForceExpandHeight = false;
            linegroup.childForceExpandWidth = false;
            linegroup.spacing = 8f;


            Text bname = MainUI.CreateTextRect(font, line.rectTransform);
            bname.text = name;

            var n1 = bname.gameObject.AddComponent<LayoutElement>();

            n1.flexibleWidth = 1f;


            Text bdmg = MainUI.CreateTextRect(font, line.rectTransform);
            bdmg.text = dmg;

            var n2 = bdmg.gameObject.AddComponent<LayoutElement>();
            n2.flexibleWidth = 0f;
            n2.preferredWidth = 48f;



            Text brange = MainUI.CreateTextRect(font, line.rectTransform);
            brange.text = range;

            var n3 = brange.gameObject.AddComponent<LayoutElement>();
            n3.flexibleWidth = 0f;
            n3.preferredWidth = 48f;


            Text bheat = MainUI.CreateTextRect(font, line.rectTransform);
            bheat.text = heatInf;

            var n4 = bheat.gameObject.AddComponent<LayoutElement>();
            n4.flexibleWidth = 0f;
            n4.preferredWidth = 60f;

        }

        /// <summary>
        /// Undoes ShowInfo: it destroys the grid found by name, resets the tooltip to its base
        /// width of 192 in place of the 288 used for grids, and hides it.
        /// </summary>
        private void HideInfo()
        {
            var grid = Main.FindByName(info.rectTransform, "DRHHiGrid");

            if (grid != null)
            {
                Destroy(grid.gameObject);
            }

            info.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 192f);

            info.gameObject.SetActive(false);
        }


        /// <summary>
        /// The tooltip image and text belong to mechLab, so every row shares a single tooltip
        /// instead of owning one.
        /// </summary>
        internal Image info
        {
            get => mechLab.info;
        }

        internal Text infoText
        {
            get => mechLab.infoText;
        }



        /// <summary>
        /// Builds one weapon-group checkbox for a group flag. It starts checked when the critical's
        /// group mask shares any bit with forGroup, and is labelled with the group's number. It is
        /// returned hidden; GroupCheckboxes_DisplayToggle shows it later.
        /// </summary>
        private Toggle GroupToggle(Critical.Group forGroup, RectTransform parent)
        {
            bool value = (critical.group & forGroup) != 0;

            Toggle toggle = MainUI.mainUI.CreateWeapGroupToggle();
            toggle.transform.SetParent(parent, false);
            Text number = MainUI.CreateTextRect(MainUI.ZFont.GetByName(MainUI.mainUI.fonts, "wepstring_green"), toggle.transform as RectTransform);
            number.raycastTarget = false;

            switch (forGroup)
            {
                case Critical.Group.None:        number.text = ""; break;
                case Critical.Group.Group1:      number.text = "1"; break;
                case Critical.Group.Group2:      number.text = "2"; break;
                case Critical.Group.Group3:      number.text = "3"; break;
                case Critical.Group.Group4:      number.text = "4"; break;
                case Critical.Group.Group5:      number.text = "5"; break;
                case Critical.Group.Group6:      number.text = "6"; break;
            }

            if (!value)
            {
                // Unchecked groups get a dimmed green label, a half blend of green and black ((0,
                // 0.5, 0)); checked groups get black.
                number.color = Color.Lerp(Color.green, Color.black, 0.5f);
            }
            else
            {
                number.color = Color.black;
            }

            number.alignment = TextAnchor.MiddleCenter;

            // The listener keeps the critical's flag mask in step with the checkbox: checking ORs
            // the group bit in, and unchecking clears it with AND NOT, leaving other groups
            // untouched.
            toggle.onValueChanged.AddListener((bool a) =>
            {
                if (toggle.isOn)
                {
                    critical.group |= forGroup;
                    number.color = Color.black;
                }
                else
                {
                    critical.group &= ~forGroup;
                    number.color = Color.Lerp(Color.green, Color.black, 0.5f);
                }
            });


            var n1 = toggle.gameObject.AddComponent<LayoutElement>();
            n1.preferredWidth = 16f;
            n1.flexibleWidth = 0f;

            // Setting the state without notifying keeps the listener from firing for the initial
            // value.
            toggle.SetIsOnWithoutNotify(value);

            toggle.gameObject.SetActive(false);

            return toggle;
        }



        /// <summary>
        /// Moves the critical to another mech part. This row is dropped from the diagram's item
        /// list and given a MechlabItemRemoval component before ArrangeCriticals lays out the
        /// target part. A part of None leaves everything as it is and plays the error sound.
        /// </summary>
        private void RelocateCritical(Critical.MechPart movedTo)
        {
            if (movedTo != Critical.MechPart.None)
            {
                critical.mechPart = movedTo;
                MainUI.mainUI.mechLab.diagram.items.Remove(this);

                this.main.gameObject.AddComponent<MechlabItemRemoval>();
                mechLab.diagram.ArrangeCriticals(critical.mechPart, critical);

                MainUI.UISoundPlayback(MainUI.UIaudio, mechlab_move.clip, 0.75f, 0);

            }
            else
            {
                
                MainUI.UISoundPlayback(MainUI.UIaudio, mechlab_error.clip, 1f, 0);
            }
        }

        /// <summary>
        /// Write-only shortcut that recolours the name, slot, quantity and tonnage labels together;
        /// the tek label is not included.
        /// </summary>
        public Color allLabelsColor
        {

            set
            {
                label.color = value;
                crt.color = value;
                qty.color = value;
                ton.color = value;
            }

        }

        /// <summary>
        /// Per-frame row update. It picks a target height, steps toward it, and for installed rows
        /// refreshes the slot count, tonnage and colours. While the height is still moving, both
        /// the checkboxes and the stat labels are hidden.
        /// </summary>
        public void Update()
        {
            // The step per frame is deltaTime × 4 × maxSize, so a full open or close takes a
            // quarter second whatever the size: with maxSize 40 and 20 ms frames each step is 3.2,
            // and 0 to 40 takes 12.5 frames.
            float speed = 4f;
            // Starting at zero means an installed row not picked out by any case below shrinks to
            // nothing and is deactivated.
            float targetHeight = 0f;


            if (mechLab != null)
            {
                switch (storage)
                {
                    case Storage.Stockpile:

                        // Stockpile rows shrink to their collapsed height in the armor view and
                        // are full size in every other view.
                        if (mechLab.displayType == MechLab.ItemDisplayType.Armor)
                        {
                            targetHeight = minMaxHeight.minSize;
                        }
                        else
                        {
                            targetHeight = minMaxHeight.maxSize;
                        }

                        height = Mathf.MoveTowards(this.height, targetHeight, Time.deltaTime * speed * minMaxHeight.maxSize);


                        if (blueprint != null)
                        {
                            bool canUse = false;
                            // The name turns green only when the blueprint fits the selected part;
                            // jump jets also need the mech weight in the inclusive range
                            // customInt1..customInt2, so a range of 20..55 greys them out on a
                            // 60-ton mech.
                            if (blueprint.AllowedInPart(mechLab.diagram.mechPart, mechLab.diagram.variant))
                            {
                                canUse = true;

                                switch (blueprint.specificType)
                                {
                                    case CriticalBlueprint.SpecificType.JumpJet:
                                        if (!(mechLab.diagram.variant.mechWeight >= blueprint.customInt1 && 
                                            mechLab.diagram.variant.mechWeight <= blueprint.customInt2))
                                        {
                                            canUse = false;
                                        }
                                        break;
                                }
                            }

                            if (canUse)
                            {
                                label.color = textColorGreen;
                            }
                            else
                            {
                                label.color = textColorGray;
                            }
                        }
                        break;

                    case Storage.Installed:

                        switch (mechLab.page)
                        {
                            // The groups page shows only weapon-type rows, at collapsed height;
                            // all other installed rows stay at target zero and are hidden.
                            case MechLab.Page.Groups:

                                switch (blueprint.specificType)
                                {
                                    case CriticalBlueprint.SpecificType.Laser: case CriticalBlueprint.SpecificType.ParticleCannon: case CriticalBlueprint.SpecificType.PlasmaCannon: case CriticalBlueprint.SpecificType.GaussCannon: case CriticalBlueprint.SpecificType.BulletCannon:
                                    case CriticalBlueprint.SpecificType.DirectFireEnergyWeapon:
                                    case CriticalBlueprint.SpecificType.FlamerWeapon:
                                    case CriticalBlueprint.SpecificType.MissileLauncher:
                                    case CriticalBlueprint.SpecificType.MGArray:
                                    case CriticalBlueprint.SpecificType.MGEquipment:
                                    case CriticalBlueprint.SpecificType.PPCapacitor:
                                        targetHeight = minMaxHeight.minSize;
                                        break;
                                }

                                break;

                            default:

                                switch (mechLab.displayType)
                                {
                                    // In the armor view only modular armor is shown (collapsed);
                                    // every other display type shows all installed rows at full
                                    // height.
                                    case MechLab.ItemDisplayType.Armor:
                                        switch (blueprint.specificType)
                                        {
                                            case CriticalBlueprint.SpecificType.ModularArmor:
                                                targetHeight = minMaxHeight.minSize;
                                                break;
                                        }
                                        break;

                                    default:
                                        targetHeight = minMaxHeight.maxSize;
                                        break;
                                }


                                break;
                        }

                        height = Mathf.MoveTowards(this.height, targetHeight, Time.deltaTime * speed * minMaxHeight.maxSize);

                        if (height > 0)
                        {
                            this.main.gameObject.SetActive(true);


                            // dynamically set max height according to critical occupation number

                            float maxh = minMaxHeight.minSize;

                            // Full height covers the larger of the factory and current slot
                            // counts, and engines count as at least 6. Height = minSize × n +
                            // spacing × (n − 1); minSize 20, spacing 2 and 3 slots give 64.
                            int imax = System.Math.Max(factoryCrits, crits);

                            int imaxUsableCrits = imax;
                            if (critical.blueprint.specificType == CriticalBlueprint.SpecificType.Engine) imaxUsableCrits = Mathf.Max(imaxUsableCrits, 6);


                            if (imax > 1)
                            {
                                maxh += (minMaxHeight.minSize * (imaxUsableCrits - 1)) + (minMaxHeight.itemSpacing * (imaxUsableCrits - 1));
                            }

                            // The new maxSize is what next frame's height target and step size
                            // read.
                            minMaxHeight.maxSize = maxh;


                            // no need to show jumpjet weight, it doesnt use standard weight values

                            switch (critical.blueprint.specificType)
                            {
                                case CriticalBlueprint.SpecificType.JumpJet:
                                case CriticalBlueprint.SpecificType.ImprovedJumpJet:
                                    ton.text = null;
                                    break;

                                default:
                                    ton.text = critical.weight.ToString();
                                    break;
                            }


                            // The slot label shows the slot count by default.
                            string text = imax.ToString();

                            switch (critical.blueprint.specificType)
                            {
                                case CriticalBlueprint.SpecificType.HeatSink:

                                    // This reduces to "engine heat sink, stored engine heat sink
                                    // or extra engine heat sink", so only free-standing heat sinks
                                    // show a count.
                                    if (!(!critical.engineHeatsink && !critical.engineStoredHeatsink) || critical.extraEngineHeatsink)
                                        text = null;

                                    break;

                                case CriticalBlueprint.SpecificType.JumpJet:
                                case CriticalBlueprint.SpecificType.ImprovedJumpJet:

                                    // Jump jets show how many slots jump jets use on this part, or
                                    // nothing when that is zero.
                                    var allJjs = critical.CriticalsUsedOnPart(critical.mechPart);

                                    if (allJjs > 0)
                                    {
                                        text = allJjs.ToString();
                                    }
                                    else
                                        text = null;

                                    break;
                            }

                            crt.text = text;

                            // Ammo-fed weapons are green when they have current ammo and yellow
                            // when they have none. Engines are green only in the centre torso.
                            // Heat sinks in the engine are green when flagged foul and grey
                            // otherwise. Other rows keep their earlier colours.
                            switch (blueprint.specificType)
                            {
                                case CriticalBlueprint.SpecificType.MGArray:
                                case CriticalBlueprint.SpecificType.MGEquipment:
                                case CriticalBlueprint.SpecificType.MissileLauncher:
                                    if (critical.currentAmmo != null)
                                    {
                                        allLabelsColor = textColorGreen;
                                    }
                                    else
                                        allLabelsColor = textColorYellow;
                                    break;


                                case CriticalBlueprint.SpecificType.Engine:
                                    if (panel.part == Critical.MechPart.TorsoC)
                                    {
                                        allLabelsColor = textColorGreen;
                                    }
                                    else
                                        allLabelsColor = textColorGray;
                                    break;


                                case CriticalBlueprint.SpecificType.HeatSink:

                                    if (critical.engineHeatsink)
                                    {
                                        if (critical.foulEngineHeatSink)
                                        {
                                            allLabelsColor = textColorGreen;
                                        }
                                        else
                                            allLabelsColor = textColorGray;
                                    }

                                    break;
                            }

                        }
                        else
                        {
                            this.main.gameObject.SetActive(false);
                        }

                        break;
                }
            }

            // The height is applied to the row every frame, for both storage kinds.
            main.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);


            // Exact equality works because MoveTowards returns the target itself once it is within
            // one step.
            bool sizeSettled = height == targetHeight;

            if (!sizeSettled)
            {
                GroupCheckboxes_DisplayToggle(false);
                StatsLabels_DisplayToggle(false);
            }
            else if (mechLab != null)
            {
                // Once settled, the groups page shows the checkboxes and every other page shows
                // the stat labels, never both.
                GroupCheckboxes_DisplayToggle((mechLab.page == MechLab.Page.Groups));
                StatsLabels_DisplayToggle(!(mechLab.page == MechLab.Page.Groups));
            }
        }


        /// <summary>
        /// Shows or hides the six group checkboxes, skipping the SetActive calls when the cached
        /// state already matches unless forced is set. Rows without a critical are left alone and
        /// the cache is not updated, so a later call tries again.
        /// </summary>
        internal void GroupCheckboxes_DisplayToggle(bool t, bool forced = false)
        {
            if (_groupsDisplay != t || forced)
            { 
                if (critical != null)
                {
                    group1.gameObject.SetActive(t);
                    group2.gameObject.SetActive(t);
                    group3.gameObject.SetActive(t);
                    group4.gameObject.SetActive(t);
                    group5.gameObject.SetActive(t);
                    group6.gameObject.SetActive(t);

                    _groupsDisplay = t;
                }
            }
        }

        /// <summary>
        /// Same caching for the slot, tek, quantity and tonnage labels; unlike the checkboxes,
        /// these do not require a critical.
        /// </summary>
        internal void StatsLabels_DisplayToggle(bool t, bool forced = false)
        {
            if (_statLabelDisplay != t || forced)
            {
                crt.gameObject.SetActive(t);
                tek.gameObject.SetActive(t);
                qty.gameObject.SetActive(t);
                ton.gameObject.SetActive(t);

                _statLabelDisplay = t;
            }
        }



    }

    /// <summary>
    /// Sprite cache keyed first by texture name, then by nine-slice borders, so one texture can
    /// back several sprites with different borders.
    /// </summary>
    public class CachedSprites
    {
        public class CachedSprite
        {
            public Sprite   sprite;
            public string   name;
        }

        public       Dictionary<string, Dictionary<Vector4, CachedSprite>> sprites = new Dictionary<string, Dictionary<Vector4, CachedSprite>>();

        /// <summary>
        /// Plain lookup without nine-slice borders, using zero borders as the key.
        /// </summary>
        public Sprite GetByName(string n)
        {
            return this.GetByName(n, new Vector4(0,0,0,0));
        }

        public Sprite GetByName(string n, Vector4 borders)
        {
            Dictionary<Vector4, CachedSprite> bs;

            
            if (sprites.TryGetValue(n, out bs))
            {
                CachedSprite c;
                if (bs.TryGetValue(borders, out c))
                {
                    return c.sprite;
                }
            }
            // On a miss the texture is looked up in the main set, then in the alternate set when
            // the reader's usePMData is on.
            Texture2D mainTexture = ZTexture.GetTexture(mainUI.rimageTextures, n);

            if (mainTexture == null && Main.reader.usePMData)
            {
                mainTexture = ZTexture.GetTexture(mainUI.rimageTexturesPM, n);
            }

            // A missing texture returns null without caching anything, so later calls for that
            // name search again.
            if (n != null && mainTexture != null)
            {
                var s = new CachedSprite();

                // Clamp is set on the shared texture itself, which affects every sprite created
                // from it.
                mainTexture.wrapModeU = TextureWrapMode.Clamp;
                mainTexture.wrapModeV = TextureWrapMode.Clamp;

                // The sprite covers the whole texture with a centred pivot, 100 pixels per unit,
                // no extrusion and a full-rect mesh, which nine-slice borders need.
                s.sprite = Sprite.Create(mainTexture, new Rect(0, 0, mainTexture.width, mainTexture.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect, borders);
                s.name = n;

                Dictionary<Vector4, CachedSprite> byBorders = null;

                // A per-name border map is made the first time a name is cached; later border
                // variants are added to the same map.
                if (!sprites.TryGetValue(n, out byBorders))
                {
                    byBorders = new Dictionary<Vector4, CachedSprite>();
                    sprites.Add(n, byBorders);
                }

                byBorders.Add(borders, s);

                return s.sprite;
            }
            else return null;
        }
    }

}
