/*
 * Builds the options screen and ties each control to the shared settings object reached through
 * reader.quickSettings. Start fills the Graphics, Audio and Controls panels with rows. Each
 * widget's starting value is set in a way that does not fire its change handler, and the handlers
 * then write changes back; some also save, or move the UI into the resolution-change stage.
 * TabChange switches the visible panel and the highlighted tab using the section field, which the
 * sectionPanel and sectionTab properties read. A Pirate's Moon folder can come from the text
 * field, the enable toggle or an asynchronous file dialog. Each of these is checked through
 * TestPMLocation, and a flag cleared by a coroutine one second later keeps the dialog from being
 * requested twice in a row. Update pins the menu's rectangle to the current UI size every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Mech3DotNet.Zbd;
using SFB;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Samples.RebindUI;
using UnityEngine.UI;

public class OptionsMenu : MonoBehaviour
{
    /// <summary>
    /// Identifies a tab. The section field holds the one shown, and sectionPanel and sectionTab map
    /// each value to its panel and its button.
    /// </summary>
    public enum Section
    {
        Graphics,
        Audio,
        Controls,
        System
    }

    /// <summary>
    /// One tab button per Section value. Start wires each to TabChange, and TabChange draws the
    /// selected one with its transition turned off and a black image.
    /// </summary>
    public Button tabButton_Graphics;
    public Button tabButton_Audio;
    public Button tabButton_Controls;
    public Button tabButton_System;

    /// <summary>
    /// Only one of these panels is active at a time. Start adds rows to the Graphics, Audio and
    /// Controls panels. The Controls rows go into a scroll view parented under section_Controls.
    /// </summary>
    public RectTransform section_Graphics;
    public RectTransform section_Audio;
    public RectTransform section_Controls;
    public RectTransform section_System;

    /// <summary>
    /// Folder text field and enable toggle for Pirate's Moon data. Both pass through TestPMLocation
    /// before a location is stored or the data is enabled.
    /// </summary>
    public InputField pmLocation;
    public Toggle usePM;

    /// <summary>
    /// TabChange hides whichever panel this value names before it switches. The starting value
    /// should therefore be the panel that is active when the menu first appears.
    /// </summary>
    public Section section = Section.Graphics;
    /// <summary>
    /// tabColors is put back onto a tab button when it stops being the selected tab, so its normal
    /// color decides how unselected tabs look.
    /// </summary>
    public ColorBlock tabColors;
    public ColorBlock tabColorsSel;

    /// <summary>
    /// Gathers the GameObjects of the dropdowns and control rows as Start creates them.
    /// </summary>
    List<GameObject> optionsPanelOccludables;

    /// <summary>
    /// True from the moment SelectPMFolder requests the file dialog until ReEnablePMBrowseAfter
    /// clears it one second later. Calls made in that window return at once.
    /// </summary>
    bool dontOpenAgain = false;
    /// <summary>
    /// Builds every row once, in a fixed order: tab wiring first, then the Pirate's Moon handlers
    /// and their seeded values, then the Graphics, Audio and Controls rows. The menu registers
    /// itself with MainUI only at the very end, after all rows exist.
    /// </summary>
    void Start()
    {
        // Created before any row is built, because the dropdown and row blocks below add to it.
        optionsPanelOccludables = new List<GameObject>();
        // Each tab button passes its own fixed Section value. A click on the tab already shown
        // does nothing, because TabChange ignores a value equal to section.
        tabButton_Graphics.onClick.AddListener(() =>
        {
            TabChange(Section.Graphics);
        });
        tabButton_Audio.onClick.AddListener(() =>
        {
            TabChange(Section.Audio);
        });
        tabButton_Controls.onClick.AddListener(() =>
        {
            TabChange(Section.Controls);
        });
        tabButton_System.onClick.AddListener(() =>
        {
            TabChange(Section.System);
        });
        
        // Runs when editing of the folder field ends. TestPMLocation shows its own success or
        // failure message. On failure the field is emptied without firing events, and the stored
        // location stays unchanged. On success the typed path is stored and the settings are
        // saved.
        pmLocation.onEndEdit.AddListener((a) =>
        {
            if (!TestPMLocation(pmLocation.text))
            {
                pmLocation.SetTextWithoutNotify("");
            }
            else
            {
                reader.quickSettings.pmLocation = pmLocation.text;
                Main.reader.SaveSettings();
            }
        });
        // Turning the toggle on only sticks if a non-empty stored location passes TestPMLocation.
        // Otherwise the toggle is flipped back without firing this handler again, and the setting
        // is forced to false. Turning it off always clears the setting.
        usePM.onValueChanged.AddListener((a) =>
        {
            if (usePM.isOn)
            {
                // Null and empty are caught first so that TestPMLocation is never asked to load
                // from a path that would be just "/zbd".
                switch (reader.quickSettings.pmLocation)
                {
                    case "":
                    case null:
                    {
                        usePM.SetIsOnWithoutNotify(false);
                        reader.quickSettings.usePMData = false;
                        break;
                    }
                    default:
                    {
                        // A stored location that no longer loads is treated the same as having
                        // none. TestPMLocation also shows its failure message in this case.
                        if (!TestPMLocation(reader.quickSettings.pmLocation))
                        {
                            usePM.SetIsOnWithoutNotify(false);
                            reader.quickSettings.usePMData = false;

                        }
                        else
                        {
                            reader.quickSettings.usePMData = true;
                        }
                        break;
                    }
                }
            }
            else
            {
                // Turning the toggle off needs no check, so the setting is cleared directly.
                reader.quickSettings.usePMData = false;
            }
        });
        // These are seeded after the listeners are attached, but without notification. This keeps
        // TestPMLocation from running, and from showing a message box, every time the menu is
        // built.
        pmLocation.SetTextWithoutNotify(reader.quickSettings.pmLocation);
        usePM.SetIsOnWithoutNotify(reader.quickSettings.usePMData);
        // LIST ALL CONTROLSETUP IN RESPECTIVE TAB
        {
            // Row widths are derived from the UI width. For example, with w = 1024, a standard row
            // is 1024 - 256 = 768 wide and a wide toggle row is 2048 - 256 = 1792 wide.
            float w = MainUI.uiWidth;
            // Shared by every Graphics handler that refuses to act while the options screen was
            // opened from inside a mission.
            string onMissionWarning = "Exit the ongoing mission before changing this setting.";
            { // QUALITY
                // Quality row: a label, a flexible spacer, then a dropdown of fixed preferred
                // width. The spacer soaks up the spare width, which pushes the dropdown to the
                // right end of the row.
                var v = MainUI.AutoHTab(section_Graphics, false, true);
                MainUI.SetRectSize(v, w - 64 * 4, 64);
                v.gameObject.GetComponent<Image>().color = Color.clear;
                var label = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), v);
                label.text = "Quality: ";
                label.gameObject.AddComponent<LayoutElement>();
                // An empty rect with flexibleWidth 1 takes all leftover width in the row's layout.
                // The label and the dropdown therefore stay at their preferred sizes.
                RectTransform rightAlign = MainUI.CreateEmptyRect(v);
                LayoutElement rightFlexible = rightAlign.gameObject.AddComponent<LayoutElement>();
                rightFlexible.flexibleWidth = 1;
                {
                    // The dropdown is a copy of a template from MainUI. Its options are replaced
                    // below, so only its look carries over.
                    var quals = ui.DropDownCopy();
                    quals.gameObject.transform.SetParent(v, false);
                    quals.transform.localPosition = new Vector3(-uiWidth/2, uiHeight/2);
                    quals.transform.Translate(0, 0, 0, Space.Self);
                    LayoutElement le = quals.gameObject.AddComponent<LayoutElement>();
                    // A preferred width of 224 matches the sliders elsewhere in the menu, so
                    // controls in different rows line up at the same width.
                    le.preferredWidth = 224;
                    quals.ClearOptions();
                    var newOptions = new List<Dropdown.OptionData>();
                    Dropdown.OptionData newOption = null;
                    // Options are added in the order of QualitySettings.names. Dropdown index n
                    // therefore equals quality level n, which lets the handler pass quals.value
                    // straight to SetQualityLevel.
                    foreach (var name in QualitySettings.names)
                    {
                        newOption = new Dropdown.OptionData(name);
                        newOptions.Add(newOption);
                    }
                    quals.AddOptions(newOptions);
                    // Shows the active quality level without firing the change handler.
                    quals.SetValueWithoutNotify(QualitySettings.GetQualityLevel());
                    quals.onValueChanged.AddListener((a) =>
                    {
                        // The check uses the stage the options screen will return to. If that
                        // stage is a running mission, only the warning appears and the quality
                        // level is left as it was.
                        if (ui.stage_returnFromOptions == MainUI.Stage.InGame)
                        {
                            MessageBox.QuickMessageBox(onMissionWarning);
                        }
                        else
                        {
                            QualitySettings.SetQualityLevel(quals.value);
                        }
                    });
                    // The dropdown's GameObject is collected here, not its row.
                    optionsPanelOccludables.Add(quals.gameObject);
                }
                var x = MainUI.AutoHTab(section_Graphics, false, true);
                MainUI.SetRectSize(x, w - 64 * 4, 64);
                x.gameObject.GetComponent<Image>().color = Color.clear;
                var label2 = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                label2.text = "Resolutions: ";
                label2.gameObject.AddComponent<LayoutElement>();
                RectTransform rightAlign2 = MainUI.CreateEmptyRect(x);
                LayoutElement rightFlexible2 = rightAlign2.gameObject.AddComponent<LayoutElement>();
                rightFlexible2.flexibleWidth = 1;
                {
                    var reses = ui.DropDownCopy();
                    reses.gameObject.transform.SetParent(x, false);
                    reses.transform.localPosition = new Vector3(-uiWidth/2, uiHeight/2);
                    reses.transform.Translate(0, 0, 0, Space.Self);
                    LayoutElement le = reses.gameObject.AddComponent<LayoutElement>();
                    le.preferredWidth = 224;
                    {
                        // The key is the resolution's index in Screen.resolutions. The filter
                        // below skips small modes but keeps counting, so the keys stay valid
                        // indices into that array.
                        var resolutions = new Dictionary<int, Resolution>();
                        int id = 0;
                        // For example, with modes 800x600, 1024x768, 1280x720 and 1920x1080, only
                        // keys 1 and 3 are kept, because 1280x720 fails the height test. The
                        // dropdown then shows two entries, and option 1 maps to key 3.
                        foreach (var r in Screen.resolutions)
                        {
                            if (r.width >= 1024 && r.height >= 768)
                            {
                                resolutions.Add(id, r);
                            }
                            id++;
                        }
                        reses.ClearOptions();
                        var newOptions = new List<Dropdown.OptionData>();
                        // -1 means no listed mode equals the current one. This happens, for
                        // example, when the current mode was filtered out by the size test. The
                        // dropdown then keeps the default selection AddOptions leaves.
                        int currentRes = -1;
                        Dropdown.OptionData newOption = null;
                        int a = 0;
                        foreach (var resolution in resolutions)
                        {
                            var r = resolution.Value;
                            newOption = new Dropdown.OptionData(r.width.ToString() + " x " + r.height.ToString() + " at " + r.refreshRate.ToString() + "Hz");
                            newOptions.Add(newOption);
                            var c = Screen.currentResolution;
                            // A match needs width, height and refresh rate to be equal. Two modes
                            // that differ only in refresh rate get separate entries, and only the
                            // exact one is preselected.
                            if (c.width == r.width && c.height == r.height && c.refreshRate == r.refreshRate)
                            {
                                currentRes = a;
                            }
                            a++;
                        }
                        reses.AddOptions(newOptions);
                        if (currentRes != -1)
                        {
                            reses.SetValueWithoutNotify(currentRes);
                        }
                        // Turns the chosen option index back into a Screen.resolutions index. It
                        // walks the same unchanged dictionary in the same order used to build the
                        // options and counts entries until it reaches reses.value.
                        reses.onValueChanged.AddListener((a) =>
                        {
                            if (ui.stage_returnFromOptions == MainUI.Stage.InGame)
                            {
                                MessageBox.QuickMessageBox(onMissionWarning);
                            }
                            else
                            {
                                int resolutionKey = -1;
                                int optionIndex = 0;
                                // With the earlier example, selecting option 1 skips key 1 at
                                // count 0 and stops on key 3 at count 1. That key is then passed
                                // on.
                                foreach (var resolution in resolutions)
                                {
                                    if (optionIndex == reses.value)
                                    {
                                        resolutionKey = resolution.Key;
                                        break;
                                    }
                                    optionIndex++;
                                }
                                // The stage is switched to ChangeRes before the change is
                                // requested, and the settings are saved after it.
                                ui.stage = MainUI.Stage.ChangeRes;
                                Main.reader.ChangeResExt(resolutionKey, -1);
                                reader.SaveSettings();
                            }
                        });
                        optionsPanelOccludables.Add(reses.gameObject);
                        
                        // A wide row from QuickToggle. It is placed in section_Graphics directly,
                        // after the quality and resolution rows.
                        var scaleToggle = QuickToggle("Proportional UI size  ", MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), section_Graphics, w * 2 - 64 * 4);
                        // The box is checked exactly when uiScale is 1. Any other stored value
                        // shows as unchecked.
                        scaleToggle.SetIsOnWithoutNotify(reader.quickSettings.uiScale == 1);
                        scaleToggle.onValueChanged.AddListener((a) =>
                        {
                            // Acts only while the options screen is the current stage.
                            if (ui.stage == MainUI.Stage.Options)
                            {
                                if (ui.stage_returnFromOptions == MainUI.Stage.InGame)
                                {
                                    MessageBox.QuickMessageBox(onMissionWarning);
                                }
                                else
                                {
                                    // Flips uiScale between 1 and 0 from the stored value, not
                                    // from the toggle state. A stored 0 becomes 1, and a stored 1
                                    // becomes 0.
                                    if (reader.quickSettings.uiScale == 1)
                                    {
                                        reader.quickSettings.uiScale = 0;
                                    }
                                    else
                                    {
                                        reader.quickSettings.uiScale = 1;
                                    }
                                    // The same stage switch and call as the resolution dropdown,
                                    // but with -1 for both arguments in place of a resolution key.
                                    ui.stage = MainUI.Stage.ChangeRes;
                                    Main.reader.ChangeResExt(-1, -1);
                                    reader.SaveSettings();
                                }
                            }
                        });
                    }
                }
            }
            { // MASTER VOLUME
                // Volume row: a fixed-width label, a flexible dark bar that fills the middle, a
                // number and a 0..1 slider. The sound and music rows below repeat this layout for
                // their own settings.
                var x = MainUI.AutoHTab(section_Audio, false, true);
                MainUI.SetRectSize(x, w - 64 * 4, 64);
                x.gameObject.GetComponent<Image>().color = Color.clear;
                var label = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                label.text = "Master volume";
                label.alignment = TextAnchor.MiddleLeft;
                LayoutElement labelLayout = label.gameObject.AddComponent<LayoutElement>();
                labelLayout.flexibleWidth = 0;
                Image line = MainUI.CreateImageRect(x);
                line.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                line.color = new Color(0, 0, 0, 0.5f);
                LayoutElement lineLayout = line.gameObject.AddComponent<LayoutElement>();
                lineLayout.flexibleWidth = 1;
                Text number = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                number.alignment = TextAnchor.MiddleRight;
                LayoutElement numberLayout = number.gameObject.AddComponent<LayoutElement>();
                numberLayout.flexibleWidth = 0;
                Slider s = ui.SliderCopy();
                // The range is set to 0..1 so the slider value can be stored as the volume
                // directly.
                s.minValue = 0; s.maxValue = 1;
                s.transform.SetParent(x, false);
                MainUI.SetRectSize(s.transform as RectTransform, 128, 18);
                LayoutElement le2 = s.gameObject.AddComponent<LayoutElement>();
                le2.preferredWidth = 224;
                // Seeded without notification, so the stored value is not rewritten while the menu
                // is being built.
                s.SetValueWithoutNotify(reader.quickSettings.masterVolume);
                // Rounds the value to two decimals for display. For example, 0.756 becomes 75.6,
                // which rounds to 76, and dividing by 100 gives "0.76".
                number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.masterVolume * 100) / 100).ToString();
                // Writes the slider value into quickSettings and refreshes the number on every
                // change.
                s.onValueChanged.AddListener((a) => {
                    reader.quickSettings.masterVolume = s.value;
                    number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.masterVolume * 100) / 100).ToString();
                });
            }
            { // SOUND VOLUME
                // Same layout as the master row, bound to soundVolume.
                var x = MainUI.AutoHTab(section_Audio, false, true);
                MainUI.SetRectSize(x, w - 64 * 4, 64);
                x.gameObject.GetComponent<Image>().color = Color.clear;
                var label = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                label.text = "Sound volume";
                label.alignment = TextAnchor.MiddleLeft;
                LayoutElement labelLayout = label.gameObject.AddComponent<LayoutElement>();
                labelLayout.flexibleWidth = 0;
                Image line = MainUI.CreateImageRect(x);
                line.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                line.color = new Color(0, 0, 0, 0.5f);
                LayoutElement lineLayout = line.gameObject.AddComponent<LayoutElement>();
                lineLayout.flexibleWidth = 1;
                Text number = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                number.alignment = TextAnchor.MiddleRight;
                LayoutElement numberLayout = number.gameObject.AddComponent<LayoutElement>();
                numberLayout.flexibleWidth = 0;
                Slider s = ui.SliderCopy();
                s.minValue = 0; s.maxValue = 1;
                s.transform.SetParent(x, false);
                MainUI.SetRectSize(s.transform as RectTransform, 128, 18);
                LayoutElement le2 = s.gameObject.AddComponent<LayoutElement>();
                le2.preferredWidth = 224;
                s.SetValueWithoutNotify(reader.quickSettings.soundVolume);
                number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.soundVolume * 100) / 100).ToString();
                s.onValueChanged.AddListener((a) => {
                    reader.quickSettings.soundVolume = s.value;
                    number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.soundVolume * 100) / 100).ToString();
                });
            }
            { // MUSIC VOLUME
                // Same layout as the master row, bound to musicVolume. Unlike the other two, the
                // row's background image color is left as created.
                var x = MainUI.AutoHTab(section_Audio, false, true);
                MainUI.SetRectSize(x, w - 64 * 4, 64);
                var label = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                label.text = "Music volume";
                label.alignment = TextAnchor.MiddleLeft;
                LayoutElement labelLayout = label.gameObject.AddComponent<LayoutElement>();
                labelLayout.flexibleWidth = 0;
                Image line = MainUI.CreateImageRect(x);
                line.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                line.color = new Color(0, 0, 0, 0.5f);
                LayoutElement lineLayout = line.gameObject.AddComponent<LayoutElement>();
                lineLayout.flexibleWidth = 1;
                Text number = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                number.alignment = TextAnchor.MiddleRight;
                LayoutElement numberLayout = number.gameObject.AddComponent<LayoutElement>();
                numberLayout.flexibleWidth = 0;
                Slider s = ui.SliderCopy();
                s.minValue = 0; s.maxValue = 1;
                s.transform.SetParent(x, false);
                MainUI.SetRectSize(s.transform as RectTransform, 128, 18);
                LayoutElement le2 = s.gameObject.AddComponent<LayoutElement>();
                le2.preferredWidth = 224;
                s.SetValueWithoutNotify(reader.quickSettings.musicVolume);
                number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.musicVolume * 100) / 100).ToString();
                s.onValueChanged.AddListener((a) => {
                    reader.quickSettings.musicVolume = s.value;
                    number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.musicVolume * 100) / 100).ToString();
                });
            }
            { // BETTY WEAPON SPEECH
                // Unlike the volume sliders, this toggle saves the settings as soon as it changes.
                var bettyWeaponsToggle = QuickToggle("Betty weapon speech  ", MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), section_Audio, w * 2 - 64 * 4);
                bettyWeaponsToggle.SetIsOnWithoutNotify(reader.quickSettings.bettyWeapons);
                bettyWeaponsToggle.onValueChanged.AddListener((a) =>
                {
                    reader.quickSettings.bettyWeapons = bettyWeaponsToggle.isOn;
                    reader.SaveSettings();
                });
            }
            // Row height for the first Controls rows. The movement-axis rows below raise it to 64.
            float tabHeight = 40;
            // The Controls panel scrolls. Rows are added to scroll.content, not to
            // section_Controls itself.
            ScrollRect scroll = ui.NewScrollRect();
            scroll.transform.SetParent(section_Controls, false);
            RectTransform srParent = scroll.content;
            scroll.gameObject.GetComponent<Image>().color = Color.clear;
            // The vertical layout stacks the rows, and the fitter sizes the content to its
            // preferred height. Together they give the scroll view a content height that grows
            // with every row added.
            VerticalLayoutGroup contentLayout = srParent.gameObject.AddComponent<VerticalLayoutGroup>();
            contentLayout.padding.left = 16;
            contentLayout.padding.right = 16;
            ContentSizeFitter contentFitter = srParent.gameObject.AddComponent<ContentSizeFitter>();
            contentFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            contentFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            scroll.verticalScrollbar.image.sprite = ui.mLabContainer3;
            scroll.verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;
            // Titles, separators and rows appear in the order these calls are made, because the
            // vertical layout follows sibling order.
            TitleLabel("C O N T R O L S   S E T U P", MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), srParent);
            { // CONFINE MOUSE TO GAME WINDOW 
                // Wide row with a right-aligned 200-unit label followed by a 16-unit toggle.
                var x = MainUI.AutoHTab(srParent, false, true);
                MainUI.SetRectSize(x, w * 2 - 64 * 4, tabHeight);
                var label = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                label.text = "Confine mouse to game window";
                label.alignment = TextAnchor.MiddleRight;
                LayoutElement labelLayout = label.gameObject.AddComponent<LayoutElement>();
                labelLayout.flexibleWidth = 0;
                label.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);
                Toggle t = ui.CreateToggle();
                t.transform.SetParent(x, false);
                // Seeded without notification. The handler then copies the toggle state into
                // trapMouse. ReEnablePMBrowseAfter reads trapMouse to choose the cursor lock mode.
                t.SetIsOnWithoutNotify(reader.quickSettings.trapMouse);
                t.onValueChanged.AddListener((a) =>
                {
                    reader.quickSettings.trapMouse = t.isOn;
                });
                LayoutElement tl = t.gameObject.AddComponent<LayoutElement>();
                tl.preferredWidth = 16;
                optionsPanelOccludables.Add(x.gameObject);
            }
            { // CONTROL REBINDING
                // A 4-wide, 16-tall spacer that separates the mouse row from the binding rows.
                QuickSeparator(srParent, 16, 4);
                // Only the actions of this PlayerInput's current action map get rows.
                PlayerInput firstUser = Main.reader.inputs;
                // One overlay shared by every binding row. It is parented to the main page rather
                // than the scroll content, covers the full UI size at 50% black, and starts
                // hidden. Every RebindActionUI receives it as rebindOverlay.
                var rebindedKeyTab = MainUI.CreateImageRect(ui.page_Main.transform);
                rebindedKeyTab.gameObject.SetActive(false);
                MainUI.SetRectSize(rebindedKeyTab.rectTransform, uiWidth, uiHeight);
                // Offset left by one UI width, the same horizontal offset Update applies to this
                // menu.
                rebindedKeyTab.transform.localPosition = new Vector3(-uiWidth, 0);
                rebindedKeyTab.color = new Color(0, 0, 0, 0.5f);
                // Receives the prompt text of every binding. Its overflow modes let long prompts
                // spill past the rect instead of wrapping or being cut off.
                var rebindedKeyLabel = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), rebindedKeyTab.transform);
                rebindedKeyLabel.horizontalOverflow = HorizontalWrapMode.Overflow;
                rebindedKeyLabel.verticalOverflow = VerticalWrapMode.Overflow;
                rebindedKeyLabel.alignment = TextAnchor.MiddleCenter;
                // Builds one row per action: a name label, a thin divider that acts as a button,
                // one box per binding that is not part of a composite, and a flexible filler at
                // the end.
                foreach (var action in firstUser.currentActionMap.actions)
                {
                    RectTransform rect = MainUI.AutoHTab(srParent, false, true);
                    MainUI.SetRectSize(rect, w, tabHeight);
                    rect.gameObject.GetComponent<Image>().color = Color.clear;
                    Text label = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), rect);
                    label.text = action.name;
                    label.alignment = TextAnchor.MiddleLeft;
                    LayoutElement labelL = label.gameObject.AddComponent<LayoutElement>();
                    labelL.preferredWidth = 192;
                    // The divider image is tiled from a line sprite and given a 2-unit preferred
                    // height. Its button colors leave it invisible until it is highlighted or
                    // pressed.
                    Image divider = MainUI.CreateImageRect(rect);
                    divider.sprite = ui.main_line1;
                    divider.type = Image.Type.Tiled;
                    MainUI.SetRectSize(divider.rectTransform, 128, 24);
                    LayoutElement dividerL = divider.gameObject.AddComponent<LayoutElement>();
                    dividerL.preferredHeight = 2;
                    dividerL.preferredWidth = 192;
                    dividerL.flexibleWidth = 0;
                    Button dividerButton = divider.gameObject.AddComponent<Button>();
                    dividerButton.colors = new ColorBlock()
                    {
                        highlightedColor = Color.white,
                        normalColor = Color.clear,
                        pressedColor = Color.white,
                        selectedColor = Color.white,
                        colorMultiplier = 1,
                        fadeDuration = 0.125f
                    };
                    // Actions with no bindings still get a row, holding just the label, the
                    // divider and the filler.
                    if (action.bindings.Count > 0)
                    {
                        // Counts every binding, composite parts included. That keeps it equal to
                        // the binding's index in action.bindings, which ApplyBindingOverride
                        // expects.
                        int bindingIndex = 0;
                        foreach (var binding in action.bindings)
                        {
                            // Composite parts get no box of their own. The composite entry itself
                            // is not marked as a part, so it does get a box.
                            if (!binding.isPartOfComposite)
                            {
                                // Binding box, laid out left to right with 8 units of padding on
                                // each side. It holds the binding text and two 18x18 icon buttons.
                                Image rebindBox = MainUI.CreateImageRect(rect);
                                rebindBox.sprite = ui.sprite_dropDownGraphic1;
                                rebindBox.type = Image.Type.Tiled;
                                MainUI.SetRectSize(rebindBox.rectTransform, 128, 32);
                                LayoutElement rebindBoxL = rebindBox.gameObject.AddComponent<LayoutElement>();
                                rebindBoxL.preferredHeight = 32;
                                rebindBoxL.preferredWidth = 128;
                                rebindBoxL.flexibleWidth = 0;

                                var rebindbuttonsGroup = rebindBox.gameObject.AddComponent<HorizontalLayoutGroup>();
                                rebindbuttonsGroup.childForceExpandWidth = false;
                                rebindbuttonsGroup.childForceExpandHeight = false;
                                rebindbuttonsGroup.childAlignment = TextAnchor.MiddleLeft;
                                rebindbuttonsGroup.padding.left = 8;
                                rebindbuttonsGroup.padding.right = rebindbuttonsGroup.padding.left;
                                // Each binding adds its own RebindActionUI to the row's
                                // GameObject, so a row holds as many of these components as it has
                                // boxes. Each button below captures its own instance.
                                RebindActionUI rau = rect.gameObject.AddComponent<RebindActionUI>();
                                // Reset button. It calls ResetToDefault on this binding's
                                // RebindActionUI.
                                var restore = MainUI.CreateImageRect(rebindBox.transform);
                                MainUI.SetRectSize(restore.rectTransform, 18, 18);
                                restore.sprite = ui.sprite_checked;
                                var restoreButton = restore.gameObject.AddComponent<Button>();
                                restoreButton.onClick.AddListener(() =>
                                {
                                    rau.ResetToDefault();
                                });
                                RectTransformToolTip.Create("Reset this binding", restore.rectTransform);
                                // Clear button. It overrides this binding's path with an empty
                                // string.
                                var resize = MainUI.CreateImageRect(rebindBox.transform);
                                MainUI.SetRectSize(resize.rectTransform, 18, 18);
                                resize.sprite = ui.sprite_unchecked;
                                var resizeButton = resize.gameObject.AddComponent<Button>();
                                // bindingIndex is one variable that keeps being incremented, so
                                // the handler needs this per-iteration copy. Without it, every
                                // clear button would see the final count.
                                int thisBindingIndex = bindingIndex;
                                var thisBinding = binding;
                                resizeButton.onClick.AddListener(() =>
                                {
                                    // Clearing a composite clears its parts, not the composite
                                    // entry. For example, with bindings [0 composite, 1 up, 2
                                    // down, 3 left, 4 right, 5 stick], the box for index 0 clears
                                    // indices 1 to 4 and stops at 5, because 5 is not a part.
                                    if (thisBinding.isComposite)
                                    {
                                        // The loop increments before testing, so it starts at the
                                        // first entry after the composite. It ends at the first
                                        // entry that is out of range or not a part.
                                        for (int part = thisBindingIndex; ; )
                                        {
                                            part++;
                                            if (part < action.bindings.Count &&
                                                action.bindings[part].isPartOfComposite)
                                            {
                                                action.ApplyBindingOverride(part, "");
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                        // Returns before the disable, override and enable steps
                                        // that the single-binding path uses.
                                        return;
                                    }
                                    // For a single binding, the action is disabled through the
                                    // component's reference before the override and then enabled
                                    // again.
                                    rau.actionReference.action.Disable();
                                    action.ApplyBindingOverride(thisBindingIndex, "");
                                    action.Enable();
                                });
                                RectTransformToolTip.Create("Clear this binding", resize.rectTransform);
                                
                                // The icons rest at half alpha and go fully opaque when
                                // highlighted or pressed. Both buttons share one block.
                                ColorBlock buttonColors = new ColorBlock()
                                {
                                    normalColor = new Color(1, 1, 1, 0.5f),
                                    selectedColor = new Color(1, 1, 1, 0.5f),
                                    disabledColor = Color.clear,
                                    pressedColor = Color.white,
                                    highlightedColor = new Color(1, 1, 1, 1),
                                    colorMultiplier = 1
                                };
                                restoreButton.colors = buttonColors;
                                resizeButton.colors = buttonColors;
                                
                                // Binding text. It uses a different font from the row label and
                                // fills the space left in the box. It shows "N/A" at first.
                                Text text = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_green"), rebindBox.transform);
                                text.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 96);
                                text.text = "N/A";
                                text.alignment = TextAnchor.MiddleLeft;
                                LayoutElement textLayout = text.gameObject.AddComponent<LayoutElement>();
                                textLayout.flexibleWidth = 1;
                                text.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 24);
                                // The RebindActionUI finds its binding through this reference
                                // together with bindingId, the binding's id as a string.
                                InputActionReference actionReference = InputActionReference.Create(action);
                                rau.actionReference = actionReference;
                                rau.actionLabel = label;
                                rau.bindingId = binding.id.ToString();
                                // Every row points at the same overlay and prompt label created
                                // before the loop.
                                rau.rebindOverlay = rebindedKeyTab.gameObject;
                                rau.rebindPrompt = rebindedKeyLabel;
                                rau.bindingText = text;
                                // Clicking the text disables the action and then starts the
                                // interactive rebind on this binding's component.
                                Button b = text.gameObject.AddComponent<Button>();
                                b.onClick.AddListener(() =>
                                {
                                    rau.actionReference.action.Disable();
                                    rau.StartInteractiveRebind();
                                });
                                // Before these moves the box order is reset, clear, text. After
                                // them it is text, clear, reset, so the icons sit to the right of
                                // the text.
                                resize.transform.SetAsLastSibling();
                                restore.transform.SetAsLastSibling();
                            }
                            // Incremented outside the part check, so skipped composite parts still
                            // advance the index.
                            bindingIndex++;
                        }
                    }
                    // Transparent filler with flexibleWidth 1. It takes up the spare width at the
                    // end of each row.
                    Image e1 = MainUI.CreateImageRect(rect);
                    e1.gameObject.GetComponent<Image>().color = Color.clear;
                    MainUI.SetRectSize(e1.rectTransform, 128, 24);
                    LayoutElement e1L = e1.gameObject.AddComponent<LayoutElement>();
                    e1L.preferredHeight = 2;
                    e1L.preferredWidth = 192;
                    e1L.flexibleWidth = 1;
                    optionsPanelOccludables.Add(rect.gameObject);
                }
            }
            { // MOVEMENT SETUP - TORSO LOOK
                // From here on, each axis has a sensitivity row and a deadzone row, and separators
                // divide the axes.
                TitleLabel("M O V E M E N T   A X E S", MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), srParent);
                // Raises the row height for the axis rows below.
                tabHeight = 64;
                {
                    // Torso twist row: label, bar, number, slider, invert toggle and an "Invert"
                    // label that is also a button. The sign of axisZsens stores the inversion, and
                    // the slider shows only its size.
                    var x = MainUI.AutoHTab(srParent, false, true);
                    MainUI.SetRectSize(x, w - 64 * 4, tabHeight);
                    var label = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                    label.text = "Torso twist sensitivity";
                    label.alignment = TextAnchor.MiddleLeft;
                    LayoutElement labelLayout = label.gameObject.AddComponent<LayoutElement>();
                    labelLayout.flexibleWidth = 0;
                    Image line = MainUI.CreateImageRect(x);
                    line.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                    line.color = new Color(0, 0, 0, 0.5f);
                    LayoutElement lineLayout = line.gameObject.AddComponent<LayoutElement>();
                    lineLayout.flexibleWidth = 1;
                    Text number = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                    number.alignment = TextAnchor.MiddleRight;
                    LayoutElement numberLayout = number.gameObject.AddComponent<LayoutElement>();
                    numberLayout.flexibleWidth = 0;
                    {
                        Toggle axisInvert = ui.CreateToggle();
                        axisInvert.transform.SetParent(x, false);
                        // Checked when the stored sensitivity is negative. The listener is not
                        // attached yet, so this assignment changes nothing in the settings.
                        axisInvert.isOn = reader.quickSettings.axisZsens < 0;
                        LayoutElement le = axisInvert.gameObject.AddComponent<LayoutElement>();
                        le.preferredWidth = 16;
                        // Makes the sign match the toggle without changing the size. For example,
                        // with 0.4 stored, turning inversion on gives -0.4, and turning it off
                        // again gives back 0.4. A value whose sign already matches is left alone.
                        axisInvert.onValueChanged.AddListener((a) =>
                        {
                            if (axisInvert.isOn)
                            {
                                if (reader.quickSettings.axisZsens >= 0)
                                {
                                    reader.quickSettings.axisZsens *= -1;
                                }
                            }
                            else
                            {
                                if (reader.quickSettings.axisZsens < 0)
                                {
                                    reader.quickSettings.axisZsens *= -1;
                                }
                            }
                        });
                        Text invertControlLabel = MainUI.CreateTextRect(
                            MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"),
                            x);
                        invertControlLabel.text = "Invert";
                        invertControlLabel.alignment = TextAnchor.MiddleRight;
                        LayoutElement iclL = invertControlLabel.gameObject.AddComponent<LayoutElement>();
                        iclL.flexibleWidth = 0;
                        invertControlLabel.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);
                        // Clicking the label flips the toggle through isOn, which runs the
                        // toggle's sign handler.
                        Button invert = invertControlLabel.gameObject.AddComponent<Button>();
                        invert.onClick.AddListener(() =>
                        {
                            axisInvert.isOn = !axisInvert.isOn;
                        });
                        
                        // Slider range 0..1 holds the size of the sensitivity. The sign comes from
                        // the toggle.
                        Slider s = ui.SliderCopy();
                        s.minValue = 0; s.maxValue = 1;
                        s.transform.SetParent(x, false);
                        MainUI.SetRectSize(s.transform as RectTransform, 128, 18);
                        LayoutElement le2 = s.gameObject.AddComponent<LayoutElement>();
                        le2.preferredWidth = 224;
                        // Seeded with the absolute value. The plain assignment on the next line
                        // fires nothing either, because the listener is attached further down.
                        s.SetValueWithoutNotify(Mathf.Abs(reader.quickSettings.axisZsens));
                        s.value = Mathf.Abs(reader.quickSettings.axisZsens);
                        // Abs keeps the shown number positive for inverted axes, so -0.4 is
                        // displayed as "0.4".
                        number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisZsens * 100) / 100).ToString();
                        // Stores the slider value with the toggle's sign. For example, 0.7 with
                        // inversion on is stored as -0.7, and then the toggle is synced from the
                        // stored sign.
                        s.onValueChanged.AddListener((a) => {
                            if (axisInvert.isOn)
                            {
                                reader.quickSettings.axisZsens = -s.value;
                            }
                            else
                            {
                                reader.quickSettings.axisZsens = s.value;
                            }
                            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisZsens * 100) / 100).ToString();
                            // Setting isOn here runs the toggle handler, which finds the sign
                            // already correct. At a slider value of 0 with inversion on, the
                            // stored value is -0, which is not below zero, so the toggle ends up
                            // off.
                            axisInvert.isOn = reader.quickSettings.axisZsens < 0;
                        });
                        // Reorders the children to label, bar, number, slider, toggle, "Invert",
                        // so the invert controls sit after the slider.
                        axisInvert.transform.SetAsLastSibling();
                        invert.transform.SetAsLastSibling();
                    }
                    optionsPanelOccludables.Add(x.gameObject);
                }
                {
                    // Deadzone row for the same axis. Its slider stores axisZdeadZone as is and
                    // keeps the range of the copied slider, since none is set here.
                    var x = MainUI.AutoHTab(srParent, false, true);
                    MainUI.SetRectSize(x, w - 64 * 4, tabHeight);
                    var label = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                    label.text = "Deadzone";
                    label.alignment = TextAnchor.MiddleLeft;
                    LayoutElement labelLayout = label.gameObject.AddComponent<LayoutElement>();
                    labelLayout.flexibleWidth = 0;
                    Image line = MainUI.CreateImageRect(x);
                    line.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                    line.color = new Color(0, 0, 0, 0.5f);
                    LayoutElement lineLayout = line.gameObject.AddComponent<LayoutElement>();
                    lineLayout.flexibleWidth = 1;
                    Text number = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                    number.alignment = TextAnchor.MiddleRight;
                    LayoutElement numberLayout = number.gameObject.AddComponent<LayoutElement>();
                    numberLayout.flexibleWidth = 0;
                    {
                        Slider s = ui.SliderCopy();
                        s.transform.SetParent(x, false);
                        MainUI.SetRectSize(s.transform as RectTransform, 128, 18);
                        LayoutElement le2 = s.gameObject.AddComponent<LayoutElement>();
                        le2.preferredWidth = 224;
                        s.SetValueWithoutNotify(reader.quickSettings.axisZdeadZone);
                        s.value = reader.quickSettings.axisZdeadZone;
                        number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisZdeadZone * 100) / 100).ToString();
                        s.onValueChanged.AddListener((a) => {
                            reader.quickSettings.axisZdeadZone = s.value;
                            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisZdeadZone * 100) / 100).ToString();
                        });
                        // A 64-unit spacer on the right end of the row.
                        RectTransform rightAlign = MainUI.CreateEmptyRect(x);
                        rightAlign.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                        LayoutElement rightLayout = rightAlign.gameObject.AddComponent<LayoutElement>();
                        rightLayout.preferredWidth = 64;
                    }
                    optionsPanelOccludables.Add(x.gameObject);
                }
                QuickSeparator(srParent, 16, 4);
                { // MOVEMENT SETUP - TORSO PITCH
                    // Pitch row. It works like the twist row, but stores its sign and size in
                    // axisYsens.
                    var x = MainUI.AutoHTab(srParent, false, true);
                    MainUI.SetRectSize(x, w - 64 * 4, tabHeight);
                    var label = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                    label.text = "Torso pitch sensitivity";
                    label.alignment = TextAnchor.MiddleLeft;
                    LayoutElement labelLayout = label.gameObject.AddComponent<LayoutElement>();
                    labelLayout.flexibleWidth = 0;
                    Image line = MainUI.CreateImageRect(x);
                    line.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                    line.color = new Color(0, 0, 0, 0.5f);
                    LayoutElement lineLayout = line.gameObject.AddComponent<LayoutElement>();
                    lineLayout.flexibleWidth = 1;
                    Text number = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                    number.alignment = TextAnchor.MiddleRight;
                    LayoutElement numberLayout = number.gameObject.AddComponent<LayoutElement>();
                    numberLayout.flexibleWidth = 0;
                    {
                        Toggle axisInvert = ui.CreateToggle();
                        axisInvert.transform.SetParent(x, false);
                        axisInvert.isOn = reader.quickSettings.axisYsens < 0;
                        LayoutElement le = axisInvert.gameObject.AddComponent<LayoutElement>();
                        le.preferredWidth = 16;
                        axisInvert.onValueChanged.AddListener((a) =>
                        {
                            if (axisInvert.isOn)
                            {
                                if (reader.quickSettings.axisYsens >= 0)
                                {
                                    reader.quickSettings.axisYsens *= -1;
                                }
                            }
                            else
                            {
                                if (reader.quickSettings.axisYsens < 0)
                                {
                                    reader.quickSettings.axisYsens *= -1;
                                }
                            }
                        });
                        Text invertControlLabel = MainUI.CreateTextRect(
                            MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"),
                            x);
                        invertControlLabel.text = "Invert";
                        invertControlLabel.alignment = TextAnchor.MiddleRight;
                        LayoutElement iclL = invertControlLabel.gameObject.AddComponent<LayoutElement>();
                        iclL.flexibleWidth = 0;
                        invertControlLabel.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);
                        Button invert = invertControlLabel.gameObject.AddComponent<Button>();
                        invert.onClick.AddListener(() =>
                        {
                            axisInvert.isOn = !axisInvert.isOn;
                        });
                        
                        Slider s = ui.SliderCopy();
                        s.minValue = 0; s.maxValue = 1;
                        s.transform.SetParent(x, false);
                        MainUI.SetRectSize(s.transform as RectTransform, 128, 18);
                        LayoutElement le2 = s.gameObject.AddComponent<LayoutElement>();
                        le2.preferredWidth = 224;
                        s.SetValueWithoutNotify(Mathf.Abs(reader.quickSettings.axisYsens));
                        s.value = Mathf.Abs(reader.quickSettings.axisYsens);
                        number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisYsens * 100) / 100).ToString();
                        s.onValueChanged.AddListener((a) => {
                            if (axisInvert.isOn)
                            {
                                reader.quickSettings.axisYsens = -s.value;
                            }
                            else
                            {
                                reader.quickSettings.axisYsens = s.value;
                            }
                            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisYsens * 100) / 100).ToString();
                            axisInvert.isOn = reader.quickSettings.axisYsens < 0;
                        });
                        axisInvert.transform.SetAsLastSibling();
                        invert.transform.SetAsLastSibling();
                    }
                    optionsPanelOccludables.Add(x.gameObject);
                }
                {
                    // Deadzone row for pitch, stored in axisYdeadZone.
                    var x = MainUI.AutoHTab(srParent, false, true);
                    MainUI.SetRectSize(x, w - 64 * 4, tabHeight);
                    var label = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                    label.text = "Deadzone";
                    label.alignment = TextAnchor.MiddleLeft;
                    LayoutElement labelLayout = label.gameObject.AddComponent<LayoutElement>();
                    labelLayout.flexibleWidth = 0;
                    Image line = MainUI.CreateImageRect(x);
                    line.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                    line.color = new Color(0, 0, 0, 0.5f);
                    LayoutElement lineLayout = line.gameObject.AddComponent<LayoutElement>();
                    lineLayout.flexibleWidth = 1;
                    Text number = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                    number.alignment = TextAnchor.MiddleRight;
                    LayoutElement numberLayout = number.gameObject.AddComponent<LayoutElement>();
                    numberLayout.flexibleWidth = 0;
                    {
                        Slider s = ui.SliderCopy();
                        s.transform.SetParent(x, false);
                        MainUI.SetRectSize(s.transform as RectTransform, 128, 18);
                        LayoutElement le2 = s.gameObject.AddComponent<LayoutElement>();
                        le2.preferredWidth = 224;
                        s.SetValueWithoutNotify(reader.quickSettings.axisYdeadZone);
                        s.value = reader.quickSettings.axisYdeadZone;
                        number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisYdeadZone * 100) / 100).ToString();
                        s.onValueChanged.AddListener((a) => {
                            reader.quickSettings.axisYdeadZone = s.value;
                            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisYdeadZone * 100) / 100).ToString();
                        });
                        RectTransform rightAlign = MainUI.CreateEmptyRect(x);
                        rightAlign.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                        LayoutElement rightLayout = rightAlign.gameObject.AddComponent<LayoutElement>();
                        rightLayout.preferredWidth = 64;
                    }
                    optionsPanelOccludables.Add(x.gameObject);
                }
                QuickSeparator(srParent, 16, 4);
                { // MOVEMENT SETUP - LEGS TURN
                    // Leg turning row. It works like the twist row, but stores its sign and size
                    // in axisXsens.
                    var x = MainUI.AutoHTab(srParent, false, true);
                    MainUI.SetRectSize(x, w - 64 * 4, tabHeight);
                    var label = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                    label.text = "Leg turning sensitivity";
                    label.alignment = TextAnchor.MiddleLeft;
                    LayoutElement labelLayout = label.gameObject.AddComponent<LayoutElement>();
                    labelLayout.flexibleWidth = 0;
                    Image line = MainUI.CreateImageRect(x);
                    line.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                    line.color = new Color(0, 0, 0, 0.5f);
                    LayoutElement lineLayout = line.gameObject.AddComponent<LayoutElement>();
                    lineLayout.flexibleWidth = 1;
                    Text number = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                    number.alignment = TextAnchor.MiddleRight;
                    LayoutElement numberLayout = number.gameObject.AddComponent<LayoutElement>();
                    numberLayout.flexibleWidth = 0;
                    {
                        Toggle axisInvert = ui.CreateToggle();
                        axisInvert.transform.SetParent(x, false);
                        axisInvert.isOn = reader.quickSettings.axisXsens < 0;
                        LayoutElement le = axisInvert.gameObject.AddComponent<LayoutElement>();
                        le.preferredWidth = 16;
                        axisInvert.onValueChanged.AddListener((a) =>
                        {
                            if (axisInvert.isOn)
                            {
                                if (reader.quickSettings.axisXsens >= 0)
                                {
                                    reader.quickSettings.axisXsens *= -1;
                                }
                            }
                            else
                            {
                                if (reader.quickSettings.axisXsens < 0)
                                {
                                    reader.quickSettings.axisXsens *= -1;
                                }
                            }
                        });
                        Text invertControlLabel = MainUI.CreateTextRect(
                            MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"),
                            x);
                        invertControlLabel.text = "Invert";
                        invertControlLabel.alignment = TextAnchor.MiddleRight;
                        LayoutElement iclL = invertControlLabel.gameObject.AddComponent<LayoutElement>();
                        iclL.flexibleWidth = 0;
                        invertControlLabel.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);
                        Button invert = invertControlLabel.gameObject.AddComponent<Button>();
                        invert.onClick.AddListener(() =>
                        {
                            axisInvert.isOn = !axisInvert.isOn;
                        });
                        
                        Slider s = ui.SliderCopy();
                        s.minValue = 0; s.maxValue = 1;
                        s.transform.SetParent(x, false);
                        MainUI.SetRectSize(s.transform as RectTransform, 128, 18);
                        LayoutElement le2 = s.gameObject.AddComponent<LayoutElement>();
                        le2.preferredWidth = 224;
                        s.SetValueWithoutNotify(Mathf.Abs(reader.quickSettings.axisXsens));
                        s.value = Mathf.Abs(reader.quickSettings.axisXsens);
                        number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisXsens * 100) / 100).ToString();
                        s.onValueChanged.AddListener((a) => {
                            if (axisInvert.isOn)
                            {
                                reader.quickSettings.axisXsens = -s.value;
                            }
                            else
                            {
                                reader.quickSettings.axisXsens = s.value;
                            }
                            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisXsens * 100) / 100).ToString();
                            axisInvert.isOn = reader.quickSettings.axisXsens < 0;
                        });
                        axisInvert.transform.SetAsLastSibling();
                        invert.transform.SetAsLastSibling();
                    }
                    optionsPanelOccludables.Add(x.gameObject);
                }
                {
                    // Deadzone row for leg turning, stored in axisXdeadZone.
                    var x = MainUI.AutoHTab(srParent, false, true);
                    MainUI.SetRectSize(x, w - 64 * 4, tabHeight);
                    var label = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                    label.text = "Deadzone";
                    label.alignment = TextAnchor.MiddleLeft;
                    LayoutElement labelLayout = label.gameObject.AddComponent<LayoutElement>();
                    labelLayout.flexibleWidth = 0;
                    Image line = MainUI.CreateImageRect(x);
                    line.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                    line.color = new Color(0, 0, 0, 0.5f);
                    LayoutElement lineLayout = line.gameObject.AddComponent<LayoutElement>();
                    lineLayout.flexibleWidth = 1;
                    Text number = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                    number.alignment = TextAnchor.MiddleRight;
                    LayoutElement numberLayout = number.gameObject.AddComponent<LayoutElement>();
                    numberLayout.flexibleWidth = 0;
                    {
                        Slider s = ui.SliderCopy();
                        s.transform.SetParent(x, false);
                        MainUI.SetRectSize(s.transform as RectTransform, 128, 18);
                        LayoutElement le2 = s.gameObject.AddComponent<LayoutElement>();
                        le2.preferredWidth = 224;
                        s.SetValueWithoutNotify(reader.quickSettings.axisXdeadZone);
                        s.value = reader.quickSettings.axisXdeadZone;
                        number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisXdeadZone * 100) / 100).ToString();
                        s.onValueChanged.AddListener((a) => {
                            reader.quickSettings.axisXdeadZone = s.value;
                            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisXdeadZone * 100) / 100).ToString();
                        });
                        RectTransform rightAlign = MainUI.CreateEmptyRect(x);
                        rightAlign.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                        LayoutElement rightLayout = rightAlign.gameObject.AddComponent<LayoutElement>();
                        rightLayout.preferredWidth = 64;
                    }
                    optionsPanelOccludables.Add(x.gameObject);
                }
                QuickSeparator(srParent, 16, 4);
                { // MOUSE TORSO TWIST SENSITIVITY
                    // Mouse twist sensitivity has no invert toggle. The value is stored exactly as
                    // the slider gives it.
                    var x = MainUI.AutoHTab(srParent, false, true);
                    MainUI.SetRectSize(x, w - 64 * 4, tabHeight);
                    var label = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                    label.text = "Mouse torso twist sensitivity (Experimental)";
                    label.alignment = TextAnchor.MiddleLeft;
                    LayoutElement labelLayout = label.gameObject.AddComponent<LayoutElement>();
                    labelLayout.flexibleWidth = 0;
                    Image line = MainUI.CreateImageRect(x);
                    line.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                    line.color = new Color(0, 0, 0, 0.5f);
                    LayoutElement lineLayout = line.gameObject.AddComponent<LayoutElement>();
                    lineLayout.flexibleWidth = 1;
                    Text number = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                    number.alignment = TextAnchor.MiddleRight;
                    LayoutElement numberLayout = number.gameObject.AddComponent<LayoutElement>();
                    numberLayout.flexibleWidth = 0;
                    {
                        Slider s = ui.SliderCopy();
                        // The minimum of 0.25 means this setting can never be set to zero or below
                        // from this slider.
                        s.minValue = 0.25f; s.maxValue = 1;
                        s.transform.SetParent(x, false);
                        MainUI.SetRectSize(s.transform as RectTransform, 128, 18);
                        LayoutElement le2 = s.gameObject.AddComponent<LayoutElement>();
                        le2.preferredWidth = 224;
                        s.SetValueWithoutNotify(reader.quickSettings.torsoTwistMouseSens);
                        s.value = reader.quickSettings.torsoTwistMouseSens;
                        number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.torsoTwistMouseSens * 100) / 100).ToString();
                        s.onValueChanged.AddListener((a) => {
                            reader.quickSettings.torsoTwistMouseSens = s.value;
                            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.torsoTwistMouseSens * 100) / 100).ToString();
                        });
                        RectTransform rightAlign = MainUI.CreateEmptyRect(x);
                        rightAlign.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                        LayoutElement rightLayout = rightAlign.gameObject.AddComponent<LayoutElement>();
                        rightLayout.preferredWidth = 64;
                    }
                    optionsPanelOccludables.Add(x.gameObject);
                }
                QuickSeparator(srParent, 16, 4);
                {
                    // Wide toggle row, built by hand in the same shape QuickToggle produces, with
                    // the label right-aligned at 200 units.
                    var x = MainUI.AutoHTab(srParent, false, true);
                    MainUI.SetRectSize(x, w * 2 - 64 * 4, tabHeight);
                    var label = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), x);
                    label.text = "Torso auto-return";
                    label.alignment = TextAnchor.MiddleRight;
                    LayoutElement labelLayout = label.gameObject.AddComponent<LayoutElement>();
                    labelLayout.flexibleWidth = 0;
                    label.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);
                    {
                        Toggle t = ui.CreateToggle();
                        t.transform.SetParent(x, false);
                        t.SetIsOnWithoutNotify(reader.quickSettings.torsoAutoReturn);
                        t.onValueChanged.AddListener((a) =>
                        {
                            reader.quickSettings.torsoAutoReturn = t.isOn;
                        });
                        LayoutElement tl = t.gameObject.AddComponent<LayoutElement>();
                        tl.preferredWidth = 16;
                    }
                    optionsPanelOccludables.Add(x.gameObject);
                }
                // A 64-tall spacer at the bottom, so the last row can be scrolled clear of the
                // view's edge.
                QuickSeparator(srParent, 64, 4);
                
            }
        }
        
        // Registers this menu with MainUI only once every row has been built.
        ui.optionsMenu = this;
    }

    /// <summary>
    /// Adds a full row to the given parent: a right-aligned 200-unit label and a 16-unit toggle.
    /// The toggle comes back without a value or listener, so the caller seeds it and wires it.
    /// </summary>
    Toggle QuickToggle(string v, MainUI.ZFont font_MainDarkGreen, RectTransform section_Graphics, float w)
    {
        var x = MainUI.AutoHTab(section_Graphics, false, true);
        MainUI.SetRectSize(x, w, 64);
        x.gameObject.GetComponent<Image>().color = Color.clear;
        var label = MainUI.CreateTextRect(font_MainDarkGreen, x);
        label.text = v;
        label.alignment = TextAnchor.MiddleRight;
        LayoutElement labelLayout = label.gameObject.AddComponent<LayoutElement>();
        labelLayout.flexibleWidth = 0;
        label.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);
        Toggle t = ui.CreateToggle();
        t.transform.SetParent(x, false);
        LayoutElement tl = t.gameObject.AddComponent<LayoutElement>();
        tl.preferredWidth = 16;
        return t;
    }

    /// <summary>
    /// Adds an invisible spacer row. The second argument is the height and the third is the width;
    /// preferredHeight fixes the height inside a vertical layout. For example, (srParent, 16, 4)
    /// gives a 4x16 gap.
    /// </summary>
    void QuickSeparator(RectTransform srParent, float tabHeight, float v)
    {
        var x = MainUI.AutoHTab(srParent, false, true);
        MainUI.SetRectSize(x, v, tabHeight);
        x.gameObject.GetComponent<Image>().color = Color.clear;
        var le = x.gameObject.AddComponent<LayoutElement>();
        le.preferredHeight = tabHeight;
    }

    /// <summary>
    /// Adds a left-aligned heading text to the parent, with a preferred height of 64 in the layout.
    /// </summary>
    void TitleLabel(string v, MainUI.ZFont font_MainDarkGreen, RectTransform srParent)
    {
        Text invertControlLabel = MainUI.CreateTextRect(
            font_MainDarkGreen,
            srParent);
        invertControlLabel.text = v;
        invertControlLabel.alignment = TextAnchor.MiddleLeft;
        MainUI.SetRectSize(invertControlLabel.rectTransform, 128, 128);
        LayoutElement iclL = invertControlLabel.gameObject.AddComponent<LayoutElement>();
        iclL.preferredHeight = 64;
    }

    /// <summary>
    /// Runs every frame, so size changes in MainUI take effect without rebuilding. The menu sits
    /// one UI width to the left and is 256 units shorter than the UI (128 * 2).
    /// </summary>
    private void Update()
    {
        transform.localPosition = new Vector3(-uiWidth, 0);
        MainUI.SetRectSize(transform as RectTransform, uiWidth, uiHeight-128 * 2);
    }

    /// <summary>
    /// Does nothing when s equals the current section. Otherwise it restores the old tab and hides
    /// its panel, then marks the new tab and shows its panel.
    /// </summary>
    internal void TabChange(Section s)
    {
        if (s != section)
        {
            // section still names the old tab here. Its tint transition and tabColors are put back
            // so it looks like an unselected tab again.
            sectionTab.transition = Selectable.Transition.ColorTint;
            sectionTab.colors = tabColors;
            sectionPanel.gameObject.SetActive(false);
            // From this point, sectionTab and sectionPanel return the new tab's button and panel.
            section = s;
            // With the transition off, state colors no longer repaint the selected tab, so the
            // black set on the next line stays.
            sectionTab.transition = Selectable.Transition.None;
            sectionTab.image.color = Color.black;
            sectionPanel.gameObject.SetActive(true);
            // Entering Controls creates an instance from prefab index 2 under the main UI if
            // AxisDebugger.main is null. Leaving to any other tab destroys the existing one unless
            // its keepVisible toggle is on.
            switch (section)
            {
                case Section.Controls:
                {
                    if (AxisDebugger.main == null)
                    {
                        GameObject debug = Instantiate(MainUI.mainUI.prefabs[2]);
                        debug.transform.SetParent(MainUI.mainUI.gameObject.transform, false);
                    }
                    break;
                }
                default:
                {
                    if (AxisDebugger.main != null)
                    {
                        if (!AxisDebugger.main.keepVisible.isOn)
                        {
                            Destroy(AxisDebugger.main.gameObject);
                        }
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Maps section to its panel. Only a value outside the four named members, such as a cast
    /// integer, reaches the null return.
    /// </summary>
    RectTransform sectionPanel
    {
        get
        {
            switch (section)
            {
                case Section.Graphics:
                {
                    return section_Graphics;
                }
                case Section.Audio:
                {
                    return section_Audio;
                }
                case Section.Controls:
                {
                    return section_Controls;
                }
                case Section.System:
                {
                    return section_System;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Maps section to its tab button, with the same null case as sectionPanel.
    /// </summary>
    Button sectionTab
    {
        get
        {
            switch (section)
            {
                case Section.Graphics:
                {
                    return tabButton_Graphics;
                }
                case Section.Audio:
                {
                    return tabButton_Audio;
                }
                case Section.Controls:
                {
                    return tabButton_Controls;
                }
                case Section.System:
                {
                    return tabButton_System;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Reads the static MainUI.mainUI on every access. It must be set before Start runs, because
    /// Start uses it throughout.
    /// </summary>
    internal MainUI ui
    {
        get
        {
            return MainUI.mainUI;
        }
    }
    
    /// <summary>
    /// Reads the static Main.reader on every access. Every settings read and write in this class
    /// goes through it.
    /// </summary>
    internal Main reader
    {
        get
        {
            return Main.reader;
        }
    }

    internal static void SetOccludables(bool t)
    {
    }

    /// <summary>
    /// Pass-through of the static UI size. Update and the overlay placement read these properties.
    /// </summary>
    internal float uiWidth
    {
        get
        {
            return MainUI.uiWidth;
        }
    }

    internal float uiHeight
    {
        get
        {
            return MainUI.uiHeight;
        }
    }

    /// <summary>
    /// Opens the application's persistent data folder in the system file browser.
    /// </summary>
    public void OpenMetadata()
    {
        OpenInFileBrowser.Open(Application.persistentDataPath);
    }

    /// <summary>
    /// Shows the cursor and opens a dialog filtered to .exe files. It takes the folder of the first
    /// file picked, and stores and saves it only if TestPMLocation accepts that folder.
    /// </summary>
    public void SelectPMFolder()
    {
        if (dontOpenAgain)
        {
            return;
        }
            // The cursor is unlocked and shown so the user can work the dialog.
            // ReEnablePMBrowseAfter hides it again later.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            dontOpenAgain = true;
            var ext = new[] {
                new SFB.ExtensionFilter("Executable", "exe"),
            };
            // The callback runs when the dialog finishes. A cancelled dialog or one with no
            // selection stores nothing.
            StandaloneFileBrowser.OpenFilePanelAsync("Select Pirate's Moon Mech3.exe", Application.dataPath, ext, false, paths =>
            {
                if (paths != null)
                {
                    if (paths.Length > 0)
                    {
                            // GetDirectoryName strips the file name, so a picked folder/Mech3.exe
                            // gives folder.
                            string x = Path.GetDirectoryName(paths[0]);
                            if (TestPMLocation(x))
                            {
                                reader.quickSettings.pmLocation = x;
                                Main.reader.SaveSettings();
                            }
                    }
                }
            });
            // Started right after requesting the dialog. The one-second wait runs alongside the
            // dialog, not after it closes.
            StartCoroutine(ReEnablePMBrowseAfter());
    }

    /// <summary>
    /// Reports whether the folder can be loaded from, and always shows a message box saying how it
    /// went. It is called from the text field, the enable toggle and the file dialog.
    /// </summary>
    private bool TestPMLocation(string trimmed)
    {
        bool success = false;
        MechlibArchivePm pirateMoonZbd;
        string verified;
        {
            try
            {
                // The check consists of loading the archive at trimmed + "/zbd". Any exception
                // from this call falls through to the catch and leaves success false.
                pirateMoonZbd = reader.LoadMechlibPM(trimmed + "/zbd");
                // The field shows the checked path, which also covers paths that came from the
                // file dialog.
                pmLocation.text = trimmed;
                    verified = "Pirate's Moon successfully located!";
                bool offerReboot = false;
                    // Decided by reader.usePMData. When that is false, the message adds a question
                    // and the result is shown as a two-button dialog instead of a plain message.
                    if (!reader.usePMData)
                    {
                        offerReboot = true;
                        verified += "\n\nIt is however not enabled. Would you like to do so now?\n" +
                                    "This requires a game restart.";
                    }
                if (!offerReboot)
                {
                    MessageBox.QuickMessageBox(verified);
                }
                else
                {
                    // OK enables the data, saves the settings and quits the application, since the
                    // change needs a restart. LATER closes the dialog with nothing changed.
                    MessageBox.QuickDialog(verified, () =>
                    {
                        reader.quickSettings.usePMData = true;
                        reader.SaveSettings();
                        Application.Quit();
                    }, () =>
                    {
                    }, "OK", "LATER");
                }
                // Reached only when nothing in the try block threw. success is set true whichever
                // message was shown.
                success = true;
            }
            catch
            {

                // Shown for any failure in the try block. The caller decides what happens to the
                // field and the setting.
                MessageBox.QuickMessageBox(
                    "Selected location doesn't look like a\nPirate's Moon setup folder...");
            }
        }
        return success;
    }

    /// <summary>
    /// Restores the cursor state that SelectPMFolder changed, then allows the dialog to be opened
    /// again.
    /// </summary>
    private IEnumerator ReEnablePMBrowseAfter()
    {
        // A fixed one-second wait, counted in scaled game time.
        yield return new WaitForSeconds(1);
        Cursor.visible = false;
        // The lock mode follows the "Confine mouse to game window" setting. Either way the cursor
        // ends up hidden.
        if (reader.quickSettings.trapMouse)
        {
            Cursor.lockState = CursorLockMode.Locked;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
        }
        dontOpenAgain = false;
    }

    /// <summary>
    /// Passes the request to MainUI's method of the same name.
    /// </summary>
    public void ReturnFromOptions()
    {
        MainUI.mainUI.ReturnFromOptions();
    }
}
