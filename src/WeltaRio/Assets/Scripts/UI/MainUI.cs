/*
 * Builds and drives parts of the main menu UI. Static helpers add or reuse LayoutElement and
 * horizontal or vertical layout group components and set their flags; instance methods run the
 * multiplayer lobby flow. MultiplayerLobbyJoin starts AutoJoinMatch only when the stage is not
 * already MultiplayerJoining; that coroutine stores the server settings, tries to connect, and on
 * failure either quits or returns to MultiplayerSetup. Area list refreshes are debounced through
 * the areaListRefresh_rutine handle, so only the latest request rebuilds the multiplayer screen's
 * world dropdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour
{
    /// <summary>
    /// Waits half a second, then plays the network bench wrapper's begin chime once at the reader's
    /// sound volume; offline or with no chime assigned, it plays nothing.
    /// </summary>
    private IEnumerator Sound_HelmetStrap()
    {
        yield return new WaitForSeconds(0.5f);
        if (reader.networked)
        {
            if (reader.netBenchWrapper.beginChime != null)
            {
                UIaudio.PlayOneShot(reader.netBenchWrapper.beginChime, reader.soundVolume);
            }
        }
    }

    /// <summary>
    /// Acts only in the MultiplayerLobby stage, and the stage then becomes BackToMain, so a second
    /// call does nothing. When networked, it disconnects first, then resets the swipe material
    /// before starting the close swipe.
    /// </summary>
    internal void BackFromLobby()
    {
        if (stage == Stage.MultiplayerLobby)
        {
            if (networked)
            {
                reader.netBenchWrapper.ProperDisconnect();
            }

            SwipeReset();
            StartCoroutine(AutoSwipeClose(false));
            stage = Stage.BackToMain;
        }
    }

    internal void QuickLabel(Image connectButton, string txt, ZFont zFont, Vector3 offset = default)
    {
        // The label is parented to the image, and raycastTarget is turned off so the text does not
        // catch pointer events meant for the image under it.
        Text text1 = CreateTextRect(zFont, connectButton.rectTransform);
        text1.text = txt;
        text1.raycastTarget = false;
        text1.rectTransform.localPosition = offset;
    }

    void UIScalerUpdate()
    {
        // Scales against a 1280x720 reference only when the screen is larger on both axes and
        // uiScale is 1. For example, 1920x1080 scales, but 1280x1024 keeps constant pixel size
        // because its width is not greater than 1280.
        if ((Screen.width > 1280) && (Screen.height > 720) && Main.reader.quickSettings.uiScale == 1)
        {
            scalerComponent.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scalerComponent.referenceResolution = new Vector2(1280, 720);
        }
        else
        {
            scalerComponent.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
        }
    }

    void ControlsOptions(Transform pageMain)
    {
        var optionsWidth = uiWidth;
        var newSubMenu = NewOptionsMenu();
        newSubMenu.transform.SetParent(pageMain, false);
        // Places the menu one uiWidth to the left of the page origin, sized uiWidth wide and 256
        // shorter than uiHeight.
        newSubMenu.transform.localPosition = new Vector3(-uiWidth, 0, 0);
        SetRectSize(newSubMenu.transform as RectTransform, optionsWidth, uiHeight - 256);
    }

    public static void UISoundPlayback(AudioSource UIaudio, AudioClip clip, float pitch = 1, float delay = 0)
    {
        // Unlike PlayOneShot, this writes pitch, clip and volume onto the source itself, so they
        // stay set for later plays on that source.
        UIaudio.pitch = pitch;
        UIaudio.clip = clip;
        UIaudio.volume = Main.reader.soundVolume;
        UIaudio.PlayDelayed(delay);
    }

    internal static void Layout_FlexWidth(RectTransform rect, float flexWidth, float pref = 0)
    {
        var LE = ItemLayoutElement(rect.gameObject);
        LE.flexibleWidth = flexWidth;
        // A preferred width is written only when flexWidth is 0 and pref is non-zero; otherwise
        // any earlier preferred width on the element is kept.
        if (flexWidth == 0)
        {
            if (pref != 0)
            {
                LE.preferredWidth = pref;
            }
        }
    }

    internal static void Layout_FlexHeight(RectTransform rect, float flexHeight, float pref = 0)
    {
        var LE = ItemLayoutElement(rect.gameObject);
        LE.flexibleHeight = flexHeight;
        // Same rule as the width version: a preferred height is written only for a zero flexHeight
        // and a non-zero pref.
        if (flexHeight == 0)
        {
            if (pref != 0)
            {
                LE.preferredHeight = pref;
            }
        }
    }

    /// <summary>
    /// Returns the existing LayoutElement or adds one, so repeated helper calls configure a single
    /// component instead of stacking new ones.
    /// </summary>
    internal static LayoutElement ItemLayoutElement(GameObject obj)
    {
        LayoutElement LE = obj.GetComponent<LayoutElement>();
        if (LE == null)
        {
            LE = obj.AddComponent<LayoutElement>();
        }

        return LE;
    }

    internal static void HorizontalList_ControlSize(GameObject obj, bool v1 = false, bool v2 = false)
    {
        // Reuses or adds the horizontal group; only the control flags change, and the expand flags
        // keep their current values.
        HorizontalLayoutGroup HL = HorizontalList_Exist(obj);
        HL.childControlWidth = v1;
        HL.childControlHeight = v2;
    }

    internal static void HorizontalList_ControlExpand(GameObject obj, bool v3 = false, bool v4 = false)
    {
        // Only the force-expand flags change here; the control flags keep their current values.
        HorizontalLayoutGroup HL = HorizontalList_Exist(obj);
        HL.childForceExpandWidth = v3;
        HL.childForceExpandHeight = v4;
    }

    internal static void HorizontalList_ControlExpandStretch(GameObject obj, bool v1 = false, bool v2 = false, bool v3 = false, bool v4 = false)
    {
        HorizontalLayoutGroup HL = HorizontalList_Exist(obj);
        HL.childControlWidth = v1;
        HL.childControlHeight = v2;
        HL.childForceExpandWidth = v3;
        HL.childForceExpandHeight = v4;
    }

    internal static HorizontalLayoutGroup HorizontalList_Exist(GameObject obj)
    {
        HorizontalLayoutGroup HL = obj.GetComponent<HorizontalLayoutGroup>();
        if (HL == null)
        {
            HL = obj.AddComponent<HorizontalLayoutGroup>();
        }

        return HL;
    }

    internal static void VerticalList_ControlSize(GameObject obj, bool v1 = false, bool v2 = false)
    {
        // Vertical counterpart: only childControlWidth and childControlHeight change.
        VerticalLayoutGroup VL = VerticalList_Exist(obj);
        VL.childControlWidth = v1;
        VL.childControlHeight = v2;
    }

    internal static void VerticalList_ControlExpand(GameObject obj, bool v3 = false, bool v4 = false)
    {
        VerticalLayoutGroup VL = VerticalList_Exist(obj);
        VL.childForceExpandWidth = v3;
        VL.childForceExpandHeight = v4;
    }

    internal static void VerticalList_ControlSizeExpand(GameObject obj, bool v1 = false, bool v2 = false, bool v3 = false, bool v4 = false)
    {
        VerticalLayoutGroup VL = VerticalList_Exist(obj);
        VL.childControlWidth = v1;
        VL.childControlHeight = v2;
        VL.childForceExpandWidth = v3;
        VL.childForceExpandHeight = v4;
    }

    internal static void VerticalList_Padding(GameObject obj, int left, int right, int top, int bottom)
    {
        // Writes into the group's existing padding offsets, one value per side.
        VerticalLayoutGroup VL = VerticalList_Exist(obj);
        VL.padding.left = left;
        VL.padding.right = right;
        VL.padding.top = top;
        VL.padding.bottom = bottom;
    }

    internal static VerticalLayoutGroup VerticalList_Exist(GameObject obj)
    {
        VerticalLayoutGroup VL = obj.GetComponent<VerticalLayoutGroup>();
        if (VL == null)
        {
            VL = obj.AddComponent<VerticalLayoutGroup>();
        }

        return VL;
    }

    internal void AreaListMP_Refresh()
    {
        // A pending refresh is stopped before a new one starts, so several calls within 0.1
        // seconds collapse into one rebuild.
        if (areaListRefresh_rutine != null)
        {
            StopCoroutine(areaListRefresh_rutine);
            areaListRefresh_rutine = null;
        }

        areaListRefresh_rutine = StartCoroutine(AreaListMP_Refreshing());
    }

    private IEnumerator AreaListMP_Refreshing()
    {
        yield return new WaitForSeconds(0.1f);
        // Offline, or with no MPScreen.main, the coroutine only clears its handle.
        if (networked)
        {
            //Only thing we do is update the Multiplayer Screen
            if (MPScreen.main != null)
            {
                MPScreen.main.worlds.ClearOptions();
                MPScreen.main.selectedOpPoint = null;
                //Go through all the areas, take only visible ones, add them
                var areaOptions = new List<Dropdown.OptionData>();
                // Maps each dropdown index to an area key, because hidden areas are skipped and
                // indices stop matching keys. For example, keys 4 (visible), 7 (hidden) and 9
                // (visible) give option 0 mapped to 4 and option 1 mapped to 9.
                var optionAreaIds = new Dictionary<int, int>();
                var optionIndex = 0;
                // Stays -1 when the screen's current area is null or not among the visible areas;
                // the dropdown value is then not set here.
                var selectedOption = -1;
                foreach (var area in reader.netBenchWrapper.customAreas)
                {
                    if (!area.Value.hidden)
                    {
                        var optionData = new Dropdown.OptionData();
                        optionData.text = area.Value.name;
                        areaOptions.Add(optionData);
                        optionAreaIds.Add(optionIndex, area.Key);
                        if (MPScreen.main.area != null)
                        {
                            if (MPScreen.main.area == area.Value)
                            {
                                selectedOption = optionIndex;
                            }
                        }

                        optionIndex++;
                    }
                }

                //Put the new results into the dropdown!
                MPScreen.main.worlds.options = areaOptions;
                // Old listeners are removed so each refresh leaves exactly one. The new listener
                // resolves the selected index through the optionAreaIds built in this pass.
                MPScreen.main.worlds.onValueChanged.RemoveAllListeners();
                MPScreen.main.worlds.onValueChanged.AddListener((int a) =>
                {
                    MPScreen.main.area = reader.netBenchWrapper.customAreas[optionAreaIds[MPScreen.main.worlds.value]];
                });
                //Ensure correct dropdown is selected
                if (selectedOption != -1)
                {
                    // Set without notify, so restoring the selection does not fire the listener
                    // and reassign the area.
                    MPScreen.main.worlds.SetValueWithoutNotify(selectedOption);
                }

                //And refresh the editor tab dropnodes!
                MPAreaTabUI.RefreshAllDropnodes();
            }
        }

        // Clears the handle so the next AreaListMP_Refresh finds no routine to stop.
        areaListRefresh_rutine = null;
        yield return null;
    }

    internal void AreaListMP_AddEntry(CustomAreaData area)
    {
        if (Main.minimal)
            return;

        if (!reader.networked)
            return;

        bool shouldContinue = true;
        if (NetWrapper.uriData != null)
        {
            shouldContinue = false;
            int paramOut = -1;
            if (int.TryParse(NetWrapper.uriData.areaID, out paramOut))
            {
                if (area.ID == paramOut)
                {
                    shouldContinue = true;
                }
            }
        }

        if (area.hidden && !reader.netBenchWrapper.admin)
        {
            if (NetWrapper.uriData != null)
            {
                if (!shouldContinue)
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }
    }

    internal void AreaListMP_RemEntry(CustomAreaData area)
    {
        if (Main.minimal)
            return;

        if (!reader.networked)
            return;

        if (!reader.network.fullAuthLocal)
            return;
    }

    internal void AreaListMP_RemEntry(int id)
    {
        if (Main.minimal)
            return;

        if (!reader.networked)
            return;

        if (!reader.network.fullAuthLocal)
            return;
    }

    internal void MultiplayerLobbyJoin(string ipField, string portField, bool swipeReset = false)
    {
        //Only run the routine is currently not joining already
        if (stage != Stage.MultiplayerJoining)
        {
            StartCoroutine(AutoJoinMatch(ipField, portField, swipeReset));
        }
    }

    private IEnumerator AutoJoinMatch(string ipField, string portField, bool swipeReset = false)
    {
        //Set stage
        stage = Stage.MultiplayerJoining;

        //Introduce delay
        yield return new WaitForSeconds(1f);

        //Finnicky swipe stuff
        if (swipeReset)
        {
            SwipeReset();
            StartCoroutine(AutoSwipeOpen());
        }

        //Attempt Connection (while in a try catch block, hide the error from the log)
        var portParse = 0;
        // If the port text does not parse, portParse stays 0 and "0" is saved as lastPort.
        int.TryParse(portField, out portParse);
        // These settings are written before the connection attempt, but SaveSettings runs only if
        // GetIP and QuickJoin do not throw.
        reader.quickSettings.map = "c3";
        reader.quickSettings.mission = "readerm1";
        reader.quickSettings.lastServer = ipField;
        reader.quickSettings.lastPort = portParse.ToString();
        try
        {
            string translatedIP = NetWrapper.GetIP(ipField);
            Main.reader.network.QuickJoin(translatedIP, portParse);
            Main.reader.SaveSettings();
        }
        catch
        {
            // With a URI launch the application quits. Otherwise a message box is shown and the
            // stage goes back to MultiplayerSetup, which lets MultiplayerLobbyJoin start again.
            // After a successful join, the stage stays MultiplayerJoining.
            if (NetWrapper.uriData != null)
            {
                //Close the application, since it isn't possible to join the URI-specified server
                Application.Quit();
            }
            else
            {
                MessageBox.QuickMessageBox(reader.strings[2]);
                stage = Stage.MultiplayerSetup;
            }
        }

        yield return null;
    }

    public static string MechIcon_Yellow(Mech.Chassis chas)
    {
        return "icon_" + chas.ToString().ToLowerInvariant() + "_red";
    }

    public static string MechIcon_Green(Mech.Chassis chas)
    {
        return "icon_" + chas.ToString().ToLowerInvariant() + "_green";
    }

    private static void PaddingSet(HorizontalLayoutGroup hlg, int v)
    {
        // All four sides end up with v, since the other sides copy the left value.
        hlg.padding.left = v;
        hlg.padding.right = hlg.padding.left;
        hlg.padding.top = hlg.padding.left;
        hlg.padding.bottom = hlg.padding.left;
    }

    private static RectTransform AutofitHTab(RectTransform content, ContentSizeFitter.FitMode hFit = ContentSizeFitter.FitMode.PreferredSize, ContentSizeFitter.FitMode vFit = ContentSizeFitter.FitMode.PreferredSize)
    {
        // Creates an empty rect whose horizontal group neither sizes nor expands its children. Its
        // fitter sizes the rect to the children's preferred size by default.
        var rectAuto = CreateEmptyRect(content);
        var HL = rectAuto.gameObject.AddComponent<HorizontalLayoutGroup>();
        HL.childControlHeight = false;
        HL.childControlWidth = false;
        HL.childForceExpandHeight = false;
        HL.childForceExpandWidth = false;
        var CSF = rectAuto.gameObject.AddComponent<ContentSizeFitter>();
        CSF.horizontalFit = hFit;
        CSF.verticalFit = vFit;
        return rectAuto;
    }

    internal static RectTransform AutoHTab(RectTransform content, bool cHeight = false, bool cWidth = false)
    {
        // The background is black at 50% alpha. Children are aligned middle-left, and their sizing
        // is controlled only when cHeight or cWidth is true.
        var whiteTab = CreateImageRect(content);
        whiteTab.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
        var rectAuto = whiteTab.rectTransform;
        var HL = rectAuto.gameObject.AddComponent<HorizontalLayoutGroup>();
        HL.childControlHeight = cHeight;
        HL.childControlWidth = cWidth;
        HL.childForceExpandHeight = false;
        HL.childForceExpandWidth = false;
        HL.childAlignment = TextAnchor.MiddleLeft;
        return rectAuto;
    }

    private void OnDestroy()
    {
        // Clears SatMap state when this UI object is destroyed.
        SatMap.ClearAll();
    }

    public void ProgressLoadingBar(float progress)
    {
        // Makes the bar visible, sets its fill, and moves it to the last sibling so it draws above
        // its siblings.
        loadingBar1Parent.gameObject.SetActive(true);
        loadingBar1.fillAmount = progress;
        loadingBar1Parent.rectTransform.SetAsLastSibling();
    }

    private void SwipeReset()
    {
        // Sets swipe open and close to 1, letter open to 0 and the colour to black. In this file
        // it runs before each swipe coroutine is started.
        swipeMat.SetFloat(mat_swipeOpen, 1);
        swipeMat.SetFloat(mat_swipeClose, 1);
        swipeMat.SetFloat(mat_swipeLetterOpen, 0);
        swipeMat.SetColor(mat_swipeColor, Color.black);
    }

    /// <summary>
    /// Forwards to reader.networked, so the lobby and refresh checks read the same flag as the
    /// reader.
    /// </summary>
    public bool networked => reader.networked;
}
