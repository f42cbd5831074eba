/*
 * Mirrors networked game objects on the client and turns incoming packets into game changes. Each
 * frame Update goes through netBench.dataPackets. While a world is loading, several message kinds
 * are parked in holdOutPackets and put back in the queue on a later frame. Other packets go
 * through a switch on msgType that handles connection, shard, persistent-data and file-cache
 * messages; packets the switch does not handle are split into a DataType, a sub ID and a body,
 * then applied to the matching remote unit. Persistent-data records are deserialized into areas,
 * area assets, mech spawners and z-node states, each kept in a dictionary created on first use.
 * Outgoing traffic goes through NetBench.SendReliableFile from the stat setters, shard updates,
 * the periodic checks in FixedUpdate, the z-node queue and a paced deletion coroutine.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Linq;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A MonoBehaviour, so Unity calls Update once per rendered frame and FixedUpdate once per physics
/// step. Most state is held in instance dictionaries reached through properties that create them on
/// first read. uriData and newAreaData are static, so every NetWrapper instance shares them.
/// </summary>
public class NetWrapper : MonoBehaviour
{
    /// <summary>
    /// Static, so this value belongs to the type and not to one component instance.
    /// </summary>
    [SerializeField]
    public static WeldatraURI uriData;
    #region NET ADMIN
    /// <summary>
    /// The area that console commands are building. newareadata creates it, the area* commands fill
    /// its fields, and areasubmit sends it and sets it back to null. While it is non-null, the
    /// two-argument form of areavisible refuses to run.
    /// </summary>
    public static CustomAreaData newAreaData;
    #endregion
    /// <summary>
    /// Backing store for customAreas. It is keyed by CustomAreaData.ID, not by the record id. In
    /// this class it is written through UI_CustomAreaAdd and UI_CustomAreaRemove, so the
    /// multiplayer area list is refreshed, and RemoveAllOnlineObjects clears it.
    /// </summary>
    [SerializeField]
    public Dictionary<int, CustomAreaData> _customAreas;
    /// <summary>
    /// Creates the dictionary on the first read, so callers can add, look up or enumerate without
    /// checking for null first.
    /// </summary>
    public Dictionary<int, CustomAreaData> customAreas
    {
        get
        {
            if (_customAreas == null)
            {
                _customAreas = new Dictionary<int, CustomAreaData>();
            }
            return _customAreas;
        }
    }
    /// <summary>
    /// Mech spawners keyed by the id of their persistent-data record. They are added when an
    /// allocation or complete-data packet deserializes to a CustomAreaMechSpawner, and
    /// RemoveAllOnlineObjects clears them. Because the key is the record id, the CompileVariantBot
    /// handler can find a bot's spawner from the bot's sub ID.
    /// </summary>
    [SerializeField]
    public Dictionary<int, CustomAreaMechSpawner> _customAMekSpawn;
    /// <summary>
    /// Same lazy creation as customAreas.
    /// </summary>
    public Dictionary<int, CustomAreaMechSpawner> customAMekSpawn
    {
        get
        {
            if (_customAMekSpawn == null)
            {
                _customAMekSpawn = new Dictionary<int, CustomAreaMechSpawner>();
            }
            return _customAMekSpawn;
        }
    }
    /// <summary>
    /// Area assets keyed by record id. RemoveAllOnlineObjects does not clear this dictionary
    /// directly. It calls ClearOpPoints instead, which calls Destroy on a snapshot of the values.
    /// </summary>
    [SerializeField]
    public Dictionary<int, AreaAsset> _customAreaAssets;
    /// <summary>
    /// Created on first read like the other collections.
    /// </summary>
    public Dictionary<int, AreaAsset> customAreaAssets
    {
        get
        {
            if (_customAreaAssets == null)
            {
                _customAreaAssets = new Dictionary<int, AreaAsset>();
            }
            return _customAreaAssets;
        }
    }
    /// <summary>
    /// Z-node states grouped first by shard channel and then by node name. Use NetZNodeList to
    /// reach the inner map, because it creates a missing shard entry on the way.
    /// </summary>
    [SerializeField]
    Dictionary<int, Dictionary<string, NetworkedZNodeState>> _netZNodes;
    public Dictionary<int, Dictionary<string, NetworkedZNodeState>> netZNodes
    {
        get
        {
            if (_netZNodes == null)
            {
                _netZNodes = new Dictionary<int, Dictionary<string, NetworkedZNodeState>>();
            }
            return _netZNodes;
        }
    }
    /// <summary>
    /// Returns the node-name map for a shard and adds an empty one the first time that shard is
    /// asked for, so the result is not null. For example, the first call with shard 5 inserts and
    /// returns a new dictionary, and later calls for shard 5 return that same instance, so changes
    /// made through it persist.
    /// </summary>
    public Dictionary<string, NetworkedZNodeState> NetZNodeList(int shard)
    {
        Dictionary<string, NetworkedZNodeState> d = null;
        if (!netZNodes.TryGetValue(shard, out d))
        {
            d = new Dictionary<string, NetworkedZNodeState>();
            netZNodes.Add(shard, d);
        }
        return d;
    }
    /// <summary>
    /// Local z-node states waiting to be announced, keyed by node name. NetZnodeStateQue_Process
    /// takes at most one entry per networked Update, and RemoveAllOnlineObjects empties the queue.
    /// </summary>
    [SerializeField]
    public Dictionary<string, NetworkedZNodeState> _netZnodeQue;
    public Dictionary<string, NetworkedZNodeState> netZnodeQue
    {
        get
        {
            if (_netZnodeQue == null)
            {
                _netZnodeQue = new Dictionary<string, NetworkedZNodeState>();
            }
            return _netZnodeQue;
        }
    }




    /// <summary>
    /// Resolves a host name through DNS and returns the first address as text. Dns.GetHostEntry is
    /// a blocking call, so the caller waits until resolution finishes, and lookup failures surface
    /// as exceptions from that call.
    /// </summary>
    public static string GetIP(string url)
    {
        IPHostEntry e = Dns.GetHostEntry(url);
        if (e.AddressList.Length > 0)
        {
            return e.AddressList[0].ToString();
        }
        else
        {
            // When the lookup returns an empty address list, the argument is handed back
            // unchanged, so the caller still gets a string it can use.
            return url;
        }
    }

    /// <summary>
    /// Variants being assembled from remote data, keyed by sender client id and then by sub ID. A
    /// VariantHeader creates an entry. Critical, VariantArmor, VariantDamage and
    /// VariantInternalDamage packets fill it in. CompileVariant or CompileVariantBot turns it into
    /// a Mech and removes it. Quit and shard-leave handling drops a sender's whole inner map.
    /// </summary>
    [SerializeField]
    Dictionary<int, Dictionary<int, Variant>> _incomingVariants;
    public Dictionary<int, Dictionary<int, Variant>> incomingVariants
    {
        get
        {
            if (_incomingVariants == null)
            {
                _incomingVariants = new Dictionary<int, Dictionary<int, Variant>>();
            }
            return _incomingVariants;
        }
    }
    /// <summary>
    /// Seconds counted while networked and not loading. The shard comparison in Update starts only
    /// after this passes one second, and the count goes back to zero whenever networking stops or a
    /// world starts loading.
    /// </summary>
    float startTimer = 0f;

    /// <summary>
    /// Set by an AdminGranted packet and cleared by ProperDisconnect. The sflag, svar and chime
    /// console commands refuse to run while it is false, and NetAdminLogin sends nothing once it is
    /// true.
    /// </summary>
    public bool admin;
    internal AreaAsset selectedStartOpPoint;
    /// <summary>
    /// Follows the 'pmdata' server flag when a FlagSet or FlagUnSet for that name arrives.
    /// ProperDisconnect sets it back to false.
    /// </summary>
    internal bool usePMData;
    /// <summary>
    /// Updated from the server's 'year' integer in the IntSet handler. ProperDisconnect puts it
    /// back to 3068.
    /// </summary>
    internal int year = 3068;
    #region Local Client
    /// <summary>
    /// Cache behind the localClient property. It is dropped when the wrapper is no longer networked
    /// or the connection loses full authorization, and also by ProperDisconnect.
    /// </summary>
    NetBenchClient _localClient;
    #endregion

    /// <summary>
    /// Counts FixedUpdate calls. The ghost check runs when the count reaches 120, then the count
    /// restarts at zero. It is also reset whenever a world is loading or minimal mode is on.
    /// </summary>
    int ghostedMechsTimer = 0;

    /// <summary>
    /// Records waiting to be deleted on the server. MarkForDeletion adds to list A when no flush is
    /// running and to list B while PDUList_CleanupRutine is running. This keeps the list that
    /// coroutine is stepping through across its yields unchanged; when the flush ends, list B is
    /// moved into list A.
    /// </summary>
    List<NetBenchPersistentData> cleanupListA = new List<NetBenchPersistentData>();
    List<NetBenchPersistentData> cleanupListB = new List<NetBenchPersistentData>();

    void Start()
    {

    }

    /// <summary>
    /// Packets deferred because the world was loading. At the start of the next networked Update
    /// they are appended to netBench.dataPackets and handled again. SendTeamDefeat also puts its
    /// own outgoing packet here, so that packet enters the local receive queue.
    /// </summary>
    List<NetBenchPacket> holdOutPackets = new List<NetBenchPacket>();

    /// <summary>
    /// Runs the receive loop once per frame. When not networked, or while a world is loading, the
    /// method only resets startTimer. Otherwise it re-queues deferred packets, dispatches each
    /// packet in netBench.dataPackets, clears that list, and processes one queued z-node state.
    /// </summary>
    void Update()
    {
        if (networked && !Main.loadingWorld)
        {
            // After startTimer passes one second, a fully authorized client sends its shard again
            // whenever myShardChannel differs from Main.worldID. UpdateSceneShard copies worldID
            // into myShardChannel, so this fires once per change and not every frame.
            if (startTimer > 1f)
            {
                if (netBench.fullAuthLocal)
                {
                    if (netBench.myShardChannel != Main.worldID)
                    {
                        UpdateSceneShard();
                    }
                }
            }
            else
            {
                startTimer += Time.deltaTime;
            }
            // Deferred packets are added after the packets already received this frame, so they
            // are handled in this pass in that order.
            if (holdOutPackets.Count > 0)
            {
                foreach (NetBenchPacket p in holdOutPackets)
                {
                    netBench.dataPackets.Add(p);
                }
                holdOutPackets.Clear();
            }
            // A foreach over a List throws if the list changes during the loop. Handlers therefore
            // put deferred packets into holdOutPackets rather than back into dataPackets, and the
            // two lists are merged on the next frame.
            foreach (NetBenchPacket p in netBench.dataPackets)
            {
                // A myClientID of -1 means this client has no id yet. In that state only
                // ConnTerminated is acted on, in the else branch at the end of the loop.
                if (netBench.myClientID != -1)
                {
                    // Stays true for each message type the switch handles by name. Only the
                    // default case clears it, and that lets data1 be decoded afterwards as a
                    // DataType, a sub ID and a body.
                    bool specialCase = true;
                    switch (p.msgType)
                    {
                        case NetBenchPacket.MessageType.IDget:
                            { 
                                // Once an id is assigned, the client reports Application.version
                                // as ASCII bytes.
                                netBench.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.GiveGameVersion, data1 = Encoding.ASCII.GetBytes(Application.version), from = netBench.myClientID}, 1);
                            }
                            break;
                        // Full authorization moves a joining UI to the lobby. The client then
                        // sends its name and all custom stats, and starts RequestBasicFiles, which
                        // checks the two chime files four seconds later.
                        case NetBenchPacket.MessageType.FullAuth:
                            {
                                if (ui != null)
                                {
                                    if (ui.stage == MainUI.Stage.MultiplayerJoining)
                                    {
                                        ui.stage = MainUI.Stage.MultiplayerLobby_Goto;
                                        MPScreen.CreateLobbyUI();
                                    }
                                }
                                SendPlayerName();
                                UpdateStats();
                                StartCoroutine(RequestBasicFiles());
                            }
                            break;
                        case NetBenchPacket.MessageType.CacheCRCCorrect:
                        case NetBenchPacket.MessageType.CacheCRCWrong:
                            {
                                // The payload deserializes to the file name. If it is not a
                                // string, the cast throws.
                                string PDfName = (string)netBench.DeserializeData(p.data1);
                                // The cache folder under persistentDataPath is shared with
                                // RequestBasicFiles and with the CacheStoreChunk handler, which
                                // writes downloaded files there.
                                string fpath = Application.persistentDataPath + "/ntcache/files/";
                                switch (p.msgType)
                                {
                                    // A correct checksum reuses the local copy. If the copy has
                                    // disappeared in the meantime, the file is fetched anyway. A
                                    // wrong checksum fetches it in every case.
                                    case NetBenchPacket.MessageType.CacheCRCCorrect:
                                        if (!File.Exists(fpath + PDfName))
                                        {
                                            FetchCache(PDfName);
                                        }
                                        else
                                        {
                                            SpecificServerFileInterpret(PDfName, File.ReadAllBytes(fpath + PDfName));
                                        }
                                        break;
                                    case NetBenchPacket.MessageType.CacheCRCWrong:
                                        FetchCache(PDfName);
                                        break;
                                }
                            }
                            break;
                        // When another client joins, this client sends its name and stats
                        // addressed to the newcomer's id. It sends its shard with destination -2
                        // as SetShardUnidirectional, which receivers do not answer with their own
                        // shard.
                        case NetBenchPacket.MessageType.NewClient:
                            SendPlayerName(p.from);
                            UpdateStats(p.from);
                            UpdateSceneShard(-2, true);
                            // Minimal mode skips the sound and the HUD notice. The HUD line
                            // appears only when the UI is in game.
                            if (!Main.minimal)
                            {
                                MainUI.UISoundPlayback(MainUI.UIaudio, MainUI.ui_sfx_button6.clip);
                                if (ui.stage == MainUI.Stage.InGame)
                                {
                                    HDock.AddEntry("A dropship just arrived to orbital drop corridor.");
                                }
                            }
                            break;
                        // customInt1 and customInt2 are the values SetMyScore and SetMyDefeats
                        // send. Receiving them only refreshes whichever score display matches the
                        // current UI stage.
                        case NetBenchPacket.MessageType.Client_SetCustomInt1:
                        case NetBenchPacket.MessageType.Client_SetCustomInt2:
                            switch (MainUI.mainUI.stage)
                            {
                                case MainUI.Stage.InGame:
                                    MainUI.mainUI.HUDdock.UpdateScores();
                                    break;
                                case MainUI.Stage.MultiplayerLobby:
                                    if (MPScreen.main != null)
                                    {
                                        if (MPScreen.main.transform.gameObject.activeInHierarchy)
                                        {
                                            MPScreen.main.UpdateScores();
                                        }
                                    }
                                    break;
                            }
                            break;
                        // customInt5, sent by SetMyScoreLocal, can end a round for this client.
                        // customInt6 reaches this case but causes nothing, because only the Int5
                        // branch below does anything.
                        case NetBenchPacket.MessageType.Client_SetCustomInt5:
                        case NetBenchPacket.MessageType.Client_SetCustomInt6:
                            switch (MainUI.mainUI.stage)
                            {
                                case MainUI.Stage.InGame:
                                    if (p.msgType == NetBenchPacket.MessageType.Client_SetCustomInt5)
                                    {
                                        NetBenchClient c = null;
                                        // c is the sender's client record. A sender missing from
                                        // netBench.clients is ignored.
                                        netBench.clients.TryGetValue(p.from, out c);
                                        if (c != null)
                                        {
                                            // Only senders in this client's own shard count, so a
                                            // score limit reached in another shard shows nothing
                                            // here.
                                            if (c.shardChannel == netBench.myShardChannel)
                                            {
                                                MainUI.mainUI.HUDdock.UpdateScores();
                                                if (Main.reader.cCustomArea != null)
                                                {
                                                    if (Main.reader.cCustomArea.scoreLimit > 0)
                                                    {
                                                        // A scoreLimit of zero or less switches this off.
                                                        // With scoreLimit 10, a received customInt5 of 10 or
                                                        // 11 shows the loss highlight, and 9 does not.
                                                        if (c.customInt5 >= Main.reader.cCustomArea.scoreLimit)
                                                        {
                                                            // Both lookups use the IFF.teams indexer, so the
                                                            // local quickSettings.team and the sender's
                                                            // customInt4 must both be keys in it.
                                                            IFF myTeam = IFF.teams[reader.quickSettings.team];
                                                            IFF othTeam = IFF.teams[c.customInt4];
                                                            UnitEntity unit = null;
                                                            // Finds the sender's player unit: a remote unit
                                                            // whose client id equals the sender and whose sub ID
                                                            // is -1. If none matches, unit stays null and is
                                                            // passed to the highlight as null.
                                                            foreach (UnitEntity u in reader.units)
                                                            {
                                                                if (u.myNetworkController != null && u.remoteAIorOnlinePlayer)
                                                                {
                                                                    if (u.myNetworkController.myClientData != null)
                                                                    {
                                                                        if (u.myNetworkController.myClientData.id == p.from && u.myNetSubID == -1)
                                                                        {
                                                                            unit = u;
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            // The default text. Combinations that set nothing
                                                            // below keep it, for example a Mercenary local team
                                                            // facing a team it is not an enemy of, or a Pirate
                                                            // facing a team type the inner switch does not list.
                                                            string teamMsg = "You lost!";
                                                            // The text is chosen by the local team type, then by
                                                            // the sender's team type, then by whether
                                                            // IFF.IsEnemy holds. Many branches format an entry
                                                            // of Main.reader.miscStrings with the sender's
                                                            // demonym and client name, so those indices must
                                                            // exist in that array.
                                                            switch (myTeam.teamType)
                                                            {
                                                                case IFF.TeamType.Clan:
                                                                    switch (othTeam.teamType)
                                                                    {
                                                                        case IFF.TeamType.Clan:
                                                                            if (myTeam.IsEnemy(othTeam))
                                                                            {
                                                                                teamMsg = "You fell in honorable combat against " + othTeam.demonym + " " + c.clientName;
                                                                            }
                                                                            else
                                                                            {
                                                                                teamMsg = string.Format(Main.reader.miscStrings[9], othTeam.demonym, c.clientName);
                                                                            }
                                                                            break;
                                                                        case IFF.TeamType.InnerSphere:
                                                                            if (myTeam.IsEnemy(othTeam))
                                                                            {
                                                                                // Among Inner Sphere opponents, the shortName
                                                                                // 'comstar' gets its own text.
                                                                                if (othTeam.shortName == "comstar")
                                                                                {
                                                                                    teamMsg = "The Keshik is hesitant to give a word about your defeat against " + c.clientName +
                                                                                        "\n" + "Something feels out of place...";
                                                                                }
                                                                                else
                                                                                {
                                                                                    teamMsg = "Your defeat against freebirth " + c.clientName +
                                                                                        "\n" + "will have drastic consequences on your bloodname.";
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                teamMsg = string.Format(Main.reader.miscStrings[11], othTeam.demonym, c.clientName);
                                                                            }
                                                                            break;
                                                                        case IFF.TeamType.Pirate:
                                                                            teamMsg = "Your were defeated by far worse than a freebirth." + "\n" +
                                                                                "Your entire bloodline shall be culled from our eugenics program.";
                                                                            break;
                                                                        case IFF.TeamType.Mercenary:
                                                                            if (myTeam.IsEnemy(othTeam))
                                                                            {
                                                                                teamMsg = string.Format(Main.reader.miscStrings[3], c.clientName);
                                                                            }
                                                                            else
                                                                            {
                                                                                teamMsg = string.Format(Main.reader.miscStrings[11], othTeam.demonym, c.clientName);
                                                                            }
                                                                            break;
                                                                    }
                                                                    break;
                                                                case IFF.TeamType.InnerSphere:
                                                                    switch (othTeam.teamType)
                                                                    {
                                                                        case IFF.TeamType.InnerSphere:
                                                                            if (myTeam.IsEnemy(othTeam))
                                                                            {
                                                                                if (othTeam.shortName == "comstar")
                                                                                {
                                                                                    teamMsg = string.Format(Main.reader.miscStrings[0], c.clientName);
                                                                                }
                                                                                else
                                                                                {
                                                                                    teamMsg = "You were defeated by " + othTeam.demonym + " " + c.clientName + ".\n" + "Vengeance shall be served.";
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                teamMsg = string.Format(Main.reader.miscStrings[10], othTeam.demonym, c.clientName);
                                                                            }
                                                                            break;
                                                                        case IFF.TeamType.Clan:
                                                                            if (myTeam.IsEnemy(othTeam))
                                                                            {
                                                                                // The local team's shortName is passed with its
                                                                                // first letter upper-cased, so 'abc' becomes 'Abc'.
                                                                                // Substring(0, 1) needs a shortName that is not
                                                                                // empty.
                                                                                teamMsg = string.Format(Main.reader.miscStrings[1], c.clientName, othTeam.demonym,
                                                                                    myTeam.shortName.Substring(0, 1).ToUpper() + myTeam.shortName.Substring(1));
                                                                            }
                                                                            else
                                                                            {
                                                                                teamMsg = string.Format(Main.reader.miscStrings[10], othTeam.demonym, c.clientName);
                                                                            }
                                                                            break;
                                                                        case IFF.TeamType.Pirate:
                                                                            teamMsg = string.Format(Main.reader.miscStrings[2], c.clientName);
                                                                            break;
                                                                        case IFF.TeamType.Mercenary:
                                                                            if (myTeam.IsEnemy(othTeam))
                                                                            {
                                                                                teamMsg = string.Format(Main.reader.miscStrings[4], c.clientName);
                                                                            }
                                                                            else
                                                                            {
                                                                                teamMsg = string.Format(Main.reader.miscStrings[10], othTeam.demonym, c.clientName);
                                                                            }
                                                                            break;
                                                                    }
                                                                    break;
                                                                case IFF.TeamType.Pirate:
                                                                    switch (othTeam.teamType)
                                                                    {
                                                                        case IFF.TeamType.InnerSphere:
                                                                            teamMsg = string.Format(Main.reader.miscStrings[5], c.clientName);
                                                                            break;
                                                                        case IFF.TeamType.Clan:
                                                                            teamMsg = string.Format(Main.reader.miscStrings[6], c.clientName);
                                                                            break;
                                                                        case IFF.TeamType.Mercenary:
                                                                        case IFF.TeamType.Pirate:
                                                                            teamMsg = string.Format(Main.reader.miscStrings[7], c.clientName);
                                                                            break;
                                                                    }
                                                                    break;
                                                                case IFF.TeamType.Mercenary:
                                                                    if (myTeam.IsEnemy(othTeam))
                                                                    {
                                                                        teamMsg = string.Format(Main.reader.miscStrings[8], c.clientName);
                                                                    }
                                                                    break;
                                                                // Local team types not listed above fall back to a
                                                                // generic line naming the sender as the winner.
                                                                default:
                                                                    teamMsg = c.clientName + " won the match!";
                                                                    break;
                                                            }
                                                            // The sender's customInt4 is passed as the team
                                                            // shown in the highlight.
                                                            HighlightScreenUI.ShowHighlight(c.clientName, c.customInt4, unit, teamMsg);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                            }
                            break;
                        // customInt3 (set by JoinRoom) and customInt4 (set by NotifyTeamChange and
                        // UpdateStats) only refresh the lobby player list.
                        case NetBenchPacket.MessageType.Client_SetCustomInt3:
                        case NetBenchPacket.MessageType.Client_SetCustomInt4:
                            MPScreen.RefreshPlayerList();
                            break;
                        // Handles another client's shard announcement. The sender's new channel
                        // has already been stored in c.shardChannel before this runs, since the
                        // handler reads it from there and not from the payload.
                        case NetBenchPacket.MessageType.SetShard:
                        case NetBenchPacket.MessageType.SetShardUnidirectional:
                            {
                                NetBenchClient c = null;
                                netBench.clients.TryGetValue(p.from, out c);
                                bool searchResult = false;
                                // searchResult records whether some mech here already belongs to
                                // the sender's client record. It decides whether the sender still
                                // needs a respawn from this side.
                                foreach (Mech m in reader.mechs)
                                {
                                    if (m.myNetworkController != null)
                                    {
                                        if (m.myNetworkController.myClientData == c)
                                        {
                                            searchResult = true;
                                            break;
                                        }
                                    }
                                }
                                if (c != null)
                                {
                                    int newShard = c.shardChannel;
                                    if (p.from != netBench.myClientID)
                                    {
                                        // A client whose own shard channel is -1 or 0 ignores
                                        // other clients' moves, apart from the player list refresh
                                        // at the end.
                                        if (netBench.myShardChannel != -1 && netBench.myShardChannel != 0)
                                        {
                                            // If the sender is now in this client's shard and has
                                            // no mech here, each local networked-player mech calls
                                            // RespawnOnRemote with the sender's id. A two-way
                                            // SetShard also gets this client's shard sent back to
                                            // the sender alone, as a unidirectional message so the
                                            // exchange stops there.
                                            if (netBench.myShardChannel == c.shardChannel)
                                            {
                                                if (!searchResult)
                                                {
                                                    if (!searchResult)
                                                    {
                                                        if (newShard == netBench.myShardChannel)
                                                        {
                                                            if (p.msgType == NetBenchPacket.MessageType.SetShard)
                                                            {
                                                                UpdateSceneShard(p.from, true);
                                                            }
                                                            foreach (Mech m in reader.mechs)
                                                            {
                                                                if (m.networkedLocalPlayer)
                                                                {
                                                                    m.RespawnOnRemote(p.from);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // If the sender is in a different shard, each mech
                                                // whose validNetworkID equals the sender is removed
                                                // by destroying its mNode game object, and the
                                                // sender's unfinished variants are dropped.
                                                foreach (Mech m in reader.mechs)
                                                {
                                                    if (m.validNetworkID == p.from)
                                                    {
                                                        if (incomingVariants.ContainsKey(p.from))
                                                        {
                                                            incomingVariants.Remove(p.from);
                                                        }
                                                        Destroy(m.mNode.gameObject);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The player list refreshes for any known sender, including
                                    // echoes of this client's own shard packets.
                                    MPScreen.RefreshPlayerList();
                                }
                            }
                            break;
                        // The payload is a NetBenchPersistentData whose id selects the stored
                        // record in netBench.persistentData. The stored record's data0 decides
                        // which local collection receives the object. While a world loads, the
                        // packet is deferred instead.
                        case NetBenchPacket.MessageType.AllocationConfirm:
                        case NetBenchPacket.MessageType.CompletePersistentData:
                            if (!Main.loadingWorld)
                            {
                                // co is used only for its id. data0 and shardChannel come from the
                                // stored record c.
                                NetBenchPersistentData co = netBench.DeserializeData(p.data1) as NetBenchPersistentData;
                                // Matches by scanning the stored records for the same id. If no
                                // stored record has that id, nothing happens.
                                foreach (NetBenchPersistentData c in netBench.persistentData.Values)
                                {
                                    if (co.id == c.id)
                                    {
                                        // Stored records without data0, or whose data0
                                        // deserializes to null, are skipped.
                                        if (c.data0 != null)
                                        {
                                            object b = netBench.DeserializeData(c.data0);
                                            if (b != null)
                                            {
                                                // Areas are keyed by their own ID. A known ID is
                                                // removed and added again, so the new object and its
                                                // pdu link replace the old entry, and the area list
                                                // refreshes on both steps.
                                                if (b is CustomAreaData)
                                                {
                                                    CustomAreaData l = b as CustomAreaData;
                                                    l.pdu = c;
                                                    if (!customAreas.ContainsKey(l.ID))
                                                    {
                                                        Debug.Log("Area " + l.ID + " added to list: " + l.name);
                                                        UI_CustomAreaAdd(l.ID, l);
                                                    }
                                                    else
                                                    {
                                                        UI_CustomAreaRemove(l.ID);
                                                        Debug.Log("Area " + l.ID + " RE-added to list: " + l.name);
                                                        UI_CustomAreaAdd(l.ID, l);
                                                    }
                                                }
                                                else if (b is AreaAsset)
                                                {
                                                    // Assets are keyed by record id. A repeated confirm
                                                    // for a known id leaves the stored asset in place,
                                                    // skips ReDeploy, and only refreshes the list.
                                                    AreaAsset a = b as AreaAsset;
                                                    a.pdu = c;
                                                    if (!customAreaAssets.ContainsKey(c.id))
                                                    {
                                                        customAreaAssets.Add(c.id, a);
                                                        a.ReDeploy(true);
                                                    }
                                                    MainUI.mainUI.AreaListMP_Refresh();
                                                }
                                                else if (b is CustomAreaMechSpawner)
                                                {
                                                    // Spawners are keyed by record id as well, and
                                                    // ReDeploy runs only when a spawner is first added.
                                                    CustomAreaMechSpawner mSpa = b as CustomAreaMechSpawner;
                                                    mSpa.pdu = c;
                                                    if (!customAMekSpawn.ContainsKey(c.id))
                                                    {
                                                        customAMekSpawn.Add(c.id, mSpa);
                                                        mSpa.ReDeploy();
                                                    }
                                                }
                                                else if (b is NetworkedZNodeState)
                                                {
                                                    // Z-node states go into the map of the record's
                                                    // shard, keyed by node name. A new name is stored
                                                    // with its record, and if the world has animations,
                                                    // the first animation with that name takes the
                                                    // node's life as health.
                                                    NetworkedZNodeState zns = b as NetworkedZNodeState;
                                                    Dictionary<string, NetworkedZNodeState> nZnodes = NetZNodeList(c.shardChannel);
                                                    NetworkedZNodeState refNz = null;
                                                    if (!nZnodes.TryGetValue(zns.nodeName, out refNz))
                                                    {
                                                        zns.pdu = c;
                                                        nZnodes.Add(zns.nodeName, zns);
                                                        if (Main.reader.world != null)
                                                        {
                                                            if (Main.reader.world.worldAnimation != null)
                                                            {
                                                                AnimDef c2 = Main.reader.world.WorldAnimation_FirstOf(zns.nodeName);

                                                                if (c2 != null)
                                                                {
                                                                    c2.SetHealthProcess(zns.life);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // If the name is already owned by a different
                                                        // record, this client sends PersistentDataRemove for
                                                        // the incoming record's id, and the existing entry
                                                        // stays as it is.
                                                        if (refNz.pdu.id != c.id)
                                                        {
                                                            netBench.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = BitConverter.GetBytes(c.id), from = netBench.myClientID }, 1);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Deferred. It goes back into the receive queue on the next
                                // networked frame and is handled again then.
                                holdOutPackets.Add(p);
                            }
                            break;
                        // A patch reads only its leading 4-byte record id. The object is rebuilt
                        // from data0 stored under that id in netBench.persistentData. A payload
                        // shorter than 4 bytes makes BitConverter.ToInt32 throw, and an unknown id
                        // does nothing.
                        case NetBenchPacket.MessageType.PersistentDataPatch:
                            if (!Main.minimal)
                            {
                                if (!Main.loadingWorld)
                                {
                                    object data1 = p.data1;
                                    byte[] rdata = data1 as byte[];
                                    if (rdata != null)
                                    {
                                        int patchID = -1;
                                        patchID = BitConverter.ToInt32(rdata, 0);
                                        NetworkedZNodeState zn = null;
                                        CustomAreaData cArea = null;
                                        CustomAreaMechSpawner cMek = null;
                                        AreaAsset aAsset = null;
                                        NetBenchPersistentData pdu = null;
                                        netBench.persistentData.TryGetValue(patchID, out pdu);
                                        if (pdu != null)
                                        {
                                            if (pdu.data0 != null)
                                            {
                                                object o = netBench.DeserializeData(pdu.data0);
                                                // For areas, the launched and hidden values before
                                                // the patch come from the entry already in
                                                // customAreas. If no such entry exists, they come
                                                // from the freshly deserialized data, and then no
                                                // change can be detected.
                                                if (o is CustomAreaData)
                                                {
                                                    cArea = (CustomAreaData)o;
                                                    CustomAreaData cAreaOld = null;
                                                    if (customAreas.TryGetValue(cArea.ID, out cAreaOld) && cAreaOld != null)
                                                    {
                                                        cArea = cAreaOld;
                                                    }
                                                    bool oldLaunch = cArea.launched;
                                                    bool oldHidden = cArea.hidden;
                                                    // data0 is deserialized a second time, so the object
                                                    // stored in customAreas is separate from o.
                                                    object o2 = netBench.DeserializeData(pdu.data0);
                                                    if (o2 != null)
                                                    {
                                                        if (o2 is CustomAreaData)
                                                        {
                                                            UI_CustomAreaRemove(cArea.ID);
                                                            CustomAreaData cAreaN = o2 as CustomAreaData;
                                                            cAreaN.pdu = pdu;
                                                            UI_CustomAreaAdd(cAreaN.ID, cAreaN);
                                                            cArea = cAreaN;
                                                        }
                                                    }
                                                    // A change of the hidden flag refreshes the lobby
                                                    // area list.
                                                    if (oldHidden != cArea.hidden)
                                                    {
                                                        MPScreen.RefreshAreaList();
                                                    }
                                                    // A launch is detected only when launched moves from
                                                    // false to true. For example, when the old value is
                                                    // false, the new value is true, customInt3 equals
                                                    // this area's ID and myShardChannel is 0, the player
                                                    // is sent in through LaunchMP.
                                                    if (!oldLaunch && cArea.launched)
                                                    {
                                                        NetBenchClient lC = localClient;
                                                        if (lC != null)
                                                        {
                                                            if (lC.customInt3 == cArea.ID && netBench.myShardChannel == 0)
                                                            {
                                                                // With the mech lab open, the launch is not forced.
                                                                // The player gets a team-flavoured notice instead,
                                                                // and the plain host text is used when the team key
                                                                // is unknown.
                                                                if (MainUI.mainUI.mechLab == null)
                                                                {
                                                                    MainUI.mainUI.LaunchMP(cArea);
                                                                }
                                                                else
                                                                {
                                                                    IFF cPla = null;
                                                                    IFF.teams.TryGetValue(reader.quickSettings.team, out cPla);
                                                                    string launchTxt = "Host has launched the game!";
                                                                    if (cPla != null)
                                                                    {
                                                                        switch (cPla.teamType)
                                                                        {
                                                                            case IFF.TeamType.Clan: launchTxt = "Drop procedure initiated."; break;
                                                                            case IFF.TeamType.Pirate: launchTxt = "We're hitting the road! Get yer bum in that tin can already..."; break;
                                                                            case IFF.TeamType.Mercenary: launchTxt = "Outta the bay and onto the fight, MechWarrior!"; break;
                                                                            case IFF.TeamType.InnerSphere: launchTxt = "All lance units deployed. Mechbay awaiting for insertion."; break;
                                                                        }
                                                                    }
                                                                    MessageBox.QuickMessageBox(launchTxt);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // For assets, myOldDeployer is taken from o, which
                                                // was deserialized from the current data0. aAOld is
                                                // the entry held in customAreaAssets before it is
                                                // replaced. The asset redeploys when deployedBy
                                                // differs between the two.
                                                if (o is AreaAsset)
                                                {
                                                    aAsset = (AreaAsset)o;
                                                    AreaAsset aAOld = null;
                                                    int myOldDeployer = aAsset.deployedBy;
                                                    object o2 = netBench.DeserializeData(pdu.data0);
                                                    if (o2 != null)
                                                    {
                                                        if (o2 is AreaAsset)
                                                        {
                                                            // The indexer requires customAreaAssets to already
                                                            // hold an entry for this record id.
                                                            aAOld = customAreaAssets[pdu.id];
                                                            customAreaAssets.Remove(pdu.id);
                                                            AreaAsset aaNew = o2 as AreaAsset;
                                                            aaNew.pdu = pdu;
                                                            customAreaAssets.Add(aaNew.pdu.id, aaNew);
                                                            aAsset = aaNew;
                                                        }
                                                    }
                                                    if (myOldDeployer != aAOld.deployedBy)
                                                    {
                                                        aAsset.ReDeploy(true);
                                                    }
                                                    MainUI.mainUI.AreaListMP_Refresh();
                                                }
                                                else if (o is CustomAreaMechSpawner)
                                                {
                                                    cMek = (CustomAreaMechSpawner)o;
                                                    CustomAreaMechSpawner cMOld = null;
                                                    int myOldDeployer = cMek.deployedBy;
                                                    object o2 = netBench.DeserializeData(pdu.data0);
                                                    if (o2 != null)
                                                    {
                                                        if (o2 is CustomAreaMechSpawner)
                                                        {
                                                            // The customAMekSpawn indexer requires an existing
                                                            // entry for this record id.
                                                            cMOld = customAMekSpawn[pdu.id];
                                                            customAMekSpawn.Remove(pdu.id);
                                                            CustomAreaMechSpawner cmNew = o2 as CustomAreaMechSpawner;
                                                            cmNew.pdu = pdu;
                                                            customAMekSpawn.Add(cmNew.pdu.id, cmNew);
                                                            cMek = cmNew;
                                                        }
                                                    }
                                                    if (myOldDeployer != cMOld.deployedBy)
                                                    {
                                                        cMek.ReDeploy();
                                                    }
                                                }
                                                else if (o is NetworkedZNodeState)
                                                {
                                                    zn = (NetworkedZNodeState)o;
                                                    Dictionary<string, NetworkedZNodeState> dNz = NetZNodeList(zn.shard);
                                                    if (dNz != null)
                                                    {
                                                        if (Main.reader.world != null)
                                                        {
                                                            if (Main.reader.world.worldAnimation != null)
                                                            {
                                                                AnimDef c2 = Main.reader.world.WorldAnimation_FirstOf(zn.nodeName);

                                                                if (c2 != null)
                                                                {
                                                                    c2.SetHealthProcess(zn.life);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    holdOutPackets.Add(p);
                                }
                            }
                            break;

                        // A 4-byte payload is a single record id. A longer payload is a run of
                        // 32-bit ids read until the stream ends, so 12 bytes yield three ids. The
                        // length must be a positive multiple of four, and each id goes through
                        // PDU_LocalNetObjectRemove.
                        case NetBenchPacket.MessageType.PersistentDataRemove:
                            if (!Main.minimal)
                            {
                                if (!Main.loadingWorld)
                                {
                                    if (p.data1.Length == 4)
                                    {
                                        PDU_LocalNetObjectRemove(BitConverter.ToInt32(p.data1));
                                    }
                                    else
                                    {
                                        List<int> ints = new List<int>();
                                        using (MemoryStream m = new MemoryStream(p.data1))
                                        {
                                            using (BinaryReader reader = new BinaryReader(m))
                                            {
                                                do
                                                {
                                                    ints.Add(reader.ReadInt32());
                                                }
                                                while (reader.BaseStream.Position < reader.BaseStream.Length);
                                            }
                                            m.Flush();
                                        }
                                        foreach (int i in ints)
                                        {
                                            PDU_LocalNetObjectRemove(i);
                                        }
                                    }
                                }
                                else
                                {
                                    holdOutPackets.Add(p);
                                }
                            }
                            break;
                        // The payload deserializes to a boxed int record id, and a different type
                        // makes the unboxing cast throw. The spawner and the asset stored under
                        // that id are redeployed, and an unknown id does nothing.
                        case NetBenchPacket.MessageType.ClaimPDU:
                        case NetBenchPacket.MessageType.ReleasePDU:
                        case NetBenchPacket.MessageType.FreePDU:
                        case NetBenchPacket.MessageType.DonatePDU:
                            if (!Main.minimal)
                            {
                                if (!Main.loadingWorld)
                                {
                                    int i = (int)netBench.DeserializeData(p.data1);
                                    CustomAreaMechSpawner aCmS = null;
                                    customAMekSpawn.TryGetValue(i, out aCmS);
                                    if (aCmS != null)
                                    {
                                        aCmS.ReDeploy();
                                    }
                                    AreaAsset aAS = null;
                                    customAreaAssets.TryGetValue(i, out aAS);
                                    if (aAS != null)
                                    {
                                        aAS.ReDeploy(true);
                                    }
                                }
                                else
                                {
                                    holdOutPackets.Add(p);
                                }
                            }
                            break;
                        // Drops every local mirror of online objects. If the player is in game,
                        // the UI returns to the main stage and the client joins room 0.
                        case NetBenchPacket.MessageType.PersistentDataNuke:
                            if (!Main.minimal)
                            {
                                if (!Main.loadingWorld)
                                {
                                    RemoveAllOnlineObjects();
                                    if (MainUI.mainUI.stage == MainUI.Stage.InGame)
                                    {
                                        MainUI.mainUI.stage = MainUI.Stage.BackToMain;
                                        JoinRoom(0);
                                    }
                                }
                                else
                                {
                                    holdOutPackets.Add(p);
                                }
                            }
                            break;
                        // ProperDisconnectAfterFrame puts off ProperDisconnect until the end of
                        // the frame, so the rest of this packet loop and the clearing of
                        // dataPackets still run first.
                        case NetBenchPacket.MessageType.ConnTerminated:
                            ProperDisconnectAfterFrame();
                            if (!Main.minimal)
                            {
                                // reader.strings[1] is shown only when fullAuthLocal is false. The
                                // stage changes only when the mech lab is closed.
                                if (!netBench.fullAuthLocal)
                                {
                                    MessageBox.QuickMessageBox(reader.strings[1]);
                                }
                                if (MainUI.mainUI.mechLab == null)
                                {
                                    MainUI.mainUI.stage = MainUI.Stage.BackToMain;
                                }
                            }
                            break;
                        // Destroys the remote mechs of the client that quit, drops its unfinished
                        // variants, and refreshes the player list.
                        case NetBenchPacket.MessageType.ClientQuit:
                            if (!Main.minimal)
                            {
                                foreach (Mech m in reader.mechs)
                                {
                                    if (m.remoteAIorOnlinePlayer)
                                    {
                                        if (m.myNetworkController != null)
                                        {
                                            if (m.myNetworkController.myClientData != null)
                                            {
                                                if (m.myNetworkController.myClientData.id == p.from)
                                                {
                                                    if (incomingVariants.ContainsKey(p.from))
                                                    {
                                                        incomingVariants.Remove(p.from);
                                                    }
                                                    Destroy(m.mNode.gameObject);
                                                }
                                            }
                                        }
                                    }
                                }
                                MPScreen.RefreshPlayerList();
                            }
                            break;
                        case NetBenchPacket.MessageType.AdminGranted:
                            // The AdminGranted message unlocks the admin-only console commands.
                            admin = true;
                            MessageBox.QuickMessageBox("Logged in as admin.");
                            break;
                        // The payload starts with a BinaryWriter string holding the file name. The
                        // file bytes themselves come from netBench.cachedData under that name.
                        case NetBenchPacket.MessageType.CacheStoreChunk:
                            {
                                string fname = null;
                                using (MemoryStream f = new MemoryStream(p.data1))
                                {
                                    using (BinaryReader reader = new BinaryReader(f))
                                    {
                                        fname = reader.ReadString();
                                    }
                                    f.Flush();
                                }
                                // If cachedData has no entry for the name, nothing is written or
                                // interpreted.
                                NetBenchPersistentData pdu = null;
                                netBench.cachedData.TryGetValue(fname, out pdu);
                                if (pdu != null)
                                {
                                    byte[] beyond = pdu.data0;
                                    string spath = Application.persistentDataPath + "/ntcache/files";
                                    if (!Directory.Exists(spath))
                                    {
                                        Directory.CreateDirectory(spath);
                                    }
                                    // The file is written using only the file-name part of fname,
                                    // so a name containing folders still lands directly in
                                    // ntcache/files. The full name is then passed to
                                    // SpecificServerFileInterpret.
                                    File.WriteAllBytes(spath + "/" + Path.GetFileName(fname), beyond);
                                    SpecificServerFileInterpret(fname, beyond);
                                }
                            }
                            break;
                        // A server parameter change first sends an in-game player back to the main
                        // stage with a notice, and only then applies the flag or the integer.
                        case NetBenchPacket.MessageType.FlagSet:
                        case NetBenchPacket.MessageType.FlagUnSet:
                        case NetBenchPacket.MessageType.FlagRemove:
                        case NetBenchPacket.MessageType.IntSet:
                            if (!Main.minimal)
                            {
                                if (ui.stage == MainUI.Stage.InGame)
                                {
                                    ui.stage = MainUI.Stage.BackToMain;
                                    MessageBox.QuickMessageBox("Mission control has just stablished\nnew global parameters.");
                                }
                                switch (p.msgType)
                                {
                                    case NetBenchPacket.MessageType.FlagSet:
                                    case NetBenchPacket.MessageType.FlagUnSet:
                                        // The payload holds only the flag's ASCII name. The new
                                        // value is read from netBench.serverFlags.
                                        string flag = Encoding.ASCII.GetString(p.data1);
                                        bool aBool;
                                        switch (flag)
                                        {
                                            // When 'pmdata' turns on while reader.usePMData is
                                            // off, a dialog offers MPScreen.BackToLobby or a 'Good
                                            // luck!' message. Other flag names change nothing
                                            // here.
                                            case "pmdata":
                                                if (reader.network.serverFlags.TryGetValue(flag, out aBool))
                                                {
                                                    usePMData = aBool;
                                                    if (aBool && !reader.usePMData)
                                                    {
                                                        UnityEngine.Events.UnityAction ua = () =>
                                                        {
                                                            MPScreen.BackToLobby();
                                                        };
                                                        UnityEngine.Events.UnityAction eua = () =>
                                                        {
                                                            MessageBox.QuickMessageBox("Good luck!");
                                                        };
                                                        MessageBox.QuickDialog(reader.strings[0], ua, eua, "OK", "Stay");
                                                    }
                                                }
                                                break;
                                        }
                                        break;
                                    case NetBenchPacket.MessageType.IntSet:
                                        // The IntSet payload holds only a BinaryWriter string
                                        // name, and the value comes from netBench.serverInts. The
                                        // 'year' name is the only one with an effect.
                                        string var = "null";
                                        using (MemoryStream f = new MemoryStream(p.data1))
                                        {
                                            using (BinaryReader reader = new BinaryReader(f))
                                            {
                                                var = reader.ReadString();
                                            }
                                            f.Flush();
                                        }
                                        int vint;
                                        bool refreshMechs;
                                        switch (var)
                                        {
                                            case "year":
                                                if (reader.network.serverInts.TryGetValue(var, out vint))
                                                {
                                                    year = vint;
                                                    MPScreen.UpdateYear();

                                                    refreshMechs = false;
                                                    // Each selected variant's chassis year is compared
                                                    // with Main.year. For example, Main.year 3050 and a
                                                    // chassis of year 3055 set refreshMechs, and then
                                                    // the whole selection is emptied, not only that
                                                    // variant.
                                                    foreach (Variant v in Main.variantSelection)
                                                    {
                                                        if (Mech.ChasYear(v.chassis) > Main.year)
                                                        {
                                                            refreshMechs = true;
                                                        }
                                                    }
                                                    if (refreshMechs)
                                                    {
                                                        MessageBox.QuickMessageBox("Some of your 'Mechs were not time-valid and have been reset.");
                                                        Main.VariantSelectionEmptySet();
                                                        if (MPScreen.main != null)
                                                        {
                                                            MPScreen.main.FillMechList();
                                                        }
                                                    }
                                                }
                                                break;
                                        }
                                        break;
                                }
                            }
                            break;
                        default:
                            specialCase = false;
                            break;
                    }
                    // In non-minimal mode, message types the switch does not handle are parsed
                    // when they carry a payload. Bytes 0 to 3 give the DataType, bytes 4 to 7 the
                    // sub ID, and the rest is the body. A 10-byte payload therefore yields a
                    // 2-byte body.
                    if (!Main.minimal)
                    {
                        if (p.data1 != null && !specialCase)
                        {
                            NBPCustomData f = null;
                            // Exceptions while parsing are swallowed. f is created before parsing,
                            // so a payload too short to parse still leaves f non-null, holding
                            // whatever fields were set before the exception.
                            try
                            {
                                f = new NBPCustomData();
                                int i = 0;
                                f.dType = (DataType)BitConverter.ToInt32(p.data1, i);
                                i += 4;
                                f.subID = BitConverter.ToInt32(p.data1, i);
                                i += 4;
                                f.data = new byte[p.data1.Length - i];
                                Array.Copy(p.data1, i, f.data, 0, p.data1.Length - i);
                            }
                            catch
                            { }
                            if (f != null)
                            {
                                UnitEntity unit = null;
                                // Sub ID -1 addresses the sender's player unit among remote units.
                                // Any other sub ID addresses a NetAIRemote unit owned by the
                                // sender with that sub ID.
                                if (f.subID == -1)
                                {
                                    foreach (UnitEntity u in reader.units)
                                    {
                                        if (u.myNetworkController != null && u.remoteAIorOnlinePlayer)
                                        {
                                            if (u.myNetworkController.myClientData != null)
                                            {
                                                if (u.myNetworkController.myClientData.id == p.from && u.myNetSubID == f.subID)
                                                {
                                                    unit = u;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (UnitEntity u in reader.units)
                                    {
                                        if (u.myNetworkController != null && u.controlMode == UnitEntity.ControlMode.NetAIRemote)
                                        {
                                            if (u.myNetworkController.myClientData != null)
                                            {
                                                if (u.myNetSubID == f.subID && u.myNetworkController.myClientData.id == p.from)
                                                {
                                                    if (u.myNetworkController.myClientData.id == p.from)
                                                    {
                                                        unit = u;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // This first switch holds the handlers that do not need a resolved
                                // unit or that check for it themselves. The state toggles that
                                // need one come in the second switch below.
                                switch (f.dType)
                                {
                                    // The body is the losing team's key. The local player sees
                                    // miscStrings[12] if it is their own team and miscStrings[13]
                                    // otherwise, each formatted with the team title. The UI
                                    // returns to the main stage even when the key is unknown.
                                    case DataType.TeamDefeat:
                                        MemoryStream m2 = new MemoryStream(f.data);
                                        using (BinaryReader reader = new BinaryReader(m2))
                                        {
                                            int engTeam = reader.ReadInt32();
                                            IFF a;
                                            if (IFF.teams.TryGetValue(engTeam, out a))
                                            {
                                                // this.reader is written out because the
                                                // BinaryReader local named reader hides the reader
                                                // property inside this using block.
                                                if (engTeam == this.reader.quickSettings.team)
                                                {
                                                    MessageBox.QuickMessageBox(string.Format(this.reader.miscStrings[12], a.title));
                                                }
                                                else
                                                {
                                                    MessageBox.QuickMessageBox(string.Format(this.reader.miscStrings[13], a.title));
                                                }
                                            }
                                        }
                                        MainUI.mainUI.stage = MainUI.Stage.BackToMain;
                                        break;
                                    // ASCII text from a known client goes to the HUD dock when one
                                    // exists and to the lobby chat log. MPScreen.main is read
                                    // without a check, so it must exist, and the log scrolls only
                                    // in the lobby stage.
                                    case DataType.ChatAll:
                                        NetBenchClient cl;
                                        if (netBench.clients.TryGetValue(p.from, out cl))
                                        {
                                            string textg = Encoding.ASCII.GetString(f.data);
                                            string textMesg = cl.clientName + " to all > " + textg;
                                            if (ui.HUDdock != null)
                                            {
                                                HDock.AddEntry(textMesg);
                                            }
                                            Text cl2 = MPScreen.main.chatLog;
                                            cl2.text += "\n< " + cl.clientName + " to all > \n" + textg;
                                            if (ui.stage == MainUI.Stage.MultiplayerLobby)
                                            {
                                                MPScreen.main.ScrollChatAfter();
                                            }
                                        }
                                        break;
                                    // The body is a run of records. Each record is a 32-bit
                                    // CompactDataType tag followed by floats: three for AimPoint,
                                    // two for TorsoTwist, one for the others handled here. For
                                    // example, Rotation followed by PositionX takes 4+4+4+4 = 16
                                    // bytes. Tags that reach the default branch read no floats.
                                    case DataType.Vectors:
                                        if (unit != null)
                                        {
                                            MemoryStream nfq = new MemoryStream(f.data);
                                            // This reader is a local BinaryReader that hides the
                                            // reader property for the rest of the case.
                                            BinaryReader reader = new BinaryReader(nfq);
                                            do
                                            {
                                                CompactDataType cdt = (CompactDataType)reader.ReadInt32();
                                                switch (cdt)
                                                {
                                                    case CompactDataType.Rotation:
                                                        float x = reader.ReadSingle();
                                                        // The yaw is read before the try block, so a failure
                                                        // to apply it is logged with the sender id while the
                                                        // stream still moves past the value.
                                                        try
                                                        {
                                                            unit.mNode.slopeDir.localEulerAngles = new Vector3(0f, x, 0f);
                                                            unit.mNode.transform.localEulerAngles = new Vector3(0f, x, 0f);
                                                        }
                                                        catch
                                                        {
                                                            Debug.LogError("Can't set node rotation for client " + p.from);
                                                        }
                                                        break;
                                                    case CompactDataType.TorsoTwist:
                                                        if(unit.unitType == UnitEntity.UnitType.Mech)
                                                        {
                                                            unit.mechOwner.torsoTwist.x = reader.ReadSingle();
                                                            unit.mechOwner.torsoTwist.y = reader.ReadSingle();
                                                        }
                                                        break;
                                                    case CompactDataType.AimPoint:
                                                        // AimPoint overwrites all three coordinates of
                                                        // aimPoint.position, then assigns the vector back,
                                                        // because Vector3 is a struct copy.
                                                        Vector3 a = unit.aimPoint.position;
                                                        a.x = reader.ReadSingle();
                                                        a.y = reader.ReadSingle();
                                                        a.z = reader.ReadSingle();
                                                        unit.aimPoint.position = a;
                                                        break;
                                                    case CompactDataType.VerticalSpeed:
                                                        float jj = reader.ReadSingle();
                                                        unit.mNode.speedVertical = jj;
                                                        break;
                                                    case CompactDataType.Heat:
                                                        unit.heat = reader.ReadSingle();
                                                        break;
                                                    case CompactDataType.TurnSpeedStick:
                                                        float jjy = reader.ReadSingle();
                                                        unit.mNode.turningSpeedStick = jjy;
                                                        break;
                                                    // Each position axis teleports the node on its own
                                                    // and keeps the other two axes at their current
                                                    // values, so a full XYZ update teleports three
                                                    // times.
                                                    case CompactDataType.PositionX:
                                                        {
                                                            float xx = reader.ReadSingle();
                                                            Vector3 blip = unit.mNode.transform.position;
                                                            blip.x = xx;
                                                            unit.mNode.TeleportToPosition(blip);
                                                        }
                                                        break;
                                                    case CompactDataType.PositionY:
                                                        {
                                                            float xx = reader.ReadSingle();
                                                            Vector3 blip = unit.mNode.transform.position;
                                                            blip.y = xx;
                                                            unit.mNode.TeleportToPosition(blip);
                                                        }
                                                        break;
                                                    case CompactDataType.PositionZ:
                                                        {
                                                            float xx = reader.ReadSingle();
                                                            Vector3 blip = unit.mNode.transform.position;
                                                            blip.z = xx;
                                                            unit.mNode.TeleportToPosition(blip);
                                                        }
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                            while (reader.BaseStream.Position < reader.BaseStream.Length);
                                        }
                                        break;
                                    // The body starts with a CompactDataType tag. VariantHeader
                                    // starts a variant for this sender and sub ID. Critical adds
                                    // one item to a variant that has already been started.
                                    case DataType.VariantData:
                                        MemoryStream tr = new MemoryStream(f.data);
                                        using (BinaryReader b = new BinaryReader(tr))
                                        {
                                            CompactDataType cdt = (CompactDataType)b.ReadInt32();
                                            switch (cdt)
                                            {
                                                case CompactDataType.VariantHeader:
                                                    NetBenchClient c = null;
                                                    netBench.clients.TryGetValue(p.from, out c);
                                                    // After the tag, the header holds the chassis and
                                                    // then the skin, each as a 32-bit int.
                                                    Mech.Chassis chassis = (Mech.Chassis)b.ReadInt32();
                                                    int cskin = b.ReadInt32();
                                                    if (c != null)
                                                    {
                                                        Dictionary<int, Variant> dVar = null;
                                                        incomingVariants.TryGetValue(c.id, out dVar);
                                                        if (dVar == null)
                                                        {
                                                            dVar = new Dictionary<int, Variant>();
                                                            incomingVariants.Add(c.id, dVar);
                                                        }
                                                        if (dVar != null)
                                                        {
                                                            Variant v = null;
                                                            dVar.TryGetValue(f.subID, out v);
                                                            if (v != null)
                                                            {
                                                                dVar.Remove(f.subID);
                                                            }
                                                            // Replacing the variant instead of reusing it means
                                                            // criticals received before a repeated header are
                                                            // discarded.
                                                            v = new Variant(chassis, false);
                                                            v.skin = cskin;
                                                            dVar.Add(f.subID, v);
                                                        }
                                                    }
                                                    break;

                                                case CompactDataType.Critical:
                                                    NetBenchClient d = null;
                                                    netBench.clients.TryGetValue(p.from, out d);
                                                    if (d != null)
                                                    {
                                                        Dictionary<int, Variant> dVar = null;
                                                        incomingVariants.TryGetValue(d.id, out dVar);
                                                        if (dVar != null)
                                                        {
                                                            Variant v = null;
                                                            dVar.TryGetValue(f.subID, out v);
                                                            if (v != null)
                                                            {
                                                                // The field order must match what the sender wrote:
                                                                // blueprint index, part, int, group, three bools,
                                                                // two floats. The item is linked to the pending
                                                                // variant through ownerForced and
                                                                // SpecificItemSetup_OnAddToVariant.
                                                                int bpIndex = b.ReadInt32();
                                                                Critical.MechPart mechPart = (Critical.MechPart)b.ReadInt32();
                                                                int customint1 = b.ReadInt32();
                                                                Critical.Group group = (Critical.Group)b.ReadInt32();
                                                                bool custombool1 = b.ReadBoolean();
                                                                bool custombool2 = b.ReadBoolean();
                                                                bool custombool3 = b.ReadBoolean();
                                                                float customfloat1 = b.ReadSingle();
                                                                float customfloat2 = b.ReadSingle();
                                                                // The blueprint index must point to the same item in
                                                                // Main.vault.stockpile on both clients.
                                                                CriticalBlueprint bp = Main.vault.stockpile[bpIndex];
                                                                Critical critical = new Critical();
                                                                critical.blueprint = bp;
                                                                critical.mechPart = mechPart;
                                                                critical.customInt1 = customint1;
                                                                critical.group = group;
                                                                critical.customFlag1 = custombool1;
                                                                critical.customFlag2 = custombool2;
                                                                critical.customFlag3 = custombool3;
                                                                critical.customFloat1 = customfloat1;
                                                                critical.customFloat2 = customfloat2;
                                                                critical.ownerForced = v;
                                                                critical.SpecificItemSetup_OnAddToVariant(v);
                                                            }
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                        break;
                                    // The body names the damaged mech by client id and sub ID,
                                    // followed by the damage amount and the armor location. The
                                    // first mech matching both receives the damage. When the
                                    // sending unit was resolved, the damage is also recorded as
                                    // threat, and the Destroyed handler later uses those values to
                                    // credit the defeat.
                                    case DataType.DamageData:
                                        MemoryStream tr2 = new MemoryStream(f.data);
                                        using (BinaryReader b = new BinaryReader(tr2))
                                        {
                                            int clientID = b.ReadInt32();
                                            int subID = b.ReadInt32();
                                            float dam = b.ReadSingle();
                                            Critical.ArmorPointLocation crit = (Critical.ArmorPointLocation)b.ReadInt32();
                                            foreach (Mech m in reader.mechs)
                                            {
                                                if (m.validNetworkID == clientID)
                                                {
                                                    if (m.myNetSubID == subID)
                                                    {
                                                        m.variant.AddArmor_Damage(crit, dam, true);
                                                        if (unit != null)
                                                        {
                                                            m.Threat(unit, dam);
                                                        }
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    // The received heat is scaled by Main.heatMultiplier. With a
                                    // multiplier of 1.5, a received 4 adds 6, and only the first
                                    // matching mech is heated.
                                    case DataType.InfHeatData:
                                        MemoryStream tr3 = new MemoryStream(f.data);
                                        using (BinaryReader b = new BinaryReader(tr3))
                                        {
                                            int clientID = b.ReadInt32();
                                            int subID = b.ReadInt32();
                                            float inf = b.ReadSingle();
                                            bool foundMatch = false;
                                            foreach (Mech m in reader.mechs)
                                            {
                                                if (m.validNetworkID == clientID)
                                                {
                                                    if (m.myNetSubID == subID)
                                                    {
                                                        m.heat += Main.heatMultiplier * inf;
                                                        foundMatch = true;
                                                        break;
                                                    }
                                                }
                                                if (foundMatch)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        break;
                                    case DataType.KnockData:
                                        MemoryStream tr4 = new MemoryStream(f.data);
                                        using (BinaryReader b = new BinaryReader(tr4))
                                        {
                                            int clientID = b.ReadInt32();
                                            int subID = b.ReadInt32();
                                            // C# evaluates arguments left to right, so x, y and z
                                            // are read in that order.
                                            Vector3 forcePos = new Vector3(b.ReadSingle(), b.ReadSingle(), b.ReadSingle());
                                            // The armor location is read here so that the force
                                            // vector after it is read from the right offset.
                                            Critical.MechPart mechPart = Variant.ArmorPointToMechpart((Critical.ArmorPointLocation)b.ReadInt32());
                                            Vector3 forceVector = new Vector3(b.ReadSingle(), b.ReadSingle(), b.ReadSingle());
                                            bool foundMatch = false;
                                            foreach (Mech m in reader.mechs)
                                            {
                                                if (m.validNetworkID == clientID)
                                                {
                                                    if (m.myNetSubID == subID)
                                                    {
                                                        m.ImpactForceApply(forceVector, forcePos);
                                                        foundMatch = true;
                                                    }
                                                }
                                                if (foundMatch)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        break;
                                    // Sets the hit count on the sender unit's critical with the
                                    // given id in orderedCriticals. Non-mech units and unknown ids
                                    // are ignored.
                                    case DataType.CriticalHitInfo:
                                        MemoryStream tr5 = new MemoryStream(f.data);
                                        using (BinaryReader b = new BinaryReader(tr5))
                                        {
                                            int critID = b.ReadInt32();
                                            float hits = b.ReadSingle();
                                            if (unit != null)
                                            {
                                                if (unit.unitType == UnitEntity.UnitType.Mech)
                                                {
                                                    Critical cr = null;
                                                    unit.mechOwner.variant.orderedCriticals.TryGetValue(critID, out cr);
                                                    if (cr != null)
                                                    {
                                                        cr.hits = hits;
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    // Fills a pending variant found by sender and sub ID: armor
                                    // tonnage first, then eleven armor totals in the order written
                                    // below. That is twelve floats, 48 bytes, and the sender must
                                    // use the same order.
                                    case DataType.VariantArmor:
                                        MemoryStream trs5 = new MemoryStream(f.data);
                                        using (BinaryReader b = new BinaryReader(trs5))
                                        {
                                            Dictionary<int, Variant> dVar = null;
                                            incomingVariants.TryGetValue(p.from, out dVar);
                                            if (dVar != null)
                                            {
                                                Variant v = null;
                                                dVar.TryGetValue(f.subID, out v);
                                                if (v != null)
                                                {
                                                    v.armorTons = b.ReadSingle();
                                                    v.SetArmor_Total(Critical.ArmorPointLocation.Head, b.ReadSingle());
                                                    v.SetArmor_Total(Critical.ArmorPointLocation.TorsoC, b.ReadSingle());
                                                    v.SetArmor_Total(Critical.ArmorPointLocation.TorsoC_B, b.ReadSingle());
                                                    v.SetArmor_Total(Critical.ArmorPointLocation.TorsoL, b.ReadSingle());
                                                    v.SetArmor_Total(Critical.ArmorPointLocation.TorsoL_B, b.ReadSingle());
                                                    v.SetArmor_Total(Critical.ArmorPointLocation.TorsoR, b.ReadSingle());
                                                    v.SetArmor_Total(Critical.ArmorPointLocation.TorsoR_B, b.ReadSingle());
                                                    v.SetArmor_Total(Critical.ArmorPointLocation.ArmL, b.ReadSingle());
                                                    v.SetArmor_Total(Critical.ArmorPointLocation.LegL, b.ReadSingle());
                                                    v.SetArmor_Total(Critical.ArmorPointLocation.ArmR, b.ReadSingle());
                                                    v.SetArmor_Total(Critical.ArmorPointLocation.LegR, b.ReadSingle());
                                                }
                                            }
                                        }
                                        break;
                                    // Same layout and order as VariantArmor, but applied through
                                    // SetArmor_Damage.
                                    case DataType.VariantDamage:
                                        MemoryStream trs7 = new MemoryStream(f.data);
                                        using (BinaryReader b = new BinaryReader(trs7))
                                        {
                                            Dictionary<int, Variant> dVar = null;
                                            incomingVariants.TryGetValue(p.from, out dVar);
                                            if (dVar != null)
                                            {
                                                Variant v = null;
                                                dVar.TryGetValue(f.subID, out v);
                                                if (v != null)
                                                {
                                                    v.armorTons = b.ReadSingle();
                                                    v.SetArmor_Damage(Critical.ArmorPointLocation.Head, b.ReadSingle());
                                                    v.SetArmor_Damage(Critical.ArmorPointLocation.TorsoC, b.ReadSingle());
                                                    v.SetArmor_Damage(Critical.ArmorPointLocation.TorsoC_B, b.ReadSingle());
                                                    v.SetArmor_Damage(Critical.ArmorPointLocation.TorsoL, b.ReadSingle());
                                                    v.SetArmor_Damage(Critical.ArmorPointLocation.TorsoL_B, b.ReadSingle());
                                                    v.SetArmor_Damage(Critical.ArmorPointLocation.TorsoR, b.ReadSingle());
                                                    v.SetArmor_Damage(Critical.ArmorPointLocation.TorsoR_B, b.ReadSingle());
                                                    v.SetArmor_Damage(Critical.ArmorPointLocation.ArmL, b.ReadSingle());
                                                    v.SetArmor_Damage(Critical.ArmorPointLocation.LegL, b.ReadSingle());
                                                    v.SetArmor_Damage(Critical.ArmorPointLocation.ArmR, b.ReadSingle());
                                                    v.SetArmor_Damage(Critical.ArmorPointLocation.LegR, b.ReadSingle());
                                                }
                                            }
                                        }
                                        break;
                                    // Eight 32-bit internal-structure values, 32 bytes, in the
                                    // part order written below.
                                    case DataType.VariantInternalDamage:
                                        MemoryStream trs6 = new MemoryStream(f.data);
                                        using (BinaryReader b = new BinaryReader(trs6))
                                        {
                                            Dictionary<int, Variant> dVar = null;
                                            incomingVariants.TryGetValue(p.from, out dVar);
                                            if (dVar != null)
                                            {
                                                Variant v = null;
                                                dVar.TryGetValue(f.subID, out v);
                                                if (v != null)
                                                {
                                                    v.SetInternals_Damage(Critical.MechPart.Head, b.ReadInt32());
                                                    v.SetInternals_Damage(Critical.MechPart.TorsoC, b.ReadInt32());
                                                    v.SetInternals_Damage(Critical.MechPart.TorsoL, b.ReadInt32());
                                                    v.SetInternals_Damage(Critical.MechPart.TorsoR, b.ReadInt32());
                                                    v.SetInternals_Damage(Critical.MechPart.ArmL, b.ReadInt32());
                                                    v.SetInternals_Damage(Critical.MechPart.LegL, b.ReadInt32());
                                                    v.SetInternals_Damage(Critical.MechPart.ArmR, b.ReadInt32());
                                                    v.SetInternals_Damage(Critical.MechPart.LegR, b.ReadInt32());
                                                }
                                            }
                                        }
                                        break;
                                    // Turns a pending variant into a live Mech on a new
                                    // GameObject. The pending entry is removed after SetUp. While
                                    // a world is loading, the packet is deferred instead.
                                    case DataType.CompileVariant:
                                    case DataType.CompileVariantBot:
                                        if (!Main.loadingWorld)
                                        {
                                            NetBenchClient cli = null;
                                            netBench.clients.TryGetValue(p.from, out cli);
                                            if (cli != null)
                                            {
                                                Dictionary<int, Variant> dVar = null;
                                                incomingVariants.TryGetValue(cli.id, out dVar);
                                                if (dVar != null)
                                                {
                                                    Variant v = null;
                                                    dVar.TryGetValue(f.subID, out v);
                                                    if (v != null)
                                                    {
                                                        // The object name includes the client id, so client
                                                        // 7 gives 'Online Mech 7'.
                                                        GameObject go = new GameObject("Online Mech " + cli.id.ToString());
                                                        Mech m = go.AddComponent<Mech>();
                                                        m.variant = v;
                                                        switch (f.dType)
                                                        {
                                                            case DataType.CompileVariant:
                                                                {
                                                                    m.controlMode = UnitEntity.ControlMode.Networked;
                                                                    Mech botDeploy = null;
                                                                    // A player mech replaces the first Networked mech
                                                                    // already tied to the same client, which is deleted
                                                                    // with Del(true).
                                                                    foreach (Mech n in reader.mechs)
                                                                    {
                                                                        if (n.controlMode == UnitEntity.ControlMode.Networked)
                                                                        {
                                                                            if (n.myNetworkController.myClientData == cli)
                                                                            {
                                                                                botDeploy = n;
                                                                                break;
                                                                            }
                                                                        }
                                                                    }
                                                                    if (botDeploy != null)
                                                                    {
                                                                        botDeploy.Del(true);
                                                                    }
                                                                }
                                                                break;
                                                            case DataType.CompileVariantBot:
                                                                {
                                                                    m.controlMode = UnitEntity.ControlMode.NetAIRemote;
                                                                    CustomAreaMechSpawner cMekRef = null;
                                                                    // The spawner is looked up with the sub ID as the
                                                                    // key. Since customAMekSpawn is keyed by record id,
                                                                    // a bot's sub ID is its spawner's record id.
                                                                    if (customAMekSpawn.TryGetValue(f.subID, out cMekRef))
                                                                    {
                                                                        m.localCamek = cMekRef;
                                                                    }
                                                                    else
                                                                    {
                                                                        Debug.LogError("No camek exists for this AI node!!");
                                                                    }
                                                                    Mech aiDeploy = null;
                                                                    foreach (Mech n in reader.mechs)
                                                                    {
                                                                        if (n.controlMode == UnitEntity.ControlMode.NetAIRemote)
                                                                        {
                                                                            if (n.myNetworkController.myClientData == cli)
                                                                            {
                                                                                // An earlier bot is replaced only if it belongs to
                                                                                // the same client and the same spawner.
                                                                                if (n.localCamek == cMekRef)
                                                                                {
                                                                                    aiDeploy = n;
                                                                                    break;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    if (aiDeploy != null)
                                                                    {
                                                                        aiDeploy.Del(true);
                                                                    }
                                                                }
                                                                break;
                                                        }
                                                        // Players on a Pirate team get skin -1 on their
                                                        // variant. Bots keep the skin from their header.
                                                        if (f.dType == DataType.CompileVariant)
                                                        {
                                                            IFF clientTeam = IFF.teams[cli.customInt4];
                                                            if (clientTeam.teamType == IFF.TeamType.Pirate)
                                                            {
                                                                v.skin = -1;
                                                            }
                                                        }
                                                        m.myNetworkController.myClientData = cli;
                                                        m.myNetSubID = f.subID;
                                                        // iff starts as IFF.teams[1]. A later DataType.IFF
                                                        // packet sets it from the team key sent in that
                                                        // packet.
                                                        m.iff = IFF.teams[1];
                                                        // SetUp runs after the control mode, client data and
                                                        // sub ID are set, so it sees all three.
                                                        m.SetUp();
                                                        // The pending variant is used up, so another compile
                                                        // for this sub ID needs a new header first.
                                                        dVar.Remove(f.subID);
                                                    }
                                                    else
                                                    {
                                                        // Reached when no pending variant exists for this
                                                        // sub ID, for example on a second compile packet
                                                        // after the first one removed the entry.
                                                        Debug.LogError("Local AI mech already exists!");
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            holdOutPackets.Add(p);
                                        }
                                        break;
                                    // FixedUpdate on another client sends this when that client
                                    // has no mech for this player. The first local Player-mode
                                    // mech calls RespawnOnRemote with the sender's id.
                                    case DataType.NagPlayer:
                                        foreach (Mech m in reader.mechs)
                                        {
                                            if (m.controlMode == UnitEntity.ControlMode.Player)
                                            {
                                                m.RespawnOnRemote(p.from);
                                                break;
                                            }
                                        }
                                        break;
                                    // FixedUpdate on another client sends this when it sees a
                                    // spawner deployed by this client but no mech for it. The
                                    // receiver finds its mech whose spawner has that record id and
                                    // respawns it toward the sender.
                                    case DataType.NagForBot:
                                        MemoryStream trs9 = new MemoryStream(f.data);
                                        using (BinaryReader b = new BinaryReader(trs9))
                                        {
                                            int camekID = b.ReadInt32();
                                            int clientID = b.ReadInt32();
                                            foreach (Mech m in reader.mechs)
                                            {
                                                if (m.localCamek != null)
                                                {
                                                    if (m.localCamek.pdu.id == camekID)
                                                    {
                                                        m.RespawnOnRemote(p.from);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                }
                                // The toggles below need a resolved unit, and they are dropped
                                // with no message when unit is null.
                                if (unit != null)
                                {
                                    switch (f.dType)
                                    {
                                        case DataType.JumpNeed:
                                            if (unit.unitType == UnitEntity.UnitType.Mech) unit.mechOwner.net_jumpNeed = true;
                                            break;
                                        case DataType.JumpUnNeed:
                                            if (unit.unitType == UnitEntity.UnitType.Mech) unit.mechOwner.net_jumpNeed = false;
                                            break;
                                        case DataType.ConstantThrottleSpeed:
                                            // ConstantThrottleSpeed and Speed each carry one float
                                            // in bytes 0 to 3 of the body.
                                            float throttleLimit = BitConverter.ToSingle(f.data, 0);
                                            unit.mNode.speedTarget = throttleLimit;
                                            break;
                                        case DataType.Speed:
                                            // A signed speed is split into two fields. -3 gives
                                            // forward 0 and backward -3, and 2 gives forward 2 and
                                            // backward 0.
                                            float forwardSpeed = BitConverter.ToSingle(f.data, 0);
                                            unit.mNode.speedForward = Mathf.Clamp(forwardSpeed, 0f, Mathf.Infinity);
                                            unit.mNode.speedBackward = Mathf.Clamp(forwardSpeed, Mathf.NegativeInfinity, 0f);
                                            break;
                                        case DataType.LeftNeed:
                                            unit.mNode.leftNeed = true;
                                            break;
                                        case DataType.LeftUnNeed:
                                            unit.mNode.leftNeed = false;
                                            break;
                                        case DataType.RightNeed:
                                            unit.mNode.rightNeed = true;
                                            break;
                                        case DataType.RightUnNeed:
                                            unit.mNode.rightNeed = false;
                                            break;
                                        case DataType.ForwardNeed:
                                            unit.mNode.net_fwdTarget = true;
                                            break;
                                        case DataType.ForwardUnNeed:
                                            unit.mNode.net_fwdTarget = false;
                                            break;
                                        case DataType.BackwardNeed:
                                            unit.mNode.net_bwdTarget = true;
                                            break;
                                        case DataType.BackwardUnNeed:
                                            unit.mNode.net_bwdTarget = false;
                                            break;
                                        case DataType.ConstantThrottleOn:
                                            unit.mNode.constantThrottle = true;
                                            break;
                                        case DataType.ConstantThrottleOff:
                                            unit.mNode.constantThrottle = false;
                                            break;
                                        case DataType.FireWeapG:
                                            // The weapon group, fire mode and weapon index in the
                                            // cases below are 32-bit ints at the start of the
                                            // body.
                                            if (unit.unitType == UnitEntity.UnitType.Mech) unit.mechOwner.fireNeed = (Critical.Group)BitConverter.ToInt32(f.data, 0);
                                            break;
                                        case DataType.FireMode:
                                            if (unit.unitType == UnitEntity.UnitType.Mech) unit.fireMode = (UnitEntity.FireMode)BitConverter.ToInt32(f.data, 0);
                                            break;
                                        case DataType.ChangedAmmo:
                                            if (unit.unitType == UnitEntity.UnitType.Mech) unit.mechOwner.NextAmmo();
                                            break;
                                        case DataType.ShutDown:
                                            unit.power = false;
                                            break;
                                        case DataType.PowerUp:
                                            unit.power = true;
                                            break;
                                        case DataType.HeadLightsOn:
                                            if (unit.unitType == UnitEntity.UnitType.Mech) unit.mechOwner.headlightState = true;
                                            break;
                                        case DataType.HeadLightsOff:
                                            if (unit.unitType == UnitEntity.UnitType.Mech) unit.mechOwner.headlightState = false;
                                            break;
                                        case DataType.FallenB:
                                            if (unit.unitType == UnitEntity.UnitType.Mech) unit.mechOwner.myAnimator.state = CustomAnimator.State.FallenBackward;
                                            break;
                                        case DataType.FallenF:
                                            if (unit.unitType == UnitEntity.UnitType.Mech) unit.mechOwner.myAnimator.state = CustomAnimator.State.FallenForward;
                                            break;
                                        // GetUp takes effect only while the mech is in the Fallen
                                        // state.
                                        case DataType.GetUp:
                                            if (unit.unitType == UnitEntity.UnitType.Mech)
                                            {
                                                if (unit.mechOwner.state == Mech.State.Fallen)
                                                {
                                                    unit.mechOwner.state = Mech.State.GetUp;
                                                }
                                            }
                                            break;
                                        // An immediate destruction sets stateQuick rather than
                                        // state, collapses the mech at once, and turns off its
                                        // torso collider.
                                        case DataType.DestroyImmediate:
                                            if (unit.unitType == UnitEntity.UnitType.Mech)
                                            {
                                                unit.mechOwner.stateQuick = Mech.State.Destroyed;
                                                unit.mechOwner.QuickCollapse();
                                                unit.mechOwner.torsoCollider.enabled = false;
                                            }
                                            break;
                                        // The defeat is credited to the unit with the highest
                                        // accumulated threat, and when values tie, the one
                                        // enumerated first stays. For threats of A 20 and B 35, B
                                        // is credited.
                                        case DataType.Destroyed:
                                            if (unit.unitType == UnitEntity.UnitType.Mech)
                                            {
                                                unit.mechOwner.state = Mech.State.Destroyed;
                                                float topTarget = 0f;
                                                UnitEntity topTargetEntity = null;
                                                foreach (KeyValuePair<UnitEntity, float> t in unit.mechOwner.threats)
                                                {
                                                    if (topTargetEntity == null)
                                                    {
                                                        topTargetEntity = t.Key;
                                                        topTarget = t.Value;
                                                    }
                                                    else
                                                    {
                                                        if (t.Value > topTarget)
                                                        {
                                                            topTargetEntity = t.Key;
                                                            topTarget = t.Value;
                                                        }
                                                    }
                                                }
                                                if (topTargetEntity != null)
                                                {
                                                    switch (topTargetEntity.controlMode)
                                                    {
                                                        case UnitEntity.ControlMode.Player:
                                                            // If the top unit is the local player, the HUD says
                                                            // so. Otherwise it names that unit's client, and
                                                            // missing client data is caught and logged.
                                                            HDock.AddEntry(unit.myNetworkController.myClientData.clientName + " has been defeated by you.", 2f);
                                                            break;
                                                        default:
                                                            { 
                                                                try
                                                                {
                                                                    HDock.AddEntry(unit.myNetworkController.myClientData.clientName + " has been defeated by " + topTargetEntity.myNetworkController.myClientData.clientName, 2f);
                                                                }
                                                                catch
                                                                { 
                                                                    Debug.LogError("Issue 1");
                                                                }
                                                            }
                                                            break;
                                                    }
                                                }
                                            }
                                            break;
                                        // An index that is not a key in unit.weapons throws, and
                                        // the exception is caught and logged.
                                        case DataType.WeapSelect:
                                            try
                                            {
                                                unit.currentWeapon = unit.weapons[BitConverter.ToInt32(f.data, 0)];
                                            }
                                            catch
                                            {
                                                Debug.LogError("Wrong weapon select packet?");
                                            }
                                            break;
                                        // Missile launchers get lockOn set to four times
                                        // blueprint.customFloat9 and share it, while WeapUnlock
                                        // sets it back to zero. Other weapon types ignore both
                                        // messages.
                                        case DataType.WeapLock:
                                            Weapon w;
                                            if (unit.weapons.TryGetValue(BitConverter.ToInt32(f.data, 0), out w))
                                            {
                                                if (w.crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher)
                                                {
                                                    w.lockOn = w.crit.blueprint.customFloat9 * 4f;
                                                    w.ShareLockOn();
                                                }
                                            }
                                            break;
                                        case DataType.WeapUnlock:
                                            Weapon w2;
                                            if (unit.weapons.TryGetValue(BitConverter.ToInt32(f.data, 0), out w2))
                                            {
                                                if (w2.crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher)
                                                {
                                                    w2.lockOn = 0f;
                                                    w2.ShareLockOn();
                                                }
                                            }
                                            break;
                                        case DataType.LimbLoss:
                                            // The body is a MechPart as a 32-bit int, and that
                                            // part is blown off the unit's variant.
                                            Critical.MechPart mechPart = (Critical.MechPart)BitConverter.ToInt32(f.data, 0);
                                            unit.mechOwner.variant.PartBlowOff(mechPart);
                                            break;
                                        // The body holds a client id and a sub ID. Client -1
                                        // clears the target. This client's own id with sub -1
                                        // targets the local player mech, and with another sub it
                                        // targets the local NetAILocal unit with that sub. Other
                                        // ids are matched against validNetworkID and the sub ID.
                                        case DataType.TargetChange:
                                            if (unit != null)
                                            {
                                                MemoryStream ms = new MemoryStream(f.data);
                                                using (BinaryReader br = new BinaryReader(ms))
                                                {
                                                    int clientID = br.ReadInt32();
                                                    int subID = br.ReadInt32();
                                                    if(clientID == -1)
                                                    {
                                                        unit.target = null;
                                                    }
                                                    else
                                                    {
                                                        if (clientID == netBench.myClientID)
                                                        {
                                                            if (subID == -1)
                                                            {
                                                                if (reader.playerMech != null)
                                                                {
                                                                    unit.target = reader.playerMech.unit;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                foreach (UnitEntity u in reader.units)
                                                                {
                                                                    if (u.controlMode == UnitEntity.ControlMode.NetAILocal)
                                                                    {
                                                                        if (u.myNetSubID == subID)
                                                                        {
                                                                            unit.target = u;
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            bool foundMatch = false;
                                                            foreach (UnitEntity u in reader.units)
                                                            {
                                                                if (u.validNetworkID == clientID)
                                                                {
                                                                    if (u.myNetSubID == subID)
                                                                    {
                                                                        unit.target = u;
                                                                    }
                                                                }
                                                                if (foundMatch)
                                                                {
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        case DataType.IFF:
                                            // The body is an IFF.teams key, and the indexer
                                            // requires it to exist.
                                            unit.iff = IFF.teams[BitConverter.ToInt32(f.data, 0)];
                                            break;
                                        // Units with a coolant pod play the flush sound and
                                        // increment coolantPod.customInt1, and other units ignore
                                        // the message.
                                        case DataType.FlushCoolant:
                                            if (unit.mechOwner != null)
                                            {
                                                if (unit.mechOwner.coolantPod != null)
                                                {
                                                    unit.mechOwner.Sound_Flush();
                                                    unit.mechOwner.coolantPod.customInt1++;
                                                }
                                            }
                                            break;
                                        case DataType.MASCon:
                                            if (unit.mechOwner != null)
                                                unit.mechOwner.mascEngaged = true;
                                            break;
                                        case DataType.MASCoff:
                                            if (unit.mechOwner != null)
                                                unit.mechOwner.mascEngaged = false;
                                            break;
                                        case DataType.ClearMech:
                                            if (unit.mechOwner != null)
                                                unit.mechOwner.Del();
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Before an id is assigned, only ConnTerminated matters. A joining UI goes
                    // back to the main stage, reader.strings[2] is shown if full authorization was
                    // never reached, and the disconnect is scheduled in every case.
                    switch (p.msgType)
                    {
                        case NetBenchPacket.MessageType.ConnTerminated:
                            if (!Main.minimal)
                            {
                                if (ui.stage == MainUI.Stage.MultiplayerJoining)
                                {
                                    ui.stage = MainUI.Stage.BackToMain;
                                    if (!netBench.fullAuthLocal)
                                    {
                                        MessageBox.QuickMessageBox(reader.strings[2]);
                                    }
                                }
                            }
                            ProperDisconnectAfterFrame();
                            break;
                    }
                }
            }

            // Every packet in the list is consumed this frame. Deferred ones are already in
            // holdOutPackets, so clearing loses nothing that was deferred.
            netBench.dataPackets.Clear();

            // At most one queued z-node state is sent per frame.
            NetZnodeStateQue_Process();
        }
        else
        {
            startTimer = 0f;
        }
    }

    /// <summary>
    /// Four seconds after full authorization, checks the two chime files in the cache folder. A
    /// missing file is fetched from the server.
    /// </summary>
    IEnumerator RequestBasicFiles()
    {
        yield return new WaitForSeconds(4f);
        string cPath = Application.persistentDataPath + "/ntcache/files/";
        if (!File.Exists(cPath + "begin.wav"))
        {
            FetchCache("begin.wav");
        }
        else
        {
            // A file already present goes to netBench.CheckCRC. The CacheCRCCorrect and
            // CacheCRCWrong cases in Update then load the local copy or fetch it again.
            netBench.CheckCRC("begin.wav", File.ReadAllBytes(cPath + "begin.wav"));
        }
        if (!File.Exists(cPath + "end.wav"))
        {
            FetchCache("end.wav");
        }
        else
        {
            netBench.CheckCRC("end.wav", File.ReadAllBytes(cPath + "end.wav"));
        }
        yield return null;
    }

    /// <summary>
    /// Set by SpecificServerFileInterpret from a cached or downloaded begin.wav, and null until
    /// then.
    /// </summary>
    public AudioClip beginChime;
    public AudioClip endChime;
    /// <summary>
    /// Only the names begin.wav and end.wav are recognised. Other names are ignored here, so a
    /// stored file with another name has no effect in this method.
    /// </summary>
    private void SpecificServerFileInterpret(string filename, byte[] d)
    {
        switch (filename)
        {
            case "begin.wav":
                AudioClip a = WavUtility.ToAudioClip(d, 0, filename);
                beginChime = a;
                break;
            case "end.wav":
                AudioClip b = WavUtility.ToAudioClip(d, 0, filename);
                endChime = b;
                break;
        }
    }

    /// <summary>
    /// Removes every local object linked to one record id. Matches are collected first and removed
    /// afterwards, because changing a Dictionary while enumerating it throws. Areas, z-node
    /// entries, spawners and assets are each checked by their pdu id.
    /// </summary>
    void PDU_LocalNetObjectRemove(int PDU_ID)
    {
        List<int> customMRem = null;
        foreach (KeyValuePair<int, CustomAreaData> kp in customAreas)
        {
            // Every area in customAreas needs its pdu set. The confirm and patch handlers set it
            // before adding an area.
            if (kp.Value.pdu.id == PDU_ID)
            {
                // These calls only add the area's spawners and z-nodes to cleanupListA through
                // MarkForDeletion. The removal packets go out later, when PDUList_Cleanup starts
                // the coroutine.
                RemoveAllCustomMekSpawnersFromArea(kp.Value);
                RemoveAllNetZNodesFromArea(kp.Value);
                if (customMRem == null)
                {
                    customMRem = new List<int>();
                }
                customMRem.Add(kp.Key);
                // If the area being removed is the one being played, an in-game player returns to
                // the main stage and joins room 0.
                if (reader.cCustomArea == kp.Value)
                {
                    if (MainUI.mainUI.stage == MainUI.Stage.InGame)
                    {
                        MainUI.mainUI.stage = MainUI.Stage.BackToMain;
                        JoinRoom(0);
                    }
                }
            }
        }
        if (customMRem != null)
        {
            foreach (int i in customMRem)
            {
                UI_CustomAreaRemove(i);
            }
        }
        // Z-nodes are searched across all shards, since a record id can sit in any shard's map.
        foreach (Dictionary<string, NetworkedZNodeState> dZN in netZNodes.Values)
        {
            List<string> rem = null;
            foreach (KeyValuePair<string, NetworkedZNodeState> kp in dZN)
            {
                if (kp.Value.pdu.id == PDU_ID)
                {
                    if (rem == null)
                    {
                        rem = new List<string>();
                    }
                    rem.Add(kp.Key);
                }
            }
            if (rem != null)
            {
                foreach (string s in rem)
                {
                    dZN.Remove(s);
                }
            }
        }
        List<int> customAMRem = null;
        foreach (CustomAreaMechSpawner cms in customAMekSpawn.Values)
        {
            if (cms.pdu.id == PDU_ID)
            {
                if (customAMRem == null)
                {
                    customAMRem = new List<int>();
                }
                // Spawners are keyed by record id, so the collected id is also their dictionary
                // key.
                customAMRem.Add(cms.pdu.id);
            }
        }
        if (customAMRem != null)
        {
            foreach (int i in customAMRem)
            {
                customAMekSpawn.Remove(i);
            }
        }
        List<int> assetRem = null;
        foreach (AreaAsset cms in customAreaAssets.Values)
        {
            if (cms.pdu.id == PDU_ID)
            {
                if (assetRem == null)
                {
                    assetRem = new List<int>();
                }
                assetRem.Add(cms.pdu.id);
            }
        }
        if (assetRem != null)
        {
            foreach (int i in assetRem)
            {
                // Destroy runs only after the ids are gathered, so the enumeration of
                // customAreaAssets.Values is finished before any asset is destroyed.
                customAreaAssets[i].Destroy();
            }
        }
    }
    /// <summary>
    /// Removing a key that is not present does nothing. The area list refreshes unless minimal mode
    /// is on.
    /// </summary>
    void UI_CustomAreaRemove(int ID)
    {
        customAreas.Remove(ID);
        if (!Main.minimal)
        {
            MainUI.mainUI.AreaListMP_Refresh();
        }
    }
    /// <summary>
    /// The key is area.ID, and the ID argument is not used. Dictionary.Add throws on a duplicate
    /// key, which is why the handlers remove an existing area before adding its replacement.
    /// </summary>
    void UI_CustomAreaAdd(int ID, CustomAreaData area)
    {
        customAreas.Add(area.ID, area);
        if (!Main.minimal)
        {
            MainUI.mainUI.AreaListMP_Refresh();
        }
    }

    /// <summary>
    /// Clears the local mirrors only and sends nothing. Assets go through ClearOpPoints so that
    /// each one is destroyed rather than only forgotten.
    /// </summary>
    void RemoveAllOnlineObjects()
    {
        customAreas.Clear();
        customAMekSpawn.Clear();
        ClearOpPoints();
        netZNodes.Clear();
        netZnodeQue.Clear();
    }
    void ClearOpPoints()
    {
        // The values are copied to an array first, so Destroy can run while customAreaAssets is
        // not being enumerated.
        AreaAsset[] assets = new AreaAsset[customAreaAssets.Count];
        customAreaAssets.Values.CopyTo(assets, 0);
        foreach (AreaAsset aA in assets)
        {
            aA.Destroy();
        }
    }
    /// <summary>
    /// When networked, sends an AllPDUs request with no payload to destination -2.
    /// </summary>
    internal void AllPDUs()
    {
        if (networked)
        {
            reader.network.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.AllPDUs, from = reader.network.myClientID, to = -2 }, 1);
        }
    }
    /// <summary>
    /// Sends FlagSet for true or FlagUnSet for false, with the flag name in ASCII. The FlagSet
    /// handler then reads the value from serverFlags rather than from the packet.
    /// </summary>
    internal void SetServerFlag(string flagName, bool status)
    {
        if (networked)
        {
            NetBenchPacket.MessageType netType = NetBenchPacket.MessageType.FlagSet;
            if (!status)
            {
                netType = NetBenchPacket.MessageType.FlagUnSet;
            }
            reader.network.SendReliableFile(new NetBenchPacket() { msgType = netType, from = reader.network.myClientID, data1 = Encoding.ASCII.GetBytes(flagName), to = -2 }, 1);
        }
    }
    /// <summary>
    /// The payload is a BinaryWriter string (a length prefix, then UTF-8 bytes) followed by the
    /// 32-bit value. The name 'year' is written as a 1-byte length of 4 and four bytes, then four
    /// bytes for the int.
    /// </summary>
    internal void SetServerVariable(string name, int value)
    {
        if (networked)
        {
            NetBenchPacket.MessageType netType = NetBenchPacket.MessageType.IntSet;
            byte[] d = null;
            using (MemoryStream f = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(f))
                {
                    writer.Write(name);
                    writer.Write(value);
                }
                f.Flush();
                d = f.GetBuffer();
            }
            reader.network.SendReliableFile(new NetBenchPacket() { msgType = netType, from = reader.network.myClientID, data1 = d, to = -2 }, 1);
        }
    }


    /// <summary>
    /// Handle to the pending end-of-frame disconnect. Starting a new one stops the previous one, so
    /// several calls in the same frame lead to one disconnect.
    /// </summary>
    Coroutine properDC_rutine;
    internal void ProperDisconnectAfterFrame()
    {
        if (properDC_rutine != null)
        {
            StopCoroutine(properDC_rutine);
            properDC_rutine = null;
        }
        properDC_rutine = StartCoroutine(ProperDisconnectAF());
    }
    IEnumerator ProperDisconnectAF()
    {
        // WaitForEndOfFrame resumes after the current frame has been rendered.
        yield return new WaitForEndOfFrame();

        ProperDisconnect();
    }
    /// <summary>
    /// ReleaseNetworkedDependencies runs before netBench.ShutDown, while the connection is still
    /// up. Then the local mirrors are cleared and the session values go back to their defaults,
    /// including year 3068.
    /// </summary>
    internal void ProperDisconnect()
    {
        ReleaseNetworkedDependencies();
        netBench.ShutDown();
        RemoveAllOnlineObjects();
        _localClient = null;
        admin = false;
        reader.commanderMode = false;
        usePMData = false;
        year = 3068;
    }
    /// <summary>
    /// Hands this client's locally run bots to other clients. A bot counts when it is a NetAILocal
    /// mech whose spawner was deployed by this client. Owners of Networked mechs receive them in
    /// turn through TakeOverByID.
    /// </summary>
    internal void ReleaseBotDeployment()
    {
        List<Mech> myBots = new List<Mech>();
        List<Mech> netBots = new List<Mech>();
        foreach (Mech m in reader.mechs)
        {
            switch (m.controlMode)
            {
                case UnitEntity.ControlMode.NetAILocal:
                    if (m.localCamek != null)
                    {
                        if (m.localCamek.deployedBy == netBench.myClientID)
                        {
                            myBots.Add(m);
                        }
                    }
                    break;
                case UnitEntity.ControlMode.Networked:
                    netBots.Add(m);
                    break;
            }
        }
        if (netBots.Count > 0)
        {
            // The foreach is repeated until no bots are left, so bots are dealt out in turn. Three
            // bots and Networked mechs of clients A and B give bot1 to A, bot2 to B and bot3 to A.
            while (true)
            {
                foreach (Mech m in netBots)
                {
                    if (myBots.Count > 0)
                    {
                        Mech m2 = myBots.First();
                        if (m2 != null)
                        {
                            m2.localCamek.TakeOverByID(m.myNetworkController.myClientData.id);
                            myBots.Remove(m2);
                        }
                    }
                }
                if (!(myBots.Count > 0))
                {
                    break;
                }
            }
        }
        // Bots are left over only when no Networked mech was found. Each one's spawner is then
        // released with id -1.
        if (myBots.Count > 0)
        {
            foreach (Mech m in myBots)
            {
                CustomAreaMechSpawner camek = m.localCamek;
                if (camek != null)
                {
                    if (camek.deployedBy == netBench.myClientID)
                    {
                        camek.TakeOverByID(-1);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Hands op-point assets run by this client to the owners of Networked mechs, in turn as in
    /// ReleaseBotDeployment, through the static CustomAreaMechSpawner.TakeOverByID with the asset's
    /// record.
    /// </summary>
    internal void ReleaseOpPointDeployment()
    {
        List<OpPointNode> myAssets = new List<OpPointNode>();
        List<Mech> netBots = new List<Mech>();
        foreach (OpPointNode anO in reader.opPointNodes)
        {
            switch (anO.controlMode)
            {
                case UnitEntity.ControlMode.NetAILocal:
                    if (anO.localAsset != null)
                    {
                        if (anO.localAsset.deployedBy == netBench.myClientID)
                        {
                            myAssets.Add(anO);
                        }
                    }
                    break;
            }
        }
        foreach (Mech m in reader.mechs)
        {
            switch (m.controlMode)
            {
                case UnitEntity.ControlMode.Networked:
                    netBots.Add(m);
                    break;
            }
        }
        if (netBots.Count > 0)
        {
            while (true)
            {
                foreach (Mech m in netBots)
                {
                    if (myAssets.Count > 0)
                    {
                        OpPointNode m2 = myAssets.First();
                        if (m2 != null)
                        {
                            CustomAreaMechSpawner.TakeOverByID(m2.localAsset.pdu, m.myNetworkController.myClientData.id);
                            myAssets.Remove(m2);
                        }
                    }
                }
                if (!(myAssets.Count > 0))
                {
                    break;
                }
            }
        }
        // Assets are left over only when no Networked mech exists. Each asset still deployed by
        // this client gets its original iff back and a deployProgress of 0.5 if contested or 1
        // otherwise, then a forced network update and a release with -1.
        if (myAssets.Count > 0)
        {
            foreach (OpPointNode m in myAssets)
            {
                if (m.localAsset.deployedBy == netBench.myClientID)
                {
                    m.localAsset.iff = m.localAsset.iffOriginal;
                    if (m.localAsset.contested)
                    {
                        m.localAsset.deployProgress = 0.5f;
                    }
                    else
                    {
                        m.localAsset.deployProgress = 1f;
                    }
                    m.localAsset.ForceNetUpdate();
                    m.localAsset.TakeOverByID(-1);
                }
            }
        }
    }

    /// <summary>
    /// Runs only for a fully authorized client that has an id. It copies Main.worldID into
    /// myShardChannel and announces it to destiny as SetShard, or as SetShardUnidirectional when
    /// receivers should not answer.
    /// </summary>
    private void UpdateSceneShard(int destiny = -2, bool unidirectional = false)
    {
        if (netBench != null)
        {
            if (netBench.mode == NetBench.Mode.Client)
            {
                if (netBench.myClientID != -1 && netBench.fullAuthLocal)
                {
                    int d = Main.worldID;
                    // Computed before the copy. Going from channel 0 to world 3 gives true and
                    // starts AfterShardChange, while a worldID of 0 gives false.
                    bool isAfterChange = (netBench.myShardChannel != d && d != 0);
                    netBench.myShardChannel = d;

                    NetBenchPacket.MessageType netType = NetBenchPacket.MessageType.SetShard;
                    if (unidirectional)
                    {
                        netType = NetBenchPacket.MessageType.SetShardUnidirectional;
                    }
                    // The payload is the serialized shard number, taken from myShardChannel after
                    // it was updated.
                    netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(netBench.myShardChannel).ToArray(), from = netBench.myClientID, to = destiny }, 1);

                    if (isAfterChange)
                    {
                        StartCoroutine(AfterShardChange());
                    }
                }
            }
        }
    }
    IEnumerator AfterShardChange()
    {
        yield return new WaitForEndOfFrame();
        // Waits for the end of the frame and then one more second before calling the static
        // ManageAvailableMechs and ManageAvailableAssets.
        yield return new WaitForSeconds(1f);
        CustomAreaMechSpawner.ManageAvailableMechs();
        AreaAsset.ManageAvailableAssets();
    }
    /// <summary>
    /// Sends all eight custom ints and three custom floats of the local client to destiny, one
    /// packet per value, after refreshing customInt4 from the current team.
    /// </summary>
    private void UpdateStats(int destiny = -2, bool unidirectional = false)
    {
        if (netBench != null)
        {
            if (netBench.mode == NetBench.Mode.Client)
            {
                if (netBench.myClientID != -1 && netBench.fullAuthLocal)
                {
                    NetBenchClient lC = localClient;
                    lC.customInt4 = reader.quickSettings.team;
                    if (lC != null)
                    {
                        NetBenchPacket.MessageType netType = NetBenchPacket.MessageType.Client_SetCustomInt1;
                        netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(lC.customInt1).ToArray(), from = netBench.myClientID, to = destiny }, 1);
                        netType = NetBenchPacket.MessageType.Client_SetCustomInt2;
                        netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(lC.customInt2).ToArray(), from = netBench.myClientID, to = destiny }, 1);
                        netType = NetBenchPacket.MessageType.Client_SetCustomInt3;
                        netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(lC.customInt3).ToArray(), from = netBench.myClientID, to = destiny }, 1);
                        netType = NetBenchPacket.MessageType.Client_SetCustomInt4;
                        netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(lC.customInt4).ToArray(), from = netBench.myClientID, to = destiny }, 1);
                        netType = NetBenchPacket.MessageType.Client_SetCustomInt5;
                        netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(lC.customInt5).ToArray(), from = netBench.myClientID, to = destiny }, 1);
                        netType = NetBenchPacket.MessageType.Client_SetCustomInt6;
                        netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(lC.customInt6).ToArray(), from = netBench.myClientID, to = destiny }, 1);
                        netType = NetBenchPacket.MessageType.Client_SetCustomInt7;
                        netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(lC.customInt7).ToArray(), from = netBench.myClientID, to = destiny }, 1);
                        netType = NetBenchPacket.MessageType.Client_SetCustomInt8;
                        netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(lC.customInt8).ToArray(), from = netBench.myClientID, to = destiny }, 1);

                        netType = NetBenchPacket.MessageType.Client_SetCustomFloat1;
                        netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(lC.customFloat1).ToArray(), from = netBench.myClientID, to = destiny }, 1);
                        netType = NetBenchPacket.MessageType.Client_SetCustomFloat2;
                        netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(lC.customFloat2).ToArray(), from = netBench.myClientID, to = destiny }, 1);
                        netType = NetBenchPacket.MessageType.Client_SetCustomFloat3;
                        netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(lC.customFloat3).ToArray(), from = netBench.myClientID, to = destiny }, 1);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Sends Main.playerName as ASCII, so characters outside ASCII become '?' on the wire.
    /// </summary>
    private void SendPlayerName(int destiny = -2)
    {
        if (netBench != null)
        {
            if (netBench.mode == NetBench.Mode.Client)
            {
                if (netBench.myClientID != -1 && netBench.fullAuthLocal)
                {
                    netBench.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.SetClientName, data1 = Encoding.ASCII.GetBytes(Main.playerName), from = netBench.myClientID, to = destiny }, 1);
                }
            }
        }
    }

    /// <summary>
    /// Shortcut to the MainUI singleton.
    /// </summary>
    public MainUI ui { get { return MainUI.mainUI; } }

    public Main reader { get { return Main.reader; } }
    /// <summary>
    /// Reads through reader, so Main.reader must be set before this property is used.
    /// </summary>
    public NetBench netBench
    {
        get
        {
            return reader.network;
        }
    }
    /// <summary>
    /// Returns false while Main.reader is not yet set, which lets Update and the send helpers be
    /// called early without failing.
    /// </summary>
    public bool networked
    {
        get
        {
            if (reader != null)
            {
                return reader.networked;
            }
            return false;
        }
    }
    /// <summary>
    /// Returns the NetBenchClient for this client's id. If the client table lacks one, it creates
    /// and registers one holding the player name and team. It returns null whenever the wrapper is
    /// not networked or not fully authorized, and it drops the cache in those states.
    /// </summary>
    public NetBenchClient localClient
    {
        get
        {
            if (networked)
            {
                if (netBench.fullAuthLocal)
                {
                    if (_localClient == null)
                    {
                        netBench.clients.TryGetValue(netBench.myClientID, out _localClient);
                        if (_localClient == null)
                        {
                            _localClient = new NetBenchClient();
                            _localClient.id = netBench.myClientID;
                            _localClient.clientName = Main.playerName;
                            _localClient.customInt4 = reader.quickSettings.team;
                            netBench.clients.Add(netBench.myClientID, _localClient);
                        }
                    }
                }
                else
                {
                    if (_localClient != null)
                    {
                        _localClient = null;
                    }
                }
            }
            else
            {
                if (_localClient != null)
                {
                    _localClient = null;
                }
            }
            return _localClient;
        }
    }
    /// <summary>
    /// Stores the room in customInt3 and sends it to destination -2. Rooms match custom area IDs,
    /// because the launch check in the patch handler compares customInt3 with the area ID.
    /// </summary>
    public void JoinRoom(int iD)
    {
        NetBenchClient lC = localClient;
        if (lC != null)
        {
            lC.customInt3 = iD;
            NetBenchPacket.MessageType netType = NetBenchPacket.MessageType.Client_SetCustomInt3;
            netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(iD).ToArray(), from = netBench.myClientID, to = -2 }, 1);
        
            MPScreen.RefreshPlayerList();
        }
    }
    /// <summary>
    /// Stores the value in customInt1 and sends it. Receivers only refresh their score displays.
    /// </summary>
    public void SetMyScore(int score, int destination = -2)
    {
        NetBenchClient lC = localClient;
        if (lC != null)
        {
            lC.customInt1 = score;
            NetBenchPacket.MessageType netType = NetBenchPacket.MessageType.Client_SetCustomInt1;
            netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(score).ToArray(), from = netBench.myClientID, to = destination }, 1);
        }
    }
    /// <summary>
    /// Stores the value in customInt5 and sends it. In game, with a positive scoreLimit, reaching
    /// the limit shows this player's victory highlight. Receivers in the same shard run the
    /// matching loss path on the same value.
    /// </summary>
    public void SetMyScoreLocal(int score, int destination = -2)
    {
        NetBenchClient lC = localClient;
        if (lC != null)
        {
            lC.customInt5 = score;
            NetBenchPacket.MessageType netType = NetBenchPacket.MessageType.Client_SetCustomInt5;
            netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(score).ToArray(), from = netBench.myClientID, to = destination }, 1);
            if (ui.stage == MainUI.Stage.InGame)
            {
                if (reader.cCustomArea != null)
                {
                    if (reader.cCustomArea.scoreLimit > 0)
                    {
                        // With scoreLimit 5, a score of 5 or 6 triggers the highlight and 4 does
                        // not. reader.playerMech must be set at this point.
                        if (score >= reader.cCustomArea.scoreLimit)
                        {
                            string msg = "You won!";
                            // The team key must exist in IFF.teams. Team types not listed keep
                            // 'You won!'.
                            IFF myFac = IFF.teams[reader.quickSettings.team];
                            switch (myFac.teamType)
                            {
                                case IFF.TeamType.Clan:
                                    msg = "Trial phase successful." + "\n" + "The Keshik is pleased with your performance.";
                                    break;
                                case IFF.TeamType.Mercenary:
                                    msg = "Great work! You'll need a bigger wallet after that victory...";
                                    break;
                                case IFF.TeamType.InnerSphere:
                                    if (IFF.teams[reader.quickSettings.team].shortName == "comstar")
                                    {
                                        msg = "You have successfully settled a business" + "\n" + "dispute with potential customers.";
                                    }
                                    else
                                    {
                                        msg = "You have achieved an excellent victory" + "\n" + "as a proud " + myFac.demonym + " MechWarrior.";
                                    }
                                    break;
                                case IFF.TeamType.Pirate:
                                    msg = "You took their butts and delivered them" + "\n" + "in the tackiest velvet box you could find (or steal).\nCheers, matey!";
                                    break;
                            }
                            HighlightScreenUI.ShowHighlight(reader.quickSettings.playerName, reader.quickSettings.team, reader.playerMech.unit, msg);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Stores the value in customInt2 and sends it. Receivers refresh their score displays.
    /// </summary>
    public void SetMyDefeats(int score, int destination = -2)
    {
        NetBenchClient lC = localClient;
        if (lC != null)
        {
            lC.customInt2 = score;
            NetBenchPacket.MessageType netType = NetBenchPacket.MessageType.Client_SetCustomInt2;
            netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(score).ToArray(), from = netBench.myClientID, to = destination }, 1);
        }
    }
    /// <summary>
    /// Stores the value in customInt6 and sends it. The receiving handler causes no visible change
    /// for this value.
    /// </summary>
    public void SetMyDefeatsLocal(int score, int destination = -2)
    {
        NetBenchClient lC = localClient;
        if (lC != null)
        {
            lC.customInt6 = score;
            NetBenchPacket.MessageType netType = NetBenchPacket.MessageType.Client_SetCustomInt6;
            netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(score).ToArray(), from = netBench.myClientID, to = destination }, 1);
        }
    }
    /// <summary>
    /// Copies the current team into customInt4 and sends it. Receivers refresh the player list, and
    /// later loss messages use this team.
    /// </summary>
    public void NotifyTeamChange(int destination = -2)
    {
        NetBenchClient lC = localClient;
        if (lC != null)
        {
            lC.customInt4 = reader.quickSettings.team;
            NetBenchPacket.MessageType netType = NetBenchPacket.MessageType.Client_SetCustomInt4;
            netBench.SendReliableFile(new NetBenchPacket() { msgType = netType, data1 = netBench.SerializeData(lC.customInt4).ToArray(), from = netBench.myClientID, to = destination }, 1);
        }
    }
    /// <summary>
    /// Every 120 fixed steps outside loading and minimal mode, looks for clients and spawners in
    /// this shard that have no mech here and sends a nag packet for each.
    /// </summary>
    public void FixedUpdate()
    {
        if (!Main.loadingWorld && !Main.minimal)
        {
            ghostedMechsTimer++;
            if (ghostedMechsTimer == 120)
            {
                List<NetBenchClient> ghostPlayers = null;
                foreach (NetBenchClient nC in netBench.clients.Values)
                {
                    bool skip = false;
                    // A client counts only if it shares this client's shard, is not this client,
                    // and is not in shard 0. It gets NagPlayer when no Networked mech here belongs
                    // to it.
                    if (nC.shardChannel == netBench.myShardChannel && nC.id != netBench.myClientID && nC.shardChannel != 0)
                    {
                        skip = false;
                        foreach (Mech m in reader.mechs)
                        {
                            switch (m.controlMode)
                            {
                                case UnitEntity.ControlMode.Networked:
                                    if (m.myNetworkController.myClientData == nC)
                                    {
                                        skip = true;
                                    }
                                    break;
                            }
                        }
                        if (!skip)
                        {
                            if (ghostPlayers == null)
                            {
                                ghostPlayers = new List<NetBenchClient>();
                            }
                            ghostPlayers.Add(nC);
                        }
                    }
                }
                if (ghostPlayers != null)
                {
                    foreach (NetBenchClient nC in ghostPlayers)
                    {
                        NBPCustomData c = new NBPCustomData();
                        c.dType = NetWrapper.DataType.NagPlayer;
                        NetBenchPacket d = new NetBenchPacket();
                        // NagPlayer has no body. The receiver parses the payload as a DataType, a
                        // sub ID and a body, and acts on the type alone.
                        d.data1 = c.sequenced;
                        d.from = netBench.myClientID;
                        d.to = nC.id;
                        netBench.SendReliableFile(d, 1);
                    }
                }
                List<CustomAreaMechSpawner> ghostCameks = null;
                foreach (CustomAreaMechSpawner cm in customAMekSpawn.Values)
                {
                    // A spawner counts when it is in this shard and deployed by another client,
                    // and no NetAILocal or NetAIRemote mech here is tied to it. Its deployer
                    // receives NagForBot.
                    if (cm.pdu.shardChannel == netBench.myShardChannel)
                    {
                        if (cm.deployedBy != -1)
                        {
                            if (cm.deployedBy != netBench.myClientID)
                            {
                                bool skip = false;
                                foreach (Mech m in reader.mechs)
                                {
                                    switch (m.controlMode)
                                    {
                                        case UnitEntity.ControlMode.NetAILocal:
                                        case UnitEntity.ControlMode.NetAIRemote:
                                            if (m.localCamek == cm)
                                            {
                                                skip = true;
                                            }
                                            break;
                                    }
                                }
                                if (!skip)
                                {
                                    if (ghostCameks == null)
                                    {
                                        ghostCameks = new List<CustomAreaMechSpawner>();
                                    }
                                    ghostCameks.Add(cm);
                                }
                            }
                        }

                    }
                }
                if (ghostCameks != null)
                {
                    foreach (CustomAreaMechSpawner cm in ghostCameks)
                    {
                        NBPCustomData c = new NBPCustomData();
                        c.dType = NetWrapper.DataType.NagForBot;
                        // The body is the spawner's record id followed by this client's id, the
                        // layout the NagForBot handler reads.
                        MemoryStream blip1 = new MemoryStream();
                        using (BinaryWriter gw = new BinaryWriter(blip1))
                        {
                            gw.Write(cm.pdu.id);
                            gw.Write(netBench.myClientID);
                        }
                        c.data = blip1.ToArray();
                        NetBenchPacket d = new NetBenchPacket();
                        d.data1 = c.sequenced;
                        d.from = netBench.myClientID;
                        d.to = cm.deployedBy;
                        netBench.SendReliableFile(d, 1);
                    }
                }
                ghostedMechsTimer = 0;
            }
        }
        else
        {
            ghostedMechsTimer = 0;
        }
    }

    /// <summary>
    /// Takes the first queued node name. If that name has no stored state in this client's shard
    /// yet, it requests an allocation. Otherwise it sends a patch. The entry leaves the queue
    /// either way.
    /// </summary>
    private void NetZnodeStateQue_Process()
    {
        if (!Main.minimal)
        {
            NetworkedZNodeState nz_is = null;
            string key = null;
            // Dictionary enumeration order is not specified, so which queued name is processed
            // first is not defined.
            foreach (KeyValuePair<string, NetworkedZNodeState> kp in netZnodeQue)
            {
                key = kp.Key;
                break;
            }
            if (key != null)
            {
                nz_is = netZnodeQue[key];
                NetworkedZNodeState cN = null;
                NetZNodeList(netBench.myShardChannel).TryGetValue(key, out cN);
                if (cN == null)
                {
                    // The new record is shard-local and carries the queued state as data0. Once
                    // AllocationConfirm adds it to the shard map, later updates to the same name
                    // go out as patches instead.
                    NetBenchPersistentData nC = new NetBenchPersistentData();
                    nC.shardChannel = netBench.myShardChannel;
                    nC.localToShard = true;
                    nC.data0 = reader.netBenchWrapper.netBench.SerializeData(netZnodeQue[key]).ToArray();
                    Main.reader.netBenchWrapper.netBench.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.AllocationRequest, data1 = Main.reader.netBenchWrapper.netBench.SerializeData(nC).ToArray(), from = Main.reader.netBenchWrapper.netBench.myClientID });
                }
                else
                {
                    // The stored state takes the queued life, and the patch is built from the
                    // stored state.
                    cN.life = nz_is.life;
                    List<byte[]> b = new List<byte[]>();
                    b.Add(BitConverter.GetBytes(cN.pdu.id));
                    // The patch layout is the record id, a zero int, then the serialized state.
                    // The receiving handler reads only the leading id.
                    b.Add(BitConverter.GetBytes(0));
                    b.Add(reader.netBenchWrapper.netBench.SerializeData(cN).ToArray());
                    byte[] fD = MainUI.JoinArray(b);
                    NetBenchPacket nC = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataPatch, data1 = fD, from = reader.netBenchWrapper.netBench.myClientID };
                    reader.netBenchWrapper.netBench.SendReliableFile(nC);
                    // The local world animation is updated right away and does not wait for the
                    // patch to come back.
                    if (Main.reader.world != null)
                    {
                        if (Main.reader.world.worldAnimation != null)
                        {
                            AnimDef c2 = Main.reader.world.WorldAnimation_FirstOf(key);

                            if (c2 != null)
                            {
                                c2.SetHealthProcess(nz_is.life);
                            }
                        }
                    }
                }
                netZnodeQue.Remove(key);
            }
        }
    }

    /// <summary>
    /// Marks the area's spawners, assets and z-nodes, and then the area's own record, then starts
    /// the paced cleanup. Objects belong to an area when their record's shardChannel equals the
    /// area's ID.
    /// </summary>
    internal void RemoveCustomArea(CustomAreaData area)
    {
        RemoveAllCustomMekSpawnersFromArea(area);
        RemoveAllOpPointsFromArea(area);
        RemoveAllNetZNodesFromArea(area);
        MarkForDeletion(area.pdu);
        PDUList_Cleanup();
    }
    /// <summary>
    /// Only marks records. Sending happens when PDUList_Cleanup runs.
    /// </summary>
    internal void RemoveAllCustomMekSpawnersFromArea(CustomAreaData area)
    {
        foreach(CustomAreaMechSpawner camek in customAMekSpawn.Values)
        {
            if(camek.pdu.shardChannel == area.ID)
            {
                MarkForDeletion(camek.pdu);
            }
        }
    }
    internal void RemoveAllOpPointsFromArea(CustomAreaData area)
    {
        foreach (AreaAsset aAsset in customAreaAssets.Values)
        {
            if (aAsset.pdu.shardChannel == area.ID)
            {
                MarkForDeletion(aAsset.pdu);
            }
        }
    }
    /// <summary>
    /// Deserializes every stored record to find z-node states by shard, rather than using the local
    /// dictionaries the spawner and asset versions read.
    /// </summary>
    internal void RemoveAllNetZNodesFromArea(CustomAreaData area)
    {
        foreach (NetBenchPersistentData pdu in netBench.persistentData.Values)
        {
            object data = netBench.DeserializeData(pdu.data0);
            if (data is NetworkedZNodeState)
            {
                if (pdu.shardChannel == area.ID)
                {
                    MarkForDeletion(pdu);
                }
            }

        }
    }

    /// <summary>
    /// Hands off bots first and then op-point assets. ProperDisconnect calls this before shutting
    /// the connection down.
    /// </summary>
    internal void ReleaseNetworkedDependencies()
    {
        ReleaseBotDeployment();
        ReleaseOpPointDeployment();
    }

    #region Net Admin
    /// <summary>
    /// Sends the serialized argument in an AdminLogin packet. An AdminGranted reply sets admin.
    /// </summary>
    internal void NetAdminLogin(string rest)
    {
        if (!admin && networked)
        {
            NetBenchPacket c = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.AdminLogin, data1 = reader.network.SerializeData(rest).ToArray() };
            reader.network.SendReliableFile(c);
        }
    }
    /// <summary>
    /// Dispatches console commands by name, with rest as the argument text. Server-control commands
    /// need admin, and the area commands edit newAreaData, reporting cA when no composition is
    /// open. Unknown names do nothing.
    /// </summary>
    internal void ConsoleCommands(string mainCommand, string rest)
    {
        string cE = "Invalid format!";
        string cA = "Area was not created!";
        NetBench nb = reader.network;
        switch (mainCommand)
        {
            // Sends RestartSession and checks neither admin nor networked state.
            case "ressrv":
                NetBenchPacket i = new NetBenchPacket();
                i.msgType = NetBenchPacket.MessageType.RestartSession;
                i.from = nb.myClientID;
                nb.SendReliableFile(i);
                break;
            case "killsrv":
                NetBenchPacket k = new NetBenchPacket();
                k.msgType = NetBenchPacket.MessageType.ExpireSession;
                k.from = nb.myClientID;
                nb.SendReliableFile(k);
                break;
            // Runs each line of a file under persistentDataPath through ConsoleExecute, so a batch
            // file can call any console command, readbatch included. An empty argument reads
            // nothing.
            case "readbatch":
                MainUI.ConsoleAddLine("Attempting to read batch file: " + rest);
                switch (rest)
                {
                    case null:
                    case "":
                        break;
                    default:
                        string fix = Application.persistentDataPath + "/" + rest;
                        if (File.Exists(fix))
                        {
                            string[] lines = File.ReadAllLines(fix);
                            foreach (string line in lines)
                            {
                                MainUI.ConsoleExecute(line);
                            }
                        }
                        else
                        {
                            MainUI.ConsoleAddLine("File does not exist!");
                        }
                        break;
                }
                break;
            case "sflag":
                if (reader.netBenchWrapper.admin)
                {
                    // 'name,true' sets the flag explicitly, and text that is not a bool does
                    // nothing. A bare 'name' flips the known value, so a known true sends
                    // FlagUnSet, and an unknown name is set to False.
                    string[] r2 = rest.Split(',');
                    if (r2.Length == 2)
                    {
                        string r3 = r2[0];
                        bool r4 = false;
                        if (bool.TryParse(r2[1], out r4))
                        {
                            SetServerFlag(r3, r4);
                            MainUI.ConsoleAddLine(r3 + " set to " + r4);
                        }
                    }
                    else if (r2.Length == 1)
                    {
                        bool ff;
                        if (nb.serverFlags.TryGetValue(r2[0], out ff))
                        {
                            SetServerFlag(r2[0], !ff);
                            MainUI.ConsoleAddLine(r2[0] + " set to " + !ff);
                        }
                        else
                        {
                            SetServerFlag(r2[0], false);
                            MainUI.ConsoleAddLine(r2[0] + " set anew to False");
                        }
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine("You are not an admin!");
                }
                break;
            case "svar":
                if (reader.netBenchWrapper.admin)
                {
                    // Only the 'name,int' form works. 'year,3050' sends the int, and a non-integer
                    // value sends nothing.
                    string[] r2 = rest.Split(',');
                    if (r2.Length == 2)
                    {
                        string r3 = r2[0];
                        int r4 = -1;
                        if (int.TryParse(r2[1], out r4))
                        {
                            SetServerVariable(r3, r4);
                            MainUI.ConsoleAddLine(r3 + " set to " + r4);
                        }
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine("You are not an admin!");
                }
                break;
            case "schimebegin":
                if (reader.netBenchWrapper.admin)
                {
                    // Uploads begin.wav from persistentDataPath with overwrite allowed, and only
                    // when no argument is given. A missing file does nothing.
                    switch (rest)
                    {
                        case null:
                        case "":
                            string fname = "begin.wav";
                            if (File.Exists(Application.persistentDataPath + "/" + fname))
                            {
                                byte[] data = File.ReadAllBytes(Application.persistentDataPath + "/" + fname);
                                SendCache(fname, data, false, true);
                                MainUI.ConsoleAddLine("Began sending launch chime begin.wav");
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine("You are not an admin!");
                }
                break;
            case "schimeend":
                if (reader.netBenchWrapper.admin)
                {
                    // Uploads end.wav the same way, and any argument is ignored.
                    string fname = "end.wav";
                    if (File.Exists(Application.persistentDataPath + "/" + fname))
                    {
                        byte[] data = File.ReadAllBytes(Application.persistentDataPath + "/" + fname);
                        SendCache(fname, data, false, true);
                        MainUI.ConsoleAddLine("Began sending end chime end.wav");
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine("You are not an admin!");
                }
                break;
            case "newareadata":
                // Starts a new composition named by rest and discards any that was not submitted.
                newAreaData = new CustomAreaData();
                newAreaData.name = rest;
                MainUI.ConsoleAddLine("Area data write began.");
                break;
            case "areaton":
                CustomAreaData cA_AreaTon = newAreaData;
                if (cA_AreaTon != null)
                {
                    // TryParse writes straight into the field, so a bad value prints the format
                    // error and also leaves the field at 0. The same holds for the float and int
                    // fields set below.
                    if (float.TryParse(rest, out cA_AreaTon.tonnage))
                    {
                        MainUI.ConsoleAddLine("Max area tonnage set to " + cA_AreaTon.tonnage);
                    }
                    else
                    {
                        MainUI.ConsoleAddLine(cE);
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "arealowton":
                CustomAreaData cA_LowAreaTon = newAreaData;
                if (cA_LowAreaTon != null)
                {
                    if (float.TryParse(rest, out cA_LowAreaTon.lowTonnageLimit))
                    {
                        MainUI.ConsoleAddLine("Min area tonnage set to " + cA_LowAreaTon.lowTonnageLimit);
                    }
                    else
                    {
                        MainUI.ConsoleAddLine(cE);
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "areafogstart":
                CustomAreaData cA_AreaFogStart = newAreaData;
                if (cA_AreaFogStart != null)
                {
                    if (float.TryParse(rest, out cA_AreaFogStart.fogStart))
                    {
                        MainUI.ConsoleAddLine("Area fog start set to " + cA_AreaFogStart.fogStart);
                    }
                    else
                    {
                        MainUI.ConsoleAddLine(cE);
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "areafogend":
                CustomAreaData cA_AreaFogEnd = newAreaData;
                if (cA_AreaFogEnd != null)
                {
                    if (float.TryParse(rest, out cA_AreaFogEnd.fogEnd))
                    {
                        MainUI.ConsoleAddLine("Area fog end set to " + cA_AreaFogEnd.fogEnd);
                    }
                    else
                    {
                        MainUI.ConsoleAddLine(cE);
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "areafoghstart":
                CustomAreaData cA_AreaFogHeightStart = newAreaData;
                if (cA_AreaFogHeightStart != null)
                {
                    if (float.TryParse(rest, out cA_AreaFogHeightStart.fogHeightStart))
                    {
                        MainUI.ConsoleAddLine("Area fog height start set to " + cA_AreaFogHeightStart.fogHeightStart);
                    }
                    else
                    {
                        MainUI.ConsoleAddLine(cE);
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "areafoghend":
                CustomAreaData cA_AreaFogHeightEnd = newAreaData;
                if (cA_AreaFogHeightEnd != null)
                {
                    if (float.TryParse(rest, out cA_AreaFogHeightEnd.fogHeightEnd))
                    {
                        MainUI.ConsoleAddLine("Area fog height end set to " + cA_AreaFogHeightEnd.fogHeightEnd);
                    }
                    else
                    {
                        MainUI.ConsoleAddLine(cE);
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "areascorelimit":
                CustomAreaData cA_AreaScoreLimit = newAreaData;
                if (cA_AreaScoreLimit != null)
                {
                    if (int.TryParse(rest, out cA_AreaScoreLimit.scoreLimit))
                    {
                        MainUI.ConsoleAddLine("Area score limit set to " + cA_AreaScoreLimit.scoreLimit);
                    }
                    else
                    {
                        MainUI.ConsoleAddLine(cE);
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            // Takes x,y,z,rotation,team,money and an optional immobile and active. The team is
            // matched case-insensitively against IFF shortName. This command does not use
            // newAreaData and creates an op point at once; numbers that do not parse become 0, and
            // immobile defaults to false and active to true.
            case "areaspawnpointteam":
                string[] c2 = rest.Split(',');
                if (c2.Length >= 6)
                {
                    Vector3 newPoint = new Vector3();
                    float.TryParse(c2[0], out newPoint.x);
                    float.TryParse(c2[1], out newPoint.y);
                    float.TryParse(c2[2], out newPoint.z);
                    float pRotation;
                    float.TryParse(c2[3], out pRotation);
                    int newTeam = -1;
                    string tS = c2[4].ToLowerInvariant();
                    foreach(KeyValuePair<int, IFF> t in IFF.teams)
                    {
                        if(t.Value.shortName.ToLowerInvariant() == tS)
                        {
                            newTeam = t.Key;
                            break;
                        }
                    }
                    int newMonetary = -1;
                    int.TryParse(c2[5], out newMonetary);
                    bool immob = false;
                    if (c2.Length >= 7)
                    {
                        bool.TryParse(c2[6], out immob);
                    }
                    bool activeFlag = true;
                    if (c2.Length >= 8)
                    {
                        bool.TryParse(c2[7], out activeFlag);
                    }
                    if (newTeam != -1)
                    {
                        AreaAsset.NetOpPointCreate(newPoint, pRotation, newTeam, immob, activeFlag, newMonetary);
                    }
                    else
                    {
                        MainUI.ConsoleAddLine("Team not defined " + tS);
                    }
                }
                break;
            case "areaspawnpoint":
                CustomAreaData cA_AreaSpawnPoint = newAreaData;
                if (cA_AreaSpawnPoint != null)
                {
                    c2 = rest.Split(',');
                    // Accepts three or four parts, and a fourth part is ignored. The array grows
                    // by one, so an area with two points gets a new three-element array with the
                    // new point last.
                    if (c2.Length == 3 || c2.Length == 4)
                    {
                        SerVector3 newPoint = new SerVector3();
                        float.TryParse(c2[0], out newPoint.x);
                        float.TryParse(c2[1], out newPoint.y);
                        float.TryParse(c2[2], out newPoint.z);
                        SerVector3[] allPoints;
                        if (cA_AreaSpawnPoint.spawnPoints != null)
                        {
                            allPoints = new SerVector3[cA_AreaSpawnPoint.spawnPoints.Length + 1];
                            cA_AreaSpawnPoint.spawnPoints.CopyTo(allPoints, 0);
                        }
                        else
                        {
                            allPoints = new SerVector3[1];
                        }
                        allPoints[allPoints.Length - 1] = newPoint;
                        cA_AreaSpawnPoint.spawnPoints = allPoints;
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "areavisible":
                // 'bool' sets the composition's visibility as hidden = !value. 'id,bool' edits a
                // published area and resends it, and is refused while composing.
                c2 = rest.Split(',');
                if (c2.Length == 1)
                {
                    CustomAreaData cA_AreaHide = newAreaData;
                    bool aBool;
                    bool.TryParse(c2[0], out aBool);
                    if (cA_AreaHide != null)
                    {
                        cA_AreaHide.hidden = !aBool;
                    }
                }
                else if (c2.Length == 2)
                {
                    if (newAreaData == null)
                    {
                        int areaID = -1;
                        // A failed parse gives 0, not -1, so text that is not a number is looked
                        // up as area 0.
                        int.TryParse(c2[0], out areaID);
                        if (areaID != -1)
                        {
                            CustomAreaData aArea = null;
                            foreach (CustomAreaData aC in reader.netBenchWrapper.customAreas.Values)
                            {
                                if (aC.ID == areaID)
                                {
                                    aArea = aC;
                                    break;
                                }
                            }
                            if (aArea == null)
                            {
                                MainUI.ConsoleAddLine("Incorrect area ID: " + areaID);
                            }
                            else
                            {
                                bool aBool;
                                if (bool.TryParse(c2[1], out aBool))
                                {
                                    aArea.hidden = !aBool;
                                    // Sends the changed area through RepackageAndSend. The local
                                    // entry is replaced when the patch comes back.
                                    aArea.RepackageAndSend();
                                }
                                else
                                {
                                    MainUI.ConsoleAddLine("Incorrect boolean specified. Use True or False.");
                                }
                            }
                        }
                        else
                        {
                            MainUI.ConsoleAddLine("Incorrect ID format specified. Use an integer number.");
                        }
                    }
                    else
                    {
                        MainUI.ConsoleAddLine("You can't use this command while composing an area.");
                    }
                }
                break;
            case "areageo":
                CustomAreaData cA_CAreaGeo = newAreaData;
                if (cA_CAreaGeo != null)
                {
                    int aInt = 1;
                    // TryParse writes 0 on failure, which is outside 1 to 6. An unparsable value
                    // therefore leaves basedOnWorldID unchanged, as any other out-of-range number
                    // does.
                    int.TryParse(rest, out aInt);
                    switch (aInt)
                    {
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 6:cA_CAreaGeo.basedOnWorldID = aInt; break;
                        default:
                            break;
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "areadel":
                int areaToDeleteID = -1;
                // A failed parse gives 0, so a bad argument looks up area 0. An unknown ID does
                // nothing.
                int.TryParse(rest, out areaToDeleteID);
                CustomAreaData cA_area = null;
                reader.netBenchWrapper.customAreas.TryGetValue(areaToDeleteID, out cA_area);
                if (cA_area != null)
                {
                    reader.netBenchWrapper.RemoveCustomArea(cA_area);
                    MessageBox.QuickMessageBox("Deleting " + cA_area.name);
                }
                break;
            case "areatemp":
                CustomAreaData cA_Temp = newAreaData;
                if (cA_Temp != null)
                {
                    float.TryParse(rest, out cA_Temp.temperature);
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "arearadar":
                CustomAreaData cA_Radar = newAreaData;
                if (cA_Radar != null)
                {
                    int tryParse;
                    if (int.TryParse(rest, out tryParse))
                    {
                        // The parsed int is cast straight to RadarFeed.
                        cA_Radar.radarFeed = (CustomAreaData.RadarFeed)tryParse;
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "areaforceid":
                CustomAreaData cA_ForceID = newAreaData;
                if (cA_ForceID != null)
                {
                    // This ID becomes the customAreas key and the shard channel used to match the
                    // area's objects on deletion.
                    int.TryParse(rest, out cA_ForceID.ID);
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "areasky":
                CustomAreaData cA_Sky = newAreaData;
                if (cA_Sky != null)
                {
                    int.TryParse(rest, out cA_Sky.customSky);
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "areafog":
                CustomAreaData cA_Fog = newAreaData;
                if (cA_Fog != null)
                {
                    c2 = rest.Split(',');
                    if (c2.Length == 3)
                    {
                        SerVector3 aVector;
                        // Three 0 to 255 components are divided by 255, so 255,128,0 becomes 1,
                        // about 0.502, and 0. customFog is set only when exactly three parts are
                        // given.
                        float.TryParse(c2[0], out aVector.x);
                        float.TryParse(c2[1], out aVector.y);
                        float.TryParse(c2[2], out aVector.z);
                        aVector.x /= 255f;
                        aVector.y /= 255f;
                        aVector.z /= 255f;
                        cA_Fog.customFog = true;
                        cA_Fog.cFog = aVector;
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "areasunangle":
                CustomAreaData cA_SunAngle = newAreaData;
                if (cA_SunAngle != null)
                {
                    c2 = rest.Split(',');
                    if (c2.Length == 3)
                    {
                        SerVector3 aVector;
                        // Unlike the colour commands, the angle values are stored without scaling.
                        float.TryParse(c2[0], out aVector.x);
                        float.TryParse(c2[1], out aVector.y);
                        float.TryParse(c2[2], out aVector.z);
                        cA_SunAngle.customSunAng = true;
                        cA_SunAngle.cSunAng = aVector;
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "areasun":
                CustomAreaData cA_Sun = newAreaData;
                if (cA_Sun != null)
                {
                    c2 = rest.Split(',');
                    if (c2.Length == 3)
                    {
                        SerVector3 aVector;
                        float.TryParse(c2[0], out aVector.x);
                        float.TryParse(c2[1], out aVector.y);
                        float.TryParse(c2[2], out aVector.z);
                        aVector.x /= 255f;
                        aVector.y /= 255f;
                        aVector.z /= 255f;
                        cA_Sun.customSun = true;
                        cA_Sun.cSun = aVector;
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "areaamb":
                CustomAreaData cA_Amb = newAreaData;
                if (cA_Amb != null)
                {
                    c2 = rest.Split(',');
                    if (c2.Length == 3)
                    {
                        SerVector3 aVector;
                        float.TryParse(c2[0], out aVector.x);
                        float.TryParse(c2[1], out aVector.y);
                        float.TryParse(c2[2], out aVector.z);
                        aVector.x /= 255f;
                        aVector.y /= 255f;
                        aVector.z /= 255f;
                        cA_Amb.customAmbient = true;
                        cA_Amb.cAmb = aVector;
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "areatimelimit":
                CustomAreaData cA_TimeLimit = newAreaData;
                if (cA_TimeLimit != null)
                {
                    float.TryParse(rest, out cA_TimeLimit.timeLimit);
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "areahotdrop":
                CustomAreaData cA_HotDrop = newAreaData;
                if (cA_HotDrop != null)
                {
                    // Turning hot drop off also clears launched.
                    bool.TryParse(rest, out cA_HotDrop.hotDrop);
                    if (!cA_HotDrop.hotDrop)
                    {
                        cA_HotDrop.launched = false;
                    }
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "areasubmit":
                CustomAreaData cA_AreaSubmit = newAreaData;
                if (cA_AreaSubmit != null)
                {
                    NetBenchPersistentData pdu = new NetBenchPersistentData();
                    // The composition is wrapped in a record for shard 0, with life taken from
                    // timeLimit and owner set to this client. The area appears locally once the
                    // AllocationConfirm handler receives the record.
                    pdu.shardChannel = 0;
                    pdu.data0 = nb.SerializeData(cA_AreaSubmit).ToArray();
                    pdu.life = cA_AreaSubmit.timeLimit;
                    pdu.owner = nb.myClientID;
                    nb.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.AllocationRequest, data1 = nb.SerializeData(pdu).ToArray() });
                    // Clearing the composition lets areavisible with an ID run again and makes
                    // later area commands report cA.
                    newAreaData = null;
                    MainUI.ConsoleAddLine("Area data write ended and submit to server.");
                }
                else
                {
                    MainUI.ConsoleAddLine(cA);
                }
                break;
            case "strdatadel":
                // Marks every z-node record in every shard for deletion and starts the paced
                // cleanup.
                RestoreAllStructures();
                break;
        }
    }
    #endregion
    #region Netcode PD
    /// <summary>
    /// Produces a raw Deflate stream with no zlib or gzip header. The output is read after the
    /// DeflateStream is disposed, because disposing writes the final block, and ToArray still works
    /// on the closed MemoryStream.
    /// </summary>
    public static byte[] Compress(byte[] data)
    {
        MemoryStream output = new MemoryStream();
        using (DeflateStream dstream = new DeflateStream(output, System.IO.Compression.CompressionLevel.Optimal))
        {
            dstream.Write(data, 0, data.Length);
        }
        return output.ToArray();
    }
    /// <summary>
    /// Reverses Compress. The input must be raw Deflate data, or decompression throws.
    /// </summary>
    public static byte[] Decompress(byte[] data)
    {
        MemoryStream input = new MemoryStream();
        input.Write(data, 0, data.Length);
        // The stream is rewound after writing, so decompression starts at the first byte.
        input.Position = 0;
        MemoryStream output = new MemoryStream();
        using (DeflateStream dstream = new DeflateStream(input, CompressionMode.Decompress))
        {
            dstream.CopyTo(output);
        }
        return output.ToArray();
    }
    /// <summary>
    /// Asks destination 0 for a cached file. The payload is the BinaryWriter-encoded name, the same
    /// encoding the CacheStoreChunk handler reads back.
    /// </summary>
    internal void FetchCache(string index)
    {
        byte[] data = null;
        using (MemoryStream f = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(f))
            {
                writer.Write(index);
            }
            data = f.ToArray();
            f.Flush();
        }
        NetBenchPacket npm = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheFetch, from = netBench.myClientID, to = 0, data1 = data };
        netBench.SendReliableFile(npm);
    }
    /// <summary>
    /// Starts an upload. The bytes wait in pendingCachedDataUpload under the file name, and a
    /// CacheStoreRequest announces the name, the overwrite flag and the length. A name still
    /// pending is logged and nothing is sent.
    /// </summary>
    public void SendCache(string filename, byte[] idata, bool autoStoreLocally = false, bool allowOverwrite = false)
    {
        NetBenchPersistentData cachedObj = null;
        netBench.pendingCachedDataUpload.TryGetValue(filename, out cachedObj);
        if (cachedObj == null)
        {
            cachedObj = new NetBenchPersistentData();
            cachedObj.beingBuilt = true;
            cachedObj.data0 = idata;
            cachedObj.lockedToID = netBench.myClientID;
            netBench.pendingCachedDataUpload.Add(filename, cachedObj);
            byte[] d = null;
            using (MemoryStream f = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(f))
                {
                    writer.Write(filename);
                    writer.Write(allowOverwrite);
                    // For 'end.wav' the request is 13 bytes: a 1-byte length, seven name bytes,
                    // one bool byte and four bytes of uint length.
                    writer.Write((uint)cachedObj.data0.Length);
                }
                d = f.ToArray();
                f.Flush();
            }
            netBench.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheStoreRequest, data1 = d, from = netBench.myClientID });
        }
        else
        {
            Debug.LogError("Already exists on pendingCachedDataUpload");
        }
        // autoStoreLocally also keeps the bytes in cachedData, unless that name already has an
        // entry there.
        if (autoStoreLocally)
        {
            NetBenchPersistentData gp = null;
            netBench.cachedData.TryGetValue(filename, out gp);
            if (gp == null)
            {
                gp = new NetBenchPersistentData();
                gp.data0 = idata;
                netBench.cachedData.Add(filename, gp);
            }
        }
    }
    /// <summary>
    /// Marks every z-node record for deletion and starts the cleanup. Nothing happens while a flush
    /// is running.
    /// </summary>
    internal void RestoreAllStructures()
    {
        if (!flushingPDUS)
        {
            foreach (Dictionary<string, NetworkedZNodeState> dD in reader.netBenchWrapper.netZNodes.Values)
            {
                foreach (NetworkedZNodeState nD in dD.Values)
                {
                    MarkForDeletion(nD.pdu);
                }
            }
            PDUList_Cleanup();
        }
    }
    /// <summary>
    /// Same as RestoreAllStructures, limited to records whose shardChannel equals shard.
    /// </summary>
    internal void RestoreAreaStructures(int shard)
    {
        if (!flushingPDUS)
        {
            foreach (Dictionary<string, NetworkedZNodeState> dD in reader.netBenchWrapper.netZNodes.Values)
            {
                foreach (NetworkedZNodeState nD in dD.Values)
                {
                    if (nD.pdu.shardChannel == shard)
                    {
                        MarkForDeletion(nD.pdu);
                    }
                }
            }
            PDUList_Cleanup();
        }
    }
    /// <summary>
    /// Adds a record at most once. Outside a flush, a non-null record goes to list A. During a
    /// flush, a record goes to list B unless list A already holds it.
    /// </summary>
    internal void MarkForDeletion(NetBenchPersistentData pdu)
    {
        if (!flushingPDUS)
        {
            if (pdu != null)
            {
                if (!cleanupListA.Contains(pdu))
                {
                    cleanupListA.Add(pdu);
                }
            }
        }
        else
        {
            if (!cleanupListA.Contains(pdu))
            {
                if (!cleanupListB.Contains(pdu))
                {
                    cleanupListB.Add(pdu);
                }
            }
        }
    }
    /// <summary>
    /// Starts the flush unless one is already running. Records marked meanwhile wait in list B
    /// until the running flush finishes.
    /// </summary>
    internal void PDUList_Cleanup()
    {
        if (!flushingPDUS)
        {
            StartCoroutine(PDUList_CleanupRutine());
        }
    }
    /// <summary>
    /// Sends one PersistentDataRemove per record and waits 0.0625 s between sends, so 16 records
    /// take about one second. While flushingPDUS is true, new marks go to list B, so the list being
    /// stepped through here does not change across yields.
    /// </summary>
    IEnumerator PDUList_CleanupRutine()
    {
        flushingPDUS = true;
        foreach (NetBenchPersistentData pdu in cleanupListA)
        {
            if (networked)
            {
                reader.network.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = BitConverter.GetBytes(pdu.id), from = reader.network.myClientID });
                yield return new WaitForSeconds(0.0625f);
            }
            else
            {
                // If networking stops, the loop ends early. List A is still cleared below, so the
                // records that were not sent are dropped.
                break;
            }
        }
        cleanupListA.Clear();
        // List B becomes the next batch. If it holds anything, the coroutine restarts itself after
        // clearing the flag so PDUList_Cleanup's check passes.
        if(cleanupListB.Count > 0)
        {
            foreach (NetBenchPersistentData pdu in cleanupListB)
            {
                cleanupListA.Add(pdu);
            }
            cleanupListB.Clear();
        }
        flushingPDUS = false;
        if (cleanupListA.Count > 0)
        {
            StartCoroutine(PDUList_CleanupRutine());
        }
        yield return null;
    }
    /// <summary>
    /// True while PDUList_CleanupRutine is running. MarkForDeletion, PDUList_Cleanup and the
    /// Restore methods check it.
    /// </summary>
    internal bool flushingPDUS = false;
    /// <summary>
    /// Sends ASCII text as a ChatAll body to destination -2. This method does not write to the
    /// sender's own chat log.
    /// </summary>
    internal void SendChatAll(string text)
    {
        NetBenchPacket a = new NetBenchPacket();
        a.to = -2;
        a.from = reader.network.myClientID;
        a.msgType = NetBenchPacket.MessageType.Data;
        NBPCustomData data1 = new NBPCustomData();
        data1.data = Encoding.ASCII.GetBytes(text);
        data1.dType = NetWrapper.DataType.ChatAll;
        a.data1 = data1.sequenced;
        reader.network.SendReliableFile(a);
    }
    internal void SendTeamDefeat(IFF loser)
    {
        int valNu = -1;
        // Finds the loser's key by reference in IFF.teams. A team that is not found sends nothing.
        foreach (KeyValuePair<int, IFF> kp in IFF.teams)
        {
            if(kp.Value == loser)
            {
                valNu = kp.Key;
                break;
            }
        }
        if(valNu != -1)
        {
            NetBenchPacket a = new NetBenchPacket();
            a.to = -2;
            a.from = reader.network.myClientID;
            NBPCustomData data1 = new NBPCustomData();
            data1.dType = NetWrapper.DataType.TeamDefeat;
            MemoryStream mem_s = new MemoryStream();
            using (BinaryWriter gw = new BinaryWriter(mem_s))
            {
                gw.Write(valNu);
            }

            data1.data = mem_s.ToArray();

            a.data1 = data1.sequenced;

            reader.network.SendReliableFile(a);
            // The same packet object is also added to holdOutPackets, so the next networked Update
            // moves it into netBench.dataPackets with the received packets.
            holdOutPackets.Add(a);
        }
    }
    #endregion
    #region NetWrapper Online Functions
    #region Data Transmit
    /// <summary>
    /// Plain holder for connection and identity strings and a team. It is the type of the static
    /// uriData field.
    /// </summary>
    public class WeldatraURI
    {
        public string server;
        public string port;
        public string areaID;
        public string discordID;
        public string name;
        public IFF team;
    }
    /// <summary>
    /// Tags inside Vectors and VariantData bodies, written as 32-bit ints. Values follow
    /// declaration order from None = 0, so both ends must share the same member order.
    /// </summary>
    public enum CompactDataType { None, Speeds, Rotation, AimPoint, VerticalSpeed, PositionX, PositionY, PositionZ, Heat, TorsoTwist, VariantHeader, Critical, TurnSpeedStick }
    /// <summary>
    /// First 32-bit int of a custom-data payload, numbered by declaration order from Vectors = 0.
    /// Sender and receiver must use the same order, or packets are handled as the wrong type.
    /// </summary>
    public enum DataType { Vectors, CharProfileFinish, ShutDown, PowerUp, MASCon, MASCoff, VariantData, CompileVariant, CompileVariantBot,
        DamageData, KnockData, FallenF, FallenB, GetUp, Destroyed, VariantArmor, VariantDamage, VariantInternalDamage, FireWeapG, FireMode,
        WeapSelect, IFF, CriticalHitInfo, ConstantThrottleOn, ConstantThrottleOff, ConstantThrottleSpeed, TargetChange, FlushCoolant,
        LeftNeed, RightNeed, LeftUnNeed, RightUnNeed, ForwardNeed, BackwardNeed, ForwardUnNeed, BackwardUnNeed, ClearMech, JumpNeed,
        JumpUnNeed, LimbLoss, ChatAll, ChatTeam, Speed, InfHeatData, ChangedAmmo, WeapLock, WeapUnlock,
        NagForBot, NagPlayer, HeadLightsOn, HeadLightsOff, DestroyImmediate, TeamDefeat, Last };

    #endregion
    #endregion
}
