using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public partial class MainUI : MonoBehaviour
{
    public partial class MechLab
    {
        public delegate void MultiDelegate();
        public enum Page
        {
            Overview,
            Weapons,
            Ammo,
            Equipment,
            Armor,
            Groups,
            Layout
        }
        public enum ItemDisplayType
        {
            Weapon,
            Ammo,
            Equipment,
            Armor,
            Generic,
            None,
        }
    }

    public class MechlabLayoutDiagram
    {
        public bool fatCriticalDisplay = true;
        public enum DiagramMode
        {
            Classic,
            HD
        }
        public DiagramMode diagramMode;

        /// <summary>
        /// The selected part starts as Head. MLDiagramPart highlights whichever part matches this
        /// value.
        /// </summary>
        private Critical.MechPart _mechPart = Critical.MechPart.Head;
        public float itemSize = 16f;
        public float itemSpacing = 2f;
    
        public MLDiagramPart head;
        public MLDiagramPart torsoC;
        public MLDiagramPart torsoL;
        public MLDiagramPart torsoR;
        public MLDiagramPart armL;
        public MLDiagramPart armR;
        public MLDiagramPart legL;
        public MLDiagramPart legR;
        public MLDiagramPart Unassigned;
        public Critical.MechPart mechPart
        {
            get
            {
                return _mechPart;
            }

            set
            {
                _mechPart = value;
            }
        }
    
        public Image main;
        public Image mainContent;
    
        public Image mainContainer;
        public ScrollRect vanilla;

        private RectTransform col_left;
        private RectTransform col_torLeft;
        private RectTransform col_center;
        private RectTransform col_torRight;
        private RectTransform col_right;
        private HorizontalLayoutGroup hlg;
    
        public Variant variant;

        internal bool hsinkHint;

        private Transform topParent
        {
            get
            {
                if (mainUI.mechLab != null)
                {
                    return mainUI.mechLab.main.transform;
                }
                else
                {
                    return mainUI.transform;
                }
            }
        }

        public void Destroy()
        {
            if (mainUI.mechLab != null)
            {
                // The owner's reference is cleared only if it still points at this diagram, so
                // destroying an older diagram leaves a newer one in place.
                if (mainUI.mechLab.diagram == this)
                {
                    mainUI.mechLab.diagram = null;
                }

                if (mainUI.mechLab.armorUI != null)
                {
                    UnityEngine.Object.Destroy(mainUI.mechLab.armorUI.main.gameObject);
                }
            }
            UnityEngine.Object.Destroy(this.main.gameObject);
            UnityEngine.Object.Destroy(this.mainContainer.gameObject);
            // Once set, Update stops touching mainContainer and the parts, whose GameObjects are
            // gone.
            _destroyed = true;
        }

        private bool _destroyed = false;

        public MechlabLayoutDiagram(Variant m)
        {
            variant = m;

            main = CreateImageRect(topParent);
            main.gameObject.name = "InstalledItems";
            float wideEnough = 905f;
            SetRectSize(main.rectTransform, wideEnough, MechLab.panelAverageTallest);
            main.color = Color.clear;
            main.raycastTarget = false;

            // mainUI.mechLab must be non-null when constructing, because its left panel is used as
            // the parent even though topParent has a fallback.
            mainContainer = CreateImageRect(mainUI.mechLab.left.transform);
            // The container is 90% of a third of the UI width. For a uiWidth of 1920 that is 576.
            SetRectSize(mainContainer.rectTransform, uiWidth / 3f * 0.9f, uiHeight * 0.7f);
            mainContainer.rectTransform.pivot = new Vector2(0, 0.5f);
            mainContainer.rectTransform.localPosition = Vector3.zero;
            mainContainer.color = Color.clear;

            var vlg = mainContainer.gameObject.AddComponent<VerticalLayoutGroup>();
            vlg.childForceExpandHeight = false;

            var layerTop = MechLab.ColumnLabels(mainContainer, "wepstring_gray");

            vanilla = mainUI.NewScrollRect();
            vanilla.transform.SetParent(mainContainer.rectTransform, false);
            vanilla.gameObject.name = "InstalledItems (Vanilla style)";
            // A flexible height lets the scroll view take whatever height the column labels leave
            // in the vertical layout.
            var le = vanilla.gameObject.AddComponent<LayoutElement>();
            le.flexibleHeight = 1;
            (vanilla.transform as RectTransform).pivot = new Vector2(0, 0.5f);
            SetRectSize(vanilla.transform as RectTransform, uiWidth / 3f*0.9f, uiHeight * 0.7f);
            vanilla.gameObject.GetComponent<Image>().color = Color.clear;
            vanilla.verticalScrollbar.image.sprite = mainUI.mLabContainer3;
            vanilla.verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;

            mainContent = CreateImageRect(vanilla.content);
            vanilla.content.gameObject.AddComponent<VerticalLayoutGroup>();
            // The scroll content grows to its children's preferred height, so the scroll range
            // tracks the number of installed items.
            var csf = vanilla.content.gameObject.AddComponent<ContentSizeFitter>();
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            csf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            mainContent.color = Color.clear;
            mainContent.raycastTarget = false;
            mainContent.gameObject.AddComponent<VerticalLayoutGroup>();
            vanilla.transform.localPosition = new Vector3(-uiWidth/2f, 0f, 0f);

            hlg = main.gameObject.AddComponent<HorizontalLayoutGroup>();
            // Negative spacing makes neighbouring columns overlap by 20 units.
            hlg.spacing = -20f;

            // diagramMode is read during construction, so the column count is fixed here. Changing
            // the mode later does not rebuild the columns.
            if (diagramMode == DiagramMode.HD)
            {
                col_left = ColCreate(mainContent.rectTransform);
                col_torLeft = ColCreate(mainContent.rectTransform);
                col_center = ColCreate(mainContent.rectTransform);
                col_torRight = ColCreate(mainContent.rectTransform);
                col_right = ColCreate(mainContent.rectTransform);
            }
            else
            {
                col_center = ColCreate(mainContent.rectTransform);
            }


            // This is the height of one slot including the gap above and below. With the defaults
            // it is 16 + 2 * 2 = 20, so 12-slot parts get 240 and 6-slot parts get 120.
            float itemCSourceHeight = (itemSize + (itemSpacing * 2f));


            if (diagramMode == DiagramMode.HD)
            {
                armL = new MLDiagramPart(this, col_left, itemCSourceHeight * 12f, "Left arm", Critical.MechPart.ArmL);
                torsoL = new MLDiagramPart(this, col_torLeft, itemCSourceHeight * 12f, "Left torso", Critical.MechPart.TorsoL);
                legL = new MLDiagramPart(this, col_torLeft, itemCSourceHeight * 6f, "Left leg", Critical.MechPart.LegL);

                head = new MLDiagramPart(this, col_center, itemCSourceHeight * 6f, "Head", Critical.MechPart.Head);
                torsoC = new MLDiagramPart(this, col_center, itemCSourceHeight * 12f, "Center torso", Critical.MechPart.TorsoC);

                torsoR = new MLDiagramPart(this, col_torRight, itemCSourceHeight * 12f, "Right torso", Critical.MechPart.TorsoR);
                legR = new MLDiagramPart(this, col_torRight, itemCSourceHeight * 6f, "Right leg", Critical.MechPart.LegR);

                armR = new MLDiagramPart(this, col_right, itemCSourceHeight * 12f, "Right arm", Critical.MechPart.ArmR);
            }
            else
            {
                head = new MLDiagramPart(this, col_center, itemCSourceHeight * 6f, "Head", Critical.MechPart.Head);
                torsoC = new MLDiagramPart(this, col_center, itemCSourceHeight * 12f, "Center torso", Critical.MechPart.TorsoC);
                torsoL = new MLDiagramPart(this, col_center, itemCSourceHeight * 12f, "Left torso", Critical.MechPart.TorsoL);
                torsoR = new MLDiagramPart(this, col_center, itemCSourceHeight * 12f, "Right torso", Critical.MechPart.TorsoR);
                armL = new MLDiagramPart(this, col_center, itemCSourceHeight * 12f, "Left arm", Critical.MechPart.ArmL);
                armR = new MLDiagramPart(this, col_center, itemCSourceHeight * 12f, "Right arm", Critical.MechPart.ArmR);
                legL = new MLDiagramPart(this, col_center, itemCSourceHeight * 6f, "Left leg", Critical.MechPart.LegL);
                legR = new MLDiagramPart(this, col_center, itemCSourceHeight * 6f, "Right leg", Critical.MechPart.LegR);
            }


            // Items are appended per part in this order, which is also the order Update visits
            // them. Within a part, order follows variant.criticals.
            ArrangeCriticals(Critical.MechPart.ArmL);
            ArrangeCriticals(Critical.MechPart.TorsoL);
            ArrangeCriticals(Critical.MechPart.LegL);
            ArrangeCriticals(Critical.MechPart.Head);
            ArrangeCriticals(Critical.MechPart.TorsoC);
            ArrangeCriticals(Critical.MechPart.TorsoR);
            ArrangeCriticals(Critical.MechPart.LegR);
            ArrangeCriticals(Critical.MechPart.ArmR);

            main.transform.localPosition = Vector3.zero;

            // With a centered pivot, these two moves put the left edge of the 905-wide panel on
            // the left edge of the UI. For a uiWidth of 1920, x = -960 + 452.5 = -507.5.
            main.transform.Translate(-(uiWidth / 2f), 0f, 0f, Space.Self);
            main.transform.Translate(wideEnough / 2f, 0f, 0f, Space.Self);

            // The container starts hidden. Update shows it on the first frame where the page is
            // not Overview.
            mainContainer.gameObject.SetActive(false);
        }

        public void Update()
        {
            bool visibility = true;

            // With no mechLab, the diagram counts as visible. It is hidden only on the Overview
            // page.
            if (mainUI.mechLab != null)
            {
                if (mainUI.mechLab.page == MechLab.Page.Overview)
                {
                    visibility = false;
                }
            }

            if (visibility && _destroyed == false)
            {
                mainContainer.gameObject.SetActive(true);

                armL.Update();
                armR.Update();
                torsoC.Update();
                torsoL.Update();
                torsoR.Update();
                head.Update();
                legL.Update();
                legR.Update();
                foreach (CriticalLabItem item in items)
                {
                    item.Update();
                }

            }
            else if (_destroyed == false)
            {
                mainContainer.gameObject.SetActive(false);
            }
        }
        internal int totalArmorPoints
        {
            get
            {
                return variant.totalArmorPoints;
            }
        }

        /// <summary>
        /// Created on first access, so items is never null.
        /// </summary>
        LinkedList<CriticalLabItem> _items;
        public LinkedList<CriticalLabItem> items
        {
            get
            {
                if (_items == null)
                {
                    _items = new LinkedList<CriticalLabItem>();
                }
                return _items;
            }
        }

        public void ArrangeCriticals(Critical.MechPart part, Critical specific = null)
        {
            foreach (Critical crit in variant.criticals)
            {
                bool should_create = false;
                // With no specific critical, every critical on the variant is considered for this
                // part. Otherwise only that one is.
                if (specific == null)
                {
                    should_create = true;
                }
                else
                {
                    if (crit == specific)
                    {
                        should_create = true;
                    }
                }

                // Criticals whose blueprint date is later than the current year are skipped, even
                // when passed as specific.
                if (Main.year < crit.blueprint.date)
                {
                    should_create = false;
                }
                if (should_create)
                {
                    switch (crit.mechPart)
                    {
                        // This only logs. The loop carries on, and the mask test below still
                        // decides whether a panel is made.
                        case Critical.MechPart.None: case Critical.MechPart.AutoFixed:
                            Debug.LogError("A mechlab item panel is trying to be created without first assigning its location!");
                            break;
                    }
                    // MechPart is tested as a bit mask, so a critical spanning several parts gets
                    // one panel per ArrangeCriticals call for each part it covers. Items are only
                    // appended here; nothing removes existing entries, so running this again for
                    // the same part and critical adds another panel.
                    if ((crit.mechPart & part) != 0)
                    {
                        float localSize = itemSize;
                        // A multi-slot item's height grows by one item plus one gap per extra
                        // slot. With itemSize 16 and itemSpacing 2, pspace 3 gives 16 + 32 + 4 =
                        // 52.
                        var pspace = crit.blueprint.CriticalsNeeded(part, crit.ownerVariant);
                        if (pspace > 1)
                        {
                            localSize += (itemSize* (pspace - 1));
                            localSize += (itemSpacing * (pspace - 1));
                        }
                        CriticalLabItem temp = new CriticalLabItem(
                            crit,
                            ToDiagramColumn(part),
                            new CriticalLabItem.ItemTabSizes(
                                itemSize, localSize, itemSpacing), 
                            CriticalLabItem.Storage.Installed, (pspace>1));
                        items.AddLast(temp);
                    }
                }
            }
        }

        private MLDiagramPart ToDiagramColumn (Critical.MechPart part)
        {
        // Parts not listed below, including None or combined flags, fall back to the center torso.
        MLDiagramPart diagram = torsoC;
        switch (part)
        {
            case Critical.MechPart.Head:
                diagram = head;
                break;
            case Critical.MechPart.TorsoC:
                diagram = torsoC;
                break;
            case Critical.MechPart.ArmL:
                diagram = armL;
                break;
            case Critical.MechPart.TorsoL:
                diagram = torsoL;
                break;
            case Critical.MechPart.LegL:
                diagram = legL;
                break;
            case Critical.MechPart.TorsoR:
                diagram = torsoR;
                break;
            case Critical.MechPart.LegR:
                diagram = legR;
                break;
            case Critical.MechPart.ArmR:
                diagram = armR;
                break;

        }
            return diagram;
        }

        static RectTransform ColCreate(RectTransform parent)
        {

            var r = CreateImageRect(parent);
            r.gameObject.name = "Column";
            r.color = Color.clear;
            r.raycastTarget = false;

            var vlg = r.gameObject.AddComponent<VerticalLayoutGroup>();
            vlg.childForceExpandHeight = false;
            return r.rectTransform;
        }

        static RectTransform ColCreateEmpty(RectTransform parent, float height)
        {
            var r = CreateImageRect(parent);
            r.color = Color.clear;
            r.raycastTarget = false;

            var vlg = r.gameObject.AddComponent<VerticalLayoutGroup>();
            vlg.childForceExpandHeight = false;
            // Children keep their own heights, and minHeight reserves the blank space even when
            // the column is empty.
            vlg.childControlHeight = false;
            var le = r.gameObject.AddComponent<LayoutElement>();
            le.minHeight = height;
            return r.rectTransform;
        }
    }
    /// <summary>
    /// One titled panel per mech location. Its header shows used/total critical slots and acts as
    /// the button that selects the location.
    /// </summary>
    public class MLDiagramPart
    {
        public MechlabLayoutDiagram owner;
        public Image main;
        public Image underTitle;
        public Text pTitle;
        public Text pCrits;
        public Critical.MechPart part;

        Color mechPartLabel_defaultColor;

        public MLDiagramPart(MechlabLayoutDiagram ownr, RectTransform colParent, float height, string title, Critical.MechPart prt)
        {
            owner = ownr;
            part = prt;
            main = CreateImageRect(colParent);
            main.sprite = mainUI.mLabContainer2;
            main.type = Image.Type.Sliced;

            // Only HD mode shows a backdrop behind each part. In Classic it is transparent.
            if (owner.diagramMode == MechlabLayoutDiagram.DiagramMode.HD)
            {
                main.color = Color.gray;
            }
            else
            {
                main.color = Color.clear;
            }

            var tabVLG = main.gameObject.AddComponent<VerticalLayoutGroup>();
            tabVLG.childForceExpandHeight = false;
            tabVLG.childControlHeight = false;
            tabVLG.padding.left = 24;
            tabVLG.padding.right = 24;
            tabVLG.spacing = 2f;

            var tabLE = main.gameObject.AddComponent<LayoutElement>();

            underTitle = CreateImageRect(main.rectTransform);
            underTitle.sprite = mainUI.mLabContainer1;
            underTitle.type = Image.Type.Simple;
            underTitle.color = new Color(1f, 1f, 1f, 0.25f);

            var tabHLG = underTitle.gameObject.AddComponent<HorizontalLayoutGroup>();
            tabHLG.childAlignment = TextAnchor.MiddleLeft;

            SetRectSize(underTitle.rectTransform, 24f, 32);

            pTitle = CreateTextRect(ZFont.GetByName(mainUI.fonts, "lab_large_green"), underTitle.rectTransform);
            pTitle.text = title;
            pTitle.alignment = TextAnchor.MiddleLeft;
            // The text's starting color is captured before any highlight so Update can restore it
            // when the part is deselected.
            mechPartLabel_defaultColor = pTitle.color;
            pTitle.raycastTarget = false;

            pCrits = CreateTextRect(ZFont.GetByName(mainUI.fonts, "lab_large_green"), underTitle.rectTransform);
            pCrits.text = "0/0";
            pCrits.alignment = TextAnchor.MiddleRight;
            pCrits.raycastTarget = false;

            var mdp_btn = underTitle.gameObject.AddComponent<Button>();
            // Clicking a header makes that location the diagram's selected part.
            mdp_btn.onClick.AddListener(delegate
            {
                owner.mechPart = part;
                mainUI.mechLab.Sound_Move();
            });
            var mdp_ht = underTitle.gameObject.AddComponent<UIHoverTool>();
            mdp_ht.HoverCommands += delegate
            {
                mainUI.mechLab.Sound_RolloverTick();
            };
        }

        public void Update()
        {
            if (mainUI.mechLab != null)
            {
                if (mainUI.mechLab.page != MechLab.Page.Groups)
                {
                    // The header shows used/total. With 12 slots and 5 still free it reads "7/12".
                    float cSize = Critical.DefaultCriticalSpace(part, owner.variant);
                    pCrits.text = (cSize - Critical.AvailableCriticalSpaceOnPart(owner.variant, this.part)) + "/" + cSize;
                }
                else
                {
                    // On the Groups page the slot count is blanked.
                    pCrits.text = null;
                }
            }

            if (owner.mechPart == part)
            {
                pTitle.color = Color.yellow;
                // The selected part's header is brightened. All others get a clear backing, which
                // overrides the 0.25 alpha set at creation.
                underTitle.color = new Color(1f, 1f, 1f, 0.5f);
            }
            else
            {
                pTitle.color = mechPartLabel_defaultColor;
                underTitle.color = Color.clear;
            }
        }
    }

    public partial class CriticalLabItem 
    {
        /// <summary>
        /// This is either an MLDiagramPart or a RectTransform. panel and parentContainerRect each
        /// read the form they understand.
        /// </summary>
        private object parentContainer;
        MLDiagramPart _panel;
        /// <summary>
        /// This holds an installed Critical or a CriticalBlueprint. The accessors below handle both
        /// and fall back to 0, null or a placeholder for anything else.
        /// </summary>
        public object component;
        public Image main;
        Text specialDeleteButtonFrame;
        Text microWarning;
        Button bttn;
        public Text label;
        public Text tek;
        public Text qty;
        public Text ton;
        public Text crt;
        public Toggle group1;
        public Toggle group2;
        public Toggle group3;
        public Toggle group4;
        public Toggle group5;
        public Toggle group6;
        public ItemTabSizes minMaxHeight;
        public float height;
        bool fatCritical;
        public Storage storage;
        /// <summary>
        /// This is null when the item is not attached to a diagram part.
        /// </summary>
        public Variant subjectMech
        {
            get
            {
                if (panel != null)
                {
                    return panel.owner.variant;
                }
                return null;
            }
        }

        public MLDiagramPart panel
        {
            get
            {
                // Once an MLDiagramPart is found it is cached in _panel and not re-read from
                // parentContainer.
                if (_panel == null)
                {
                    if (parentContainer != null)
                    {
                        if (parentContainer is MLDiagramPart)
                        {
                            _panel = parentContainer as MLDiagramPart;
                        }
                    }
                }
                return _panel;
            }
        }
        RectTransform parentContainerRect
        {
            get
            {
                if (panel!=null)
                {
                    return panel.main.rectTransform;
                }
                else
                {
                    // Without a panel, the container is used directly if it is a RectTransform.
                    // Otherwise this is null.
                    RectTransform rectPanel = null;
                    if (parentContainer != null)
                    {
                        if (parentContainer is RectTransform)
                        {
                            rectPanel = parentContainer as RectTransform;
                        }
                    }
                    return rectPanel;
                }
            }
        }

        bool parentAllowsFatCriticals
        {
            get
            {
                if (panel!=null)
                {
                    return panel.owner.fatCriticalDisplay;
                }
                return false;
            }
        }
        bool fAllowFatCriticals
            
        {
            get
            {
                if (parentAllowsFatCriticals)
                {
                    if (fatCritical)
                    {
                        return parentAllowsFatCriticals;
                    }
                    else
                    {
                        return fatCritical;
                    }
                }
                else
                {
                    return fatCritical;
                }
            }
        }

        public float weight
        {
            get
            {
                if (component != null)
                {
                    if (component is Critical)
                    {
                        return (component as Critical).weight;
                    }
                    else if (component is CriticalBlueprint)
                    {
                        return (component as CriticalBlueprint).weight;
                    }
                }

                return 0;
            }
        }

        public CriticalBlueprint blueprint
        {
            get
            {
                if (component != null)
                {
                    if (component is CriticalBlueprint)
                    {
                        return (component as CriticalBlueprint);
                    }
                    else if (component is Critical)
                    {
                        return (component as Critical).blueprint;
                    }
                }
                return null;
            }
        }
        public Critical critical
        {
            get
            {
                if (component != null)
                {
                    if (component is Critical)
                    {
                        return (component as Critical);
                    }
                }
                return null;
            }
        }

        public int crits
        {
            get
            {
                if (component!=null)
                {
                    if (component is Critical)
                    {
                        Critical temp = (component as Critical);
                        // An installed critical reports its count only when placed on a panel.
                        // Otherwise crits is 0.
                        if (panel!=null)
                        {
                            return temp.criticals;
                        }
                    }else if (component is CriticalBlueprint)
                    {
                        return (component as CriticalBlueprint).critsTotal;
                    }
                }

                return 0;
            }
        }
        public int factoryCrits
        {
            get
            {
                if (component != null)
                {
                    if (component is Critical)
                    {
                        Critical temp = (component as Critical);
                        if (panel!=null)
                        {
                            // Split modular items count one slot per location. Other items use
                            // what the blueprint needs on this panel's part.
                            if (temp.blueprint.isSplitModularCustomizable)
                            {
                                return 1;
                            }
                            return this.blueprint.CriticalsNeeded(panel.part, critical.ownerVariant);
                        }
                    }
                    else if (component is CriticalBlueprint)
                    {
                        return (component as CriticalBlueprint).critsTotal;
                    }
                }

                return 0;
            }
        }

        public string componentName
        {
            get
            {
                if (component != null)
                {
                    if (component is Critical)
                    {
                        return (component as Critical).blueprint.name;
                    }
                    else if (component is CriticalBlueprint)
                    {
                        return (component as CriticalBlueprint).name;
                    }
                }

                // Returned when component is null or of neither known type.
                return "????";
            }
        }

        public MechLab mechLab
        {
            get
            {
                return mainUI.mechLab;
            }
        }
        Color textColorGreen;
        Color textColorGray;
        Color textColorYellow;
        bool _groupsDisplay;
        bool _statLabelDisplay;
    }
}
