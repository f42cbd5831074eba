/*
 * Drives the main menu, loading screen and in-game HUD each frame from a single `stage` state
 * machine. Transitional stages advance the shared `timer` from 0 to 1 while sliding `page_Main` or
 * animating the `swipeMat` shader floats, then hand over to a settled stage. HUD helpers are
 * created on the first frame a player mech exists and updated on later frames. The HTAL panels are
 * destroyed and rebuilt when their subject changes. A developer console is built the first time it
 * is opened and slides in or out through two coroutines whose handles are kept so that only one
 * runs at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public partial class MainUI : MonoBehaviour
{
    /// <summary>
    /// Runs once per frame in this order: cursor placement, background scroll, hardware cursor
    /// state, HUD/rGUI toggle, fixed page positions, menu Escape handling, the transition switch,
    /// HUD helpers, HTAL panels, then the console toggle.
    /// </summary>
    void Update()
    {
        // The software cursor follows the mouse everywhere except in gameplay, where it only shows
        // while the console is open; the second clause reduces to InGame with the console open.
        if (
            stage != Stage.InGame ||
            (stage == Stage.InGame && console)
            )
        {
            // z is forced to 0 so the converted point lies on the canvas plane.
            var usableMousePosition = new Vector3(Main.mousePosition.x, Main.mousePosition.y, 0f);
            cursorUI.transform.localPosition = transform.InverseTransformPoint(usableMousePosition);
            cursorUI.transform.SetAsLastSibling();
            // InverseTransformVector of a unit vector gives the inverse of the parent's scale, so
            // the cursor keeps a constant on-screen size; a parent scaled by 2 yields a local
            // scale of 0.5.
            var scaleFix = cursorUI.transform.parent.InverseTransformVector(Vector3.one);
            cursorUI.transform.localScale = scaleFix;
        }
        else
        {
            // Parks the cursor ten UI widths and heights off the bottom-left, hiding it without
            // deactivating it.
            cursorUI.transform.localPosition = new Vector3(-(uiWidth * 10f), -(uiHeight * 10f));
        }

        // The backgrounds scroll against the page slide at one sixteenth of a page width: with
        // page_Main at x = uiWidth the UV offset is (-1/16, 0, 0, 0).
        commonBG.material.SetVector("_UVOffset", (Vector4)(-((page_Main.localPosition / uiWidth) / 16f)));
        bannerBG.material.SetVector("_UVOffset", (Vector4)(-((page_Main.localPosition / uiWidth) / 16f)));
        #region Cursor
        // Outside the mech lab the hardware cursor is shown only in commander mode or for a
        // networked admin; inside the mech lab it is always shown and never confined.
        bool cursorVisible = true;
        if (mechLab == null)
        {
            if (!reader.commanderMode)
            {
                cursorVisible = false;
            }
            else
            {
                cursorVisible = true;
            }
            if (reader.networked)
            {
                if (reader.netBenchWrapper.admin)
                {
                    cursorVisible = true;
                }
            }
            if (reader.quickSettings.trapMouse)
            {
                Cursor.lockState = CursorLockMode.Confined;
            }
            else
            {
                Cursor.lockState = CursorLockMode.None;
            }
        }
        else
        {
            cursorVisible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        Cursor.visible = cursorVisible;
        #endregion

        // The HUD is active only during InGame and Pause; every other stage shows rGUI instead.
        switch (stage)
        {
            case Stage.Pause:
            case Stage.InGame:
            HUD.gameObject.SetActive(true);
            rGUI.gameObject.SetActive(false);
            break;
            default:
            HUD.gameObject.SetActive(false);
            rGUI.gameObject.SetActive(true);
            break;
        }
        // The slide distance is one page width, truncated to whole UI units.
        int delta = (int)uiWidth;
        // Settled stages re-apply their page offsets every frame from the current uiWidth: Options
        // sits one width right, MultiplayerSetup one width left, and MultiplayerLobby two widths
        // left.
        switch (stage)
        {
            case Stage.Main:
            SetRectSize(mpBGBanner.rectTransform, uiWidth, 256f);
            break;
            case Stage.Options:
            page_Main.localPosition = new Vector3(delta, 0f, 0f);
            break;
            case Stage.MultiplayerSetup:
            page_Main.localPosition = new Vector3(-(float)delta, 0f, 0f);
            page_MultiplayerSetup.localPosition = new Vector3(delta, 0f, 0f);
            SetRectSize(mpBGBanner.rectTransform, uiWidth, 256f);
            break;
            case Stage.MultiplayerLobby:
            page_Main.localPosition = new Vector3(-(float)delta * 2f, 0f, 0f);
            page_MultiplayerSetup.localPosition = new Vector3(delta, 0f, 0f);
            SetRectSize(mpBGBanner.rectTransform, uiWidth, 256f);
            break;
            default:
            break;
        }
        // Escape here only covers menu stages; in-game Escape is handled in the InGame case below.
        if (Keyboard.current[Key.Escape].wasPressedThisFrame)
        {
            switch (stage)
            {
                case Stage.MultiplayerSetup:
                // Starts the animated slide back instead of jumping straight to Main.
                stage = Stage.MultiplayerSetup_BackToMain;
                break;
                case Stage.Options:
                optionsMenu.ReturnFromOptions();
                break;
                case Stage.Main:
                if (iaOccluder != null)
                {
                    Destroy(iaOccluder.gameObject);
                }
                break;
            }
        }
        // Most transitional stages move timer toward 1 at 4 per second (0.25 s in all), then
        // switch to the settled stage. timer is shared, so a stage that does not reset it hands
        // its value to the next stage.
        switch (stage)
        {
            case Stage.Options_Goto:
            timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 4f);
            // Options slides page_Main right by one width; at timer 0.5 it sits at delta/2.
            Vector3 ask = Vector3.Lerp(Vector3.zero, new Vector3(delta, 0f, 0f), timer);
            page_Main.localPosition = ask;
            if (timer >= 1f)
            {
                stage = Stage.Options;
                timer = 0f;
            }
            break;
            case Stage.Options_BackToMain:
            timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 4f);
            // Using 1 - timer plays the same slide in reverse, from delta back to 0.
            Vector3 as2 = Vector3.Lerp(Vector3.zero, new Vector3(delta, 0f, 0f), 1f - timer);
            page_Main.localPosition = as2;
            if (timer >= 1f)
            {
                stage = Stage.Main;
            }
            break;
            case Stage.MultiplayerSetup_BackToMain:
            timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 4f);
            // The multiplayer setup page is reached by sliding page_Main left, so the reverse runs
            // from -delta to 0.
            Vector3 bt = Vector3.Lerp(Vector3.zero, new Vector3(-delta, 0f, 0f), 1f - timer);
            page_Main.localPosition = bt;
            if (timer >= 1f)
            {
                stage = Stage.Main;
            }
            break;
            case Stage.MultiplayerSetup_Goto:
            timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 4f);
            Vector3 ct = Vector3.Lerp(Vector3.zero, new Vector3(-delta, 0f, 0f), timer);
            page_Main.localPosition = ct;
            if (timer >= 1f)
            {
                stage = Stage.MultiplayerSetup;
            }
            break;
            case Stage.Main:
            case Stage.MultiplayerJoining:
            break;
            case Stage.MultiplayerLobby_Goto:
            timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 4f);
            // The lobby continues the leftward slide from one width to two widths.
            Vector3 cr = Vector3.Lerp(new Vector3(-delta, 0f, 0f), new Vector3(-delta * 2, 0f, 0f), timer);
            page_Main.localPosition = cr;
            if (timer >= 1f)
            {
                stage = Stage.MultiplayerLobby;
            }
            break;
            case Stage.Splash:
            // Splash lasts 0.5 s (rate 2), then resets timer and the swipe before moving to
            // Main_GoTo.
            timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 2f);
            if (timer >= 1f)
            {
                timer = 0f;
                stage = MainUI.Stage.Main_GoTo;
                SwipeReset();
            }
            break;
            case Stage.Main_GoTo:
            // Main_GoTo lasts 1 s, while the swipe-close value eases to 0 at twice that rate and
            // so finishes within the first half.
            timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime);
            swipeMat.SetFloat(mat_swipeClose, Mathf.MoveTowards(swipeMat.GetFloat(mat_swipeClose), 0f, Time.deltaTime * 2f));
            if (timer >= 1f)
            {
                timer = 0;
                // A networked session skips the main page and goes straight to the lobby slide,
                // refreshing the area list on the way.
                if (!networked)
                {
                    stage = Stage.Main;
                }
                else
                {
                    stage = Stage.MultiplayerLobby_Goto;
                    mainUI.AreaListMP_Refresh();
                }
                if (Main.lastMechlabVariant != null)
                {
                    // The remembered mech lab variant is converted to VariantMini to call
                    // FullRepair, then stored back as a Variant.
                    var repStatus = (VariantMini)Main.lastMechlabVariant;
                    repStatus.FullRepair();
                    Main.lastMechlabVariant = (Variant)repStatus;
                }

            }
            break;
            case Stage.ChangeRes:
            // ChangeRes holds the swipe closed and drives its open value from timer; this switch
            // has no exit from ChangeRes.
            timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 4f);
            swipeMat.SetFloat(mat_swipeClose, 1f);
            swipeMat.SetFloat(mat_swipeOpen, timer);
            break;
            case Stage.PrepareLaunch:
            // PrepareLaunch plays the same swipe animation; once it completes, the loading screen
            // is prepared in one pass.
            timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 4f);
            swipeMat.SetFloat(mat_swipeClose, 1f);
            swipeMat.SetFloat(mat_swipeOpen, timer);
            if (timer >= 1f)
            {
                stage = Stage.LoadWorld_GoTo;
                // Starting at -0.5 makes LoadWorld_GoTo last 1.5 / 4 = 0.375 s, during which
                // swipeLetterOpen runs from -0.25 to 0.5.
                timer = -0.5f;
                RectTransform playerLocation = null;
                // TryGetValue leaves playerLocation null when the world has no satellite map,
                // which skips the map setup.
                SatMap.satmapParents.TryGetValue(Main.NametoWorldID(reader.cWorld), out playerLocation);
                if (playerLocation != null)
                {
                    satMapScreen.gameObject.SetActive(true);
                    playerLocation.gameObject.SetActive(true);
                    playerLocation.localScale = Vector3.one * 0.5f;
                    swipe.rectTransform.SetAsLastSibling();
                    if (reader.cCustomArea != null)
                    {
                        // The map is centred on the mean spawn point. Spawns (10,0,20) and
                        // (30,0,40) average to (20,0,30), scale by 0.5 to (10,0,15), and place the
                        // map at (-10,-15); world z becomes map y.
                        Vector3 addVec = Vector3.zero;
                        if (reader.cCustomArea.spawnPoints != null)
                        {
                            int counter = 0;
                            // Networked area assets whose shard channel matches the current area
                            // ID take precedence. Without braces, this if governs only the
                            // foreach.
                            if (reader.netBenchWrapper != null)
                                foreach (var arBo in reader.netBenchWrapper.customAreaAssets.Values)
                                {
                                    if (arBo.pdu.shardChannel == reader.cCustomArea.ID)
                                    {
                                        addVec += arBo.spawnLocation;
                                        counter++;
                                    }
                                }
                            // Falls back to the area's own spawn points only when no networked
                            // asset matched.
                            if (counter == 0)
                            {
                                foreach (var bo in reader.cCustomArea.spawnPoints)
                                {
                                    addVec += bo;
                                    counter++;
                                }
                            }
                            // The counter > 0 check keeps an empty spawn list from dividing by
                            // zero.
                            if (counter > 0)
                            {
                                addVec /= (float)counter;
                                addVec.y = 0;
                                addVec *= playerLocation.localScale.x;
                                playerLocation.localPosition = new Vector3(-addVec.x, -addVec.z, 0);
                            }
                        }
                    }
                }
                loadingLogos.gameObject.SetActive(true);
                // The loading logo whose child index equals the team number is shown and the rest
                // are hidden; unifiedModeEnabled is set only if such a child exists.
                bool unifiedModeEnabled = false;
                int trCounter = 0;
                foreach (Transform tr in loadingLogos.transform)
                {

                    if (trCounter == reader.quickSettings.team)
                    {
                        tr.gameObject.SetActive(true);
                        unifiedModeEnabled = true;
                    }
                    else
                    {
                        tr.gameObject.SetActive(false);
                    }
                    trCounter++;
                }
                // The last child is re-enabled after the loop, so it is visible even if the loop
                // hid it.
                loadingLogos.transform.GetChild(loadingLogos.transform.childCount - 1).gameObject.SetActive(true);
                if (unifiedModeEnabled)
                {
                    // With a team logo shown, the loading bar drops to -uiHeight/4 + 32; at
                    // uiHeight 1080 that is y = -238.
                    loadingBar1Parent.gameObject.transform.localPosition =
                        new Vector3(0, 0, 0) +
                        new Vector3(0, -(MainUI.uiHeight / 4f) + (32f), 0f);
                }
                // Sibling order puts the logos, then the bar, then the swipe on top.
                loadingLogos.gameObject.transform.SetAsLastSibling();
                loadingBar1Parent.gameObject.transform.SetAsLastSibling();
                swipe.transform.SetAsLastSibling();

            }
            break;
            case Stage.LoadWorld_GoTo:
            // When the letter animation ends, the stage moves to LoadWorld, which does nothing in
            // this switch, so the world-load coroutine is started only once.
            timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 4f);
            swipeMat.SetFloat(mat_swipeClose, 1f);
            swipeMat.SetFloat(mat_swipeOpen, 1f);
            swipeMat.SetFloat(mat_swipeLetterOpen, timer * 0.5f);
            if (timer >= 1f)
            {
                stage = Stage.LoadWorld;
                StartCoroutine(reader.LoadWorld());
            }
            break;
            case Stage.WorldReady:
            // WorldReady closes the letter from 0.5 back to 0 and waits until Main.loadingWorld is
            // false. It then enters InGame with timer at 1 and hides every satellite map and the
            // logos.
            timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 4f);
            swipeMat.SetFloat(mat_swipeClose, 1f);
            swipeMat.SetFloat(mat_swipeOpen, 1f);
            swipeMat.SetFloat(mat_swipeLetterOpen, (1f - timer) * 0.5f);
            loadingBar1Parent.gameObject.SetActive(false);
            if (!Main.loadingWorld)
            {
                stage = Stage.InGame;
                timer = 1f;
                foreach (var da in SatMap.satmapParents.Values)
                {
                    da.gameObject.SetActive(false);
                }
                satMapScreen.gameObject.SetActive(false);
                loadingLogos.gameObject.SetActive(false);
            }
            break;
            case Stage.LoadWorld:
            break;
            case Stage.InGameHighLight:
            break;
            case Stage.InGame:
            #region In-game menu options
            // In gameplay the swipe colour fades toward fully transparent, each channel moving up
            // to 2 per second.
            Color sideColor = swipeMat.GetColor(mat_swipeColor);
            sideColor = Vector4.MoveTowards(sideColor, new Vector4(0, 0, 0, 0), Time.deltaTime * 2f);
            swipeMat.SetColor(mat_swipeColor, sideColor);
            // The mBox check stops a second pause menu from opening while one already exists.
            if (Keyboard.current[Key.Escape].wasPressedThisFrame && mBox == null)
            {
                if (reader.playerMech != null)
                {
                    // Throttle is zeroed before pausing.
                    reader.playerMech.ThrottleSetAuto(0f, true);
                }
                page_Main.localPosition = new Vector3(0, uiHeight * 2, 0); //Resets the position so is kinda nice for the options screen
                var pauseMenuActions = new Dictionary<string, UnityEngine.Events.UnityAction>();
                // Resume, Options and Exit act only while stage is still Pause, so a click after
                // the stage has moved on does nothing.
                pauseMenuActions.Add("Resume", new UnityEngine.Events.UnityAction(() => { if (stage == Stage.Pause) stage = Stage.InGame; }));
                pauseMenuActions.Add("Options", new UnityEngine.Events.UnityAction(() =>
                {
                    if (stage == Stage.Pause)
                    {
                        stage = Stage.Options_Goto;
                        // Options opened from pause returns to InGame rather than sliding back to
                        // the main page.
                        stage_returnFromOptions = Stage.InGame;
                        OptionsMenu.SetOccludables(true);
                        optionsMenu.TabChange(OptionsMenu.Section.Controls);
                    }
                }));
                pauseMenuActions.Add("Exit", new UnityEngine.Events.UnityAction(() => { if (stage == Stage.Pause) stage = Stage.BackToMain; }));
                pauseMenuActions.Add("Quit to desktop", new UnityEngine.Events.UnityAction(() =>
                {
                    // Quit disconnects first when networked, then closes the swipe over 0.5 s, and
                    // AutoSwipeClose quits the application.
                    if (networked)
                    {
                        reader.netBenchWrapper.ProperDisconnect();
                    }
                    SwipeReset();
                    StartCoroutine(AutoSwipeClose(true));
                }));
                // Resume is also assigned as the menu's close action, so dismissing the menu
                // resumes play.
                stage = Stage.Pause;
                mBox = MessageBox.QuickMiniMenu(pauseMenuActions);
                mBox.miniMenuClose = pauseMenuActions["Resume"];
            }
            #endregion
            break;
            case Stage.BackToMain:
            // BackToMain lasts 0.5 s, and the swipe colour blends from clear to black; the clamp
            // keeps the blend factor within 0..1.
            timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 2f);
            sideColor = swipeMat.GetColor(mat_swipeColor);
            sideColor = Color.Lerp(Color.clear, Color.black, Mathf.Clamp01(Main.Remap(timer, 0f, .75f, 0f, 1f)));
            swipeMat.SetColor(mat_swipeColor, sideColor);
            if (timer >= 1f)
            {
                timer = 0f;
                // Without uriData the game returns to the main page: it releases network
                // dependencies, deletes the world and recentres page_Main. With uriData it quits
                // the application instead.
                if (NetWrapper.uriData == null)
                {
                    stage = Stage.Main_GoTo;
                    SwipeReset();
                    if (networked)
                    {
                        reader.netBenchWrapper.ReleaseNetworkedDependencies();
                    }
                    reader.DeleteWorld(false);
                    page_Main.localPosition = Vector3.zero;
                }
                else
                {
                    Application.Quit();
                }
            }
            break;
        }
        // Each HUD helper is constructed on the first frame a player mech exists and is only
        // updated from the next frame on.
        if (weaponsRack != null)
        {
            weaponsRack.Update();
        }
        else
        {
            if (Main.reader != null)
            {
                if (Main.reader.playerMech != null)
                {
                    weaponsRack = new WeaponRackUI(Main.reader.playerMech);
                }
            }
        }

        if (equipmentRack != null)
        {
            equipmentRack.Update();
        }
        else
        {
            if (Main.reader != null)
            {
                if (Main.reader.playerMech != null)
                {
                    equipmentRack = new EquipmentRackUI(Main.reader.playerMech);
                }
            }
        }
        // The jump jet bar is created only for mechs with at least one jump jet. These two bars
        // come from factory methods and get no per-frame call here.
        if (Main.reader.playerMech != null)
        {
            if (JumpJetUI == null)
            {
                if (Main.reader.playerMech.maxjumpjets > 0)
                {
                    JumpJetUI = JJBar.CreateNew(Main.reader.playerMech);
                }
            }

            if (speedBarUI == null)
            {
                speedBarUI = SpeedBar.CreateNew(Main.reader.playerMech);
            }
        }
        if (radarUI != null)
        {
            radarUI.Update();
        }
        else
        {
            if (Main.reader.playerMech != null)
            {
                radarUI = new RadarUI(Main.reader.playerMech);
            }
        }
        if (compassUI != null)
        {
            compassUI.Update();
        }
        else
        {
            if (Main.reader.playerMech != null)
            {
                compassUI = new CompassUI(Main.reader.playerMech);
            }
        }
        #region HTAL
        // The player's HTAL panel is anchored bottom-right by pivot (1.25, -0.25) at the canvas
        // corner. It is destroyed when the mech or its variant changes, and because a destroyed
        // Unity object compares equal to null, a new one is built on a later frame.
        if (htalPlayer == null)
        {
            if (Main.reader.playerMech != null)
            {
                htalPlayer = HTALPanel.Create();
                htalPlayer.transform.SetParent(HUD.transform, false);
                htalPlayer.rectTransform.pivot = new Vector2(1.25f, -0.25f);
                htalPlayer.transform.localPosition = new Vector3(uiWidth / 2, -uiHeight / 2, 0f);
                htalPlayer.subject = Main.reader.playerMech.variant;
            }
        }
        else
        {
            if (Main.reader.playerMech != null)
            {
                if (htalPlayer.subject != Main.reader.playerMech.variant)
                {
                    Destroy(htalPlayer.gameObject);
                }
            }
            else
            {
                Destroy(htalPlayer.gameObject);
            }
        }
        // The target panel mirrors the player's panel at the bottom-left and exists only while a
        // mech is targeted; a non-mech target or no target destroys it.
        if (targeting != null)
        {
            targeting.Update();
            if (targeting.targetedUnit != null)
            {
                if (htalOther == null)
                {
                    if (targeting.targetedUnit.unitType == UnitEntity.UnitType.Mech)
                    {
                        htalOther = HTALPanel.Create();
                        htalOther.transform.SetParent(HUD.transform, false);
                        htalOther.rectTransform.pivot = new Vector2(-0.25f, -0.25f);
                        htalOther.transform.localPosition = new Vector3(-uiWidth / 2, -uiHeight / 2, 0f);
                        htalOther.subject = targeting.targetedUnit.mechOwner.variant;
                    }
                }
                else
                {
                    if (targeting.targetedUnit.unitType == UnitEntity.UnitType.Mech)
                    {
                        if (htalOther.subject != targeting.targetedUnit.mechOwner.variant)
                        {
                            Destroy(htalOther.gameObject);
                        }
                    }
                    else
                    {
                        Destroy(htalOther.gameObject);
                    }
                }
            }
            else
            {
                if (htalOther != null)
                {
                    Destroy(htalOther.gameObject);
                }
            }
        }
        #endregion
        // heatBar and mechLab are only updated here, never created.
        if (heatBar != null)
        {
            heatBar.Update();
        }
        if (mechLab != null)
        {
            mechLab.Update();
        }
        // DevConsole toggles the console. Any running slide coroutine is stopped before the
        // opposite one starts, so two never fight over consoleTransition.
        if (Main.reader.inputs.actions["DevConsole"].WasPressedThisFrame())
        {
            if (!console)
            {
                console = true;
                if (consoleScreen == null)
                {
                    // The panel spans the full width and consoleHeight, pivots at its top centre
                    // on the canvas top edge, and stacks a flexible log above a fixed 32-unit
                    // input row.
                    consoleScreen = CreateImageRect(gameCanvas.transform);
                    SetRectSize(consoleScreen.rectTransform, uiWidth, consoleHeight);
                    consoleScreen.rectTransform.pivot = new Vector2(0.5f, 1f);
                    consoleScreen.rectTransform.localPosition = new Vector3(0f, uiHeight / 2f, 0f);
                    consoleScreen.color = new Color(0.125f, 0.125f, 0.125f, 1);
                    var ccc = consoleScreen.gameObject.AddComponent<VerticalLayoutGroup>();
                    ccc.childForceExpandHeight = false;

                    consoleLog = NewInputField();
                    consoleLog.lineType = InputField.LineType.MultiLineNewline;
                    consoleLog.transform.SetParent(consoleScreen.transform, false);
                    (consoleLog.transform as RectTransform).pivot = new Vector2(0f, 1f);
                    consoleLog.transform.localPosition = new Vector3(-uiWidth / 2f, (uiHeight / 2f) - (32f), 0f);
                    consoleLog.readOnly = true;
                    SetRectSize(consoleLog.gameObject.transform as RectTransform, 512f, 32f);
                    var lll0 = consoleLog.gameObject.AddComponent<LayoutElement>();
                    lll0.flexibleHeight = 1;

                    // The log starts with the header text asset, the application version and a
                    // blank line.
                    consoleLog.text = (Resources.Load("WeldatraHeader") as TextAsset).text + Application.version + "\n\n";

                    consoleInput = NewInputField();
                    consoleInput.transform.SetParent(consoleScreen.transform, false);
                    (consoleInput.transform as RectTransform).pivot = new Vector2(0f, 1f);
                    consoleInput.transform.localPosition = new Vector3(-uiWidth / 2f, (uiHeight / 2f) - (32f), 0f);
                    SetRectSize(consoleInput.gameObject.transform as RectTransform, 512f, 32f);
                    var lll1 = consoleInput.gameObject.AddComponent<LayoutElement>();
                    lll1.flexibleHeight = 0;
                    lll1.preferredHeight = 32f;
                    cursorUI.rectTransform.SetAsLastSibling();
                    // Submitting echoes the command and executes it, then clears the field without
                    // firing change events and refocuses it for the next command.
                    consoleInput.onSubmit.AddListener((string a) =>
                    {
                        ConsoleAddLineHere(consoleInput.text);
                        ConsoleExecute(consoleInput.text);
                        consoleInput.SetTextWithoutNotify("");
                        consoleInput.ActivateInputField();
                    });
                }
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(consoleInput.gameObject);
                if (consoleUp_rutine != null)
                {
                    StopCoroutine(consoleUp_rutine);
                    consoleUp_rutine = null;
                }
                if (consoleDown_rutine != null)
                {
                    StopCoroutine(consoleDown_rutine);
                    consoleDown_rutine = null;
                }
                consoleDown_rutine = StartCoroutine(ConsoleDown());
            }
            else
            {
                // Both fields lose focus so typing stops reaching the console while it slides
                // away.
                consoleLog.DeactivateInputField();
                consoleInput.DeactivateInputField();
                if (consoleUp_rutine != null)
                {
                    StopCoroutine(consoleUp_rutine);
                    consoleUp_rutine = null;
                }
                if (consoleDown_rutine != null)
                {
                    StopCoroutine(consoleDown_rutine);
                    consoleDown_rutine = null;
                }
                console = false;
                consoleUp_rutine = StartCoroutine(ConsoleUp());
            }
        }
    }
    /// <summary>
    /// LateUpdate runs after every Update in the frame, so the reticle works from this frame's
    /// state.
    /// </summary>
    void LateUpdate()
    {
        ReticleUpdate();
    }
    /// <summary>
    /// Restores the stage saved when options were opened. It then resets the saved stage to
    /// Options_BackToMain, so the next visit from the main menu slides back.
    /// </summary>
    public void ReturnFromOptions()
    {
        stage = stage_returnFromOptions;
        stage_returnFromOptions = Stage.Options_BackToMain;
        OptionsMenu.SetOccludables(false);
    }
    void ReticleUpdate()
    {
        if (reticle != null)
        {
            reticle.Update();
        }
        else
        {
            if (Main.reader.playerMech != null)
            {
                reticle = new Reticle(Main.reader.playerMech);
            }
        }
    }
    /// <summary>
    /// Eases swipeClose toward 0 over a fixed 0.5 s. MoveTowards lands exactly on 1, so the
    /// equality check ends the loop.
    /// </summary>
    IEnumerator AutoSwipeOpen()
    {
        float localTimer = 0f;
        while (true)
        {
            localTimer = Mathf.MoveTowards(localTimer, 1f, Time.deltaTime * 2f);
            swipeMat.SetFloat(mat_swipeClose, Mathf.MoveTowards(swipeMat.GetFloat(mat_swipeClose), 0f, Time.deltaTime * 2f));
            if (localTimer == 1f)
            {
                break;
            }
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Eases swipeClose toward 1 over 0.5 s and, when quitAfter is set, quits the application
    /// afterwards.
    /// </summary>
    IEnumerator AutoSwipeClose(bool quitAfter = false)
    {
        float localTimer = 0f;
        while (true)
        {
            localTimer = Mathf.MoveTowards(localTimer, 1f, Time.deltaTime * 2f);
            swipeMat.SetFloat(mat_swipeClose, Mathf.MoveTowards(swipeMat.GetFloat(mat_swipeClose), 1f, Time.deltaTime * 2f));
            if (localTimer == 1f)
            {
                break;
            }
            yield return null;
        }
        if (quitAfter)
        {
            Application.Quit();
        }
        yield return null;
    }
    /// <summary>
    /// Static entry point for logging. It does nothing in minimal mode or before the console is
    /// built, and defers the append to the end of the frame through the MainUI instance.
    /// </summary>
    internal static void ConsoleAddLine(string newLine)
    {
        if (!Main.minimal)
        {
            if (mainUI != null)
            {
                if (mainUI.consoleLog != null)
                {
                    mainUI.StartCoroutine(mainUI.ConsoleAddLineAfterFrame(newLine));
                }
            }
        }
    }

    internal void ConsoleCls()
    {
        consoleLog.SetTextWithoutNotify("");
    }

    IEnumerator ConsoleAddLineAfterFrame(string newLine)
    {
        yield return new WaitForEndOfFrame();
        ConsoleAddLineHere(newLine);
    }

    /// <summary>
    /// Appends one line; if the log then exceeds 19 lines, only the first line is dropped. A
    /// 20-line log becomes 19, but a longer one shrinks by just one line per call.
    /// </summary>
    void ConsoleAddLineHere(string newLine)
    {
        var oldLines = consoleLog.text;
        oldLines = oldLines += "\n" + newLine;
        var od = oldLines.Split("\n".ToCharArray());
        if (od.Length > 19)
        {
            oldLines = null;
            for (int i = 1; i < od.Length; i++)
            {
                if (oldLines == null)
                {
                    oldLines = od[i];
                }
                else
                {
                    oldLines = oldLines + "\n" + od[i];
                }
            }
        }
        consoleLog.SetTextWithoutNotify(oldLines);
    }
    /// <summary>
    /// Slides the panel from its shown position (top edge) up by consoleHeight over 0.25 s. It
    /// clears its own handle when done, and always starts from fully shown even if a previous slide
    /// was interrupted.
    /// </summary>
    IEnumerator ConsoleUp()
    {
        consoleTransition = 1;
        float shownPos = uiHeight / 2f;
        float hiddenPos = shownPos + consoleHeight;
        while (true)
        {
            consoleTransition = Mathf.MoveTowards(consoleTransition, 0f, Time.deltaTime * 4f);
            consoleScreen.rectTransform.localPosition = new Vector3(0, Mathf.Lerp(hiddenPos, shownPos, consoleTransition), 0f);
            if (consoleTransition == 0f)
            {
                break;
            }
            yield return null;
        }
        consoleUp_rutine = null;
        yield return null;
    }
    /// <summary>
    /// Mirror of ConsoleUp, starting from fully hidden and ending fully shown.
    /// </summary>
    IEnumerator ConsoleDown()
    {
        consoleTransition = 0;
        float shownPos = uiHeight / 2f;
        float hiddenPos = shownPos + consoleHeight;
        while (true)
        {
            consoleTransition = Mathf.MoveTowards(consoleTransition, 1f, Time.deltaTime * 4f);
            consoleScreen.rectTransform.localPosition = new Vector3(0, Mathf.Lerp(hiddenPos, shownPos, consoleTransition), 0f);
            if (consoleTransition == 1f)
            {
                break;
            }
            yield return null;
        }
        consoleDown_rutine = null;
        yield return null;
    }

    /// <summary>
    /// Offline play always allows cheats; a networked session allows them only for an admin.
    /// </summary>
    static internal bool cheatsAllowed { get
        {
            bool returnVar = true;
            if (Main.reader.networked)
            {
                if (!Main.reader.netBenchWrapper.admin)
                {
                    returnVar = (false);
                }
            }
            return (returnVar);
        } }
}
