/*
 * Shows one multiplayer area in the lobby. It lists player name labels and offers either one
 * launch button or one launch tab for each friendly op point on the area's shard channel. A label
 * is added when a client's shard channel matches the area's ID and removed once it no longer
 * matches. RefreshDropNodes restarts a coroutine that rebuilds the tabs from the op points held by
 * Main.reader's net wrapper. Each launch handler joins the area's room and calls MainUI.LaunchMP,
 * but only while the lobby stage is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MPAreaTabUI : MonoBehaviour
{
    /// <summary>
    /// Its ID is compared with client and op-point shard channels, so it must be set before
    /// JoinPlayer, RemovePlayer or a refresh runs.
    /// </summary>
    internal CustomAreaData areaData;
    /// <summary>
    /// Launch tabs built by the last refresh, keyed by op point; the next refresh destroys every
    /// one before rebuilding.
    /// </summary>
    private Dictionary<AreaAsset, RectTransform> dropNodeTabs = new Dictionary<AreaAsset, RectTransform>();
    public Image areaTitleBar;
    public Text mpAreaName;
    public Text mpAreaLaunch;
    public Text mpPlayerNameText;
    /// <summary>
    /// One cloned name label per client; the key check in JoinPlayer keeps a client from being
    /// listed twice.
    /// </summary>
    public Dictionary<NetBenchClient, Text> playersInArea = new Dictionary<NetBenchClient, Text>();

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public static MainUI mainUI
    {
        get
        {
            return MainUI.mainUI;
        }
    }

    /// <summary>
    /// Adds a label only when the client's shard channel equals this area's ID. The template label
    /// is cloned under the same parent so it lands in the same list, and passing false keeps the
    /// clone's local layout values.
    /// </summary>
    internal void JoinPlayer(NetBenchClient client)
    {
        if (client.shardChannel == areaData.ID)
        {
            if (!playersInArea.ContainsKey(client))
            {
                Text newPlayer = Instantiate(mpPlayerNameText.gameObject).GetComponent<Text>();
                newPlayer.transform.SetParent(mpPlayerNameText.rectTransform.parent, false);
                newPlayer.text = client.clientName;
                newPlayer.gameObject.SetActive(true);
                playersInArea.Add(client, newPlayer);
            }
        }
    }

    /// <summary>
    /// Acts only once the client's shard channel differs from this area's ID, so a client still in
    /// the area keeps its label; a client without a label is ignored.
    /// </summary>
    internal void RemovePlayer(NetBenchClient client)
    {
        if (client.shardChannel != areaData.ID)
        {
            Text destroyText = null;

            if (playersInArea.TryGetValue(client, out destroyText))
            {
                playersInArea.Remove(client);
            }

            if (destroyText != null)
                Destroy(destroyText.gameObject);
        }
    }

    /// <summary>
    /// Nothing happens while the tab is inactive, since coroutines cannot start then. Stopping
    /// running coroutines first means a refresh still in its half-second wait is dropped, and only
    /// the latest one builds tabs.
    /// </summary>
    internal void RefreshDropNodes()
    {
        if (isActiveAndEnabled)
        {
            StopAllCoroutines();
            StartCoroutine(RefreshDropNode_Rutine());
        }
    }

    IEnumerator RefreshDropNode_Rutine()
    {
        foreach(RectTransform node in dropNodeTabs.Values)
        {
            Destroy(node.gameObject);
        }

        dropNodeTabs.Clear();

        // Old tabs are destroyed before this wait, so the list stays empty for about half a second
        // before new tabs appear.
        yield return new WaitForSeconds(0.5f);

        // Groups op points by shard channel and keeps only the player's side. With no URI data, an
        // op point qualifies when its iff equals the quick-settings team; otherwise its iff must
        // be non-negative and its IFF team entry must equal the URI data's team.
        Dictionary<int, List<AreaAsset>> dropNodes = new Dictionary<int, List<AreaAsset>>();

        foreach (var opn in reader.netBenchWrapper.customAreaAssets.Values)
        {
            List<AreaAsset> existing = null;
            dropNodes.TryGetValue(opn.pdu.shardChannel, out existing);
            if (existing == null)
            {
                existing = new List<AreaAsset>();
                dropNodes.Add(opn.pdu.shardChannel, existing);
            }

            if (!existing.Contains(opn))
            {
                if (NetWrapper.uriData == null) {
                    if (opn.iff == reader.quickSettings.team) existing.Add(opn);
                }
                else
                {
                    if (opn.iff > -1 && IFF.teams[opn.iff] == NetWrapper.uriData.team) existing.Add(opn);
                }
            }

            existing = null;
        }
        // A channel with an empty list counts as having no op points, so the area falls back to
        // its plain launch button.
        List<AreaAsset> drops = null;
        dropNodes.TryGetValue(this.areaData.ID, out drops);

        if (drops != null)
        {
            if (drops.Count == 0)
            {
                drops = null;
            }
        }

        this.dropNodeTabs.Clear();

        if (drops != null)
        {
            mpAreaLaunch.text = "···";
            // Removing the Button makes the area launch label inert, so launches go through the
            // per-op-point tabs; the empty catch discards any exception.
            try { Destroy(this.mpAreaLaunch.gameObject.GetComponent<Button>()); } catch { }
            foreach (var opn in drops)
            {
                var tab = Instantiate(areaTitleBar.gameObject).GetComponent<RectTransform>();
                tab.SetParent(areaTitleBar.transform.parent, false);
                tab.gameObject.SetActive(true);

                // The tab itself is not clickable; only its launch label is.
                try { Destroy(tab.GetComponent<Button>()); } catch { }

                // The template's first child holds the title and its second the launch label. For
                // example, iff -1 gives "Neutral OpPoint", and a lookup that throws gives "NULL
                // OpPoint".
                Text title = tab.GetChild(0).GetComponent<Text>();
                string team = "Neutral";
                if (opn.iff > -1)
                {
                    try { team = IFF.teams[opn.iff].demonym; } catch { team = "NULL"; }
                }
                title.text = team + " OpPoint";

                Text launchNode = tab.GetChild(1).GetComponent<Text>();
                launchNode.text = "Launch";
                Button b = launchNode.gameObject.GetComponent<Button>();
                // Reusing an existing Button after RemoveAllListeners leaves exactly one handler
                // per click.
                if (b)
                    b.onClick.RemoveAllListeners();
                else
                    b = launchNode.gameObject.AddComponent<Button>();

                // The C# foreach variable is fresh each iteration, so every tab's handler captures
                // its own op point. The room is joined and the op point stored before LaunchMP
                // runs.
                b.onClick.AddListener(delegate {
                    if (mainUI.stage == MainUI.Stage.MultiplayerLobby)
                    {
                        reader.netBenchWrapper.JoinRoom(this.areaData.ID);
                        reader.netBenchWrapper.selectedStartOpPoint = opn;
                        mainUI.LaunchMP(areaData);
                    }
                });

                this.dropNodeTabs.Add(opn, tab);
            }
        }
        else
        {
            // Without op points the area's own launch label gets the handler, which joins and
            // launches with no op point chosen.
            Button b = this.mpAreaLaunch.gameObject.GetComponent<Button>();
            if (b)
                b.onClick.RemoveAllListeners();
            else
                b = this.mpAreaLaunch.gameObject.AddComponent<Button>();

            b.onClick.AddListener(delegate {
                if (mainUI.stage == MainUI.Stage.MultiplayerLobby)
                {
                    reader.netBenchWrapper.JoinRoom(this.areaData.ID);
                    mainUI.LaunchMP(areaData);
                }
            });
        }

        yield return null;
    }

    public static void RefreshAllDropnodes()
    {
    }

    internal Main reader
    {
        get
        {
            return Main.reader;
        }
    }
}
