/*
 * Shows a highlight screen for a player. ShowHighlight switches the UI stage, instantiates the
 * prefab, fills in the name, subtext and unit, activates the team's logo and copies its sprite,
 * then registers the screen on MainUI. On start it plays the network end chime if there is one and
 * stops every mech's movement. End returns the stage to BackToMain and clears the registration
 * only if it still points to this screen.
 */
using UnityEngine;
using UnityEngine.UI;
public class HighlightScreenUI : MonoBehaviour
{
    public Text playerName;
    public Text subText;

    public static void ShowHighlight(string playername, int team, UnitEntity unit, string subtext)
    {
        MainUI.mainUI.stage = MainUI.Stage.InGameHighLight;
        GameObject go = Instantiate<GameObject>(MainUI.mainUI.prefabs[30], MainUI.mainUI.transform);
        HighlightScreenUI highlightUI = go.GetComponent<HighlightScreenUI>();
        highlightUI.playerName.text = playername;
        // team is used as a child index into loadingLogos, so it must be below that object's child
        // count; the sprite comes from that child's fourth child.
        highlightUI.loadingLogos.transform.GetChild(team).gameObject.SetActive(true);
        highlightUI.teamLogo.sprite = highlightUI.loadingLogos.transform.GetChild(team).GetChild(3).GetComponent<Image>().sprite;
        highlightUI.unit = unit;
        highlightUI.subText.text = subtext;
        MainUI.mainUI.highLightScreen = highlightUI;
    }

    public GameObject loadingLogos;
    public Image teamLogo;

    public UnitEntity unit;

    public float progress = 0;

    // Start is called before the first frame update
    void Start()
    {
        if (reader.networked)
        {
            if (reader.netBenchWrapper.endChime != null)
            {
                MainUI.UIaudio.PlayOneShot(reader.netBenchWrapper.endChime, reader.soundVolume);
            }
        }


        foreach (Mech m in reader.mechs)
        {
            m.mNode.speedTarget = 0;
            m.mNode.allMovementNeed = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Keeps the main page pushed far above the screen every frame while the highlight is
        // shown.
        ui.page_Main.localPosition = new Vector3(0, Screen.height * 4, 0);
        // Progress rises at 0.1 per second up to 1.3, so it reaches the cap after 13 seconds.
        progress = Mathf.MoveTowards(progress, 1.3f, Time.deltaTime / 10);
    }

    public void End()
    {
        ui.stage = MainUI.Stage.BackToMain;
        enabled = false;
        Destroy(gameObject);
        if (ui.highLightScreen == this)
        {
            ui.highLightScreen = null;
        }
    }


    public MainUI ui
    {
        get
        {
            return MainUI.mainUI;
        }
    }
    public Main reader
    {
        get
        {
            return Main.reader;
        }
    }



}
