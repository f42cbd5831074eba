/*
 * Runs the multiplayer lobby screen. One instance is created from a prefab by CreateLobbyUI and
 * published in the static main. Start, only when networked, wires up chat, the team dropdown, the
 * four mech slots, the year slider and the back button, then schedules a delayed first refresh.
 * Setting area rebuilds the map preview and its pins, rebinds the launch button, joins that area's
 * room and writes its details text. The player list is rebuilt by a short delayed coroutine and
 * grouped by area, while Update keeps each row's name and team in step with the network clients
 * every frame. The static playerListEntries outlives instances and is only cleared when main is
 * destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class MPScreen:MonoBehaviour
{
    /// <summary>
    /// The single live lobby screen, set by CreateLobbyUI and reset to null in OnDestroy; the
    /// static helpers below do nothing while it is null.
    /// </summary>
    public static MPScreen main;

    /// <summary>
    /// Receives the "Your banner:" line written by UpdateRelations.
    /// </summary>
    public Text relations;
    public Button selectTeam;
    public GameObject allegiancePanel;

    /// <summary>
    /// scoreBoardParent is toggled by Show/HideScoreboard; scoreBoard's first child is the template
    /// row that UpdateScores clones.
    /// </summary>
    public GameObject scoreBoardParent;
    public Image scoreBoard;

    public ScrollRect enemiesList;
    public ScrollRect alliesList;

    /// <summary>
    /// Rows created by UpdateRelations; every call destroys and clears both lists before building
    /// new rows, so rows never pile up across team changes.
    /// </summary>
    List<Text> enemyTeamsListed = new List<Text>();
    List<Text> alliedTeamsListed = new List<Text>();
 
    public void ShowAllegiancePanel()
    {
        allegiancePanel.SetActive(true);
    }
    public void HideAllegiancePanel()
    {
        allegiancePanel.SetActive(false);
    }

    /// <summary>
    /// The scoreboard is rebuilt from the current client list each time it is shown, not kept up to
    /// date while visible.
    /// </summary>
    public void ShowScoreboard()
    {
        scoreBoardParent.SetActive(true);
        UpdateScores();
    }
    public void HideScoreboard()
    {
        scoreBoardParent.SetActive(false);
    }

    /// <summary>
    /// teamEntry is a template Text that is cloned for every relations row; enemy rows go under its
    /// parent, allied rows under alliesList's content. insignias holds one child per team id,
    /// matched by child index.
    /// </summary>
    public Text teamEntry;
    public RectTransform insignias;

    /// <summary>
    /// Backing field for the area property; FirstUpdateDelayed reads it to tell whether any area
    /// has been picked yet.
    /// </summary>
    private CustomAreaData _area;
    /// <summary>
    /// Cleared every time a new area is set; the launch handler requires it when the area has op
    /// points.
    /// </summary>
    internal AreaAsset selectedOpPoint = null;
    /// <summary>
    /// The map image under mpMapArea's content; it is destroyed and recreated on every area change.
    /// </summary>
    internal Image map;
    public Text teamInfo;
    public Text mapDetails;
    public Button strDataClear;

    public ListedNavPointsLobbyUI listedNavsList;
    public Text year;

    public Image dateSliderScreen;
    public Slider dateSlider;
    public Text dateHandleText;

    public Image serverLogo;

    /// <summary>
    /// Does nothing if a screen already exists. Otherwise it clones the prefab at index 8 under the
    /// multiplayer setup page, places it one UI width to the right and sizes it to the full UI.
    /// Update keeps reapplying that size and offset.
    /// </summary>
    public static void CreateLobbyUI()
    {
        if (main == null)
        {
            GameObject newEntry = (GameObject)Instantiate(MainUI.mainUI.prefabs[8]);
            newEntry.transform.SetParent(MainUI.mainUI.page_MultiplayerSetup, false);
            newEntry.transform.localPosition = new Vector3(MainUI.uiWidth, 0, 0);
            main = newEntry.GetComponent<MPScreen>();
            MainUI.SetRectSize(newEntry.transform as RectTransform, MainUI.uiWidth, MainUI.uiHeight);
        }
    }

    public Text yourMechsTitle;

    /// <summary>
    /// mpPlayerListArea is the template for area label rows. mpPlayerListName is the template for
    /// player rows: its child 0 is the team icon and child 1 the name, and all rows are added under
    /// its parent.
    /// </summary>
    public Text chatLog;
    public Text mpPlayerListArea;
    public GameObject mpPlayerListName;
    public InputField chatInput;

    public ScrollRect mpChatContainer;
    public ScrollRect mpPlayerListUI;
    public ScrollRect mpPlayerMechList;
    public ScrollRect mpMapArea;

    public Dropdown teams;
    public Dropdown worlds;

    public Button backButton;
    public Button launchButton;

    /// <summary>
    /// Handle to a pending delayed refill. PlayerListMP_Refill stops any pending one first, so only
    /// the latest request rebuilds the list.
    /// </summary>
    Coroutine refillPlayerList_rutine;
    /// <summary>
    /// Rows keyed by network client. Each area label row is stored under its own freshly created
    /// NetBenchClient, and Update skips those rows because their entryType is AreaLabel.
    /// </summary>
    public static Dictionary<NetBenchClient, PlayerListEntry> playerListEntries = new Dictionary<NetBenchClient, PlayerListEntry>();
    /// <summary>
    /// Scoreboard rows from the last UpdateScores call, destroyed at the start of the next one.
    /// </summary>
    private List<RectTransform> playerScores = new List<RectTransform>();

    public MainUI ui { get { return MainUI.mainUI; } }
    public MainUI.MechLab mechLab { get { return ui.mechLab; } set { ui.mechLab = value; } }
    public Main reader { get { return Main.reader; } }
    public bool networked { get { return reader.networked; } }

    /// <summary>
    /// Nothing is wired when not networked, so chat, team choice, mech slots and the back button
    /// stay inert offline.
    /// </summary>
    void Start()
    {
        if (networked)
        {
            // Empty submissions are ignored. Otherwise the text is sent to everyone and also
            // appended locally under the local player's name, the field is cleared without raising
            // events and refocused, and the log is scrolled to the bottom.
            chatInput.onSubmit.AddListener(delegate (string a)
            {
                if(chatInput.text.Length > 0)
                {
                    reader.netBenchWrapper.SendChatAll(chatInput.text);
                    chatLog.text += "\n< " + Main.reader.quickSettings.playerName + " to all > \n" + chatInput.text;
                    chatInput.SetTextWithoutNotify("");
                    chatInput.ActivateInputField();
                    ScrollChatAfter();
                }
            });

            // The team dropdown is only rebuilt when there is no uriData. In that case it is
            // refilled with one option per team.
            if (NetWrapper.uriData == null)
            {
                // The option index is later stored directly as the team id and used as a key into
                // IFF.teams, so the enumeration order of IFF.teams.Values has to match the keys 0,
                // 1, 2 and so on.
                teams.ClearOptions();
                List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
                Dropdown.OptionData data = null;
                foreach (IFF teamfaction in IFF.teams.Values)
                {
                    data = new Dropdown.OptionData(teamfaction.demonym);
                    options.Add(data);
                }
                teams.AddOptions(options);
                // Setting the value without notification keeps the initial selection from sending
                // a team change over the network.
                teams.SetValueWithoutNotify(reader.quickSettings.team);

                // A team pick stores the new index, tells the network about it, and then refreshes
                // the area list and the relations panel so both reflect the new side.
                teams.onValueChanged.AddListener(delegate(int a) {
                    reader.quickSettings.team = teams.value;
                    reader.netBenchWrapper.NotifyTeamChange(-2);
                    ui.AreaListMP_Refresh();
                    UpdateRelations();
                });
            }
            FillMechList();

            // Mirrors the slider value on the handle label while the user drags.
            dateSlider.onValueChanged.AddListener(delegate (float a) {
                dateHandleText.text = dateSlider.value.ToString();
            });

            RectTransformToolTip.Create("Restore all buildings", strDataClear.transform as RectTransform);

            backButton.onClick.AddListener(delegate () { BackToLobby(); });

            // Started last, so the first refresh happens after all listeners are attached.
            StartCoroutine(FirstUpdateDelayed());
        }
    }
    /// <summary>
    /// Builds one row for each of the four slots in Main.variantSelection. With clear set, existing
    /// rows are destroyed first; otherwise four more rows are appended. Each row holds a chassis
    /// icon, a name and a button that opens the mech lab for that slot.
    /// </summary>
    internal void FillMechList(bool clear = false)
    {
        if(clear)
        {
            foreach(RectTransform child in mpPlayerMechList.content)
            {
                Destroy(child.gameObject);
            }
        }

        MainUI.ZFont genericFont = MainUI.ZFont.GetByName(MainUI.mainUI.fonts, "main_darkgreen");
        // The scroll height follows the screen, with floors at both steps. For uiHeight 1080 the
        // height is 540, and each row gets (540 - 96) / 4 = 111. For uiHeight 400 the height
        // floors at 290, giving (290 - 96) / 4 = 48.5, which is raised to the minimum of 54.
        float scrollHeight = Mathf.Max(290, MainUI.uiHeight / 2); //Proportional to screen scale please
        float scrollEntryGap = 32;
        float scrollEntryHeight = Mathf.Max((scrollHeight - scrollEntryGap * 3) / 4, 54);
        List<Image> tempIconList = new List<Image>();
        List<Text> tempTextList = new List<Text>();
        for(int i = 0; i < 4; i++)
        {
            RectTransform newEntry = MainUI.CreateImageRect(mpPlayerMechList.content).rectTransform;
            MainUI.SetRectSize(newEntry, 128, scrollEntryHeight);
            newEntry.GetComponent<Image>().color = Color.clear;

            HorizontalLayoutGroup layout = newEntry.gameObject.AddComponent<HorizontalLayoutGroup>();
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = false;
            layout.childControlWidth = false;
            layout.childControlHeight = false;
            layout.padding.left = 16;
            layout.padding.right = 16;
            layout.spacing = 16;
            layout.childAlignment = TextAnchor.MiddleLeft;

            Image chasIcon = MainUI.CreateImageRect(newEntry);
            // emptySlot, despite its name, becomes true only when the chassis maps to one of the
            // three listed game kinds; only then does the row show the full variant name instead
            // of "None".
            string chasIconName = "icon_notmech_green";
            bool emptySlot = false;
            // Any exception thrown before emptySlot is set, such as a missing slot or a failed
            // lookup, is swallowed. The row then keeps an icon without a sprite and the text
            // "None".
            try
            {
                switch (Mech.ChassisFromGame(Main.variantSelection[i].chassis))
                {
                    //This is terribly bad magic spell to determine if a chassis has a new or legacy, emulating the icon n stuff
                    case Mech.ChassisGame.Mech3:
                    case Mech.ChassisGame.PirateMoon:
                        chasIconName = MainUI.MechIcon_Yellow(Main.variantSelection[i].chassis);
                        emptySlot = true;
                        chasIcon.sprite = MainUI.mainUI.cachedSprites.GetByName(chasIconName);
                        break;
                    case Mech.ChassisGame.UnMech3:
                        // For this chassis kind the icon is the second entry of the chassis
                        // definition's icon array rather than a named cached sprite.
                        chasIcon.sprite = reader.GetNewMechDFN(Main.variantSelection[i].chassis).icons[1];
                        emptySlot = true;
                        break;
                }
            }
            catch
            {

            }
            chasIcon.raycastTarget = false;
            MainUI.SetRectSizeToSprite(chasIcon);
            tempIconList.Add(chasIcon);

            Text variantName = MainUI.CreateTextRect(genericFont, newEntry);
            variantName.raycastTarget = false;
            if(emptySlot)
            {
                string varName = FullVariantName(Main.variantSelection[i]);
                variantName.text = varName;
            }
            else
            {
                variantName.text = "None";
            }
            variantName.alignment = TextAnchor.MiddleLeft;
            tempTextList.Add(variantName);

            // A copy is needed because the loop variable is shared by every iteration's closure;
            // without it each button would read the value left after the loop ends, which is 4.
            int thisIndex = i;
            Button thisButton = newEntry.gameObject.AddComponent<Button>();
            thisButton.onClick.AddListener(delegate () {
                // Opens the mech lab only when none is open and the UI is still in the lobby
                // stage, so repeated clicks cannot stack labs.
                if (MainUI.mainUI.mechLab == null && MainUI.mainUI.stage == MainUI.Stage.MultiplayerLobby)
                {
                    Main.lastMechlabVariant = Main.variantSelection[thisIndex];
                    MainUI.mainUI.mechLab = new MainUI.MechLab(Main.lastMechlabVariant, thisIndex);
                    // When the lab closes, all four rows are refreshed from variantSelection and
                    // the whole selection is saved, because the lab may have changed any slot.
                    MainUI.mainUI.mechLab.CloseDelegate += new MainUI.MechLab.MultiDelegate(delegate () {
                        //Now re-set all of them
                        try
                        {
                            // a walks tempIconList, tempTextList and variantSelection in step, so
                            // all three must keep the same slot order. Here the text is always the
                            // full name, even for slots that first showed "None".
                            int a = 0;
                            foreach (Image img in tempIconList)
                            {
                                // A chassis that matches none of the cases keeps its previous
                                // sprite, but its size is still reset to that sprite.
                                switch (Mech.ChassisFromGame(Main.variantSelection[a].chassis))
                                {
                                    //This is terribly bad magic spell to determine if a chassis has a new or legacy, emulating the icon n stuff
                                    case Mech.ChassisGame.Mech3:
                                    case Mech.ChassisGame.PirateMoon:
                                        chasIconName = MainUI.MechIcon_Yellow(Main.variantSelection[a].chassis);
                                        img.sprite = MainUI.mainUI.cachedSprites.GetByName(chasIconName);
                                        break;
                                    case Mech.ChassisGame.UnMech3:
                                        img.sprite = reader.GetNewMechDFN(Main.variantSelection[a].chassis).icons[1];
                                        break;
                                }
                                MainUI.SetRectSizeToSprite(img);

                                tempTextList[a].text = FullVariantName(Main.variantSelection[a]);

                                a++;
                            }

                            //Inevitably need to save this
                            List<UserMechListEntry> list = new List<UserMechListEntry>();
                            foreach (Variant v in Main.variantSelection)
                            {
                                list.Add(new UserMechListEntry(v.chassis, v.name));
                            }
                            UserMechList entriesToSave = new UserMechList();
                            entriesToSave.variants = list.ToArray();

                            File.WriteAllText(Application.persistentDataPath + "/usermechs.json", JsonUtility.ToJson(entriesToSave));
                        }
                        catch
                        {

                        }
                    });
                }
            });
        }
    }
    /// <summary>
    /// Scrolling happens slightly later through Invoke, by method name, so ScrollAfter must keep
    /// that exact name or the call silently does nothing.
    /// </summary>
    internal void ScrollChatAfter()
    {
        Invoke("ScrollAfter", 0.001f);
    }
    /// <summary>
    /// Does nothing in minimal mode or without a screen. The screen object is destroyed two seconds
    /// after the UI leaves the lobby, so main stays set until OnDestroy clears it.
    /// </summary>
    public static void BackToLobby()
    {
        if (!Main.minimal)
            if (main != null)
            {
                main.ui.BackFromLobby();
                Destroy(main.gameObject, 2);
            }
    }

    /// <summary>
    /// Waits one frame end and then one second before the first refresh of areas, players,
    /// relations and year. After another second, if no area has been chosen, it nudges the worlds
    /// dropdown.
    /// </summary>
    IEnumerator FirstUpdateDelayed()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(1);
        ui.AreaListMP_Refresh();
        PlayerListMP_Refill();
        UpdateRelations();
        UpdateYear();
        
        yield return new WaitForSeconds(1);
        if (_area == null)
        {
            if (worlds.options.Count > 0)
            {
                // Moving to the last option and back to 0 makes sure value really changes, so the
                // dropdown fires its change event even if 0 was already selected. With a single
                // option, Count - 1 is already 0, so no event fires.
                worlds.value = worlds.options.Count - 1;
                worlds.value = 0;
            }
        }
    }
    /// <summary>
    /// Rebuilds the relations panel for the local team. It sorts every team into enemy, allied or
    /// neither, checking enemy status first, lists them, and then fills the team description and
    /// insignia. The lookup of the local team throws if quickSettings.team is not a key in
    /// IFF.teams.
    /// </summary>
    private void UpdateRelations()
    {
        if (!Main.minimal)
        {
            IFF myTeam = IFF.teams[ui.reader.quickSettings.team];
            relations.text = "Your banner: " + myTeam.title;
            foreach (Text entry in enemyTeamsListed)
            {
                Destroy(entry.gameObject);
            }
            enemyTeamsListed.Clear();
            foreach (Text entry in alliedTeamsListed)
            {
                Destroy(entry.gameObject);
            }
            alliedTeamsListed.Clear();
            List<IFF> enemies = new List<IFF>();
            List<IFF> alliesFromIndex = new List<IFF>();
            List<IFF> neutrals = new List<IFF>();
            foreach (KeyValuePair<int, IFF> entry in IFF.teams)
            {
                if(entry.Value.IsEnemy(myTeam))
                {
                    enemies.Add(entry.Value);
                }
                else if(entry.Value.IsAllied(myTeam))
                {
                    alliesFromIndex.Add(entry.Value);
                }
                else
                {
                    neutrals.Add(entry.Value);
                }
            }
            // Cases, in order. With no enemies and no allies, a single message is shown, chosen by
            // the team's shortName. With no allies and a pirate team, the pirate message is shown.
            // Otherwise every enemy is listed, plus every ally except the local team itself.
            // Example: three enemies and only the own team counted as allied makes alliesCheck
            // false, so three enemy rows and no ally rows are shown.
            bool alliesCheck = (alliesFromIndex.Count == 0);
            if (enemies.Count == 0 && alliesFromIndex.Count == 0)
            {
                if (myTeam.shortName == "comstar")
                {
                    Text newEnemyEntry = Instantiate(teamEntry.gameObject).GetComponent<Text>();
                    newEnemyEntry.rectTransform.SetParent(teamEntry.transform.parent, false);
                    newEnemyEntry.text = "None. They are all potential investment opportunities.";
                    enemyTeamsListed.Add(newEnemyEntry);
                    newEnemyEntry.gameObject.SetActive(true);
                }
                else
                {
                    Text newEnemyEntry = Instantiate(teamEntry.gameObject).GetComponent<Text>();
                    newEnemyEntry.rectTransform.SetParent(teamEntry.transform.parent, false);
                    newEnemyEntry.text = "You have no enemies, but also no allies. Wonder why...";
                    enemyTeamsListed.Add(newEnemyEntry);
                    newEnemyEntry.gameObject.SetActive(true);
                }
            }
            else
            {
                if(alliesCheck && myTeam.teamType == IFF.TeamType.Pirate)
                {
                    Text newEnemyEntry = Instantiate(teamEntry.gameObject).GetComponent<Text>();
                    newEnemyEntry.rectTransform.SetParent(teamEntry.transform.parent, false);
                    newEnemyEntry.text = "Even other pirates hate you. And sometimes you even hate yourself.";
                    enemyTeamsListed.Add(newEnemyEntry);
                    newEnemyEntry.gameObject.SetActive(true);
                }
                else
                {
                    foreach (IFF team in enemies)
                    {
                        Text newEnemyEntry = Instantiate(teamEntry.gameObject).GetComponent<Text>();
                        newEnemyEntry.rectTransform.SetParent(teamEntry.transform.parent, false);
                        newEnemyEntry.text = team.title;
                        enemyTeamsListed.Add(newEnemyEntry);
                        newEnemyEntry.gameObject.SetActive(true);
                    }
                    foreach (IFF team in alliesFromIndex)
                    {
                        // The local team can appear in its own ally list, so it is skipped here so
                        // it is not shown as its own ally.
                        if(team != myTeam)
                        {
                            Text newEnemyEntry = Instantiate(teamEntry.gameObject).GetComponent<Text>();
                            newEnemyEntry.rectTransform.SetParent(alliesList.content.transform, false);
                            newEnemyEntry.text = team.title;
                            alliedTeamsListed.Add(newEnemyEntry);
                            newEnemyEntry.gameObject.SetActive(true);
                        }
                    }
                }
            }

            // Example: a team titled "X" of type Clan with no info gives "X", "Clan", a blank
            // line, and then the fallback description.
            string teamText = myTeam.title + "\n" + myTeam.teamType.ToString();
            if(myTeam.info != null && myTeam.info != "")
            {
                teamText += "\n\n" + myTeam.info;
            }
            else
            {
                teamText += "\n\nNo description available for this team.";
            }
            teamInfo.text = teamText;

            //Change insignia
            for (int i = 0; i < insignias.childCount; i++)
            {
                if (i != ui.reader.quickSettings.team)
                {
                    insignias.GetChild(i).gameObject.SetActive(false);
                }
                else
                {
                    insignias.GetChild(i).gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Only the instance held in main clears the shared state. Otherwise the static
    /// playerListEntries would keep rows whose objects belong to the destroyed screen.
    /// </summary>
    void OnDestroy()
    {
        if (main == this)
        {
            playerListEntries.Clear();
            playerScores.Clear();
            main = null;
        }
    }
    /// <summary>
    /// Every frame, player rows take their names and teams from the network. The local row uses the
    /// local settings, and other rows use the client name plus " Launched!" while the client's
    /// shardChannel is non-zero. The team setter only acts when the value changes.
    /// </summary>
    void Update()
    {
        if (networked)
        {
            foreach (KeyValuePair<NetBenchClient, PlayerListEntry> entry in playerListEntries)
            {
                if (entry.Value.entryType == PlayerListEntry.EntryType.Player)
                {
                    if (entry.Key.id == reader.network.myClientID)
                    {
                        if (reader.quickSettings.playerName != entry.Value.text.text)
                        {
                            entry.Value.text.text = reader.quickSettings.playerName;
                        }
                        entry.Value.team = reader.quickSettings.team;
                    }
                    else
                    {
                        if (entry.Key.clientName != entry.Value.text.text)
                        {
                            if (entry.Key.shardChannel == 0)
                            {
                                entry.Value.text.text = entry.Key.clientName;
                            }
                            else
                            {
                                entry.Value.text.text = entry.Key.clientName + " Launched!";
                            }
                        }
                        entry.Value.team = entry.Key.customInt4;
                    }
                }
            }

            // Adds up the tonnage of each selected chassis and rounds the sum for the title. For
            // example, 35 + 50 + 65.4 = 150.4 is shown as "150ton".
            float totalTons = 0;
            foreach(Variant selectedVariant in Main.variantSelection)
            {
                totalTons += Mech.TonnageFromDFN(selectedVariant.chassis, Mech.GetMechDFN(selectedVariant.chassis));
            }
            yourMechsTitle.text = "\tY O U R   M E C H S - " + Mathf.RoundToInt(totalTons) + "ton";
        }

        // Reapplies the full UI size and the one-width offset to the right every frame, so any
        // position set elsewhere is overwritten on the next frame.
        MainUI.SetRectSize(transform as RectTransform, MainUI.uiWidth, MainUI.uiHeight);
        transform.localPosition = new Vector3((transform as RectTransform).rect.width, 0, 0);
    }
    /// <summary>
    /// Uses the chassis name when the variant name is null or empty, and prefixes the rounded
    /// tonnage. For example, tonnage 55 with an empty name gives "55ton " followed by the chassis
    /// name.
    /// </summary>
    public static string FullVariantName(Variant variant)
    {
        string fullVariantName = variant.name;
        switch (variant.name)
        {
            case "":
            case null:
                fullVariantName = variant.chassis.ToString();
                break;
            default:
                fullVariantName = variant.name;
                break;
        }

        fullVariantName = Mathf.RoundToInt((float)variant.tonnage).ToString() + "ton " + fullVariantName;

        return fullVariantName;
    }
    private void ScrollAfter()
    {
        mpChatContainer.verticalNormalizedPosition = 0;
    }

    /// <summary>
    /// A team index of -1 gives "Node " plus the index. Otherwise the result is the team type's
    /// label and word: for example, a Clan team with nameIndex 3 gives "Nav Delta", and an Inner
    /// Sphere team with 0 gives "Op Point Able". The team lookup throws if iff is not a key in
    /// IFF.teams.
    /// </summary>
    public static string OpPointGenericName(AreaAsset opPoint)
    {
        if (opPoint.iff != -1)
            return OpPointGenericType(opPoint.nameIndex, IFF.teams[opPoint.iff].teamType) + " " + OpPointGenericName(opPoint.nameIndex, IFF.teams[opPoint.iff].teamType);
        else
            return "Node " + opPoint.nameIndex;
    }
    /// <summary>
    /// Each team type has its own word list for indices 0 to 24. Any other index, such as 25 or -1,
    /// returns its decimal text, and team types without a list also return the number.
    /// </summary>
    public static string OpPointGenericName(int n, IFF.TeamType tType = IFF.TeamType.InnerSphere)
    {
        switch (tType)
        {
            //InnerSphere pirates SL and LS use phonetic alphabet but I need more
            case IFF.TeamType.InnerSphere:
            case IFF.TeamType.Mercenary:
                switch (n)
                {
                    case 0:
                        return "Able";
                    case 1:
                        return "Baker";
                    case 2:
                        return "Charlie";
                    case 3:
                        return "Dog";
                    case 4:
                        return "Echo";
                    case 5:
                        return "Foxrot";
                    case 6:
                        return "Golf";
                    case 7:
                        return "Hotel";
                    case 8:
                        return "India";
                    case 9:
                        return "Juliet";
                    case 10:
                        return "Kilo";
                    case 11:
                        return "Lima";
                    case 12:
                        return "Mike";
                    case 13:
                        return "November";
                    case 14:
                        return "Oscar";
                    case 15:
                        return "Papa";
                    case 16:
                        return "Quebec";
                    case 17:
                        return "Romeo";
                    case 18:
                        return "Sierra";
                    case 19:
                        return "Tango";
                    case 20:
                        return "Uniform";
                    case 21:
                        return "Victor";
                    case 22:
                        return "Whiskey";
                    case 23:
                        return "Xray";
                    case 24:
                        return "Zulu";
                    default:
                        return n.ToString();
                }
            case IFF.TeamType.Clan:
                switch (n)
                {
                    case 0:
                        return "Alpha";
                    case 1:
                        return "Beta";
                    case 2:
                        return "Gamma";
                    case 3:
                        return "Delta";
                    case 4:
                        return "Epsilon";
                    case 5:
                        return "Zeta";
                    case 6:
                        return "Eta";
                    case 7:
                        return "Theta";
                    case 8:
                        return "Iota";
                    case 9:
                        return "Kappa";
                    case 10:
                        return "Lambda";
                    case 11:
                        return "Mu";
                    case 12:
                        return "Nu";
                    case 13:
                        return "Xi";
                    case 14:
                        return "Omicron";
                    case 15:
                        return "Pi";
                    case 16:
                        return "Rho";
                    case 17:
                        return "Tau";
                    case 18:
                        return "Sigma";
                    case 19:
                        return "Varsigma";
                    case 20:
                        return "Ypsilon";
                    case 21:
                        return "Ji";
                    case 22:
                        return "Psi";
                    case 23:
                        return "Phi";
                    case 24:
                        return "Omega";
                    default:
                        return n.ToString();
                }
            case IFF.TeamType.Pirate:
                switch (n)
                {
                    case 0:
                        return "Arr";
                    case 1:
                        return "Beer";
                    case 2:
                        return "Golly";
                    case 3:
                        return "Dupe";
                    case 4:
                        return "Easy";
                    case 5:
                        return "Fox";
                    case 6:
                        return "George";
                    case 7:
                        return "Howdy";
                    case 8:
                        return "Item";
                    case 9:
                        return "Jiggy";
                    case 10:
                        return "King";
                    case 11:
                        return "Love";
                    case 12:
                        return "Mikey";
                    case 13:
                        return "Nancy";
                    case 14:
                        return "Oboe";
                    case 15:
                        return "Peter";
                    case 16:
                        return "Queen";
                    case 17:
                        return "Roger";
                    case 18:
                        return "Sugar";
                    case 19:
                        return "Tare";
                    case 20:
                        return "Uncle";
                    case 21:
                        return "Victoria";
                    case 22:
                        return "Billy";
                    case 23:
                        return "Yoke";
                    case 24:
                        return "Zebra";
                    default:
                        return n.ToString();
                }
        }
        return n.ToString();
    }
    /// <summary>
    /// Clan teams use "Nav"; Inner Sphere, Mercenary and Pirate teams use "Op Point"; any other
    /// type falls back to "Node".
    /// </summary>
    public static string OpPointGenericType(int n, IFF.TeamType tType = IFF.TeamType.InnerSphere)
    {
        switch (tType)
        {
            case IFF.TeamType.InnerSphere:
            case IFF.TeamType.Mercenary:
            case IFF.TeamType.Pirate:
                return "Op Point";
            case IFF.TeamType.Clan:
                return "Nav";
        }
        return "Node";
    }

    /// <summary>
    /// Acts only when the new value differs from the current one. For a non-null area it rebuilds
    /// the map preview, the spawn and spawner pins and the launch handler. It then stores the area,
    /// joins its room, refreshes the nav list and writes the details text.
    /// </summary>
    internal CustomAreaData area { get { return _area; } set { if (value != _area) {

                    bool alreadySetMap = false;
                    if (value != null)
                    {
                        // Moves the launch button by half the map area's width and minus half its
                        // height.
                        launchButton.transform.localPosition = new Vector3((mpMapArea.transform as RectTransform).rect.width / 2, -(mpMapArea.transform as RectTransform).rect.height / 2, 0);

                        if (map != null)
                        {
                            Destroy(map.gameObject);
                        }
                        // Resets the scroll content's position and scale, so a new map does not
                        // inherit the pan and zoom of the previous one.
                        mpMapArea.content.localPosition = Vector3.zero;
                        mpMapArea.content.localScale = Vector3.one;
                        map = MainUI.CreateImageRect(mpMapArea.content);
                        // The map is drawn at one quarter scale. Pins added under it are scaled by
                        // 4 so they still appear at their sprite size.
                        map.rectTransform.localScale = Vector3.one / 4;

                        SatMap.LoadSatmaps();
                        RectTransform mapParent = null;
                        // If no satellite map is registered for the area's world id, the preview
                        // shows only pins, with no background.
                        if (SatMap.satmapParents.TryGetValue(value.basedOnWorldID, out mapParent))
                        {
                            GameObject mapClone = Instantiate(mapParent.gameObject);
                            mapClone.transform.SetParent(map.transform, false);
                            mapClone.transform.localScale = Vector3.one;
                            mapClone.transform.localPosition = Vector3.zero;
                            mapClone.SetActive(true);
                        }
                        Vector3 averagePos = Vector3.zero;
                        Vector3 screenCenterPos = Vector3.zero;
                        int avgPosCounted = 0;
                        selectedOpPoint = null;
                        
                        // Clearing the listeners stops the handler of the previous area, which
                        // captured that area, from firing together with the new one.
                        launchButton.onClick.RemoveAllListeners();
                        launchButton.onClick.AddListener(delegate ()
                        {
                            // Op points are counted at click time on this area's shard channel.
                            // With no op points and nothing selected, the player joins and
                            // launches straight away. With a selected op point, the player joins,
                            // records it as the start point and launches. With op points but no
                            // selection, only a message is shown. Nothing happens outside the
                            // lobby stage.
                            int launchOpPins = 0;
                            foreach (AreaAsset aa in reader.netBenchWrapper.customAreaAssets.Values)
                            {
                                if (aa.type == AreaAsset.AssetType.OpPoint)
                                {
                                    if (aa.pdu.shardChannel == value.ID)
                                    {
                                        launchOpPins++;
                                    }
                                }
                            }

                            if (selectedOpPoint == null && launchOpPins == 0)
                            {
                                if (ui.stage == MainUI.Stage.MultiplayerLobby)
                                {
                                    ui.reader.netBenchWrapper.JoinRoom(value.ID);
                                    ui.LaunchMP(value);
                                }
                            }
                            else
                            {
                                if (ui.stage == MainUI.Stage.MultiplayerLobby)
                                {
                                    if (selectedOpPoint != null)
                                    {
                                        ui.reader.netBenchWrapper.JoinRoom(value.ID);
                                        ui.reader.netBenchWrapper.selectedStartOpPoint = selectedOpPoint;
                                        ui.LaunchMP(value);
                                    }
                                    else
                                    {
                                        MessageBox.QuickMessageBox("Select a drop point before launching");
                                    }
                                }
                            }
                        });

                        if(!alreadySetMap)
                        {
                            // Each spawn point's world x and z become the pin's UI x and y. The
                            // positions are summed so the map can be centred on their average.
                            foreach (SerVector3 v in value.spawnPoints)
                            {
                                Image newPin = MainUI.CreateImageRect(map.rectTransform);
                                newPin.rectTransform.localPosition = new Vector3(v.x, v.z, v.y);
                                newPin.sprite = MainUI.mainUI.cachedSprites.GetByName("hud_waypoint_center");
                                MainUI.SetRectSizeToSprite(newPin);
                                newPin.rectTransform.localScale *= 4;

                                screenCenterPos += newPin.rectTransform.localPosition;
                                avgPosCounted += 1;
                            }

                            //Centering idea comes from Waypoints init, but I'm working with two different kind of systems and update rates
                            if(avgPosCounted > 0)
                            {
                                // Centres the average spawn point in the view. Example: spawns at
                                // x, z of (100, 0) and (300, 200) average to (200, 100), which
                                // times 0.25 gives (-50, -25); adding (400, -300) for an 800 by
                                // 600 area places the map at (350, -325).
                                map.rectTransform.localPosition = (Vector3.zero - screenCenterPos / avgPosCounted) * map.rectTransform.localScale.x;
                                map.rectTransform.localPosition += new Vector3((mpMapArea.transform as RectTransform).rect.size.x / 2, -(mpMapArea.transform as RectTransform).rect.size.y / 2);
                            }
                        }
                        

                        // Adds a pin for each mech spawner on this area's shard channel. It uses
                        // the enemy sprite only when the local team is an enemy of the spawner's
                        // team, so neutral spawners are drawn as allies.
                        foreach (CustomAreaMechSpawner cas in reader.netBenchWrapper.customAMekSpawn.Values)
                        {
                            if (cas.pdu.shardChannel == value.ID)
                            {
                                IFF cIFF = IFF.teams[cas.iff];
                                Image newCasPin = MainUI.CreateImageRect(map.rectTransform);
                                newCasPin.rectTransform.localPosition = cas.spawnLocationUI;

                                if (IFF.teams[ui.reader.quickSettings.team].IsEnemy(cIFF))
                                {
                                    newCasPin.sprite = MainUI.mainUI.cachedSprites.GetByName("hud_mech_enemy_sm");
                                }
                                else
                                {
                                    newCasPin.sprite = MainUI.mainUI.cachedSprites.GetByName("hud_mech_ally_sm");
                                }

                                MainUI.SetRectSizeToSprite(newCasPin);
                                newCasPin.rectTransform.localScale *= 4;
                            }
                        }
                    }
                    // The room is joined as soon as the area is chosen; the launch handler joins
                    // it again before launching.
                    _area = value;
                reader.netBenchWrapper.JoinRoom(_area.ID);
                listedNavsList.Refresh();

                string baseInfo = "Area details:\n";
                baseInfo += "\nPlanet: Tranquil I\nDamocles sector " + MainUI.AreaIDtoCodename(area.basedOnWorldID);
                baseInfo += "\n" + area.temperature.ToString() + "º Celcius";
                baseInfo += "\n" + area.fogEnd.ToString() + "m max visibility";
                // Tonnage line: if both limits are -1 there is no line. If both are positive, a
                // range is shown, such as "20t to 55t tonnage". If the low limit is -1 and the
                // high limit is positive, only the maximum is shown. Any other combination, such
                // as a positive low limit with a high limit of -1, adds nothing.
                if (area.lowTonnageLimit == -1 && area.tonnageLimit == -1)
                {
                    //No tonnage
                }
                else
                {
                    if(area.lowTonnageLimit > 0 && area.tonnageLimit > 0)
                    {
                        baseInfo += "\n" + area.lowTonnageLimit.ToString() + "t to " + area.tonnageLimit.ToString() + "t tonnage";
                    }
                    else if(area.lowTonnageLimit == -1 && area.tonnageLimit > 0)
                    {
                        baseInfo += "\n" + area.tonnageLimit.ToString() + "t max tonnage";
                    }
                }
                if (area.scoreLimit > 0)
                {
                    baseInfo += "\nScore limit: " + area.scoreLimit.ToString();
                }

                string radarText = area.radarFeed.ToString();
                baseInfo += "\nRadar feed: " + radarText;

                // Counted once when the area is set, so the label can go stale; the launch handler
                // recounts on every click.
                int opPins = 0;
                foreach (AreaAsset aa in reader.netBenchWrapper.customAreaAssets.Values)
                {
                    if (aa.type == AreaAsset.AssetType.OpPoint)
                    {
                        if (aa.pdu.shardChannel == value.ID)
                        {
                            opPins++;
                        }
                    }
                }
                if(opPins > 0)
                {
                    baseInfo += "\nTeams required";
                }
                else
                {
                    baseInfo += "\nFree for all";
                }

                mapDetails.text = baseInfo;
                }

            } }

    /// <summary>
    /// Debounces rebuilds of the player list. Each call, only in the lobby stage, cancels the
    /// pending coroutine and starts a new one, so a burst of calls leads to a single rebuild a
    /// quarter second after the last.
    /// </summary>
    internal void PlayerListMP_Refill()
    {
        if (!Main.minimal)
        {
            if (MainUI.mainUI.stage == MainUI.Stage.MultiplayerLobby)
            {
                if (refillPlayerList_rutine != null)
                {
                    StopCoroutine(refillPlayerList_rutine);
                    refillPlayerList_rutine = null;
                }
                refillPlayerList_rutine = StartCoroutine(RefillPlayerList());
            }
        }
    }

    /// <summary>
    /// Waits for the frame end and then a quarter second before rebuilding, and clears the handle
    /// so the next request starts fresh.
    /// </summary>
    private IEnumerator RefillPlayerList()
    {
        if (!Main.minimal)
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(0.25f);
            PlayerListMP_RefillAfter();
            refillPlayerList_rutine = null;
        }
    }

    /// <summary>
    /// Only runs with full local authority. It destroys every row, including area labels, adds one
    /// row per client, and groups the rows by the client's customInt3 area id. Each group gets a
    /// label row, and its member rows are then moved to the end, so the final order is each label
    /// followed by its members.
    /// </summary>
    internal void PlayerListMP_RefillAfter()
    {
        if (!Main.minimal)
        {
            if (reader.networked)
            {
                if (reader.network.fullAuthLocal)
                {
                    foreach (KeyValuePair<NetBenchClient, PlayerListEntry> entry in playerListEntries)
                    {
                        Destroy(entry.Value.tab);
                    }
                    playerListEntries.Clear();

                    foreach (NetBenchClient client in reader.network.clients.Values)
                    {
                        PlayerListMP_AddEntry(client);
                    }

                    Dictionary<int, List<PlayerListEntry>> listsPerArea = new Dictionary<int, List<PlayerListEntry>>();
                    //Sorting
                    foreach (KeyValuePair<NetBenchClient, PlayerListEntry> entry in playerListEntries)
                    {
                        List<PlayerListEntry> temp = null;
                        if (!listsPerArea.TryGetValue(entry.Key.customInt3, out temp))
                        {
                            temp = new List<PlayerListEntry>();
                            listsPerArea.Add(entry.Key.customInt3, temp);
                        }
                        temp.Add(entry.Value);
                    }

                    foreach (KeyValuePair<int, List<PlayerListEntry>> entries in listsPerArea)
                    {
                        GameObject areaSpacing = Instantiate(mpPlayerListArea.gameObject);
                        areaSpacing.transform.SetParent(mpPlayerListName.transform.parent, false);
                        areaSpacing.SetActive(true);
                        PlayerListEntry a = new PlayerListEntry();
                        a.tab = areaSpacing;
                        a.text = areaSpacing.GetComponent<Text>();
                        a.text.text = "Area " + entries.Key;
                        
                        // If the area id has no custom area data, the label reads "Dropship", an
                        // error is logged and the label gets no button. Only known areas become
                        // clickable and select that area.
                        try
                        {
                            a.text.text = reader.netBenchWrapper.customAreas[entries.Key].name;

                            Button aButton = a.text.gameObject.AddComponent<Button>();
                            a.text.raycastTarget = true;
                            // The key is copied so each label's click selects its own area rather
                            // than the last one the loop reached.
                            int thisArea = entries.Key;
                            aButton.onClick.AddListener(delegate () {
                                area = reader.netBenchWrapper.customAreas[thisArea];
                            });
                        }
                        catch
                        {
                            Debug.LogError("Area " + entries.Key + " has no data?");
                            a.text.text = "Dropship";
                        }

                        a.entryType = PlayerListEntry.EntryType.AreaLabel;
                        // Labels are registered so the next rebuild destroys them. Each one gets a
                        // new client object as its key, so labels never collide with players or
                        // with each other.
                        playerListEntries.Add(new NetBenchClient(), a);
                        foreach (PlayerListEntry areaMembers in entries.Value)
                        {
                            areaMembers.tab.transform.SetAsLastSibling();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds a row only for a non-null client that is not already listed, under the same guards as
    /// the rebuild. A new entry's entryType defaults to Player, so setting team here already fills
    /// in the icon and tooltip; the name text is filled by Update.
    /// </summary>
    internal void PlayerListMP_AddEntry(NetBenchClient client)
    {
        if (!Main.minimal)
        {
            if (reader.networked)
            {
                if (reader.network.fullAuthLocal)
                {
                    if (client != null)
                    {
                        if (!playerListEntries.ContainsKey(client))
                        {
                            GameObject listEntry = Instantiate(mpPlayerListName);
                            listEntry.transform.SetParent(mpPlayerListName.transform.parent, false);
                            listEntry.SetActive(true);
                            PlayerListEntry b = new PlayerListEntry();
                            b.tab = listEntry;
                            b.text = listEntry.transform.GetChild(1).GetComponent<Text>();
                            b.teamIcon = listEntry.transform.GetChild(0).GetComponent<Image>();
                            b.team = client.customInt4;
                            playerListEntries.Add(client, b);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Destroys and unregisters the row for a listed client; null or unlisted clients are ignored.
    /// </summary>
    internal void PlayerListMP_RemEntry(NetBenchClient client)
    {
        if (!Main.minimal)
        {
            if (reader.networked)
            {
                if (reader.network.fullAuthLocal)
                {
                    if (client != null)
                    {
                        if (playerListEntries.ContainsKey(client))
                        {
                            Destroy(playerListEntries[client].tab);
                            playerListEntries.Remove(client);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds the first row whose client id matches. If none matches, null is passed on and the call
    /// does nothing.
    /// </summary>
    internal void PlayerListMP_RemEntry(int clientID)
    {
        if (!Main.minimal)
        {
            if (reader.networked)
            {
                if (reader.network.fullAuthLocal)
                {
                    NetBenchClient a = null;
                    foreach (KeyValuePair<NetBenchClient, PlayerListEntry> entry in playerListEntries)
                    {
                        if (entry.Key.id == clientID)
                        {
                            a = entry.Key;
                            break;
                        }
                    }
                    PlayerListMP_RemEntry(a);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the scoreboard with one clone of the template row per client: its name, then
    /// customInt1 and customInt2. The rows are collected in playerScores in ascending shardChannel
    /// order. Clones are appended after the template, so the template stays the first child.
    /// </summary>
    internal void UpdateScores()
    {
        if (!Main.minimal)
        {
            if (reader.networked)
            {
                foreach (RectTransform entry in playerScores)
                {
                    Destroy(entry.gameObject);
                }
                playerScores.Clear();

                SortedList<int, List<RectTransform>> sorting = new SortedList<int, List<RectTransform>>();
                foreach (KeyValuePair<int, NetBenchClient> client in reader.network.clients)
                {
                    NetBenchClient c = client.Value;
                    GameObject entry = Instantiate(scoreBoard.rectTransform.GetChild(0).gameObject);
                    entry.transform.SetParent(scoreBoard.transform, false);
                    if(client.Key == reader.network.myClientID)
                    {
                        entry.transform.GetChild(0).GetComponent<Text>().text = reader.quickSettings.playerName;
                    }
                    else
                    {
                        entry.transform.GetChild(0).GetComponent<Text>().text = c.clientName;
                    }
                    entry.transform.GetChild(1).GetComponent<Text>().text = c.customInt1.ToString();
                    entry.transform.GetChild(2).GetComponent<Text>().text = c.customInt2.ToString();

                    List<RectTransform> list = null;
                    if(!sorting.TryGetValue(c.shardChannel, out list))
                    {
                        list = new List<RectTransform>();
                        sorting.Add(c.shardChannel, list);
                    }
                    list.Add(entry.transform as RectTransform);
                }
                foreach(KeyValuePair<int, List<RectTransform>> entry in sorting)
                {
                    foreach (RectTransform t in entry.Value)
                    {
                        playerScores.Add(t);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The three static helpers below do nothing unless a screen exists, the build is not minimal
    /// and the UI is in the lobby stage.
    /// </summary>
    internal static void RefreshPlayerList()
    {
        if (!Main.minimal)
        {
            if (main != null)
            {
                if (main.ui.stage == MainUI.Stage.MultiplayerLobby)
                {
                    main.PlayerListMP_Refill();
                }
            }
        }
    }
    internal static void RefreshAreaList()
    {
        if (!Main.minimal)
        {
            if (main != null)
            {
                if (main.ui.stage == MainUI.Stage.MultiplayerLobby)
                {
                    main.ui.AreaListMP_Refresh();
                }
            }
        }
    }

    internal static void UpdateYear()
    {
        if (!Main.minimal)
        {
            if (main != null)
            {
                if (main.ui.stage == MainUI.Stage.MultiplayerLobby)
                {
                    // Shows the year held by the network wrapper, which is not necessarily the
                    // local Main.year.
                    main.year.text = main.reader.netBenchWrapper.year.ToString();
                }
            }
        }
    }

    /// <summary>
    /// Holds the running restore sequence; further presses are ignored until it ends, at least five
    /// seconds later.
    /// </summary>
    Coroutine clearingStructures = null;
    public void StructureDataClear()
    {
        if(clearingStructures == null)
            clearingStructures = StartCoroutine(ClearingStructures());
    }
    /// <summary>
    /// Restores all structures only when every client's shardChannel is 0, meaning nobody is shown
    /// as launched; dataFree is true when someone still is.
    /// </summary>
    public void StructureDataClear_Call()
    {
        if(networked)
        {
            bool dataFree = false;
            foreach(NetBenchClient client in reader.network.clients.Values)
            {
                if (client.shardChannel != 0)
                    dataFree = true;
            }
            if(!dataFree)
            {
                reader.netBenchWrapper.RestoreAllStructures();
                MessageBox.QuickMessageBox("Buildings have been restored");
            }
            else
            {
                MessageBox.QuickMessageBox("Can't restore buildings while someone is still playing.");
            }
        }
    }
    /// <summary>
    /// Calls AllPDUs, waits five seconds, and then tries the restore. networked is checked again
    /// after the wait because it can change in the meantime.
    /// </summary>
    IEnumerator ClearingStructures()
    {
        yield return new WaitForEndOfFrame();
        if(networked)
        {
            reader.netBenchWrapper.AllPDUs();
        }
        yield return new WaitForSeconds(5);
        if(networked)
        {
            StructureDataClear_Call();
        }
        clearingStructures = null;
    }

    /// <summary>
    /// The cooldown starts when the slider is opened, not when a year is submitted, so cancelling
    /// still blocks a new attempt for 20 seconds.
    /// </summary>
    Coroutine waitingForYearChange = null;
    IEnumerator YearSet_CoolDown()
    {
        yield return new WaitForSeconds(20);
        waitingForYearChange = null;
    }
    public void ShowDateSlider()
    {
        if(waitingForYearChange == null)
        {
            waitingForYearChange = StartCoroutine(YearSet_CoolDown());

            dateSliderScreen.gameObject.SetActive(true);
            // The value is set without notification, so the handle label has to be written by hand
            // here.
            dateSlider.SetValueWithoutNotify(Main.year);
            dateHandleText.text = Main.year.ToString();
        }
        else
        {
            MessageBox.QuickMessageBox("You've already set a year and will have to" + "\nwait a while before changing it again.");
        }
    }
    public void SubmitDate()
    {
        // The slider value is truncated to an int and sent as the server variable "year"; the
        // lobby label updates through UpdateYear.
        Main.reader.netBenchWrapper.SetServerVariable("year", (int)dateSlider.value);

        dateSliderScreen.gameObject.SetActive(false);
    }
    public void CancelSubmitDate()
    {
        dateSliderScreen.gameObject.SetActive(false);
    }

    /// <summary>
    /// One row of the lobby player list: either a player or an area label. entryType defaults to
    /// Player.
    /// </summary>
    public class PlayerListEntry
    {
        public EntryType entryType;
        public GameObject tab;
        public Text text;
        public Image teamIcon;

        /// <summary>
        /// Starts at -1, so the first assignment of any real team id counts as a change and sets
        /// the icon.
        /// </summary>
        private int _team = -1;
        public int team
        {
            get { return _team; }
            // Only player rows react, and only to a new value. The value is stored first, then the
            // icon copies the sprite of the insignia child whose index equals the team and a
            // tooltip with the team's demonym is added. Example: moving from team 2 to team 5
            // copies child 5's sprite. An id with no matching child updates nothing but the stored
            // value.
            set
            {
                if (entryType == EntryType.Player)
                {
                    if (value != _team)
                    {
                        _team = value;
                        if (MPScreen.main != null)
                        {
                            for (int i = 0; i < MPScreen.main.insignias.childCount; i++)
                            {
                                if (i == team)
                                {
                                    Transform insignia = MPScreen.main.insignias.GetChild(i);
                                    if (insignia != null)
                                    {
                                        teamIcon.sprite = insignia.gameObject.GetComponent<Image>().sprite;
                                        RectTransformToolTip.Create(IFF.teams[value].demonym + " player", tab.GetComponent<RectTransform>());
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public enum EntryType
        {
            Player,
            AreaLabel
        }
    }
}
