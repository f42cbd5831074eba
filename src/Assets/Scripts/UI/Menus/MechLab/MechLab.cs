/*
 * Holds the mech lab menu's state inside MainUI: references to its panels, images and text fields,
 * plus property setters that act as soon as a value is assigned. Setting diagram refreshes the
 * overview text when a different, non-null layout arrives. Setting page swaps the left and right
 * panel sprites. Setting an equipment or weapon-type filter shows or hides stockpile items at
 * once. A static dictionary keyed by chassis and then by string holds variants shared by every
 * MechLab instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using static Mech;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using Random = UnityEngine.Random;

[SuppressMessage("ReSharper", "PossibleLossOfFraction")]
public partial class MainUI : MonoBehaviour
{
    public partial class MechLab
    {
        public MultiDelegate CloseDelegate;

        private GameObject mechPoseStage;
        private GameObject mechVisual;
        private RawImage mechImg;

        private MechlabLayoutDiagram _diagram;

        public MechlabLayoutDiagram diagram
        {
            get { return _diagram; }
            set
            {
                // ReferenceEquals compares identity, so assigning the same diagram object again
                // does not rerun OverviewText, and assigning null clears the field without any
                // refresh.
                if (!ReferenceEquals(_diagram, value))
                {
                    _diagram = value;
                    if (_diagram != null)
                    {
                        OverviewText();
                    }
                }
            }
        }

        public ItemStockpileUI stockpileUI;
        public MechlabArmorUI armorUI;
        public bool armorChangeWarning;
        public RectTransform variantsPanel;
        public RectTransform chassisPanel;
        public RectTransform loadoutPanel;
        Image varContent;

        public Image main;
        public Image right;
        public Image center;
        public Image left;
        public Image bottom;
        public Image top;

        public Text mainStats;
        public Text loadoutStats;
        public Text errorStats;
        public InputField loadoutDescription;
        ScrollRect loadoutScrollView;


        /// <summary>
        /// Because _page starts at Overview, setting page to Overview before any other page swaps
        /// no sprites, so the panels keep whatever sprites they already had.
        /// </summary>
        Page _page = Page.Overview;

        public Page page
        {
            get { return _page; }
            set
            {
                // Sprites change only on a real page change. Overview gets the double right panel,
                // the four listed editing pages get the single one, and any other Page value
                // leaves both sprites as they are.
                if (value != _page)
                {
                    if (value == Page.Groups)
                    {

                    }
                    else
                    {

                    }

                    switch (value)
                    {
                        case Page.Overview:
                            right.sprite = mainUI.cachedSprites.GetByName("lab_panel_rightdouble");
                            // Wrap mode is set on the texture behind the sprite, so it applies
                            // wherever that texture is used, not just on this Image.
                            right.sprite.texture.wrapMode = TextureWrapMode.Clamp;
                            left.sprite = mainUI.cachedSprites.GetByName("lab_panel_leftsingle");
                            left.sprite.texture.wrapMode = TextureWrapMode.Clamp;
                            break;
                        case Page.Weapons:
                        case Page.Ammo:
                        case Page.Equipment:
                        case Page.Groups:
                            right.sprite = mainUI.cachedSprites.GetByName("lab_panel_rightsingle");
                            right.sprite.texture.wrapMode = TextureWrapMode.Clamp;
                            left.sprite = mainUI.cachedSprites.GetByName("lab_panel_leftsingle");
                            left.sprite.texture.wrapMode = TextureWrapMode.Clamp;
                            break;
                    }
                }

                _page = value;
            }
        }

        CriticalBlueprint.EquipmentType _equipmentDisplay = CriticalBlueprint.EquipmentType.All;

        public CriticalBlueprint.EquipmentType equipmentDisplay
        {
            get { return _equipmentDisplay; }
            set
            {
                // With no stockpileUI only the value is stored, and this setter does not reapply
                // it later. Items whose blueprint is null keep their current visibility. For
                // example, setting a weapon equipment type shows items of that type and hides the
                // rest, while All shows every item that has a blueprint.
                if (stockpileUI != null)
                {
                    foreach (var item in stockpileUI.items)
                    {
                        var blueprint = item.blueprint;
                        if (blueprint != null)
                        {
                            if (value == CriticalBlueprint.EquipmentType.All || blueprint.equipmentType == value)
                            {
                                item.main.gameObject.SetActive(true);
                            }
                            else
                            {
                                item.main.gameObject.SetActive(false);
                            }
                        }
                    }
                }

                _equipmentDisplay = value;
            }
        }

        CriticalBlueprint.WeaponType _weaponTypeDisplay;

        public CriticalBlueprint.WeaponType weaponTypeDisplay
        {
            get { return _weaponTypeDisplay; }
            set
            {
                if (stockpileUI != null)
                {
                    foreach (var item in stockpileUI.items)
                    {
                        var blueprint = item.blueprint;
                        if (blueprint != null)
                        {
                            // There is no show-all value here; only an exact weaponType match
                            // stays visible. Both filters write the same item objects, so
                            // whichever filter was set last decides what is visible.
                            if (blueprint.weaponType == value)
                            {
                                item.main.gameObject.SetActive(true);
                            }
                            else
                            {
                                item.main.gameObject.SetActive(false);
                            }
                        }
                    }
                }

                _weaponTypeDisplay = value;
            }
        }

        ItemDisplayType _displayType = ItemDisplayType.None;

        public ItemDisplayType displayType
        {
            get { return _displayType; }
            set
            {
                // Only the field is stored; changing this value does not touch any UI.
                _displayType = value;
            }
        }

        /// <summary>
        /// Static, so every MechLab reads and writes the same dictionary for the life of the
        /// program. It is keyed first by chassis and then by string.
        /// </summary>
        static Dictionary<Chassis, Dictionary<string, Variant>> _allVariants = new Dictionary<Chassis, Dictionary<string, Variant>>();

        private Chassis _workingVoidChassis;

        bool _updatingLanceIcons;

        Dictionary<CriticalBlueprint, int> _tempAmmoDisplayDict = new Dictionary<CriticalBlueprint, int>();
        internal Image info;
        internal Text infoText;
        RectTransform topLeftInfo;
        RectTransform topRightInfo;
        RectTransform partySel;
        private int editingIndex = -1;
        internal Dropdown skinsList;
    }
}
