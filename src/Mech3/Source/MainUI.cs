/*
 * Builds the whole front-end menu in code when Start runs. It loads images and fonts, then builds
 * a main page of menu buttons and a multiplayer setup page offset beside it. It adds scrolling
 * backgrounds, a custom cursor, a loading bar, a swipe overlay and a GUI skin. Most button
 * handlers act only while `stage` holds the expected value, and they move the menu on by assigning
 * a new stage. Saved quick settings fill the inputs, and edits are written back to them. The
 * instant action panel is built only when opened; `FillMissionDropDown` lists the mission files of
 * the world in `reader.cWorld` and sets `reader.cMap` to match.
 */
using System;
using System.Security.Policy;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using System.Diagnostics;
using UnityEngine.EventSystems;

using System.IO;

public partial class MainUI : MonoBehaviour
{
    void Start()
    {
        // The UI is built only when a reader exists and minimal mode is off; otherwise the `else`
        // branch destroys this game object, so nothing below runs.
        if (Main.reader != null && !Main.minimal) //rimage.zbd
        {
            // The base image set is always loaded; the second set is loaded only when `usePMData`
            // is set, and the background textures below read from it in that case.
            rimageTextures = Main.LoadTextures(Main.reader.mech3ZbdLocation, null, "rimage.zbd");
            if (Main.reader.usePMData)
                rimageTexturesPM = Main.LoadTextures(Main.reader.PMZbdLocation, null, "rimage.zbd");

            // The first instance to start becomes `mainUI`; a later instance leaves the existing
            // reference in place.
            if (mainUI == null)
                mainUI = this;

            // captine and setup some overall styles
            _fonts = ZFont.GetAllFonts();
            // The four standard font colours are looked up once here, so later code can reuse them
            // without another search by name.
            stdGreenFont = ZFont.GetByName(mainUI.fonts, "mech_string");
            stdGrayFont = ZFont.GetByName(mainUI.fonts, "wepstring_grey");
            stdYellowFont = ZFont.GetByName(mainUI.fonts, "wepstring_yellow");
            stdRedFont = ZFont.GetByName(mainUI.fonts, "wepstring_red");

            // build UI Hierarchy
            gameCanvas = gameObject.GetComponent<Canvas>();
            // Runs before any element is created, since the positions below are worked out from
            // `uiWidth` and `uiHeight`.
            UIScalerUpdate();

            // Shared base material; each scrolling image gets its own copy of it further down.
            defaultMaterial = new Material(Shader.Find("UnMech3/UI/Default"));

            // `HUD` and `rGUI` are clear, non-raycast full containers, so they take no clicks away
            // from the buttons placed inside them.
            HUD = CreateImageRect(gameCanvas.transform);
            HUD.raycastTarget = false;
            HUD.color = Color.clear;

            rGUI = CreateImageRect(gameCanvas.transform);
            rGUI.gameObject.name = "rGUI";
            rGUI.raycastTarget = false;
            rGUI.color = Color.clear;

            page_Main = CreateEmptyRect(rGUI.rectTransform);
            page_Main.gameObject.name = "page_Main";

            page_MultiplayerSetup = CreateEmptyRect(page_Main);
            page_MultiplayerSetup.gameObject.name = "page_MultiplayerSetup";
            // The setup page is a child of `page_Main`, shifted one `uiWidth` to the right in its
            // own space, so both pages move together when `page_Main` moves.
            page_MultiplayerSetup.Translate(uiWidth, 0, 0, Space.Self);

            mpBGBanner = CreateImageRect(page_MultiplayerSetup);
            // A dark strip 256 units tall and one UI width across, at 75% opacity, behind the
            // multiplayer fields.
            SetRectSize(mpBGBanner.rectTransform, uiWidth, 256);
            mpBGBanner.color = new Color(0.125f, 0.125f, 0.125f, 0.75f);

            // 1st page: Multiplayer Setting
            Image mpBox = Instantiate(prefabs[1]).GetComponent<Image>();
            mpBox.rectTransform.SetParent(page_MultiplayerSetup, false);
            // The prefab's fields are found by child index, so this code depends on the prefab
            // layout: each row keeps its InputField at child 1, the name row sits under child 0,
            // and the IP and port rows are children 1 and 2.
            Transform mpFields = mpBox.rectTransform.GetChild(0);
            InputField playerName = mpFields.GetChild(1).GetComponent<InputField>();
            InputField ipField = mpBox.rectTransform.GetChild(1).GetChild(1).GetComponent<InputField>();
            InputField portField = mpBox.rectTransform.GetChild(2).GetChild(1).GetComponent<InputField>();
            // `SetTextWithoutNotify` fills the field from the saved value without firing
            // `onValueChanged`, so loading the name does not count as an edit.
            playerName.SetTextWithoutNotify(reader.quickSettings.playerName);
            // Every keystroke copies the whole field text into the quick settings; the delegate's
            // argument is ignored.
            playerName.onValueChanged.AddListener(delegate (string a)
            {
                reader.quickSettings.playerName = playerName.text;
            });

            // The IP and port fields get no listener; their current text is read only when CONNECT
            // is clicked.
            ipField.SetTextWithoutNotify(Main.reader.quickSettings.lastServer);
            portField.SetTextWithoutNotify(Main.reader.quickSettings.lastPort);

            //===============================================================
            //============Create Multiplayer Setting Page====================
            //===============================================================
            ZFont multiplayerFont = ZFont.GetByName(fonts, "wepstring_yellow");

            Image launchIcon2 = CreateImageRect(page_MultiplayerSetup);
            launchIcon2.sprite = cachedSprites.GetByName("icon_launch_yellow");
            SetRectSizeToSprite(launchIcon2);
            launchIcon2.rectTransform.pivot = new Vector2(1, 0);
            // With pivot (1,0) the icon's bottom-right corner is placed 128 in from x = 400 and
            // 128 up from the bottom edge; for example, a `uiHeight` of 768 gives the corner (272,
            // -256).
            launchIcon2.rectTransform.localPosition = new Vector3(400, -uiHeight / 2f, 0) + new Vector3(-128, 128, 0);
            Button btn = launchIcon2.gameObject.AddComponent<Button>();
            btn.onClick.AddListener(delegate
            {
                // Clicks made while the menu is in any other stage are ignored, so a click during
                // a page transition does nothing.
                if (stage == Stage.MultiplayerSetup)
                    MultiplayerLobbyJoin(ipField.text, portField.text, false);
            });
            QuickLabel(launchIcon2, "CONNECT", multiplayerFont, new Vector3(-15, -16, 0));

            Image quitIcon2 = CreateImageRect(page_MultiplayerSetup);
            quitIcon2.sprite = cachedSprites.GetByName("icon_replay_red");
            SetRectSizeToSprite(quitIcon2);
            quitIcon2.rectTransform.pivot = new Vector2(0, 0);
            quitIcon2.rectTransform.localPosition = new Vector3(-400, -uiHeight / 2f, 0) + new Vector3(128, 128, 0);
            btn = quitIcon2.gameObject.AddComponent<Button>();
            btn.onClick.AddListener(delegate
            {
                // BACK only requests the return by setting the stage; it does not move the page
                // itself.
                if (stage == Stage.MultiplayerSetup)
                    stage = Stage.MultiplayerSetup_BackToMain;
            });
            QuickLabel(quitIcon2, "BACK", multiplayerFont, new Vector3(-15, -16, 0));

            Image mpStatusContainer = CreateImageRect(page_MultiplayerSetup);
            mpStatusContainer.gameObject.name = "Button area";
            mpStatusContainer.rectTransform.pivot = new Vector2(0, 0);
            // The container's bottom-left corner sits at (uiWidth/2, -uiHeight/2) in the setup
            // page's space.
            mpStatusContainer.rectTransform.localPosition = new Vector3(uiWidth / 2f, -uiHeight / 2f, 0);
            mpStatusContainer.color = Color.clear;
            // When `uriData` is present the container is twice as wide (the full UI width rather
            // than half); in both cases its height is a quarter of the UI height.
            if (NetWrapper.uriData != null)
                SetRectSize(mpStatusContainer.rectTransform, uiWidth, uiHeight / 4);
            else
                SetRectSize(mpStatusContainer.rectTransform, uiWidth / 2, uiHeight / 4);

            // The layout sets each child's width but leaves heights alone, packs children from the
            // upper left without stretching them, and keeps 32 units of padding and 48 between
            // items.
            HorizontalLayoutGroup hlayoutContatiner = mpStatusContainer.gameObject.AddComponent<HorizontalLayoutGroup>();
            hlayoutContatiner.childControlHeight = false;
            hlayoutContatiner.childControlWidth = true;
            hlayoutContatiner.childForceExpandHeight = false;
            hlayoutContatiner.childForceExpandWidth = false;
            hlayoutContatiner.childAlignment = TextAnchor.UpperLeft;
            hlayoutContatiner.padding.top = 32;
            hlayoutContatiner.padding.left = 32;
            hlayoutContatiner.padding.right = 32;
            hlayoutContatiner.spacing = 48;

            // banner texture and background
            commonBG = Instantiate(prefabs[11], gameCanvas.transform).GetComponent<RawImage>();
            // Each background gets its own material instance, so the `_Scroll` value set on it
            // does not change `defaultMaterial` or the other background.
            commonBG.material = Instantiate(defaultMaterial);
            if (!reader.usePMData)
                commonBG.texture = ZTexture.GetTexture(rimageTextures, "common_background");
            else
                commonBG.texture = ZTexture.GetTexture(rimageTexturesPM, "common_background");
            // Scroll rate (0.0625, -0.0625), so the pattern drifts on both axes; the banner below
            // drifts only horizontally, at 0.08.
            commonBG.material.SetVector("_Scroll", new Vector2(0.125f, -0.125f) / 2f);

            bannerBG = CreateRawImageRect(gameCanvas.transform);
            bannerBG.material = Instantiate(defaultMaterial);
            if (!reader.usePMData)
                bannerBG.texture = ZTexture.GetTexture(rimageTextures, "main_mech3");
            else
                bannerBG.texture = ZTexture.GetTexture(rimageTexturesPM, "main_mech3");
            SetRectSize(bannerBG.rectTransform, 1436, 228);
            bannerBG.material.SetVector("_Scroll", new Vector2(0.16f, 0.0f) / 2f);
            // 114 is half of the banner's 228-unit height, so with a centred pivot the move shifts
            // the banner down by half the UI height less half its own height.
            bannerBG.rectTransform.Translate(0, -uiHeight / 2 + 114, 0);

            // custom cursor
            cursorUI = CreateImageRect(gameCanvas.transform);
            cursorUI.sprite = sprite_UI_cursorOrange;
            // The cursor image takes the sprite's own pixel size.
            SetRectSize(cursorUI.rectTransform, sprite_UI_cursorOrange.rect.width, sprite_UI_cursorOrange.rect.height);
            cursorUI.rectTransform.gameObject.name = "Cursor";
            // A non-raycast cursor never blocks clicks on the buttons under it.
            cursorUI.raycastTarget = false;
            Outline outline = cursorUI.gameObject.AddComponent<Outline>();
            outline.effectDistance = new Vector2(1f, 1f);
            outline.effectColor = Color.black;
            // A nested canvas with sort order 30000 draws the cursor above canvases with lower
            // sort orders, whatever its place in the hierarchy.
            Canvas sort = cursorUI.gameObject.AddComponent<Canvas>();
            sort.overrideSorting = true;
            sort.sortingOrder = 30000;
            // The system cursor is hidden because the image above replaces it; `trapMouse` decides
            // whether the pointer is confined to the window.
            Cursor.visible = false;
            if (reader.quickSettings.trapMouse)
                Cursor.lockState = CursorLockMode.Confined;
            else
                Cursor.lockState = CursorLockMode.None;

            //===============================================================
            //==================Create Main Menu Page========================
            //===============================================================
            Vector3 btnOrigin = new Vector3(-320, 240, 0);

            // Menu buttons are placed from `btnOrigin` in a zigzag: x alternates between +20 and
            // +92 and y falls by 75 per button, so this first button sits at (-300, 220) and
            // UPDATE at (-300, 20); QUIT is set apart at (112, -155).
            Button launchIcon = UIButtonCopy();
            launchIcon.transform.SetParent(page_Main.transform, false);
            SetRectSize(launchIcon.transform as RectTransform, 82, 82);
            launchIcon.transform.localPosition = btnOrigin + new Vector3(20, -20, 0);
            UIHoverTool hoverSFX = launchIcon.gameObject.AddComponent<UIHoverTool>();
            // Each menu button plays the same sound on hover through `UIHoverTool`.
            hoverSFX.HoverCommands += () => UISoundPlayback(UIaudio, ui_sfx_button2.clip, 1);
            launchIcon.onClick.AddListener(delegate
            {
                if (stage == Stage.Main)
                {
                    // A MechLab is created only if none exists, so repeated clicks cannot open a
                    // second one; the click sound plays only when one is created.
                    if (mechLab == null)
                    {
                        mechLab = new MechLab(Main.lastMechlabVariant, 0);
                        UISoundPlayback(UIaudio, ui_sfx_button6.clip, 1);
                    }
                }
            });
            Text mechLabTxt = CreateTextRect(ZFont.GetByName(fonts, "main_red"), launchIcon.transform);
            mechLabTxt.rectTransform.pivot = new Vector2(0, 1);
            mechLabTxt.verticalOverflow = VerticalWrapMode.Overflow;
            mechLabTxt.text = "M E C H L A B";
            mechLabTxt.rectTransform.localPosition = new Vector3(47, -35, 0);

            Button instantActionIcon = UIButtonCopy();
            instantActionIcon.transform.SetParent(page_Main.transform, false);
            SetRectSize(instantActionIcon.transform as RectTransform, 82, 82);
            instantActionIcon.transform.localPosition = btnOrigin + new Vector3(92, -95, 0);
            hoverSFX = instantActionIcon.gameObject.AddComponent<UIHoverTool>();
            hoverSFX.HoverCommands += () => UISoundPlayback(UIaudio, ui_sfx_button2.clip, 1);
            instantActionIcon.onClick.AddListener(delegate
            {
                if (stage == Stage.Main)
                {
                    // The panel is built each time it is opened and destroyed by LAUNCH or BACK.
                    // Because Unity's null check is true for a destroyed object, the next click
                    // after BACK builds it again, while clicks made while it is open add nothing.
                    if (iaOccluder == null)
                    {
                        float panelHeight = 480;
                        float panelWidth = uiWidth;
                        iaOccluder = CreateImageRect(page_Main.transform);
                        // A half-transparent black image the full size of the UI, placed behind
                        // the 480-unit-high panel and dimming the menu.
                        SetRectSize(iaOccluder.rectTransform, uiWidth, uiHeight);
                        iaOccluder.color = new Color(0, 0, 0, 0.5f);
                        Image iaPanel = CreateImageRect(iaOccluder.rectTransform);
                        SetRectSize(iaPanel.rectTransform, panelWidth, panelHeight);
                        iaPanel.color = new Color(0.125f, 0.125f, 0.125f, 1);

                        // Declared first so the world listener's closure can capture it; it is
                        // assigned at the mission dropdown below, before any user change could
                        // fire that listener.
                        Dropdown dropDownMission = null;
                        Dropdown dropDownWorld = DropDownCopy();
                        dropDownWorld.gameObject.transform.SetParent(iaPanel.rectTransform, false);
                        dropDownWorld.transform.localPosition = Vector3.zero;
                        dropDownWorld.transform.Translate(-192, 0, 0, Space.Self);
                        dropDownWorld.ClearOptions();
                        List<Dropdown.OptionData> worldOptions = new List<Dropdown.OptionData>();
                        worldOptions.Add(new Dropdown.OptionData("c1"));
                        worldOptions.Add(new Dropdown.OptionData("c2"));
                        worldOptions.Add(new Dropdown.OptionData("c3"));
                        worldOptions.Add(new Dropdown.OptionData("c4"));
                        worldOptions.Add(new Dropdown.OptionData("c4b"));
                        worldOptions.Add(new Dropdown.OptionData("t1"));
                        dropDownWorld.AddOptions(worldOptions);
                        // Selects the saved map by its position in the list; if no option matches,
                        // the dropdown's value is left as it was.
                        int worldIndex = 0;
                        foreach (Dropdown.OptionData option in dropDownWorld.options)
                        {
                            if (option.text == reader.quickSettings.map)
                            {
                                // Setting `value` here would fire `onValueChanged`, but the
                                // listener is added only after this loop, so restoring the saved
                                // map does not run `FillMissionDropDown` with a null dropdown.
                                dropDownWorld.value = worldIndex;
                                break;
                            }
                            worldIndex++;
                        }
                        dropDownWorld.onValueChanged.AddListener(delegate (int a)
                        {
                            reader.quickSettings.map = dropDownWorld.options[dropDownWorld.value].text;
                            // `cWorld` must be updated before the refill, because
                            // `FillMissionDropDown` builds the mission folder path from it.
                            reader.cWorld = dropDownWorld.options[dropDownWorld.value].text;
                            FillMissionDropDown(dropDownMission);
                        });
                        Text worldTxt = CreateTextRect(ZFont.GetByName(fonts, "main_green"), iaPanel.rectTransform);
                        worldTxt.text = "OP mission area:";
                        worldTxt.rectTransform.position = dropDownWorld.transform.position;
                        RectTransform worldRect = dropDownWorld.transform as RectTransform;
                        // Moves the label left by half the dropdown's width and up by twice its
                        // height, so it sits above the dropdown's left side.
                        worldTxt.transform.Translate(-worldRect.sizeDelta.x / 2, worldRect.sizeDelta.y * 2, 0, Space.Self);

                        dropDownMission = DropDownCopy();
                        dropDownMission.gameObject.transform.SetParent(iaPanel.rectTransform, false);
                        dropDownMission.transform.localPosition = Vector3.zero;
                        dropDownMission.transform.Translate(192, 0, 0, Space.Self);
                        // The fill already selects the saved mission when this world has it; the
                        // loop below picks the same first match, and the listener is not yet
                        // attached, so no change event results.
                        FillMissionDropDown(dropDownMission);
                        int missionIndex = 0;
                        foreach (Dropdown.OptionData option in dropDownMission.options)
                        {
                            if (option.text == reader.quickSettings.mission)
                            {
                                dropDownMission.value = missionIndex;
                                break;
                            }
                            missionIndex++;
                        }
                        dropDownMission.onValueChanged.AddListener(delegate (int a)
                        {
                            // A user's pick updates both the saved mission and `cMap`, which
                            // `FillMissionDropDown` otherwise sets.
                            reader.quickSettings.mission = dropDownMission.options[dropDownMission.value].text;
                            reader.cMap = dropDownMission.options[dropDownMission.value].text;
                        });
                        Text missionTxt = CreateTextRect(ZFont.GetByName(fonts, "main_green"), iaPanel.rectTransform);
                        missionTxt.text = "Mission metadata:";
                        missionTxt.rectTransform.position = dropDownMission.transform.position;
                        RectTransform missionRect = dropDownMission.transform as RectTransform;
                        missionTxt.transform.Translate(-missionRect.sizeDelta.x / 2, missionRect.sizeDelta.y * 2, 0, Space.Self);

                        RawImage iaLaunchIcon = CreateRawImageRect(iaPanel.rectTransform);
                        iaLaunchIcon.texture = ZTexture.GetTexture(rimageTextures, "icon_launch_yellow");
                        SetRectSize(iaLaunchIcon.rectTransform, iaLaunchIcon.texture.width, iaLaunchIcon.texture.height);
                        iaLaunchIcon.rectTransform.pivot = new Vector2(1, 0);
                        // With `panelHeight` 480 the icon's bottom-right corner lands at
                        // (uiWidth/2 - 128, -112).
                        iaLaunchIcon.rectTransform.localPosition = new Vector3(panelWidth / 2, -panelHeight / 2, 0) + new Vector3(-128, 128, 0);
                        Button launch = iaLaunchIcon.gameObject.AddComponent<Button>();
                        launch.onClick.AddListener(delegate
                        {
                            // Launch needs a variant saved from the MechLab; without one only a
                            // message box appears and the stage does not change.
                            if (Main.lastMechlabVariant == null)
                            {
                                MessageBox.QuickMessageBox("A 'Mech must be selected on the Mechlab.");
                            }
                            else if (stage == Stage.Main)
                            {
                                UIaudio.PlayOneShot(ui_sfx_button6.clip, reader.soundVolume);
                                stage = Stage.PrepareLaunch;
                                // The panel is destroyed half a second later and the listeners are
                                // cleared at once, so further clicks during that delay do nothing.
                                Destroy(iaOccluder.gameObject, 0.5f);
                                launch.onClick.RemoveAllListeners();
                            }
                        });
                        Text iaLaunchTxt = CreateTextRect(ZFont.GetByName(fonts, "wepstring_yellow"), iaLaunchIcon.rectTransform);
                        iaLaunchTxt.verticalOverflow = VerticalWrapMode.Overflow;
                        iaLaunchTxt.text = "LAUNCH";
                        iaLaunchTxt.rectTransform.localPosition = new Vector3(-15, -16, 0);

                        RawImage iaBackIcon = CreateRawImageRect(iaPanel.rectTransform);
                        iaBackIcon.texture = ZTexture.GetTexture(rimageTextures, "icon_replay_red");
                        SetRectSize(iaBackIcon.rectTransform, iaBackIcon.texture.width, iaBackIcon.texture.height);
                        iaBackIcon.rectTransform.pivot = new Vector2(1, 0);
                        // Pivot (1,0) places this icon's bottom-right corner at (-uiWidth/2 + 128,
                        // -112).
                        iaBackIcon.rectTransform.localPosition = new Vector3(-panelWidth / 2, -panelHeight / 2, 0) + new Vector3(128, 128, 0);
                        Button back = iaBackIcon.gameObject.AddComponent<Button>();
                        back.onClick.AddListener(delegate
                        {
                            if (stage == Stage.Main)
                            {
                                UISoundPlayback(UIaudio, mechlab_error.clip, 1);
                                // BACK destroys the panel at once, so the next INSTANT ACTION
                                // click rebuilds it from the current settings.
                                Destroy(iaOccluder.gameObject);
                                back.onClick.RemoveAllListeners();
                            }
                        });
                        Text iaBackTxt = CreateTextRect(ZFont.GetByName(fonts, "wepstring_yellow"), iaBackIcon.rectTransform);
                        iaBackTxt.verticalOverflow = VerticalWrapMode.Overflow;
                        iaBackTxt.text = "BACK";
                        iaBackTxt.rectTransform.localPosition = new Vector3(-15, -16, 0);
                    }
                }
                // Outside the stage check, so this sound plays on every click, even when the panel
                // already exists or the menu is not on its main stage.
                UISoundPlayback(UIaudio, ui_sfx_button6.clip, 1);
            });
            Text instantActionTxt = CreateTextRect(ZFont.GetByName(fonts, "main_red"), instantActionIcon.transform);
            instantActionTxt.rectTransform.pivot = new Vector2(0, 1);
            instantActionTxt.verticalOverflow = VerticalWrapMode.Overflow;
            instantActionTxt.text = "I N S T A N T   A C T I O N";
            instantActionTxt.rectTransform.localPosition = new Vector3(47, -35, 0);

            Button multiSetIcon = UIButtonCopy();
            multiSetIcon.transform.SetParent(page_Main.transform, false);
            SetRectSize(multiSetIcon.transform as RectTransform, 82, 82);
            multiSetIcon.transform.localPosition = btnOrigin + new Vector3(20, -170, 0);
            hoverSFX = multiSetIcon.gameObject.AddComponent<UIHoverTool>();
            hoverSFX.HoverCommands += () => UISoundPlayback(UIaudio, ui_sfx_button2.clip, 1);
            multiSetIcon.onClick.AddListener(delegate
            {
                if (stage == Stage.Main)
                {
                    // Only the stage changes here; the move to the setup page follows from that
                    // value.
                    stage = Stage.MultiplayerSetup_Goto;
                    UISoundPlayback(UIaudio, ui_sfx_button6.clip, 1f);
                }
            });
            Text multiSetTxt = CreateTextRect(ZFont.GetByName(fonts, "main_red"), multiSetIcon.transform);
            multiSetTxt.rectTransform.pivot = new Vector2(0, 1);
            multiSetTxt.verticalOverflow = VerticalWrapMode.Overflow;
            multiSetTxt.text = "M U L T I P L A Y E R";
            multiSetTxt.rectTransform.localPosition = new Vector3(47, -35, 0);

            Button startIcon = UIButtonCopy();
            startIcon.transform.SetParent(page_Main.transform, false);
            SetRectSize(startIcon.transform as RectTransform, 82, 82);
            startIcon.transform.localPosition = btnOrigin + new Vector3(92, -245, 0);
            hoverSFX = startIcon.gameObject.AddComponent<UIHoverTool>();
            hoverSFX.HoverCommands += () => UISoundPlayback(UIaudio, ui_sfx_button2.clip, 1);
            startIcon.onClick.AddListener(delegate
            {
                if (stage == Stage.Main)
                {
                    stage = Stage.Options_Goto;
                    // The options widgets are built at startup and switched off with `false`; this
                    // turns them back on when the Options page is requested.
                    OptionsMenu.SetOccludables(true);
                    UISoundPlayback(UIaudio, ui_sfx_button6.clip, 1);
                }
            });
            Text startTxt = CreateTextRect(ZFont.GetByName(fonts, "main_red"), startIcon.transform);
            startTxt.rectTransform.pivot = new Vector2(0, 1);
            startTxt.verticalOverflow = VerticalWrapMode.Overflow;
            startTxt.text = "O P T I O N S";
            startTxt.rectTransform.localPosition = new Vector3(47, -35, 0);

            Button updateIcon = UIButtonCopy();
            updateIcon.transform.SetParent(page_Main.transform, false);
            SetRectSize(updateIcon.transform as RectTransform, 82, 82);
            updateIcon.transform.localPosition = btnOrigin + new Vector3(20, -320, 0);
            hoverSFX = updateIcon.gameObject.AddComponent<UIHoverTool>();
            hoverSFX.HoverCommands += () => UISoundPlayback(UIaudio, ui_sfx_button2.clip, 1);
            updateIcon.onClick.AddListener(delegate
            {
                // No stage check: UPDATE works from any stage.
                UISoundPlayback(UIaudio, ui_sfx_button6.clip, 1f);
                try
                {
                    ProcessStartInfo StartInfo = new ProcessStartInfo();
                    // The batch file is looked for two folders above the data folder and run in
                    // its own window with the argument "x".
                    StartInfo.WorkingDirectory = Application.dataPath + @"/../../";
                    StartInfo.FileName = "UnMechUpdater2.bat";
                    StartInfo.Arguments = "x";
                    StartInfo.CreateNoWindow = false;
                    Process.Start(StartInfo);
                    // The game quits only if `Process.Start` succeeded; if it throws, as it does
                    // when the file cannot be started, the catch shows a message and the game
                    // keeps running.
                    Application.Quit();
                }
                catch
                {
                    MessageBox.QuickMessageBox("Updater batch file not found!");
                }
            });
            Text updateTxt = CreateTextRect(ZFont.GetByName(fonts, "main_red"), updateIcon.transform);
            updateTxt.rectTransform.pivot = new Vector2(0, 1);
            updateTxt.verticalOverflow = VerticalWrapMode.Overflow;
            updateTxt.text = "U P D A T E";
            updateTxt.rectTransform.localPosition = new Vector3(47, -35, 0);

            Button quitIcon = UIButtonCopy();
            quitIcon.transform.SetParent(page_Main.transform, false);
            SetRectSize(quitIcon.transform as RectTransform, 82, 82);
            quitIcon.transform.localPosition = btnOrigin + new Vector3(432, -395, 0);
            hoverSFX = quitIcon.gameObject.AddComponent<UIHoverTool>();
            hoverSFX.HoverCommands += () => UISoundPlayback(UIaudio, ui_sfx_button2.clip, 1);
            quitIcon.onClick.AddListener(delegate
            {
                // QUIT exits at once, with no stage check or confirmation.
                Application.Quit();
            });
            Text quitTxt = CreateTextRect(ZFont.GetByName(fonts, "main_red"), quitIcon.transform);
            quitTxt.rectTransform.pivot = new Vector2(0, 1);
            quitTxt.verticalOverflow = VerticalWrapMode.Overflow;
            quitTxt.text = "Q U I T";
            quitTxt.rectTransform.localPosition = new Vector3(47, -35, 0);

            // get them outta the way
            ControlsOptions(page_Main.transform);
            // Builds the options controls under `page_Main`, then switches them off until the
            // Options button turns them back on.
            OptionsMenu.SetOccludables(false);

            // custom docking system
            HUDdock = HDock.Create();

            // Sibling order sets draw order, and later siblings draw on top. The setup page moves
            // to the end of `page_Main` so it draws above the menu buttons. The banner goes first
            // among the canvas children, then the common background goes before it, so the
            // background draws beneath the banner.
            page_Main.SetAsLastSibling();
            page_MultiplayerSetup.SetAsLastSibling();
            bannerBG.rectTransform.SetAsFirstSibling();
            commonBG.rectTransform.SetAsFirstSibling();

            // Misc.
            // loading bar stuff
            Text versionstring = Instantiate(prefabs[13], gameCanvas.transform).GetComponent<Text>();
            // The prefab's text is kept and the application version is appended to it.
            versionstring.text += Application.version;

            loadingBar1 = CreateImageRect(gameCanvas.transform);
            loadingBar1.sprite = sprite_progressFilled;
            SetRectSizeToSprite(loadingBar1);
            loadingBar1.raycastTarget = false;
            loadingBar1.type = Image.Type.Filled;
            loadingBar1.fillMethod = Image.FillMethod.Horizontal;
            // The filled bar starts empty and grows left to right as `fillAmount` rises from 0 to
            // 1.
            loadingBar1.fillAmount = 0;
            loadingBar1.rectTransform.localPosition = Vector3.zero;

            // The unfilled track is a clone of the filled bar, switched to a plain image with the
            // unfilled sprite, so both share the same size and settings.
            loadingBar1Parent = Instantiate(loadingBar1.gameObject).GetComponent<Image>();
            loadingBar1Parent.sprite = sprite_progressUnfilled;
            loadingBar1Parent.rectTransform.SetParent(gameCanvas.transform, false);
            SetRectSizeToSprite(loadingBar1Parent);
            loadingBar1Parent.type = Image.Type.Simple;
            loadingBar1Parent.raycastTarget = false;
            loadingBar1Parent.rectTransform.localPosition = Vector3.zero;

            //Put them inside of the parent
            loadingBar1.rectTransform.SetParent(loadingBar1Parent.rectTransform, false);
            loadingBar1Parent.gameObject.SetActive(false);

            gameCanvas.updateRectTransformForStandalone = StandaloneRenderResize.Disabled;

            swipe = Instantiate(prefabs[12], gameCanvas.transform).GetComponent<Image>();
            swipeMat = new Material(Shader.Find("UnMech3/UI/Swipe"));
            swipe.material = swipeMat;
            // Shader property IDs are looked up once, so later material updates can use integers
            // instead of names.
            mat_swipeOpen = Shader.PropertyToID("_SwipeOpen");
            mat_swipeClose = Shader.PropertyToID("_SwipeClose");
            mat_swipeLetterOpen = Shader.PropertyToID("_LetterOpen");
            mat_swipeColor = Shader.PropertyToID("_Color");
            SwipeReset();

            MainUI.ZFont mainFont = ZFont.GetByName(fonts, "main_darkgreen");
            default2DSkin = Resources.Load("UIPrefabs/2DSkin") as GUISkin;
            // The skin's first custom style gets the dropdown texture, and the skin takes the dark
            // green font and its colour for the second custom style's text.
            default2DSkin.customStyles[0].normal.background = sprite_dropDownGraphic2.texture;
            default2DSkin.font = mainFont.typeFace;
            default2DSkin.customStyles[1].normal.textColor = mainFont.color;

            SatMap.LoadSatmaps();

            // Launch data with a server is joined right away, using the same call as CONNECT but
            // with `true` as its last argument.
            if (NetWrapper.uriData != null)
                MultiplayerLobbyJoin(NetWrapper.uriData.server, NetWrapper.uriData.port, true);
        }
        else
            Destroy(gameObject);
    }

    /// <summary>
    /// Fills the mission dropdown from the `readerm*.zbd` files in `&lt;game
    /// location&gt;/zbd/&lt;cWorld&gt;`, using each file name without its extension. It selects the
    /// saved mission if present, otherwise the first entry, and sets `reader.cMap` to that entry. A
    /// missing folder gives an empty list and a null `cMap`.
    /// </summary>
    void FillMissionDropDown(Dropdown dropDownMission)
    {
        dropDownMission.ClearOptions();
        List<Dropdown.OptionData> missionOptions = new List<Dropdown.OptionData>();
        string worldDir = reader.mech3GameLocation + "/zbd/" + reader.cWorld;
        if (Directory.Exists(worldDir))
        {
            string[] missionFiles = Directory.GetFiles(worldDir, "readerm*.zbd");
            // Sorting gives a stable order whatever order the file system lists in; for example,
            // files readerm2.zbd and readerm1.zbd become [readerm1, readerm2].
            Array.Sort(missionFiles);
            foreach (string missionFile in missionFiles)
                missionOptions.Add(new Dropdown.OptionData(Path.GetFileNameWithoutExtension(missionFile)));
        }
        dropDownMission.AddOptions(missionOptions);
        // the mission shown is the one launched: the chosen one if this world has it, else its first
        dropDownMission.SetValueWithoutNotify(Mathf.Max(missionOptions.FindIndex(o => o.text == reader.quickSettings.mission), 0));
        // `cMap` follows the shown entry; with no options it becomes null rather than reading
        // index 0 of an empty list.
        reader.cMap = missionOptions.Count > 0 ? missionOptions[dropDownMission.value].text : null;
    }
}
