/*
 * Runs one component that acts either as a host or as a client over Unity's low-level
 * NetworkTransport. Start builds eight channels and a 64-connection topology, and while running,
 * Update drains every received event each frame and hands data to OnData, a large switch on the
 * packet's message type. Host-side branches, chosen by `_localConnectionIndex == 0`, validate and
 * store state and then relay it to clients; client-side branches update a local mirror and queue
 * the packet in dataPackets for game code. Persistent data units (PDUs) live in persistentData by
 * integer id, and the host can pack them into per-shard byte collections named by a CRC32 of their
 * bytes. Cached byte blobs, including those collections, travel as 16-pair pages of (index, byte)
 * on the unreliable sequenced channel, and each index is confirmed until the receiver holds every
 * byte. LateUpdate clears dataPackets, and the host writes its state to lastsession.json on each
 * disconnect, on shutdown and every 600 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Types;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

public class NetBench : MonoBehaviour {

    /// <summary>
    /// Set by the host and join buttons, RestorePrevious and QuickJoin. Update uses it to decide
    /// whether expired PDUs are removed and announced, LateUpdate uses it to pick the purge rule,
    /// and SaveAsLastSession writes a file only in Server mode.
    /// </summary>
    public enum Mode {
        Server, Client
    }

    /// <summary>
    /// Static, so it survives the scene reload that RestartSession performs. Start reads it to
    /// restore the saved session instead of parsing command-line arguments, then sets it back to
    /// false.
    /// </summary>
    public static bool restarted = false;

    /// <summary>
    /// These backing fields, like the dictionaries below, are created on first access through their
    /// public properties, so other code reads them through the properties and never meets a null
    /// table.
    /// </summary>
    private Dictionary<string, bool> _serverFlags;
    private Dictionary<string, int> _serverInts;
    private NetBenchServerInfo _serverInfo;
    private LinkedList<NetBenchPacket> _forcedFileRelay;
    private List<ClientRecord> _bannedClients;

    /// <summary>
    /// Shared instance that the nested PDUCollection code reaches for. Start shuts down and
    /// destroys a different existing instance and takes its place, Update reassigns it on every
    /// running frame, and OnDestroy sets it to null.
    /// </summary>
    public static NetBench globalNetBench;

    /// <summary>
    /// Left out of Unity's serialization. Keyed by device hash, it holds disconnected clients that
    /// had a valid hash, so CHStore can give back their byteQuota when the same hash reconnects;
    /// SaveAsLastSession stores it as historic records.
    /// </summary>
    [NonSerialized]
    public Dictionary<string, NetBenchClient> clientHistory = new Dictionary<string, NetBenchClient>();

    /// <summary>
    /// Allowed client application versions. While it is null, GiveGameVersion accepts the first
    /// version a client reports and makes that the only entry.
    /// </summary>
    public LinkedList<string> appVersions;
    /// <summary>
    /// Compared for exact equality with the string a client sends in GiveServerVersion; any
    /// mismatch disconnects that client.
    /// </summary>
    private string _version = "0.9.6";
    public bool listServer = false;
    /// <summary>
    /// When true, LateUpdate empties dataPackets at the end of the frame, so game code has to read
    /// the queue earlier in the same frame.
    /// </summary>
    public bool autoPurgePackets = true;
    /// <summary>
    /// Packets received, or produced locally, that are handed to game code. OnData, the shard
    /// setter, Update and FlushClientPDUs append to it.
    /// </summary>
    private List<NetBenchPacket> _dataPackets;
    /// <summary>
    /// On the host, keyed by transport connection id. On a client it holds the server connection
    /// from OnConnect plus the other clients announced through NewClient.
    /// </summary>
    private Dictionary<int, NetBenchClient> _clients;
    /// <summary>
    /// Tickets keyed by id. The host picks the lowest unused integer starting at 0 for each new
    /// ticket.
    /// </summary>
    private Dictionary<int, NetBenchPersistentData> _tickets;
    /// <summary>
    /// Every live PDU keyed by its id; a PDU carries its own id, owner, shard and three byte
    /// arrays.
    /// </summary>
    private Dictionary<int, NetBenchPersistentData> _persistentData;
    /// <summary>
    /// Subset of persistentData whose life started above zero. Update counts its life down, and the
    /// host removes a PDU when its life reaches 0.
    /// </summary>
    private Dictionary<int, NetBenchPersistentData> _persistentDataUpdate;

    /// <summary>
    /// Cached blobs keyed by filename, with the bytes in data0. The host loads entries lazily from
    /// the files folder under ntCacheDir; an entry with beingBuilt set is still receiving an
    /// upload.
    /// </summary>
    private Dictionary<string, NetBenchPersistentData> _cachedData;
    /// <summary>
    /// Client side: blobs this client is uploading, keyed by filename. An entry is removed when its
    /// stream ends or the host refuses the name or quota.
    /// </summary>
    private Dictionary<string, NetBenchPersistentData> _pendingCachedDataUpload;
    /// <summary>
    /// Client side: buffers being filled after a CacheFetchIDAvailable announcement.
    /// PendingUPD_DoneOnclient moves a finished entry into cachedData.
    /// </summary>
    private Dictionary<string, NetBenchPersistentData> _pendingCachedDataDownload;
    /// <summary>
    /// Filename to ids of receivers currently being streamed that file; CacheBroadcastProcess uses
    /// it so it does not start a second stream to the same receiver.
    /// </summary>
    private Dictionary<string, LinkedList<int>> _cacheBroadcastJobs;
    /// <summary>
    /// Host side: receivers that asked for a file while its upload was still in progress.
    /// PendingUPD_DoneOnServer starts their streams once the upload completes.
    /// </summary>
    private Dictionary<string, LinkedList<int>> _pendingDataToReceiveOnServer;

    /// <summary>
    /// Host id from NetworkTransport.AddHost, passed to the send, disconnect and queue-size calls
    /// below.
    /// </summary>
    private int ID_Host;
    /// <summary>
    /// -1 until an IDget packet from the host supplies the id; ShutDown sets it back to -1.
    /// </summary>
    private int _myClientID = -1;
    /// <summary>
    /// -1 until a shard is set; the setter below handles leaving the old shard.
    /// </summary>
    private int _myShardChannel = -1;
    /// <summary>
    /// Stays 0 on a host, because only Join assigns it, with the connection id returned by Connect.
    /// The `== 0` tests in OnData and elsewhere pick host behaviour on that basis.
    /// </summary>
    private int _localConnectionIndex;
    /// <summary>
    /// Filled with the device's unique identifier when FullAuth arrives, then sent to the host in
    /// CHStore.
    /// </summary>
    private string _myClientHsh;
    /// <summary>
    /// Set when FullAuth arrives; InspectPcolCache_Routine sends its cleanup queries only when this
    /// is true.
    /// </summary>
    private bool _fullAuthLocal;

    /// <summary>
    /// Read only by the GiveGameVersion handler. While it is true, a client that passes the version
    /// check is disconnected instead. CompileFrozenPDUs turns it on for the duration of a compile.
    /// </summary>
    public bool blockIncomingConnections = false;

    public int localConnectionIndex {
        get {
            return _localConnectionIndex;
        }
    }
    public int myClientID {
        get {
            return _myClientID;
        }
    }
    public string myClientHsh {
        get {
            return _myClientHsh;
        }
    }
    public bool fullAuthLocal {
        get {
            return _fullAuthLocal;
        }
    }
    public int myClientRank;

    public int myShardChannel {
        get {
            return _myShardChannel;
        }

        // On a client, changing shard first drops every PDU that is local to the old shard. Each
        // one is detached from its collection, a PersistentDataRemove packet for it is queued for
        // game code, and it is removed locally; the old shard's collection map goes as well. On
        // the host (index 0) only the stored value changes.
        set {
            if (value != _myShardChannel) {
                if (_localConnectionIndex != 0) {
                    // The PDUs are collected first because PersistentDataRemove changes
                    // persistentData, and a dictionary cannot be changed while it is being
                    // enumerated.
                    List<NetBenchPersistentData> residents = null;
                    foreach (NetBenchPersistentData pdu in persistentData.Values) {
                        if (pdu.localToShard) {
                            if (pdu.shardChannel == _myShardChannel) {
                                if (residents == null) {
                                    residents = new List<NetBenchPersistentData>();
                                }
                                residents.Add(pdu);
                                // The back-reference is cleared here, so PersistentDataRemove
                                // below skips Rem, which would otherwise reserialize a collection
                                // that is about to be discarded.
                                pdu.collection = null;
                                pdu.hasCollection = false;
                            }
                        }
                    }
                    if (pduCollections.ContainsKey(_myShardChannel)) {
                        pduCollections.Remove(_myShardChannel);
                    }
                    if (residents != null) {
                        foreach (NetBenchPersistentData pdu in residents) {
                            // Queued in the same form as a received PersistentDataRemove, with
                            // this client's id in from, so game code handles the drop like any
                            // other removal.
                            dataPackets.Add(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = BitConverter.GetBytes(pdu.id), from = myClientID });
                            PersistentDataRemove(pdu.id);
                        }
                    }
                }
            }

            // -1 is logged as a disconnection error, but the value is still stored below.
            if (value == -1) {
                Debug.LogError("Disconnected");
            }

            _myShardChannel = value;
        }
    }


    private bool addNewVersion = false;

    /// <summary>
    /// Channel ids are assigned in Start in the order AddChannel is called. Host and client run the
    /// same Start, so a given id means the same QoS type on both ends.
    /// </summary>
    public byte m_Channel_ReliableSequenced;
    public byte m_Channel_ReliableStateUpdate;
    public byte m_Channel_UnreliableSequenced;
    public byte m_Channel_UnreliableStateUpdate;
    public byte m_Channel_ReliableFile;
    public byte m_Channel_ReliableCache;
    public byte m_Channel_Reliable;
    public byte m_Channel_Unreliable;

    /// <summary>
    /// Built once in Start. Join and ServerStart pass it to AddHost, and the Data relay reads
    /// channel QoS types back from its DefaultConfig.
    /// </summary>
    private HostTopology m_HostTopology;

    [Space]
    public Mode mode;
    private Vector2 scrollView;
    /// <summary>
    /// Counts relayed sends on the host; OnGUI sets it back to 0 each time it draws the server
    /// panel.
    /// </summary>
    public int relayActivity;
    public string myPublicIP;
    private bool showFlags;
    /// <summary>
    /// Last id handed out by AllocationRequest, shown in the server UI; each request searches again
    /// from 0.
    /// </summary>
    private int nextAvailPDUId;
    private int soughtAvailId;
    /// <summary>
    /// Seconds left until the next quota relief. Update counts it down and sets it back to 1 after
    /// each relief.
    /// </summary>
    internal float quotaDeplete;
    private string serverMsg;
    private bool __running;

    /// <summary>
    /// Log lines shown in the UI's log pane; Log trims it from the front.
    /// </summary>
    private LinkedList<string> stored = new LinkedList<string>();
    public bool simulateBadConnection = false;
    /// <summary>
    /// A y of positive infinity scrolls the view to its bottom; LogScroll sets it again after each
    /// new line.
    /// </summary>
    private Vector2 logPosition = new Vector2() { x = 0f, y = float.PositiveInfinity };
    private Vector2 pListPosition = new Vector2() { x = 0f, y = float.PositiveInfinity };
    public string hostPort = "54321";
    public string joinIP = "127.0.0.1";
    public bool showUI = true;
    public bool allowHosting = true;
    public bool allowJoining = true;
    private string addingNewVersion = "";
    private string addingNewFlag = "";
    /// <summary>
    /// Device hash to display name. The host caches its lookups here, and clients store the names
    /// they are told.
    /// </summary>
    internal SortedDictionary<string, string> identifiedHshes = new SortedDictionary<string, string>();
    /// <summary>
    /// Host side: PDUs flagged by PDUtoCollection, or restored with hasCollection, that wait to be
    /// packed. CompileFrozenPDUs packs them once no client is connected.
    /// </summary>
    private List<NetBenchPersistentData> pendingPDUsToFreeze = new List<NetBenchPersistentData>();

    /// <summary>
    /// Set when the user joins through JoinUI. While it is true, ResetIPnPort keeps the typed
    /// address instead of restoring the defaults.
    /// </summary>
    public bool customUsed {
        get;
        set;
    }

    /// <summary>
    /// Handle of the running CompileFrozenPDUs coroutine, or null when none runs. Update starts a
    /// compile only when this is null.
    /// </summary>
    private Coroutine compilingPDUs;
    /// <summary>
    /// Number of PDUs processed in the current compile, shown in the progress label; reset to 0
    /// when the compile ends or is stopped.
    /// </summary>
    private int compiledPDUs = 0;

    /// <summary>
    /// Replaces any earlier instance, loads lastsession.json if it exists, and builds the channel
    /// layout. On a build that allows hosting, it then either restores the session after a restart
    /// or processes the command-line arguments.
    /// </summary>
    private void Start() {
        if (globalNetBench != null) {
            if (globalNetBench != this) {
                globalNetBench.ShutDown();
                Destroy(globalNetBench.gameObject);
                globalNetBench = this;
            }
        }

        // lastSession stays null when the file is missing or cannot be parsed, and that hides the
        // restore button in OnGUI.
        if (File.Exists(Application.dataPath + "/../lastsession.json")) {
            try {
                lastSession = JsonUtility.FromJson<SessionInfo>(File.ReadAllText(Application.dataPath + "/../lastsession.json"));
            }catch {
                Log("lastsession.json file found, but could not be read!");
            }
        }

        // The order of these AddChannel calls fixes the numeric channel ids. The Data relay
        // compares incoming ids against these fields, so the order has to match on both ends.
        ConnectionConfig config = new ConnectionConfig();
        m_Channel_ReliableSequenced = config.AddChannel(QosType.ReliableSequenced);
        m_Channel_ReliableFile = config.AddChannel(QosType.ReliableSequenced);
        m_Channel_ReliableCache = config.AddChannel(QosType.ReliableSequenced);
        m_Channel_ReliableStateUpdate = config.AddChannel(QosType.ReliableStateUpdate); //Unity: This is for state updates which are important to be reliably delivered, but only the last sent state update on each channel is important and all others in the queue can be safely dropped.
        m_Channel_UnreliableSequenced = config.AddChannel(QosType.UnreliableSequenced);
        m_Channel_UnreliableStateUpdate = config.AddChannel(QosType.StateUpdate);
        m_Channel_Reliable = config.AddChannel(QosType.Reliable);
        m_Channel_Unreliable = config.AddChannel(QosType.Unreliable);
        // The value is in milliseconds: a peer that stays silent for 10 seconds is dropped.
        config.DisconnectTimeout = 10000;
        // Allows up to 64 simultaneous connections on this host.
        m_HostTopology = new HostTopology(config, 64);

        if (allowHosting) {
            // Raises the frame cap to 480, which also raises how often Update polls the transport.
            Application.targetFrameRate = 480;
            if (restarted) {
                RestorePrevious();
            }else {
                List<string> params_ = null;
                string[] args = System.Environment.GetCommandLineArgs();
                // Arguments other than -a and -ar are collected for ArgCorutine. The first element
                // is the program path, which also lands in the list and matches no option there;
                // -ar restores the saved session at once.
                foreach (var str in args) {
                    switch (str) {
                        case "-a":
                            //skip console arguments
                            continue;
                        case "-ar":
                            RestorePrevious();
                            continue;
                    }
                    if (params_ == null) {
                        params_ = new List<string>();
                    }
                    params_.Add(str);
                }
                if (params_.Count > 0) {
                    StartCoroutine(ArgCorutine(params_));
                }
            }
        }

        // Cleared so that a later scene load that is not a restart parses command-line arguments
        // again.
        restarted = false;
    }

    /// <summary>
    /// Waits for the end of a frame, then splits each argument once at its first colon, and waits
    /// another frame end after each one. Only -ac is recognized while not running; its value is
    /// split again into a port and a password, so "-ac:7777:pw" gives the port 7777 and the
    /// password "pw".
    /// </summary>
    private IEnumerator ArgCorutine(List<string> args) {
        yield return new WaitForEndOfFrame();

        foreach (var str in args) {
            char[] delimiterChars = new char[] { ':' };
            var parameters = str.Split(delimiterChars, 2);

            switch (parameters[0]) {
                case "-ac":
                    if (!running && allowHosting) {
                        parameters = parameters[1].Split(delimiterChars);
                        if (parameters.Length == 2) {
                            int portParse = 0;
                            int.TryParse(parameters[0], out portParse);
                            string pass = parameters[1];
                            
                        }
                    }
                    break;
                default:
                    break;
            }

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// While running, drains every pending transport event this frame and then does the periodic
    /// work: it relieves byte quotas, sends up to ten queued file relays and ages timed PDUs. On
    /// the host it also removes expired PDUs and starts cold-storage compilation when no client is
    /// connected.
    /// </summary>
    private void Update() {
        if (_running) {
            globalNetBench = this;
            int hostId, connectionId, channelId;
            // One 4096-byte buffer is reused for every Receive in this loop. OnData copies out the
            // bytes it needs, so the next receive can overwrite the buffer.
            byte[] buffer = new byte[4096];
            int dataSize;
            byte error;
            NetworkEventType recData = NetworkEventType.Nothing;
            // Counts the Receive calls made this frame, including the final one that returns
            // Nothing.
            queSize = 0;
            // The loop ends only when Receive returns Nothing, so every queued event is handled
            // within the same frame.
            do {
                queSize++;
                recData = NetworkTransport.Receive(out hostId, out connectionId, out channelId, buffer, buffer.Length, out dataSize, out error);
                switch (recData) {
                    case NetworkEventType.ConnectEvent:
                        OnConnect(hostId, connectionId, (NetworkError)error);
                        break;
                    case NetworkEventType.DataEvent:
                        OnData(hostId, connectionId, channelId, buffer, dataSize, (NetworkError)error);
                        break;
                    case NetworkEventType.Nothing:
                        break;
                    case NetworkEventType.DisconnectEvent:
                        OnDisconnect(hostId, connectionId, (NetworkError)error);
                        // After the disconnect handler runs, a ConnTerminated packet is queued for
                        // game code and the PDUs owned by that connection are disowned.
                        NetBenchPacket terminated = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.ConnTerminated };
                        dataPackets.Add(terminated);
                        FlushClientPDUs(connectionId);
                        break;
                    default:
                        Debug.LogError("Unknown network message type received: " + recData.ToString());
                        break;
                }
            } while (recData != NetworkEventType.Nothing);

            // quotaDeplete falls by one unit per second. When it reaches 0, every connected and
            // historic client has 72 relieved from its byteQuota and the timer restarts at 1,
            // which works out to 72 per second.
            quotaDeplete = Mathf.MoveTowards(quotaDeplete, 0f, Time.deltaTime);
            foreach (NetBenchClient client in clients.Values) {
                // Each client's forced relay queue is delivered on every frame, whatever the quota
                // timer shows.
                client.DeliverForcedRelayQue();
                if (quotaDeplete == 0f) {
                    client.RelieveByteQuota(72);
                }
            }
            if (quotaDeplete == 0f) {
                foreach (NetBenchClient client in clientHistory.Values) {
                    client.RelieveByteQuota(72);
                }
                quotaDeplete = 1f;
            }

            // Sends at most ten file relays per frame. NoResources sets sentCount to 11, which
            // ends the batch and leaves that packet and later ones queued for the next frame. Any
            // other error takes the packet off the queue without counting it.
            LinkedList<NetBenchPacket> relayed = null;
            int sentCount = 0;
            foreach (NetBenchPacket relay in forcedFileRelay) {
                if (sentCount < 10) {
                    NetworkError relayError = SendReliableFile(relay, relay.to);
                    switch (relayError) {
                        case NetworkError.Ok:
                            sentCount++;
                            if (relayed == null) {
                                relayed = new LinkedList<NetBenchPacket>();
                            }
                            relayed.AddLast(relay);
                            break;
                        case NetworkError.NoResources:
                            sentCount = 11;
                            break;
                        default:
                            if (relayed == null) {
                                relayed = new LinkedList<NetBenchPacket>();
                            }
                            relayed.AddLast(relay);
                            break;
                    }
                } else {
                    break;
                }
            }
            // Sent packets are removed after the loop because the linked list cannot change while
            // it is being enumerated.
            if (relayed != null) {
                foreach (NetBenchPacket relay in relayed) {
                    forcedFileRelay.Remove(relay);
                }
            }

            List<int> expired = null;
            // Timed PDUs lose deltaTime of life each frame on both host and client, but only the
            // host collects the ones that reach exactly 0.
            foreach (KeyValuePair<int, NetBenchPersistentData> kv in persistentDataUpdate) {
                NetBenchPersistentData pdu = kv.Value;
                if (pdu.life > 0f) {
                    pdu.life = Mathf.MoveTowards(pdu.life, 0f, Time.deltaTime);
                    if (mode == Mode.Server) {
                        if (pdu.life == 0f) {
                            if (expired == null) {
                                expired = new List<int>();
                            }
                            expired.Add(kv.Key);
                        }
                    }
                }
            }
            // Expired ids are removed after the enumeration for the same reason. One packet object
            // is reused with to rewritten for each client, which works because Send compresses it
            // to bytes straight away.
            if (mode == Mode.Server) {
                if (expired != null) {
                    foreach (int id in expired) {
                        PersistentDataRemove(id);
                        Log("Persistent data expired: " + id);
                        NetBenchPacket removal = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = BitConverter.GetBytes(id), from = myClientID };
                        foreach (NetBenchClient client in clients.Values) {
                            removal.to = client.id;
                            Send(removal, m_Channel_ReliableSequenced, client.id);
                            relayActivity++;
                        }
                    }
                }
                // Cold-storage compilation starts only when no client is connected, no compile is
                // already running and at least one PDU is waiting.
                if (clients.Count == 0 && compilingPDUs == null) {
                    if (pendingPDUsToFreeze.Count > 0) {
                        compilingPDUs = StartCoroutine(CompileFrozenPDUs());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Groups the waiting PDUs by creatorID and adds each non-garbage one to a collection,
    /// reserializing at once. New connections are blocked while this runs, and the previous block
    /// setting is restored at the end.
    /// </summary>
    private IEnumerator CompileFrozenPDUs() {
        bool oldIncConn = blockIncomingConnections;
        blockIncomingConnections = true;
        Log("Adding " + pendingPDUsToFreeze.Count + " to cold storage");

        // Grouping by creator makes consecutive AddPDU calls reuse the same collection, because
        // AddPDU only picks a collection whose first PDU has the same creatorID.
        Dictionary<string, List<NetBenchPersistentData>> sortedByUser = new Dictionary<string, List<NetBenchPersistentData>>();
        foreach (NetBenchPersistentData chosen in pendingPDUsToFreeze) {
            List<NetBenchPersistentData> uList = null;
            if (!sortedByUser.TryGetValue(chosen.creatorID, out uList)) {
                uList = new List<NetBenchPersistentData>();
                sortedByUser.Add(chosen.creatorID, uList);
            }
            uList.Add(chosen);
        }

        int manyAdded = 0;
        foreach (List<NetBenchPersistentData> uList in sortedByUser.Values) {
            foreach (NetBenchPersistentData chosen in uList) {
                manyAdded++;
                if (!chosen.garbage) {
                    PDUCollection.AddPDU(chosen, true);
                }
                // With 250 waiting PDUs this yields after the 100th and the 200th, so the work
                // spans three frames while OnGUI shows compiledPDUs rising.
                if (manyAdded == 100) {
                    manyAdded = 0;
                    yield return null;
                }
                compiledPDUs++;
            }
        }

        // The list has to be cleared here, because Update starts another compile whenever the list
        // is non-empty and nobody is connected.
        pendingPDUsToFreeze.Clear();
        compilingPDUs = null;
        blockIncomingConnections = oldIncConn;
        compiledPDUs = 0;
    }

    /// <summary>
    /// Stops a compile that is in progress and resets its counter; ShutDown clears the waiting list
    /// separately.
    /// </summary>
    private void CompilingPDUs_Stop() {
        if (compilingPDUs != null) {
            StopCoroutine(compilingPDUs);
            compilingPDUs = null;
        }
        compiledPDUs = 0;
    }

    /// <summary>
    /// With autoPurgePackets on, clears dataPackets at the end of each frame. A running client
    /// keeps the queue until IDget has given it an id, so earlier packets survive until that frame.
    /// The host starts its periodic session save here the first time.
    /// </summary>
    private void LateUpdate() {
        if (autoPurgePackets) {
            if (running) {
                switch (mode) {
                    case Mode.Server:
                        if (lastSessionPeriodicSave_Rutine == null) {
                            lastSessionPeriodicSave_Rutine = StartCoroutine(LastSession_PeriodicSave());
                        }
                        if (dataPackets.Count > 0) {
                            dataPackets.Clear();
                        }
                        break;
                    case Mode.Client:
                        if (myClientID != -1) {
                            if (dataPackets.Count > 0) {
                                dataPackets.Clear();
                            }
                        }
                        break;
                }
            } else {
                if (dataPackets.Count > 0) {
                    dataPackets.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Shard channel to (collection hash to collection). A collection is listed under its current
    /// hashID, and DeepReserialize moves it when the hash changes.
    /// </summary>
    internal Dictionary<int, Dictionary<string, PDUCollection>> pduCollections = new Dictionary<int, Dictionary<string, PDUCollection>>();
    /// <summary>
    /// Client id to its running SendingPDUData coroutine. InitialPDUBroadcast stops the old
    /// coroutine before adding a new one, so each client has at most one.
    /// </summary>
    private Dictionary<int, Coroutine> pduBroadcastQue = new Dictionary<int, Coroutine>();

    /// <summary>
    /// Packs a group of PDUs from one shard into one byte blob whose CRC32 gives its hashID.
    /// Clients can then fetch the whole group as the cached file named after that hash with a .pcol
    /// extension, instead of receiving each PDU on its own.
    /// </summary>
    public class PDUCollection {
        /// <summary>
        /// Null or empty until the first serialization; after that it is the key under which the
        /// collection sits in pduCollections[shard].
        /// </summary>
        public string hashID;
        public int shard;
        public LinkedList<NetBenchPersistentData> pdus = new LinkedList<NetBenchPersistentData>();
        /// <summary>
        /// Blob written by ReSerialize; null before that and for a moment inside DeepReserialize.
        /// </summary>
        public byte[] data;

        /// <summary>
        /// True for an empty collection, or when its first PDU has the given creatorID. A
        /// collection whose first PDU came from creator "A" accepts more "A" PDUs but refuses "B".
        /// </summary>
        public bool CreatorCompatible(string compareWith) {
            if (pdus != null) {
                if (pdus.Count > 0) {
                    return pdus.First.Value.creatorID == compareWith;
                }
            }
            return true;
        }

        //Data must be recompiled into bytes for transport, or already on disk
        public void Add(NetBenchPersistentData pdu, bool reserializeImmediately = false) {
            // Adding a PDU that is already in this list does nothing. A PDU that belongs to
            // another collection is first removed from it, reserializing that one too when asked,
            // so this path keeps a PDU in a single collection.
            if (!pdus.Contains(pdu)) {
                if (pdu.collection != null) {
                    pdu.collection.Rem(pdu, reserializeImmediately);
                }
                pdus.AddLast(pdu);
                pdu.collection = this;
                pdu.hasCollection = true;
                if (reserializeImmediately) {
                    DeepReserialize();
                }
            }
        }


        /// <summary>
        /// Does nothing when the PDU is not in the list. Otherwise it clears the PDU's
        /// back-reference and, when asked, rebuilds the blob and the hash.
        /// </summary>
        public void Rem(NetBenchPersistentData pdu, bool reserializeImmediately = false) {
            if (pdus.Contains(pdu)) {
                pdu.collection = null;
                pdu.hasCollection = false;
                pdus.Remove(pdu);
                if (reserializeImmediately) {
                    DeepReserialize();
                }
            }
        }

        /// <summary>
        /// Rebuilds the blob and moves the collection in pduCollections to its new hash. The old
        /// key is removed only if it still points at this object, ReSerialize then computes the new
        /// hash, and on the host any streams of the old file get a CacheBuildAbort before the new
        /// key is registered.
        /// </summary>
        internal void DeepReserialize() {

            // True when the collection already had a hash, meaning an older blob under that name
            // may already be streaming to clients.
            bool wasOnDisk = false;
            string oldhashIdHash = hashID;

            data = null;
            switch (hashID) {
                case null:
                case "":
                    break;
                default:
                    wasOnDisk = true;
                    if (globalNetBench != null) {
                        Dictionary<string, NetBench.PDUCollection> col = null;
                        if (globalNetBench.pduCollections.TryGetValue(shard, out col)) {
                            PDUCollection pcol = null;
                            if (col.TryGetValue(hashID, out pcol)) {
                                // Removed only while the slot holds this very object, so a
                                // different collection under the same hash keeps its entry.
                                if (pcol == this) {
                                    col.Remove(hashID);
                                }
                            }
                        }
                    }
                    break;
            }

            ReSerialize();

            if (globalNetBench != null) {
                // Only the host aborts streams. The abort carries the old hash written with
                // BinaryWriter, so the receiver can read it back with ReadString.
                if (globalNetBench.localConnectionIndex == 0) {
                    if (wasOnDisk) {
                        // When the hash has not changed, running streams are left alone.
                        if (hashID != oldhashIdHash) {
                            LinkedList<int> otherClients = null;
                            if (globalNetBench.cacheBroadcastJobs.TryGetValue(oldhashIdHash, out otherClients)) {

                                byte[] bts = null;
                                using (MemoryStream ms = new MemoryStream()) {
                                    using (BinaryWriter bw = new BinaryWriter(ms)) {
                                        bw.Write(oldhashIdHash);
                                    }
                                    bts = ms.ToArray();
                                    ms.Flush();
                                }

                                // Loops over a copy because CacheBroadcastRutineRemoveForUser
                                // removes ids from this same list.
                                foreach (int cl in new List<int>(otherClients)) {
                                    globalNetBench.CacheBroadcastRutineRemoveForUser(cl, oldhashIdHash);
                                    globalNetBench.Log("PDU collection broadcast cancelled");
                                    NetBenchPacket nbp = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheBuildAbort, to = cl, data1 = bts };
                                    globalNetBench.Send(nbp, globalNetBench.m_Channel_ReliableCache, cl);
                                }

                            }
                        }
                    }
                }
                // Registers under the new hash and creates the shard map on first use. If another
                // collection already holds that hash, this one is left out of the map and an error
                // is logged.
                if (!globalNetBench.pduCollections.ContainsKey(shard)) {
                    globalNetBench.pduCollections.Add(shard, new Dictionary<string, PDUCollection>());
                }
                if (!globalNetBench.pduCollections[shard].ContainsKey(hashID)) {
                    globalNetBench.pduCollections[shard].Add(hashID, this);
                }else {
                    globalNetBench.Log("ERROR: Cannot cache a new PDU collection because one already exists for " + hashID);
                }
            }
        }

        /// <summary>
        /// Writes an int 0 first, then for each non-garbage PDU its id, destinedId, owner, creator,
        /// localToShard, lockedToID, shardChannel and three length-prefixed byte arrays.
        /// PDUCollectionBytesToPDUs reads this layout back in the same order, so both have to
        /// change together.
        /// </summary>
        internal void ReSerialize() {
            using (MemoryStream ms = new MemoryStream()) {
                using (BinaryWriter bw = new BinaryWriter(ms)) {
                    bw.Write(0); //data flag
                    foreach (NetBenchPersistentData ent in pdus) {
                        if (ent.garbage) {
                            continue;
                        }
                        bw.Write(ent.id);
                        bw.Write(ent.destinedId);
                        bw.Write(ent.owner);
                        // A null or empty creatorID is written as -1. Otherwise its length goes
                        // out as an int, followed by BinaryWriter's own length-prefixed string;
                        // the reader treats the int only as a presence marker. For "ab" that is
                        // int 2, then the prefix byte 2, then 'a' and 'b'.
                        switch (ent.creatorID) {
                            case null:
                            case "":
                                bw.Write(-1);
                                break;
                            default:
                                bw.Write(ent.creatorID.Length);
                                bw.Write(ent.creatorID);
                                break;
                        }
                        bw.Write(ent.localToShard);
                        bw.Write(ent.lockedToID);
                        bw.Write(ent.shardChannel);
                        // An empty array is written as -1 just like null, so after a round trip it
                        // comes back as null rather than empty.
                        if (ent.data0 != null) {
                            if (ent.data0.Length != 0) {
                                bw.Write(ent.data0.Length);
                                bw.Write(ent.data0);
                            } else {
                                bw.Write(-1);
                            }
                        } else {
                            bw.Write(-1);
                        }
                        if (ent.data1 != null) {
                            if (ent.data1.Length != 0) {
                                bw.Write(ent.data1.Length);
                                bw.Write(ent.data1);
                            } else {
                                bw.Write(-1);
                            }
                        } else {
                            bw.Write(-1);
                        }
                        if (ent.data2 != null) {
                            if (ent.data2.Length != 0) {
                                bw.Write(ent.data2.Length);
                                bw.Write(ent.data2);
                            } else {
                                bw.Write(-1);
                            }
                        } else {
                            bw.Write(-1);
                        }
                    }
                }
                data = ms.ToArray();
            }
            // hashID is the CRC32 of the finished blob, formatted with a format string built from
            // two character codes. Identical contents give the same name, and changed contents
            // normally give a new one.
            hashID = Crc32.Compute(data).ToString(Char.ConvertFromUtf32(0x78) + Char.ConvertFromUtf32(0x38));
        }

        /// <summary>
        /// First fixes a stale back-reference. A PDU with no collection then goes to the first
        /// collection in its shard that is under the size limit and creator-compatible, or to a new
        /// collection if none fits.
        /// </summary>
        internal static void AddPDU(NetBenchPersistentData chosen, bool reserializeImmediately = true) {

            if (globalNetBench != null) {
                if (chosen.collection != null) {
                    // A reference whose list no longer holds the PDU is dropped, so the PDU counts
                    // as unassigned.
                    if (!chosen.collection.pdus.Contains(chosen)) {
                        chosen.collection = null;
                        chosen.hasCollection = false;
                    } else {
                        chosen.hasCollection = true;
                    }
                }

                if (chosen.collection == null) {
                    //pool up a collection
                    Dictionary<string, PDUCollection> col = null;
                    if (!globalNetBench.pduCollections.TryGetValue(chosen.shardChannel, out col)) {
                        col = new Dictionary<string, PDUCollection>();
                        globalNetBench.pduCollections.Add(chosen.shardChannel, col);
                    }
                    PDUCollection col2 = null;
                    foreach (KeyValuePair<string, PDUCollection> kvp in col) {
                        // The limit is 500 * 1024 = 512,000 bytes of serialized blob. Dictionary
                        // order decides which of several qualifying collections is used.
                        if (kvp.Value.data.Length < (500 * 1024) && kvp.Value.CreatorCompatible(chosen.creatorID)) {
                            col2 = kvp.Value;
                            break;
                        }
                    }
                    // A new collection is not put into pduCollections here. DeepReserialize
                    // registers it when Add runs with reserializeImmediately; with false it is
                    // reachable only through the PDU's collection field.
                    if (col2 == null) {
                        col2 = new PDUCollection();
                        col2.shard = chosen.shardChannel;
                        globalNetBench.Log("New PDU collection created...");
                    }
                    col2.Add(chosen, reserializeImmediately);
                }
            }
        }
        /// <summary>
        /// When the PDU is in the list, it is removed with reserialization, so the owning
        /// collection gets a new hash and is registered again.
        /// </summary>
        internal static void RemPDU(NetBenchPersistentData chosen) {
            if (chosen.collection != null) {
                chosen.collection.Rem(chosen, true);
            }
        }

    }

    /// <summary>
    /// Drops unfinished cache uploads locked to fromID, that is, cachedData entries still being
    /// built whose lockedToID matches. The keys are collected first because cachedData cannot
    /// change during enumeration.
    /// </summary>
    public void ClientPartialPDUDeletion(int fromID) {
        List<string> marked = null;
        foreach (KeyValuePair<string, NetBenchPersistentData> kv in cachedData) {
            if (kv.Value.beingBuilt) {
                if (kv.Value.lockedToID == fromID) {
                    if (marked == null) {
                        marked = new List<string>();
                    }
                    marked.Add(kv.Key);
                    Log("Deleting partial cache PDU: " + kv.Key);
                }
            }
        }
        if (marked != null) {
            foreach (string strr in marked) {
                cachedData.Remove(strr);
            }
        }
    }

    /// <summary>
    /// Named booleans shared with clients; OnConnect sends each one to a newly connected client.
    /// </summary>
    public Dictionary<string, bool> serverFlags {
        get {
            if (_serverFlags == null) {
                _serverFlags = new Dictionary<string, bool>();
            }
            return _serverFlags;
        }
    }
    public Dictionary<string, int> serverInts {
        get {
            if (_serverInts == null) {
                _serverInts = new Dictionary<string, int>();
            }
            return _serverInts;
        }
    }
    /// <summary>
    /// Loaded from lastsession.json in Start, replaced by SaveAsLastSession and read by
    /// RestorePrevious.
    /// </summary>
    public SessionInfo lastSession {
        get; set;
    }
    /// <summary>
    /// Defaults to the session name "NetBench Session" and an empty admin password. AdminLogin
    /// refuses every login while the password is empty.
    /// </summary>
    public NetBenchServerInfo serverInfo {
        get {
            if (_serverInfo == null) {
                _serverInfo = new NetBenchServerInfo() { sessionName = "NetBench Session", adminPassword = "" };
            }
            return _serverInfo;
        }
    }
    /// <summary>
    /// Data packets relayed on the reliable file channel; Update sends at most ten of them per
    /// frame.
    /// </summary>
    public LinkedList<NetBenchPacket> forcedFileRelay {
        get {
            if (_forcedFileRelay == null) {
                _forcedFileRelay = new LinkedList<NetBenchPacket>();
            }
            return _forcedFileRelay;
        }
    }
    /// <summary>
    /// OnConnect checks this list by IP, and CHStore checks it by device hash.
    /// </summary>
    public List<ClientRecord> bannedClients {
        get {
            if (_bannedClients == null) {
                _bannedClients = new List<ClientRecord>();
            }
            return _bannedClients;
        }
    }
    [Space]
    public bool forceSequencedRelay = true;
    [Space]
    public bool logEvents = false;
    private int queSize = 0;

    public string version {
        get {
            return _version;
        }
    }

    public List<NetBenchPacket> dataPackets {
        get {
            if (_dataPackets == null) {
                _dataPackets = new List<NetBenchPacket>();
            }
            return _dataPackets;
        }
    }

    public Dictionary<int, NetBenchClient> clients {
        get {
            if (_clients == null) {
                _clients = new Dictionary<int, NetBenchClient>();
            }
            return _clients;
        }
    }

    public Dictionary<int, NetBenchPersistentData> tickets {
        get {
            if (_tickets == null) {
                _tickets = new Dictionary<int, NetBenchPersistentData>();
            }
            return _tickets;
        }
    }

    public Dictionary<int, NetBenchPersistentData> persistentData {
        get {
            if (_persistentData == null) {
                _persistentData = new Dictionary<int, NetBenchPersistentData>();
            }
            return _persistentData;
        }
    }

    public Dictionary<int, NetBenchPersistentData> persistentDataUpdate {
        get {
            if (_persistentDataUpdate == null) {
                _persistentDataUpdate = new Dictionary<int, NetBenchPersistentData>();
            }
            return _persistentDataUpdate;
        }
    }

    public Dictionary<string, NetBenchPersistentData> cachedData {
        get {
            if (_cachedData == null) {
                _cachedData = new Dictionary<string, NetBenchPersistentData>();
            }
            return _cachedData;
        }
    }

    public Dictionary<string, NetBenchPersistentData> pendingCachedDataUpload {
        get {
            if (_pendingCachedDataUpload == null) {
                _pendingCachedDataUpload = new Dictionary<string, NetBenchPersistentData>();
            }
            return _pendingCachedDataUpload;
        }
    }

    public Dictionary<string, NetBenchPersistentData> pendingCachedDataDownload {
        get {
            if (_pendingCachedDataDownload == null) {
                _pendingCachedDataDownload = new Dictionary<string, NetBenchPersistentData>();
            }
            return _pendingCachedDataDownload;
        }
    }

    public Dictionary<string, LinkedList<int>> cacheBroadcastJobs {
        get {
            if (_cacheBroadcastJobs == null) {
                _cacheBroadcastJobs = new Dictionary<string, LinkedList<int>>();
            }
            return _cacheBroadcastJobs;
        }
    }

    public Dictionary<string, LinkedList<int>> pendingDataToReceiveOnServer {
        get {
            if (_pendingDataToReceiveOnServer == null) {
                _pendingDataToReceiveOnServer = new Dictionary<string, LinkedList<int>>();
            }
            return _pendingDataToReceiveOnServer;
        }
    }

    /// <summary>
    /// The host keeps its cache inside a folder named after the session, so different sessions do
    /// not share files, while a client uses the bare folder. For the session "NetBench Session" the
    /// host's files live under persistentDataPath/NetBench Session/ntcache/files/.
    /// </summary>
    private string ntCacheDir {
        get {
            if (localConnectionIndex == 0) {
                return serverInfo.sessionName + "/" + _ntCacheDir;
            } else {
                return _ntCacheDir;
            }
        }
    }

    /// <summary>
    /// Resolves both paths with Path.GetFullPath and compares prefixes, so a name such as "../x"
    /// that resolves outside the files folder is rejected. The root keeps its trailing separator,
    /// so a sibling folder whose name merely starts with "files" does not pass either.
    /// </summary>
    private bool InsideCacheFiles(string path) {
        string root = Path.GetFullPath(Application.persistentDataPath + "/" + ntCacheDir + "/files/");
        return Path.GetFullPath(path).StartsWith(root);
    }

    /// <summary>
    /// Finishes an upload the host has fully received. It unlocks the entry, writes data0 to the
    /// files folder under the filename, drops the uploader's stream tracking and starts the fetches
    /// that arrived while the file was still being built.
    /// </summary>
    private void PendingUPD_DoneOnServer(NetBenchPersistentData upd, string filename, int issuingClient) {
        //toggle off build mode
        upd.lockedToID = 0;
        upd.beingBuilt = false;
        upd.buildProgress = 0;

        //write away to disk
        string cache_dir = Application.persistentDataPath + "/" + ntCacheDir + "/files/";
        string full_path = cache_dir + "/" + filename;
        // A rejected name stops here, after the entry was already unlocked, so nothing is written
        // to disk.
        if (!InsideCacheFiles(full_path)) {
            Log("ERROR: Cache ID " + filename + " is not a valid file name.");
            return;
        }
        // A filename may contain subfolders, so the parent folder of the final path is created
        // first.
        string path_to_make = Path.GetDirectoryName(full_path);
        if (!Directory.Exists(path_to_make)) {
            Directory.CreateDirectory(path_to_make);
        }
        File.WriteAllBytes(cache_dir + filename, upd.data0);
        Log("Cache for " + filename + " built and ready to be used.");

        //delete stream file entry
        if (upd.pendingStreams.ContainsKey(issuingClient)) {
            upd.pendingStreams.Remove(issuingClient);
        }

        //are there any clients waiting that wanted to receive this thing but couldn't do it at the time?
        LinkedList<int> others = null;
        pendingDataToReceiveOnServer.TryGetValue(filename, out others);

        // Each waiting receiver gets its own stream. The waiting list is removed afterwards, so a
        // later upload under the same name starts with an empty list.
        if (others != null) {
            foreach (int js in others) {
                CacheBroadcastProcess(upd, filename, js);
            }
            Log("Resumed pending cache broadcast jobs for " + filename);
            pendingDataToReceiveOnServer.Remove(filename);
        }
    }

    /// <summary>
    /// Finishes a download on a client by moving the entry from the pending downloads into
    /// cachedData. A .pcol file is also written to disk, unpacked into PDUs and registered as a
    /// collection; the last chunk packet is then queued for game code.
    /// </summary>
    private void PendingUPD_DoneOnclient(NetBenchPersistentData upd, string index, NetBenchPacket packet) {
        //toggle off build mode
        upd.lockedToID = 0;
        upd.beingBuilt = false;
        upd.buildProgress = 0;

        //delete stream file entry
        if (upd.pendingStreams.ContainsKey(packet.from)) {
            upd.pendingStreams.Remove(packet.from);
        }

        pendingCachedDataDownload.Remove(index);
        if (cachedData.ContainsKey(index)) {
            cachedData.Remove(index);
        }
        cachedData.Add(index, upd);

        // The .pcol extension marks a PDU collection. Passing shard -1 to PDUCollectionBytesToPDUs
        // makes the collection take its shard from the PDUs it contains.
        if (Path.GetExtension(index) == ".pcol") {
            string cache_dir = Application.persistentDataPath + "/" + ntCacheDir + "/files";
            string full_path = cache_dir + "/" + index;
            if (!Directory.Exists(cache_dir)) {
                Directory.CreateDirectory(cache_dir);
            }
            File.WriteAllBytes(full_path, upd.data0);
            //PDU collections need to be reinterpreted from bytes to individual objects which will be cached
            //then, all relevant collection lists must be attached with their proper entities, when appropriate
            PDUCollection recol = PDUCollectionBytesToPDUs(upd.data0, -1);

            Dictionary<string, PDUCollection> col = null;
            if (!pduCollections.TryGetValue(recol.shard, out col)) {
                col = new Dictionary<string, PDUCollection>();
                pduCollections.Add(recol.shard, col);
            }
            string recolIndex = Path.GetFileNameWithoutExtension(index);
            // The collection is keyed by the file name without its extension, which is the hash
            // the host sent. If that name is already present, the existing collection stays.
            if (!col.ContainsKey(recolIndex)) {
                col.Add(recolIndex, recol);
            }
        }

        dataPackets.Add(packet);
        Log("Cache for " + index + " built and ready to be used.");
    }

    //called after someone asks for this cache
    private void CacheBroadcastProcess(NetBenchPersistentData cpd, string filename, int userID = 1) {
        //cache
        NetBenchPersistentData cache = null;
        // Starts streaming filename to userID. It reuses or creates a cachedData entry, defers the
        // request on the host while that entry is still being uploaded, and skips it when a stream
        // of this file to this receiver is already listed. The default userID of 1 is the value
        // the send helpers use for the server connection.
        cachedData.TryGetValue(filename, out cache);
        // The new entry shares cpd's data0 array instead of copying it.
        if (cache == null) {
            cache = new NetBenchPersistentData();
            cache.data0 = cpd.data0;
            cachedData.Add(filename, cache);
        } else {
            if (localConnectionIndex == 0) {//and its a server
                if (cache.beingBuilt) {
                    LinkedList<int> pendingsV = null;
                    pendingDataToReceiveOnServer.TryGetValue(filename, out pendingsV);
                    if (pendingsV == null) {
                        pendingsV = new LinkedList<int>();
                        pendingDataToReceiveOnServer.Add(filename, pendingsV);
                    }
                    if (!pendingsV.Contains(userID)) {
                        pendingsV.AddLast(userID);
                    }
                    Log("Cannot stream data: still waiting to completely receive it.");
                    return;
                }
            }
        }

        bool ok = true;
        LinkedList<int> clients = null;
        cacheBroadcastJobs.TryGetValue(filename, out clients);

        if (clients != null) {
            if (clients.Contains(userID)) {
                ok = false;
            }
        }

        // The receiver is listed before its coroutine starts. A stored coroutine for the same user
        // and file is stopped and replaced, so each pair has one coroutine at most.
        if (ok) {
            if (clients == null){
                cacheBroadcastJobs.Add(filename, new LinkedList<int>());
            }
            cacheBroadcastJobs[filename].AddLast(userID);

            Coroutine rutine = StartCoroutine(SendPendingCache(cpd, filename, userID));

            Dictionary<string, Coroutine> userPerRut = null;
            if (!cacheBroadcastRutinesPerUser.TryGetValue(userID, out userPerRut)) {
                userPerRut = new Dictionary<string, Coroutine>();
                cacheBroadcastRutinesPerUser.Add(userID, userPerRut);
            }
            Coroutine repeated = null;
            if (userPerRut.TryGetValue(filename, out repeated)) {
                if (repeated != null) {
                    StopCoroutine(repeated);
                }
                userPerRut.Remove(filename);
            }
            userPerRut.Add(filename, rutine);
        }

    }

    /// <summary>
    /// Receiver id to (filename to SendPendingCache coroutine), so a single stream can be stopped
    /// by user and file.
    /// </summary>
    public Dictionary<int, Dictionary<string, Coroutine>> cacheBroadcastRutinesPerUser = new Dictionary<int, Dictionary<string, Coroutine>>();

    /// <summary>
    /// Streams upd.data0 to destiny in rounds. Each round sends every byte whose tracker is still
    /// non-null as (index, value) pairs, 16 to a page, on the unreliable sequenced channel, then
    /// waits a frame. It repeats until no byte is pending, a send fails, or CacheStoreDone sets
    /// streamStop.
    /// </summary>
    private IEnumerator SendPendingCache(NetBenchPersistentData upd, string filename, int destiny = 1) {

        Log("Began sending data stream to client " + destiny);

        bool taskFailed = false;
        if (upd != null) {
            if (upd.data0 != null){
                //only the incomplete data with an incomplete data stream should be looked for
                PendingIndexedByte[] pis = null;
                // While another stream holds this destiny's tracking array, waits one frame at a
                // time until that stream removes it; for any destiny other than 1 it also gives up
                // once that client has left.
                upd.pendingStreams.TryGetValue(destiny, out pis);

                while (pis != null) {
                    if (destiny != 1) { // client 1 is always the server
                        if (!clients.ContainsKey(destiny)) {
                            break;
                        }
                    }
                    yield return null;
                    upd.pendingStreams.TryGetValue(destiny, out pis);
                }

                //mark it down every byte of this data is according to index
                if (pis == null) {
                    // One tracker per byte, where a non-null entry means the byte still has to be
                    // sent. A 40-byte blob gets 40 trackers.
                    pis = new PendingIndexedByte[upd.data0.Length];
                    int index = 0;
                    foreach (byte b in upd.data0) {
                        pis[index] = new PendingIndexedByte() { data = b, };
                        index++;
                    }
                    upd.pendingStreams.Add(destiny, pis);
                }

                while (true) {

                    int framesSent = 0;
                    int index = 0;
                    bool somethingsent = false;
                    bool initMemoryStream = false;

                    System.IO.MemoryStream ms = null;
                    System.IO.BinaryWriter bw = null;

                    int c = 0;
                    int pageLength = 16;

                    // checkTheseLeft counts the bytes not yet covered by full pages, so the last
                    // page of a round can hold fewer than 16 pairs.
                    int checkTheseLeft = upd.data0.Length;
                    foreach (byte b in upd.data0) {
                        if (pis[index] != null) {
                            somethingsent = true;
                            if (!initMemoryStream) {
                                initMemoryStream = true;
                                c = 0;
                                ms = new System.IO.MemoryStream();
                                bw = new System.IO.BinaryWriter(ms);
                                bw.Write(filename);
                            }
                            //the message will be: index, data
                            bw.Write(index);
                            bw.Write(b);
                            c++;
                        }

                        if (c == Math.Min(checkTheseLeft, pageLength)) { //a special breakout for when all the remaining bytes have flushed on a particular occasion
                            // With all 40 bytes of a blob pending, pages close when c reaches 16,
                            // then 16, then min(8, 16) = 8, giving pages of 16, 16 and 8 pairs.
                            checkTheseLeft -= pageLength;
                            // A page is the filename string followed by pairs of an Int32 index
                            // and one byte, 5 bytes per pair after the name; the builders read
                            // pairs until the stream ends.
                            byte[] page = ms.ToArray();
                            initMemoryStream = false;
                            ms = null;
                            bw = null;
                            c = 0;
                            bool pageSuccessful = false;

                            while (true) {

                                // Before each send, checks how many messages the host has queued
                                // for output; above 128 it waits a frame and checks again.
                                int sendfail = NetworkTransport.GetOutgoingMessageQueueSize(ID_Host, out byte errorCheck);
                                NetworkError error = (NetworkError)errorCheck;
                                if (error == NetworkError.Ok) {
                                    //too much overload?
                                    if (sendfail > 128) {
                                        yield return null;
                                    } else {
                                        // from carries upd.lockedToID; PendingUPD_DoneOnServer and
                                        // PendingUPD_DoneOnclient set that field to 0.
                                        NetworkError err = SendUnreliable(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheStoreChunk, data1 = page, from = upd.lockedToID }, destiny);
                                        switch (err) {
                                            case NetworkError.Ok:
                                                pageSuccessful = true;
                                                break;
                                            // NoResources means the send buffer is full, so it
                                            // waits a frame and retries the same page; any other
                                            // error ends the whole stream.
                                            case NetworkError.NoResources:
                                                yield return null;
                                                break;
                                            default:
                                                taskFailed = true;
                                                break;
                                        }
                                        // After more than 2048 send attempts within one round,
                                        // pauses for 0.125 seconds and restarts the count.
                                        if (framesSent > 2048) {
                                            framesSent = 0;
                                            yield return new WaitForSeconds(0.125f);
                                        } else {
                                            framesSent++;
                                        }
                                    }
                                }

                                if (pageSuccessful | taskFailed) {
                                    break;
                                }
                            }
                            page = null;
                        }
                        index++;

                        if (taskFailed) {
                            break;
                        }
                    }

                    // A round that finds no pending byte ends the stream.
                    if (!somethingsent) {
                        Log("nothing to send? Aborting.");
                        break;
                    } else {

                        if (taskFailed) {
                            break;
                        } else {
                            // streamStop is cleared as it ends this stream, so the next stream of
                            // the same entry does not stop at once.
                            if (upd.streamStop) {
                                upd.streamStop = false;
                                break;
                            } else {
                                // Waits one frame between rounds, so confirmations received in the
                                // meantime can clear trackers before unconfirmed bytes are resent.
                                yield return null;
                                ms = null;
                                bw = null;
                            }
                        }
                    }
                }

                //cleanup job
                if (_localConnectionIndex != 0) {
                    pendingCachedDataUpload.Remove(filename);
                }
                // Takes this receiver off the job list, so a later request for the same file can
                // start a new stream.
                CacheBroadcastRutineRemoveForUser(destiny, filename);

                if (pis != null) {
                    upd.pendingStreams.Remove(destiny);
                }
                if (taskFailed) {
                    Log("ERROR: Could not continue sending some data.");
                }
                pis = null;
            }
        }
        yield return null;
    }

    /// <summary>
    /// Cancels the stream of oldhash to every connected client and sends each of them a
    /// CacheBuildAbort that carries the name as a length-prefixed string.
    /// </summary>
    internal void CancelCacheBroadcastToAllClients(string oldhash) {
        byte[] bts = null;
        using (MemoryStream ms = new MemoryStream()) {
            using (BinaryWriter bw = new BinaryWriter(ms)) {
                bw.Write(oldhash);
            }
            bts = ms.ToArray();
            ms.Flush();
        }

        foreach (NetBenchClient client in globalNetBench.clients.Values) {
            CacheBroadcastRutineRemoveForUser(client.id, oldhash);
            NetBenchPacket nbp = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheBuildAbort, to = client.id, data1 = bts };
            Send(nbp, m_Channel_ReliableCache, client.id);
        }
    }

    /// <summary>
    /// Undoes CacheBroadcastProcess for one receiver. It takes the receiver off the job list,
    /// dropping the filename key once no receiver is left, and stops and forgets its coroutine for
    /// that file; ids or names without an entry change nothing.
    /// </summary>
    internal void CacheBroadcastRutineRemoveForUser(int clientID, string filename) {
        LinkedList<int> users = null;
        if (cacheBroadcastJobs.TryGetValue(filename, out users)) {
            var f = users.Find(clientID);
            if (f != null) {
                users.Remove(f);
            }
            if (users.Count == 0) {
                cacheBroadcastJobs.Remove(filename);
            }
        }

        Dictionary<string, Coroutine> pairedRutines = null;
        if (cacheBroadcastRutinesPerUser.TryGetValue(clientID, out pairedRutines)) {
            if (pairedRutines.ContainsKey(filename)) {
                StopCoroutine(pairedRutines[filename]);
                pairedRutines.Remove(filename);
            }
        }
    }

    /// <summary>
    /// Empties the receiver list for filename and drops the key once the list is empty. It loops
    /// over a copy because the list changes inside the loop.
    /// </summary>
    internal void CacheBroadcastRutineRemoveForEveryone(string filename) {
        LinkedList<int> users = null;
        cacheBroadcastJobs.TryGetValue(filename, out users);

        if (users != null) {
            foreach (int id in new List<int>(users)) {
                users.Remove(id);
                if (users.Count == 0) {
                    cacheBroadcastJobs.Remove(filename);
                }
            }
        }
    }

    /// <summary>
    /// Per-byte tracker used in pendingStreams arrays, where null means the byte is done. The
    /// sender's copy also stores the byte value in data.
    /// </summary>
    public class PendingIndexedByte {
        public byte data;
    }

    /// <summary>
    /// Table-driven CRC-32 with the reflected polynomial, starting from all ones and XORing the
    /// result with all ones at the end. The table is built lazily on the first Compute.
    /// </summary>
    public class Crc32 {

        private const uint Seed = 0xFFFFFFFF;
        private const uint FinalXor = 0xFFFFFFFF;
        //polynomial for CRC
        private const uint Polynomial = 0xEDB88320;

        private static uint[] _table;

        //make the computation table
        private static void MakeTable() {
            // Entry n is n put through eight shift-and-conditional-XOR steps with the polynomial,
            // so Compute can handle one input byte per table lookup.
            _table = new uint[256];
            uint c;
            for (uint n = 0; n < 256; n++) {
                c = n;
                for (byte k = 0; k < 8; k++) {
                    if ((c & 1) != 0) {
                        c >>= 1;
                        c ^= Polynomial;
                    } else {
                        c >>= 1;
                    }
                }
                _table[n] = c;
            }
        }

        public static uint Compute(byte[] input) {
            if (_table == null) {
                MakeTable();
            }
            // For each byte, the low byte of crc XOR the input byte picks a table entry, which is
            // XORed with crc shifted right by 8. An empty array gives all ones XOR all ones, which
            // is 0.
            uint crc = Seed;
            int length = input.Length;
            for (int n = 0; n < input.Length; n++) {
                crc = _table[(byte)crc ^ input[n]] ^ (crc >> 8);
            }
            return crc ^ Seed;
        }

    }


    /// <summary>
    /// Asks the host whether its copy of filename matches this blob by sending the name and the
    /// blob's CRC32; the host replies with CacheCRCCorrect or CacheCRCWrong. The bundle variable is
    /// reused to hold the request payload.
    /// </summary>
    internal void CheckCRC(string filename, byte[] bundle) {
        NetBenchPacket.MessageType tp = NetBenchPacket.MessageType.CacheCheckCRC;
        using (MemoryStream ms = new MemoryStream()) {
            using (BinaryWriter bw = new BinaryWriter(ms)) {
                bw.Write(filename);
                bw.Write(Crc32.Compute(bundle));
            }
            ms.Flush();
            bundle = ms.GetBuffer();
        }
        NetBenchPacket nbp = new NetBenchPacket() { msgType = tp, data1 = bundle };
        Send(nbp, m_Channel_ReliableSequenced, 1);
    }

    /// <summary>
    /// Registers a PDU. One whose life is above 0 also goes into persistentDataUpdate so Update
    /// counts it down. Dictionary.Add throws when the id is already present.
    /// </summary>
    private void PersistentDataAdd(int id, NetBenchPersistentData pdu) {
        persistentData.Add(id, pdu);
        if (pdu.life > 0) {
            persistentDataUpdate.Add(id, pdu);
        }
    }

    /// <summary>
    /// Removes the PDU from both maps, takes it out of its collection with reserialization, and
    /// marks it garbage so ReSerialize and CompileFrozenPDUs skip it wherever a reference to it is
    /// still held, such as in pendingPDUsToFreeze.
    /// </summary>
    private void PersistentDataRemove(int id) {
        if (persistentDataUpdate.ContainsKey(id)) {
            persistentDataUpdate.Remove(id);
        }

        NetBenchPersistentData nb = null;
        if (persistentData.TryGetValue(id, out nb)) {
            if (nb.collection != null) {
                nb.collection.Rem(nb, true);
            }
            nb.garbage = true;
            persistentData.Remove(id);
        }
    }

    //signal that the send/receive operation should be interrupted properly
    internal void PendingStop(string filename) {
        // Once the download entry is gone, later chunks for that name are ignored, because the
        // client's CacheStoreChunk branch looks the name up in pendingCachedDataDownload.
        if (pendingCachedDataDownload.ContainsKey(filename)) {
            pendingCachedDataDownload.Remove(filename);
        }
        if (pendingCachedDataUpload.ContainsKey(filename)) {
            pendingCachedDataUpload.Remove(filename);
        }
    }
    /// <summary>
    /// Runs when a connection ends or a ClientQuit arrives. It stops the client's initial PDU
    /// broadcast and sets owner to -1 on each PDU that client owned; a client also queues a
    /// ReleasePDU packet per disowned PDU for game code.
    /// </summary>
    private void FlushClientPDUs(int clientID) {
        PDUBroadCast_Clear(clientID);

        foreach (KeyValuePair<int, NetBenchPersistentData> kv in persistentData) {
            NetBenchPersistentData pdu = kv.Value;
            int key = kv.Key;
            if (pdu.owner == clientID) {
                pdu.owner = -1;
                Log("PDU " + key + " has been disowned.");
                if (_localConnectionIndex != 0) {
                    NetBenchPacket pk = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.ReleasePDU, data1 = SerializeData(pdu.id).ToArray(), from = clientID, to = myClientID };
                    dataPackets.Add(pk);
                }
            }
        }
    }

    /// <summary>
    /// Deletes every file directly inside the cache files folder, not in its subfolders, and
    /// empties cachedData. A missing folder counts as empty.
    /// </summary>
    internal void KillSoftCache() {
        string killDir = Application.persistentDataPath + "/" + ntCacheDir + "/files";
        var fileEntries = Directory.Exists(killDir) ? Directory.GetFiles(killDir) : new string[0];
        foreach (string fPath in fileEntries) {
            Log("Deleting " + fPath);
            File.Delete(fPath);
        }
        if (cachedData.Count > 0) {
            cachedData.Clear();
            Log("Cached data cleared from disk and RAM.");
        }
    }

    /// <summary>
    /// Sends one BanListEntry per record every 0.1 seconds, so 30 records take about 3 seconds.
    /// </summary>
    private IEnumerator SendbanList(NetBenchClient client) {
        foreach (ClientRecord cr in bannedClients) {
            SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.BanListEntry, data1 = SerializeData(cr).ToArray() }, client.id);
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Sends one FileTicket per stored ticket every 0.1 seconds, in the same way as the ban list.
    /// </summary>
    private IEnumerator SendAllTickets(NetBenchClient client) {
        foreach (NetBenchPersistentData ntp in tickets.Values) {
            SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.FileTicket, data1 = SerializeData(ntp).ToArray() }, client.id);
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Sets byteQuota to 0 for connected and historic clients alike.
    /// </summary>
    private void RelieveAllQuotas() {
        foreach (NetBenchClient client in clients.Values) {
            client.byteQuota = 0;
        }
        foreach (NetBenchClient client in clientHistory.Values) {
            client.byteQuota = 0;
        }
        Log("All client byte quotas relieved");
    }

    /// <summary>
    /// Applies one received page to a download. Each (index, byte) pair whose index is still
    /// pending is stored, and every index is echoed back in a CacheStoreChunkConfirm so the sender
    /// stops resending it. When buildProgress reaches the blob length, the host is told with
    /// CacheStoreDone and the download is finished.
    /// </summary>
    private void BuildAndConfirm_ClientSide(NetBenchPersistentData upd, NetBenchPacket packet, string filename, bool buildAndClose = true) {
        MemoryStream ms = new MemoryStream(packet.data1);
        BinaryReader br = new BinaryReader(ms);
        MemoryStream confirmStream = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(confirmStream);

        PendingIndexedByte[] pis = null;
        upd.pendingStreams.TryGetValue(packet.from, out pis);

        bw.Write(br.ReadString()); //filename
        while (true) {
            int index = br.ReadInt32();
            byte value = br.ReadByte();
            if (buildAndClose) {
                // The tracking array is created on the first page from this sender, with every
                // entry non-null, meaning all bytes are still missing.
                if (pis == null) {
                    pis = new PendingIndexedByte[upd.data0.Length];
                    upd.pendingStreams.Add(packet.from, pis);
                    for (int i = 0; i < upd.data0.Length; i++) {
                        pis[i] = new PendingIndexedByte();
                    }
                }
                // A duplicate index, from a page resent before its confirmation arrived, is
                // skipped, so buildProgress counts each byte once. For a 40-byte blob it reaches
                // 40 only after all 40 distinct indices have arrived.
                if (pis[index] != null) {
                    pis[index] = null;
                    upd.data0[index] = value;
                    upd.buildProgress++;
                }
            }
            // Every index is confirmed, including when buildAndClose is false and nothing was
            // stored.
            bw.Write(index);
            if (br.BaseStream.Position >= br.BaseStream.Length) {
                break;
            }
        }

        byte[] confirm = confirmStream.ToArray();
        // SendUnreliable logs only on errors, so turning logging off here keeps failures of this
        // frequent send out of the log.
        bool logWasOn = logEvents;
        logEvents = false;
        SendUnreliable(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheStoreChunkConfirm, data1 = confirm, from = upd.lockedToID }, packet.from);
        logEvents = logWasOn;

        if (buildAndClose) {
            if (upd.buildProgress == upd.data0.Length) {
                // CacheStoreDone goes to the host (destiny 1), which sets streamStop on its copy
                // and so ends its stream.
                SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheStoreDone, from = myClientID, data1 = SerializeData(filename).ToArray() }, 1);
                PendingUPD_DoneOnclient(upd, filename, packet);
            }
        }
    }

    /// <summary>
    /// Same page handling on the host for an upload. It returns how many new bytes this page
    /// stored, which the caller adds to the uploader's byteQuota; on completion it writes the file
    /// and then notifies the uploader.
    /// </summary>
    private int BuildAndConfirm_ServerSide(NetBenchPersistentData upd, NetBenchPacket packet, string filename, bool buildAndClose = true) {
        MemoryStream ms = new MemoryStream(packet.data1);
        BinaryReader br = new BinaryReader(ms);
        MemoryStream confirmStream = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(confirmStream);
        int built = 0;

        PendingIndexedByte[] pis = null;
        upd.pendingStreams.TryGetValue(packet.from, out pis);

        bw.Write(br.ReadString()); //filename
        while (true) {
            int index = br.ReadInt32();
            byte value = br.ReadByte();
            if (buildAndClose) {
                if (pis == null) {
                    pis = new PendingIndexedByte[upd.data0.Length];
                    upd.pendingStreams.Add(packet.from, pis);
                    for (int i = 0; i < upd.data0.Length; i++) {
                        pis[i] = new PendingIndexedByte();
                    }
                }
                if (pis[index] != null) {
                    pis[index] = null;
                    upd.data0[index] = value;
                    upd.buildProgress++;
                    built++;
                }
            }
            bw.Write(index);
            if (br.BaseStream.Position >= br.BaseStream.Length) {
                break;
            }
        }

        byte[] confirm = confirmStream.ToArray();
        bool logWasOn = logEvents;
        logEvents = false;
        SendUnreliable(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheStoreChunkConfirm, data1 = confirm, from = upd.lockedToID }, packet.from);
        logEvents = logWasOn;

        if (buildAndClose) {
            if (upd.buildProgress == upd.data0.Length) {
                // The file is written to disk before CacheStoreDone goes to the uploader.
                PendingUPD_DoneOnServer(upd, filename, packet.from);
                SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheStoreDone, from = upd.lockedToID, data1 = SerializeData(filename).ToArray() }, packet.from);
            }
        }
        return built;
    }


    /// <summary>
    /// Tries one reliable-file send again at every frame end while the transport reports
    /// NoResources. Success ends the loop, and so does any other error, which is logged.
    /// </summary>
    private IEnumerator PDUSendPersist(NetBenchPacket nbp, int clientID) {
        while (true) {
            bool breakOut = false;
            NetworkError err = NetworkError.Ok;
            err = SendReliableFile(nbp, clientID);
            switch (err) {
                case NetworkError.Ok:
                    breakOut = true;
                    break;
                case NetworkError.NoResources: //overload
                    break;
                default:
                    Log("PDU broadcast problem: " + err);
                    breakOut = true;
                    break;
            }
            if (breakOut) {
                break;
            } else {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    /// <summary>
    /// Waits until the client is fully authenticated. It then offers every non-empty collection as
    /// a QueryPDUCollection "shard;hash" text and sends the PDUs outside any collection one at a
    /// time, each retried until accepted. A PDU local to a shard goes only to clients on that
    /// shard.
    /// </summary>
    private IEnumerator SendingPDUData(int clientID, bool onlyLocal = false) {
        NetBenchClient client = null;
        if (clients.TryGetValue(clientID, out client)) {
            while (!client.fullAuth) {
                yield return null;
            }

            //collections sending first
            foreach (KeyValuePair<int, Dictionary<string, PDUCollection>> shardCol in pduCollections) {
                // With onlyLocal, a client on shard 2 is offered only the collections in
                // pduCollections[2]; without it, the collections of every shard.
                if (!onlyLocal || (onlyLocal && client.shardChannel == shardCol.Key)) {
                    foreach (KeyValuePair<string, PDUCollection> col in shardCol.Value) {
                        if (col.Value.data != null) {
                            if (col.Value.data.Length != 0) {
                                if (col.Value.pdus.Count > 0) {
                                    // Shard 3 and hash h become the ASCII text "3;h", which the
                                    // client splits at the first ';'.
                                    SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.QueryPDUCollection, data1 = Encoding.ASCII.GetBytes(shardCol.Key.ToString() + ";" + col.Value.hashID) }, clientID);
                                }
                            }
                        }
                    }
                }
            }

            //residents who were not on any PDU collection are then sent away
            List<NetBenchPersistentData> temp = new List<NetBenchPersistentData>();
            // Candidates are collected first, and each is looked up again before sending, because
            // persistentData can change during the yields.
            foreach (NetBenchPersistentData pdu in persistentData.Values) {
                if (pdu.collection == null) {
                    if (!pdu.localToShard) {
                        if (!onlyLocal) {
                            temp.Add(pdu);
                        }
                    } else {
                        if (client.shardChannel == pdu.shardChannel) {
                            temp.Add(pdu);
                        }
                    }
                }
            }
            foreach (NetBenchPersistentData pdu in temp) {
                // A PDU removed since the list was built is skipped.
                if (persistentData.ContainsKey(pdu.id)) {
                    NetBenchPacket nbp = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CompletePersistentData, data1 = SerializeData(pdu).ToArray(), from = pdu.id, to = clientID };
                    yield return PDUSendPersist(nbp, clientID);
                    yield return new WaitForEndOfFrame();
                }
            }
            // Removes its own entry from pduBroadcastQue when done.
            PDUBroadCast_Clear(clientID);
        }
    }
    /// <summary>
    /// Stops the client's running broadcast, if there is one, and forgets it.
    /// </summary>
    private void PDUBroadCast_Clear(int clientID) {
        Coroutine loadingInfo = null;
        if (pduBroadcastQue.TryGetValue(clientID, out loadingInfo)) {
            if (loadingInfo != null) {
                StopCoroutine(loadingInfo);
            }
            pduBroadcastQue.Remove(clientID);
        }
    }
    private void PDUBroadCast_ClearAll() {
        foreach (Coroutine loadingInfo in pduBroadcastQue.Values) {
            if (loadingInfo != null) {
                StopCoroutine(loadingInfo);
            }
        }
        pduBroadcastQue.Clear();
    }

    /// <summary>
    /// Replaces any broadcast still running for this client with a new one.
    /// </summary>
    private void InitialPDUBroadcast(int clientID, bool onlyLocal = false) {
        PDUBroadCast_Clear(clientID);
        pduBroadcastQue.Add(clientID, StartCoroutine(SendingPDUData(clientID, onlyLocal)));
    }

    /// <summary>
    /// Sends every PDU within one frame without retrying, so sends refused by a full buffer are not
    /// repeated.
    /// </summary>
    private void AllPDUBroadcast(int clientID) {
        foreach (NetBenchPersistentData pdu in persistentData.Values) {
            SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CompletePersistentData, data1 = SerializeData(pdu).ToArray(), from = pdu.id, to = clientID }, clientID);
        }
    }

    /// <summary>
    /// On the host, grants full auth to fromID. It then introduces fromID and each other client
    /// whose app and server versions are verified to one another with NewClient packets in both
    /// directions.
    /// </summary>
    public void VerifiedClientConnect(int fromID) {
        if (_localConnectionIndex == 0) {
            SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.FullAuth, from = ID_Host, to = fromID }, fromID);
            foreach (NetBenchClient cl in clients.Values) {
                if (cl.id != fromID) {
                    if (cl.appVersionVerified && cl.serverVersionVerified) {
                        SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.NewClient, from = fromID }, cl.id);
                        SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.NewClient, from = cl.id }, fromID);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Looks up the peer's address. The host disconnects an address on the ban list; otherwise it
    /// sends IDget, whose from field carries the connection id the client then adopts. An accepted
    /// connection is registered, sent every flag and integer, and given its initial PDU broadcast.
    /// On a client, the connection to the host takes the same path and is registered in clients
    /// too.
    /// </summary>
    private void OnConnect(int hostID, int fromID, NetworkError error) {
        string msg = "OnConnect(hostId = " + hostID + ", connectionId = " + fromID + ", error = " + error + ")";
        Log(msg);

        string ip = "";
        int port = 0;
        byte result;
        NetworkID networkID;
        NodeID nodeID;
        // Fills ip and port for this connection; ip is stored on the client record and compared
        // with the ban list.
        NetworkTransport.GetConnectionInfo(hostID, fromID, out ip, out port, out networkID, out nodeID, out result);

        Log("IP detected: " + ip);

        bool canTakeIt = true;
        if (_localConnectionIndex == 0) {
            foreach (ClientRecord cr in bannedClients) {
                if (cr.ip == ip) { //porta não interessa
                    canTakeIt = false;
                }
            }
            if (canTakeIt) {
                SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.IDget, from = fromID }, fromID);
            } else { //auto-out
                NetworkTransport.Disconnect(ID_Host, fromID, out byte invalidConn);
            }
        }

        if (canTakeIt) {
            clients.Add(fromID, new NetBenchClient() { id = fromID, ip = ip });

            foreach (string flag in serverFlags.Keys) {
                SendServerFlag(flag, clients[fromID]);
            }

            foreach (string key in serverInts.Keys) {
                SendServerInt(key, serverInts[key], clients[fromID]);
            }

            InitialPDUBroadcast(fromID);

            Debug.Log(msg);
        } else {
            Log("Blacklisted client denied access:");
            Log(ip);
        }
    }

    /// <summary>
    /// A client with a valid hash is stored in clientHistory under that hash, replacing any older
    /// record, so its quota survives a reconnect. The record is then removed; the host tells the
    /// other clients with ClientQuit and saves the session.
    /// </summary>
    private void OnDisconnect(int hostID, int fromID, NetworkError error) {
        string msg = "OnDisconnect(hostId = " + hostID + ", connectionId = " + fromID + ", error = " + error + ")";
        Log(msg);

        NetBenchClient disconnected = null;
        clients.TryGetValue(fromID, out disconnected);
        if (disconnected != null) {
            if (disconnected.validHsh) {
                NetBenchClient hc = null;
                if (clientHistory.TryGetValue(disconnected.devHsh, out hc)) {
                    clientHistory.Remove(disconnected.devHsh);
                }
                hc = disconnected;
                clientHistory.Add(disconnected.devHsh, hc);
                Log("Client " + fromID + " now in history.");
            }
        }
        NetBenchClient.Remove(clients, fromID, this);

        if (_localConnectionIndex == 0) {
            foreach (NetBenchClient client in clients.Values) {
                if (client.id != fromID) {
                    SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.ClientQuit, from = fromID }, client.id);
                }
            }

            SaveAsLastSession(true); //auto save
        }

        Debug.Log(msg);
    }

    /// <summary>
    /// Copies the received bytes out of the shared receive buffer, inflates them into a packet and
    /// branches on its type. Most branches differ between the host (index 0) and a client: the host
    /// validates, updates its state and relays, while a client updates its mirror and queues the
    /// packet for game code.
    /// </summary>
    private void OnData(int hostId, int fromID, int channelId, byte[] data, int size, NetworkError error) {

        // The copy is needed because Update reuses the same buffer for the next Receive in its
        // loop.
        byte[] newData = new byte[size];
        System.Buffer.BlockCopy(data, 0, newData, 0, size);
        data = newData;

        NetBenchPacket packet = NetBenchPacket.Inflate(data);

        switch (packet.msgType) {

            // Any previous record with that id is removed first, so a reused id starts with fresh
            // fields.
            case NetBenchPacket.MessageType.NewClient:
                NetBenchClient.Remove(clients, packet.from, this); //reset client data
                clients.Add(packet.from, new NetBenchClient() { id = packet.from });
                Log("Client " + packet.from + " joined");
                dataPackets.Add(packet);
                break;
            // The packet is queued for game code only when the flag was absent or false. The host
            // relays it to every client, the sender included, whether or not anything changed.
            case NetBenchPacket.MessageType.FlagSet:
                bool flagSetForTheFirstTime = false;
                string key = Encoding.ASCII.GetString(packet.data1);
                if (!serverFlags.ContainsKey(key)) {
                    serverFlags.Add(key, true);
                    flagSetForTheFirstTime = true;
                } else {
                    if (!serverFlags[key]) {
                        serverFlags[key] = true;
                        flagSetForTheFirstTime = true;
                    }
                }
                Log(key + " = " + true);
                if (_localConnectionIndex == 0) {
                    foreach (NetBenchClient client in clients.Values) {
                        packet.to = client.id;
                        SendReliableFile(packet, client.id);
                    }
                }
                if (flagSetForTheFirstTime) {
                    dataPackets.Add(packet);
                }
                break;
            // Mirrors FlagSet: queued only when the flag was absent or true, and relayed by the
            // host to every client regardless.
            case NetBenchPacket.MessageType.FlagUnSet:
                bool flagUnsetForTheFirstTime = false;
                string key2 = Encoding.ASCII.GetString(packet.data1);
                if (!serverFlags.ContainsKey(key2)) {
                    serverFlags.Add(key2, false);
                    flagUnsetForTheFirstTime = true;
                } else {
                    if (serverFlags[key2]) {
                        serverFlags[key2] = false;
                        flagUnsetForTheFirstTime = true;
                    }
                }
                if (_localConnectionIndex == 0) {
                    foreach (NetBenchClient client in clients.Values) {
                        packet.to = client.id;
                        SendReliableFile(packet, client.id);
                    }
                }
                Log(key2 + " = " + false);
                if (flagUnsetForTheFirstTime) {
                    dataPackets.Add(packet);
                }
                break;
            // Queued only when the flag existed; this branch sends no relay.
            case NetBenchPacket.MessageType.FlagRemove:
                string key3 = Encoding.ASCII.GetString(packet.data1);
                if (serverFlags.ContainsKey(key3)) {
                    serverFlags.Remove(key3);
                    dataPackets.Add(packet);
                }
                Log(key3 + " flag removed.");
                break;
            // The payload is a length-prefixed name followed by an Int32. Receiving "score" = 5
            // while it holds 3 counts as a change, which is relayed and queued; receiving 3 again
            // does nothing.
            case NetBenchPacket.MessageType.IntSet:
                bool intSetForTheFirstTime = false;
                string key4 = "null";
                int value = -1;
                using (MemoryStream ms = new MemoryStream(packet.data1)) {
                    using (BinaryReader br = new BinaryReader(ms)) {
                        key4 = br.ReadString();
                        value = br.ReadInt32();
                    }
                    ms.Flush();
                }
                if (!serverInts.ContainsKey(key4)) {
                    serverInts.Add(key4, value);
                    intSetForTheFirstTime = true;
                } else {
                    if (value != serverInts[key4]) {
                        serverInts[key4] = value;
                        intSetForTheFirstTime = true;
                    }
                }
                if (intSetForTheFirstTime) {
                    Log(key4 + " = " + serverInts[key4]);
                    if (_localConnectionIndex == 0) {
                        foreach (NetBenchClient client in clients.Values) {
                            packet.to = client.id;
                            SendReliableFile(packet, client.id);
                        }
                    }
                }
                if (intSetForTheFirstTime) {
                    dataPackets.Add(packet);
                }
                break;
            case NetBenchPacket.MessageType.IntRemove:
                string key5 = Encoding.ASCII.GetString(packet.data1);
                if (serverInts.ContainsKey(key5)) {
                    serverInts.Remove(key5);
                    dataPackets.Add(packet);
                }
                Log(key5 + " integer variable removed.");
                break;
            // Stores the value on the sender's record. On the host, to == -1 keeps it local, -2
            // relays it to every other client, and any other value relays it to that one client
            // only. The packet is queued even when the sender is unknown.
            case NetBenchPacket.MessageType.Client_SetCustomInt1:
            case NetBenchPacket.MessageType.Client_SetCustomInt2:
            case NetBenchPacket.MessageType.Client_SetCustomInt3:
            case NetBenchPacket.MessageType.Client_SetCustomInt4:
            case NetBenchPacket.MessageType.Client_SetCustomInt5:
            case NetBenchPacket.MessageType.Client_SetCustomInt6:
            case NetBenchPacket.MessageType.Client_SetCustomInt7:
            case NetBenchPacket.MessageType.Client_SetCustomInt8:

                NetBenchClient client1 = null;
                clients.TryGetValue(packet.from, out client1);

                if (client1 != null) {

                    // The payload is a BinaryFormatter-serialized boxed int; any other type makes
                    // the cast throw.
                    int v = (int)DeserializeData(packet.data1);

                    switch (packet.msgType) {
                        case NetBenchPacket.MessageType.Client_SetCustomInt1:
                            client1.customInt1 = v;
                            break;
                        case NetBenchPacket.MessageType.Client_SetCustomInt2:
                            client1.customInt2 = v;
                            break;
                        case NetBenchPacket.MessageType.Client_SetCustomInt3:
                            client1.customInt3 = v;
                            break;
                        case NetBenchPacket.MessageType.Client_SetCustomInt4:
                            client1.customInt4 = v;
                            break;
                        case NetBenchPacket.MessageType.Client_SetCustomInt5:
                            client1.customInt5 = v;
                            break;
                        case NetBenchPacket.MessageType.Client_SetCustomInt6:
                            client1.customInt6 = v;
                            break;
                        case NetBenchPacket.MessageType.Client_SetCustomInt7:
                            client1.customInt7 = v;
                            break;
                        case NetBenchPacket.MessageType.Client_SetCustomInt8:
                            client1.customInt8 = v;
                            break;
                    }

                    Log(client1.id + " " + packet.msgType.ToString() + "=" + v);

                    if (_localConnectionIndex == 0) {
                        if (packet.to != -1) {
                            foreach (NetBenchClient client in clients.Values) {
                                if (client != client1) {
                                    if (packet.to == -2) {
                                        // to is set to each receiver while sending and then put
                                        // back to -2, because the same packet object is queued in
                                        // dataPackets afterwards.
                                        packet.to = client.id; //broadcast
                                        SendReliableFile(packet, client.id); //reliablefile workaround
                                        packet.to = -2; 
                                    } else {
                                        if (client.id == packet.to) {
                                            SendReliableFile(packet, client.id);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                dataPackets.Add(packet);
                break;
            // Same storage and relay rules as the custom integers, for the three float fields.
            case NetBenchPacket.MessageType.Client_SetCustomFloat1:
            case NetBenchPacket.MessageType.Client_SetCustomFloat2:
            case NetBenchPacket.MessageType.Client_SetCustomFloat3:
                NetBenchClient client2 = null;
                clients.TryGetValue(packet.from, out client2);

                if (client2 != null) {

                    float v = (float)DeserializeData(packet.data1);

                    switch (packet.msgType) {
                        case NetBenchPacket.MessageType.Client_SetCustomFloat1:
                            client2.customFloat1 = v;
                            break;
                        case NetBenchPacket.MessageType.Client_SetCustomFloat2:
                            client2.customFloat2 = v;
                            break;
                        case NetBenchPacket.MessageType.Client_SetCustomFloat3:
                            client2.customFloat3 = v;
                            break;
                    }

                    Log(client2.id + " " + packet.msgType.ToString() + "=" + v);

                    if (_localConnectionIndex == 0) {
                        if (packet.to != -1) {
                            foreach (NetBenchClient client in clients.Values) {
                                if (client != client2) {
                                    if (packet.to == -2) {
                                        packet.to = client.id; //broadcast
                                        SendReliableFile(packet, client.id); //reliablefile workaround
                                        packet.to = -2;
                                    } else {
                                        if (client.id == packet.to) {
                                            SendReliableFile(packet, client.id);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                dataPackets.Add(packet);
                break;
            // Same relay rules as the custom fields; the name is read as ASCII, and this branch
            // does not queue the packet.
            case NetBenchPacket.MessageType.SetClientName:
                NetBenchClient client3 = null;
                clients.TryGetValue(packet.from, out client3);

                if (client3 != null) {
                    client3.clientName = Encoding.ASCII.GetString(packet.data1);
                    if (_localConnectionIndex == 0) {
                        if (packet.to != -1) {
                            foreach (NetBenchClient client in clients.Values) {
                                if (client != client3) {
                                    if (packet.to == -2) {
                                        packet.to = client.id; //broadcast
                                        SendReliableFile(packet, client.id); //reliablefile workaround
                                        packet.to = -2;
                                    } else {
                                        if (client.id == packet.to) {
                                            SendReliableFile(packet, client.id);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                break;
            // The host records the sender's shard and, for SetShard but not the unidirectional
            // form, restarts that client's PDU broadcast limited to its shard; relaying follows
            // the -1/-2/target rule. A client only queues the packet. A payload that is not a
            // boxed int is caught and logged.
            case NetBenchPacket.MessageType.SetShard:
            case NetBenchPacket.MessageType.SetShardUnidirectional:
                NetBenchClient client4 = null;
                clients.TryGetValue(packet.from, out client4);
                if (client4 != null) {
                    try {
                        client4.shardChannel = (int)DeserializeData(packet.data1);
                        if (_localConnectionIndex == 0) {
                            if (packet.to != -1) {
                                if (packet.msgType != NetBenchPacket.MessageType.SetShardUnidirectional) {
                                    InitialPDUBroadcast(client4.id, true);
                                }
                                foreach (NetBenchClient client in clients.Values) {
                                    if (client != client4) {
                                        if (packet.to == -2) {
                                            packet.to = client.id; //broadcast
                                            SendReliableFile(packet, client.id); //reliablefile workaround
                                            packet.to = -2;
                                        } else {
                                            if (client.id == packet.to) {
                                                SendReliableFile(packet, client.id);
                                                if (packet.msgType == NetBenchPacket.MessageType.SetShardUnidirectional) {
                                                    Log(client4.id + " to " + client.id + ": I'm on shard " + client4.shardChannel);
                                                }
                                            }
                                        }
                                    }
                                }
                                if (packet.msgType == NetBenchPacket.MessageType.SetShard) {
                                    Log(client4.id + " to all: I'm on shard " + client4.shardChannel);
                                }
                            }
                        } else {
                            dataPackets.Add(packet);
                        }
                    }catch {
                        Log("Error: Wrong data as shard setup ID");
                    }
                } else {
                    Log("Error: No client found for shard setup request!");
                }
                break;
            // Sent by the host when another client leaves. The client drops the record, queues the
            // packet and disowns that client's PDUs locally.
            case NetBenchPacket.MessageType.ClientQuit:
                NetBenchClient.Remove(clients, packet.from, this); //reset client data
                Log("Client " + packet.from + " removed");
                dataPackets.Add(packet);

                PDUBroadCast_Clear(packet.from);

                FlushClientPDUs(packet.from);
                break;

            case NetBenchPacket.MessageType.CacheFetchIDMissing:
                //client just got notification that its current request for cached data is not found in neither server or client side
                if (_localConnectionIndex != 0) {
                    dataPackets.Add(packet);
                }
                break;

            // The host compares the client's CRC with its own copy, loading the file into
            // cachedData first if needed, and answers Correct only on an exact match. A missing
            // file gets Wrong.
            case NetBenchPacket.MessageType.CacheCheckCRC:
                if (_localConnectionIndex == 0) {
                    //look for the requested file
                    string filename = null;
                    uint crc = 0;
                    using (MemoryStream ms = new MemoryStream(packet.data1)) {
                        using (BinaryReader br = new BinaryReader(ms)) {
                            filename = br.ReadString();
                            crc = br.ReadUInt32();
                        }
                        ms.Flush();
                    }
                    Log("Client " + fromID + " requests checking CRC on file " + filename + ", CRC32 " + crc);

                    NetBenchPersistentData ccache = null;
                    cachedData.TryGetValue(filename, out ccache);
                    if (ccache == null) {
                        string path = Application.persistentDataPath + "/" + ntCacheDir + "/files/" + filename;
                        // Names that resolve outside the files folder are treated as not found.
                        if (InsideCacheFiles(path) && File.Exists(path)) {
                            ccache = new NetBenchPersistentData();
                            ccache.data0 = File.ReadAllBytes(path);
                            cachedData.Add(filename, ccache);
                        }
                    }

                    bool crcCorrect = false;
                    if (ccache != null) {
                        uint crc2 = Crc32.Compute(ccache.data0);
                        if (crc2 == crc) {
                            crcCorrect = true;
                            Log("Server has the same " + filename + " of hash " + crc2);
                        } else {
                            Log("Server has a different " + filename + " of hash " + crc2);
                        }
                    } else {
                        Log("Server does not have " + filename + "!");
                    }
                    if (!crcCorrect) {
                        NetBenchPacket reply = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheCRCWrong, to = fromID, data1 = SerializeData(filename).ToArray() };
                        SendReliableFile(reply, fromID);
                    } else {
                        NetBenchPacket reply = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheCRCCorrect, to = fromID, data1 = SerializeData(filename).ToArray() };
                        SendReliableFile(reply, fromID);
                    }
                }
                break;
            // On a client, CacheCRCWrong deletes the local copy from memory and from disk; both
            // answers are queued for game code.
            case NetBenchPacket.MessageType.CacheCRCCorrect:
            case NetBenchPacket.MessageType.CacheCRCWrong:
                if (_localConnectionIndex != 0) {
                    string filename = (string)DeserializeData(packet.data1);
                    switch (packet.msgType) {
                        case NetBenchPacket.MessageType.CacheCRCCorrect:

                            break;
                        case NetBenchPacket.MessageType.CacheCRCWrong:

                            NetBenchPersistentData ccache = null;
                            cachedData.TryGetValue(filename, out ccache);
                            if (ccache != null) {
                                cachedData.Remove(filename);
                            }
                            string path = Application.persistentDataPath + "/" + ntCacheDir + "/files/" + filename;
                            if (File.Exists(path)) {
                                File.Delete(path);
                            }

                            break;
                    }
                    dataPackets.Add(packet);
                }
                break;
            // Both requests are handled only for a fully authenticated client known to the host.
            case NetBenchPacket.MessageType.CacheStoreRequest:
            case NetBenchPacket.MessageType.CacheFetch:

                if (_localConnectionIndex == 0) {

                    NetBenchClient client = null;
                    clients.TryGetValue(packet.from, out client);
                    if (client != null) {

                        if (client.fullAuth) {

                            switch (packet.msgType) {
                                case NetBenchPacket.MessageType.CacheStoreRequest: //client asks to send something under a specific filename/hash
                                    // Storing also requires validHsh on the sender's record;
                                    // without it the request is only logged.
                                    if (client.validHsh) {

                                        // Request payload: the filename string, a replace flag and
                                        // the total size as a UInt32.
                                        string file = null;
                                        bool replace = false;
                                        uint storeSize = 0;
                                        using (MemoryStream ms = new MemoryStream(packet.data1)) {
                                            using (BinaryReader br = new BinaryReader(ms)) {
                                                file = br.ReadString();
                                                replace = br.ReadBoolean();
                                                storeSize = br.ReadUInt32();
                                            }
                                            ms.Flush();
                                        }

                                        NetBenchPersistentData cache = null;
                                        cachedData.TryGetValue(file, out cache);
                                        if (cache == null) {
                                            string path = Application.persistentDataPath + "/" + ntCacheDir + "/files/" + file;
                                            if (InsideCacheFiles(path) && File.Exists(path)) {
                                                cache = new NetBenchPersistentData();
                                                cache.data0 = File.ReadAllBytes(path);
                                                cachedData.Add(file, cache);
                                            }
                                        }

                                        // An existing file is refused unless replace is set. Past
                                        // that check, the non-short-circuit OR lets replace bypass
                                        // a frozen quota too.
                                        if (cache != null && !replace) {
                                            //not possible cause already taken
                                            NetBenchPacket reply = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheStoreIDTaken, to = fromID, data1 = SerializeData(file).ToArray() };
                                            Send(reply, m_Channel_ReliableCache, packet.from);
                                            Log("Cache ID " + file + " request rejected: Already cached in server.");
                                        } else {
                                            if (!client.byteQuotaFrozen | replace) {

                                                // A size of 0 is refused. Otherwise a zero-filled
                                                // entry of that size, locked to the uploader and
                                                // marked as being built, replaces any previous
                                                // entry, and the uploader gets CacheStoreIDOpen to
                                                // start streaming.
                                                if (storeSize != 0) {
                                                    //overwriting is allowed
                                                    if (cache != null) {
                                                        Log("Cache ID " + file + " overwrite attempt by client " + packet.from);
                                                        // A stream of the old contents to this same uploader
                                                        // is stopped before the entry is replaced.
                                                        CacheBroadcastRutineRemoveForUser(packet.from, file);
                                                    }

                                                    //else, it's an actually new data
                                                    cache = new NetBenchPersistentData();
                                                    cache.lockedToID = packet.from;
                                                    cache.beingBuilt = true;
                                                    cache.data0 = new byte[storeSize];
                                                    if (cachedData.ContainsKey(file)) {
                                                        cachedData.Remove(file);
                                                    }
                                                    cachedData.Add(file, cache);

                                                    NetBenchPacket reply = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheStoreIDOpen, to = fromID, data1 = SerializeData(file).ToArray() };
                                                    Send(reply, m_Channel_ReliableCache, packet.from);

                                                    Log("Cache ID " + file + " request accepted.");

                                                } else {
                                                    Log("ERROR: Incorrect cache ID request storage length.");
                                                }
                                            } else {
                                                NetBenchPacket reply = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheStoreQuotaExceeded, to = fromID, data1 = SerializeData(file).ToArray() };
                                                Send(reply, m_Channel_ReliableCache, packet.from);
                                                Log("ERROR: client " + client.id + " has exceeded their byte quota.");
                                            }
                                        }
                                    } else {
                                        Log("ERROR: Client has no hash ID when requesting a data storage slot.");
                                    }
                                    break;
                                case NetBenchPacket.MessageType.CacheFetch: //get someone's data
                                    string file2 = null;
                                    using (MemoryStream ms = new MemoryStream(packet.data1)) {
                                        using (BinaryReader br = new BinaryReader(ms)) {
                                            file2 = br.ReadString();
                                        }
                                        ms.Flush();
                                    }

                                    NetBenchPersistentData cache2 = null;
                                    cachedData.TryGetValue(file2, out cache2);
                                    if (cache2 == null) {
                                        string path = Application.persistentDataPath + "/" + ntCacheDir + "/files/" + file2;
                                        if (InsideCacheFiles(path) && File.Exists(path)) {
                                            cache2 = new NetBenchPersistentData();
                                            cache2.data0 = File.ReadAllBytes(path);
                                            cachedData.Add(file2, cache2);
                                        }
                                    }
                                    // The reply carries the name and the length as a UInt32 so the
                                    // client can allocate its buffer, and streaming starts right
                                    // after it.
                                    if (cache2 != null) {

                                        byte[] respond = null;
                                        using (MemoryStream ms = new MemoryStream()) {
                                            using (BinaryWriter bw = new BinaryWriter(ms)) {
                                                bw.Write(file2);
                                                bw.Write((uint)cache2.data0.Length);
                                            }
                                            ms.Flush();
                                            respond = ms.GetBuffer();
                                        }

                                        NetBenchPacket reply = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheFetchIDAvailable, to = fromID, data1 = respond };
                                        Send(reply, m_Channel_ReliableCache, packet.from);

                                        Log("Cache ID " + file2 + " fetch accepted.");

                                        CacheBroadcastProcess(cache2, file2, packet.from);
                                    } else {
                                        // An unknown name is answered with CacheFetchIDMissing on
                                        // the reliable file channel.
                                        NetBenchPacket reply = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheFetchIDMissing, to = fromID, data1 = SerializeData(file2).ToArray() };
                                        Send(reply, m_Channel_ReliableFile, packet.from);
                                    }
                                    break;
                            }
                        }
                    }
                }
                break;

            // The sender's stream of the named file is stopped on either side. A client then drops
            // its pending entries for that name, while the host echoes the abort back to the
            // sender.
            case NetBenchPacket.MessageType.CacheBuildAbort:

                string filename3 = null;
                using (MemoryStream ms = new MemoryStream(packet.data1)) {
                    using (BinaryReader br = new BinaryReader(ms)) {
                        filename3 = br.ReadString();
                    }
                    ms.Flush();
                }

                CacheBroadcastRutineRemoveForUser(packet.from, filename3); //both relevant

                if (_localConnectionIndex != 0) {
                    PendingStop(filename3);
                    Log("Server signaling to stop streaming " + filename3);
                } else {

                    //server to client build abort notification
                    byte[] bts = null;
                    using (MemoryStream ms = new MemoryStream()) {
                        using (BinaryWriter bw = new BinaryWriter(ms)) {
                            bw.Write(filename3);
                        }
                        bts = ms.ToArray();
                        ms.Flush();
                    }

                    NetBenchPacket nbp = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheBuildAbort, to = fromID, data1 = bts };
                    Send(nbp, m_Channel_ReliableCache, packet.from);
                    Log("Client " + packet.from + " is signaling to stop streaming " + filename3);
                }
                break;

            // The host deletes the named file for any known sender; the disk file is removed only
            // when the name is also in cachedData.
            case NetBenchPacket.MessageType.CacheRemove:
                if (_localConnectionIndex == 0) {
                    NetBenchClient client = null;
                    clients.TryGetValue(packet.from, out client);
                    if (client != null) {
                        string delF = null;
                        using (MemoryStream ms = new MemoryStream(packet.data1)) {
                            using (BinaryReader br = new BinaryReader(ms)) {
                                delF = br.ReadString();
                            }
                            ms.Flush();
                        }

                        RemoveSoftCacheData(delF);
                    }
                }
                break;
            // The client allocates a zero-filled buffer of the announced length, marked as being
            // built. A second announcement for a name already pending keeps the existing buffer.
            case NetBenchPacket.MessageType.CacheFetchIDAvailable:
                if (_localConnectionIndex != 0) {

                    string filename = null;
                    uint length = 0;
                    using (MemoryStream ms = new MemoryStream(packet.data1)) {
                        using (BinaryReader br = new BinaryReader(ms)) {
                            filename = br.ReadString();
                            length = br.ReadUInt32();
                        }
                        ms.Flush();
                    }

                    NetBenchPersistentData cache = null;
                    pendingCachedDataDownload.TryGetValue(filename, out cache);
                    if (cache == null) {
                        cache = new NetBenchPersistentData();
                        cache.beingBuilt = true;
                        cache.data0 = new byte[length];
                        pendingCachedDataDownload.Add(filename, cache);
                        Log("Cached cache ID " + filename + " ready to receive data");
                    }
                }
                break;

            // For an upload this client started, Open begins streaming to the host using the
            // default userID of 1, and Taken drops the upload.
            case NetBenchPacket.MessageType.CacheStoreIDOpen:
            case NetBenchPacket.MessageType.CacheStoreIDTaken:
                if (_localConnectionIndex != 0) {
                    string ind = (string)DeserializeData(packet.data1);
                    NetBenchPersistentData ppd = null;
                    pendingCachedDataUpload.TryGetValue(ind, out ppd);
                    if (ppd != null) {
                        switch (packet.msgType) {
                            case NetBenchPacket.MessageType.CacheStoreIDOpen:
                                CacheBroadcastProcess(ppd, ind);
                                break;
                            case NetBenchPacket.MessageType.CacheStoreIDTaken:
                                pendingCachedDataUpload.Remove(ind);
                                break;
                        }
                    }
                }
                break;

            // The client drops the refused upload and queues the packet so game code learns of it.
            case NetBenchPacket.MessageType.CacheStoreQuotaExceeded:
                if (_localConnectionIndex != 0) {
                    pendingCachedDataUpload.Remove((string)DeserializeData(packet.data1));
                    dataPackets.Add(packet);
                }
                break;
            // Clears each confirmed index in the sender's tracking array and increments
            // buildProgress. The host does this only for an upload entry locked to the confirming
            // client. A missing array or an out-of-range index throws for that index alone, is
            // caught, and is not counted.
            case NetBenchPacket.MessageType.CacheStoreChunkConfirm://confirmation of byte storage
                if (_localConnectionIndex == 0) {
                    NetBenchClient client;
                    if (clients.TryGetValue(packet.from, out client)) {
                        if (client.fullAuth) {
                            string filename = null;
                            using (MemoryStream ms = new MemoryStream(packet.data1)) {
                                using (BinaryReader br = new BinaryReader(ms)) {
                                    filename = br.ReadString();
                                }
                                ms.Flush();
                            }

                            NetBenchPersistentData cpd = null;
                            pendingCachedDataUpload.TryGetValue(filename, out cpd);

                            if (cpd != null) {

                                if (cpd.beingBuilt && cpd.lockedToID == packet.from) {

                                    MemoryStream ms = new MemoryStream(packet.data1);
                                    BinaryReader br = new BinaryReader(ms);

                                    PendingIndexedByte[] pis = null;
                                    cpd.pendingStreams.TryGetValue(packet.from, out pis);

                                    br.ReadString(); //filename
                                    while (true) {
                                        int id = br.ReadInt32();
                                        try {
                                            pis[id] = null;
                                            cpd.buildProgress++;
                                        } catch {
                                        }
                                        if (br.BaseStream.Position >= br.BaseStream.Length) {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                } else {
                    string filename = null;
                    using (MemoryStream ms = new MemoryStream(packet.data1)) {
                        using (BinaryReader br = new BinaryReader(ms)) {
                            filename = br.ReadString();
                        }
                        ms.Flush();
                    }

                    NetBenchPersistentData cpd = null;
                    pendingCachedDataUpload.TryGetValue(filename, out cpd);

                    if (cpd != null) {
                        if (cpd.beingBuilt) {
                            MemoryStream ms = new MemoryStream(packet.data1);
                            BinaryReader br = new BinaryReader(ms);

                            PendingIndexedByte[] pis = null;
                            cpd.pendingStreams.TryGetValue(packet.from, out pis);

                            br.ReadString(); //filename
                            while (true) {
                                int id = br.ReadInt32();
                                try {
                                    pis[id] = null;
                                    cpd.buildProgress++;
                                } catch {
                                }
                                if (br.BaseStream.Position >= br.BaseStream.Length) {
                                    break;
                                }
                            }
                        }
                    }
                }
                break;
            // The host sets streamStop on the file and drops the receiver's tracking, so
            // SendPendingCache ends at its next round check, and then unlists the receiver. A
            // client sets streamStop on its own upload.
            case NetBenchPacket.MessageType.CacheStoreDone:
                if (_localConnectionIndex == 0) {
                    string filename = (string)DeserializeData(packet.data1);
                    NetBenchPersistentData scpd = null;
                    if (cachedData.TryGetValue(filename, out scpd)) {
                        Log("Client has received all data for cache ID " + filename);
                        scpd.pendingStreams.Remove(packet.from);
                        scpd.streamStop = true;
                    }
                    CacheBroadcastRutineRemoveForUser(fromID, filename);
                } else {
                    string filename = (string)DeserializeData(packet.data1);
                    NetBenchPersistentData ccpd = null;
                    if (pendingCachedDataUpload.TryGetValue(filename, out ccpd)) {
                        ccpd.streamStop = true;
                    }
                }
                break;
            // The host builds uploads only for fully authenticated clients and adds the number of
            // newly stored bytes to the sender's byteQuota; a page of 16 pairs with 4 duplicates
            // adds 12, and an unknown name adds 0. A client builds into its pending download
            // instead.
            case NetBenchPacket.MessageType.CacheStoreChunk:

                if (_localConnectionIndex == 0) {
                    NetBenchClient client = null;
                    clients.TryGetValue(packet.from, out client);
                    if (client != null) {

                        if (client.fullAuth) {

                            string filename = null;
                            using (MemoryStream ms = new MemoryStream(packet.data1)) {
                                using (BinaryReader br = new BinaryReader(ms)) {
                                    filename = br.ReadString();
                                }
                                ms.Flush();
                            }

                            NetBenchPersistentData cpd = null;
                            cachedData.TryGetValue(filename, out cpd);
                            int decomp = 0;
                            if (cpd != null) {
                                decomp = BuildAndConfirm_ServerSide(cpd, packet, filename, cpd.beingBuilt);
                            }
                            client.byteQuota += decomp;
                        }
                    }
                } else {
                    string filename = null;
                    using (MemoryStream ms = new MemoryStream(packet.data1)) {
                        using (BinaryReader br = new BinaryReader(ms)) {
                            filename = br.ReadString();
                        }
                        ms.Flush();
                    }

                    NetBenchPersistentData cpd = null;
                    pendingCachedDataDownload.TryGetValue(filename, out cpd);
                    if (cpd != null) {
                        BuildAndConfirm_ClientSide(cpd, packet, filename, cpd.beingBuilt);
                    }

                }
                break;

            // Lowers the sender's byteQuota by the boxed int it sends: a quota of 500 with an
            // amount of 200 becomes 300, and a negative amount raises it.
            case NetBenchPacket.MessageType.CacheRelAmount:
                if (_localConnectionIndex == 0) {
                    NetBenchClient client = null;
                    clients.TryGetValue(packet.from, out client);
                    if (client != null) {

                        if (client.fullAuth) {
                            int amount = (int)DeserializeData(packet.data1);
                            client.byteQuota -= amount;
                        }
                    }
                }
                break;

            // The host gives out the lowest unused PDU id starting at 0: with 0, 1 and 3 in use
            // the search stops at 2. The PDU is stamped with the requester's device hash as
            // creator, registered, and sent back in AllocationConfirm to every client, the
            // requester included.
            case NetBenchPacket.MessageType.AllocationRequest:
                if (_localConnectionIndex == 0) {
                    NetBenchClient cl = null;
                    if (clients.TryGetValue(fromID, out cl)) {
                        //get an unique id
                        nextAvailPDUId = 0;
                        bool gotIt = false;
                        while (true) {
                            if (persistentData.ContainsKey(nextAvailPDUId)) {
                                nextAvailPDUId++;
                                gotIt = true;
                            }
                            if (!gotIt) {
                                break;
                            }
                            gotIt = false;
                        }
                        NetBenchPersistentData pd = (NetBenchPersistentData)DeserializeData(packet.data1);
                        pd.id = nextAvailPDUId;
                        pd.creatorID = cl.devHsh;

                        PersistentDataAdd(nextAvailPDUId, pd);

                        NetBenchPacket rep = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.AllocationConfirm, to = fromID, data1 = SerializeData(pd).ToArray() };

                        foreach (NetBenchClient cll in clients.Values) {
                            Send(rep, m_Channel_ReliableSequenced, cll.id);
                        }


                        Log("Persistent data request from Client " + fromID);
                        Log("Data ID given for request: " + nextAvailPDUId);

                    } else {
                        Log("Persistent data request from null Client? ignoring it then.");
                    }
                }
                break;
            // The client sets destinedId to the negated id, so 7 becomes -7, before storing the
            // PDU and queuing the packet.
            case NetBenchPacket.MessageType.AllocationConfirm:
                if (_localConnectionIndex == 0) {

                } else {
                    NetBenchPersistentData pdu = (NetBenchPersistentData)DeserializeData(packet.data1);
                    pdu.destinedId = -pdu.id;
                    PersistentDataAdd(pdu.id, pdu);

                    dataPackets.Add(packet);
                }
                break;

            // A client accepts only packets addressed to its own id and replaces any PDU it
            // already holds with the same id.
            case NetBenchPacket.MessageType.CompletePersistentData:
                if (_localConnectionIndex != 0) {
                    if (packet.to == myClientID) {
                        if (packet.data1 != null) {
                            NetBenchPersistentData tempPDU = DeserializeData(packet.data1) as NetBenchPersistentData;
                            if (!persistentData.ContainsKey(tempPDU.id)) {
                                PersistentDataAdd(tempPDU.id, tempPDU);
                            } else {
                                persistentData[tempPDU.id] = tempPDU;
                            }
                            dataPackets.Add(packet);
                        }
                    }
                }
                break;

            // The host only marks the PDU and adds it to the cold-storage list, which
            // CompileFrozenPDUs packs once no client is connected; a client queues the packet.
            case NetBenchPacket.MessageType.PDUtoCollection:
                if (packet.data1 != null) {
                    object pdu = DeserializeData(packet.data1);
                    if (pdu != null) {
                        int id = (int)pdu;
                        NetBenchPersistentData Npdu = null;
                        persistentData.TryGetValue(id, out Npdu);
                        if (Npdu == null) {
                            break;
                        }
                        if (_localConnectionIndex == 0) {
                            pendingPDUsToFreeze.Add(Npdu);//added onto a "pending to verify and store" list
                        } else {
                            dataPackets.Add(packet);
                        }
                        Npdu.hasCollection = true;
                    }
                }
                break;

            // The host takes the PDU out of its collection, reserializing it, and relays the
            // packet to every client on the channel it arrived on.
            case NetBenchPacket.MessageType.PDUoutOfCollection:
                if (packet.data1 != null) {
                    object pdu = DeserializeData(packet.data1);
                    if (pdu != null) {
                        int id = (int)pdu;
                        NetBenchPersistentData Npdu = null;
                        persistentData.TryGetValue(id, out Npdu);

                        if (Npdu == null) {
                            break;
                        }
                        Log("Client " + fromID + " requesting storage of PDU " + Npdu);
                        if (_localConnectionIndex == 0) {
                            PDUCollection.RemPDU(Npdu);
                            //relay to other clients
                            byte chan = (byte)channelId;
                            foreach (NetBenchClient client in clients.Values) {
                                packet.to = client.id;
                                Send(packet, chan, client.id);
                                relayActivity++;
                            }
                        } else {
                            dataPackets.Add(packet);
                        }
                        Npdu.hasCollection = false;
                    }
                }
                break;

            // The payload is the PDU id, a field number (0, 1 or 2 for data0, data1 or data2) and
            // then the new bytes, which run to the end of the packet; an unknown field number
            // changes nothing. The host then relays the patch to the other clients, and a PDU
            // local to a shard only to clients on that shard.
            case NetBenchPacket.MessageType.PersistentDataPatch:
                if (packet.data1 != null) {
                    int id = -1;
                    int type = -1;
                    byte[] patch = null;
                    List<byte> bytes = new List<byte>();
                    using (MemoryStream ms = new MemoryStream(packet.data1)) {
                        using (BinaryReader br = new BinaryReader(ms)) {
                            id = br.ReadInt32();
                            type = br.ReadInt32();
                            while (true) {
                                bytes.Add(br.ReadByte());
                                if (br.BaseStream.Position >= br.BaseStream.Length) {
                                    break;
                                }
                            }
                            patch = new byte[bytes.Count];
                            bytes.CopyTo(patch, 0);
                        }
                        ms.Flush();
                    }
                    NetBenchPersistentData pdu = null;
                    persistentData.TryGetValue(id, out pdu);
                    if (pdu != null) {
                        switch (type) {
                            case 0:
                                pdu.data0 = patch;
                                break;
                            case 1:
                                pdu.data1 = patch;
                                break;
                            case 2:
                                pdu.data2 = patch;
                                break;
                        }
                        if (_localConnectionIndex == 0) {
                            if (pdu.collection != null) {
                                PDUCollection col = pdu.collection;
                                // Rem without reserializing and then Add with reserializing gives
                                // one rebuild instead of two, and the removal is needed because
                                // Add does nothing while the PDU is still in the list.
                                col.Rem(pdu, false);
                                col.Add(pdu, true);
                            }
                            //relay to other clients
                            byte chan = (byte)channelId;
                            foreach (NetBenchClient client in clients.Values) {
                                if (client.id != packet.from) {
                                    if (!pdu.localToShard) {
                                        packet.to = client.id;
                                        Send(packet, chan, client.id);
                                        relayActivity++;
                                    } else {
                                        if (client.shardChannel == pdu.shardChannel) {
                                            packet.to = client.id;
                                            Send(packet, chan, client.id);
                                            relayActivity++;
                                        }
                                    }
                                }
                            }
                        } else {
                            dataPackets.Add(packet);
                        }
                    }
                }
                break;
            // A 4-byte payload is a single Int32 id; any other length is read as a run of Int32
            // ids, so 12 bytes remove three PDUs. The host relays the packet to every client, the
            // sender included.
            case NetBenchPacket.MessageType.PersistentDataRemove:
                if (packet.data1 != null) {
                    if (packet.data1.Length == 4) {
                        int id = BitConverter.ToInt32(packet.data1, 0);
                        NetBenchPersistentData pdu = null;
                        persistentData.TryGetValue(id, out pdu);
                        if (pdu != null) {
                            PersistentDataRemove(id);
                            if (_localConnectionIndex == 0) {
                                Log("Client " + fromID + " requesting deletion of PDU " + pdu);
                            }
                        }

                        if (_localConnectionIndex == 0) {
                            if (pdu != null && pdu.collection != null) {
                                PDUCollection col = pdu.collection;
                                col.Rem(pdu, true);
                            }

                            //relay to other clients
                            byte chan = (byte)channelId;
                            foreach (NetBenchClient client in clients.Values) {
                                packet.to = client.id;
                                Send(packet, chan, client.id);
                                relayActivity++;
                            }
                        } else {
                            dataPackets.Add(packet);
                        }
                    } else { //batch deletion
                        List<int> pduIdsToDelete = new List<int>();
                        using (MemoryStream ms = new MemoryStream(packet.data1)) {
                            using (BinaryReader br = new BinaryReader(ms)) {
                                while (true) {
                                    pduIdsToDelete.Add(br.ReadInt32());
                                    if (br.BaseStream.Position >= br.BaseStream.Length) {
                                        break;
                                    }
                                }
                            }
                            ms.Flush();
                        }
                        if (_localConnectionIndex == 0) {
                            Log("Client " + fromID + " requesting deletion of " + pduIdsToDelete.Count + " PDUs");
                        }
                        foreach (int id in pduIdsToDelete) {
                            NetBenchPersistentData pdu = null;
                            persistentData.TryGetValue(id, out pdu);
                            if (pdu != null) {
                                PersistentDataRemove(id);
                            }

                            if (_localConnectionIndex == 0) {
                                if (pdu != null && pdu.collection != null) {
                                    PDUCollection col = pdu.collection;
                                    col.Rem(pdu, true);
                                }

                            }
                        }

                        if (_localConnectionIndex == 0) {
                            //relay to other clients
                            byte chan = (byte)channelId;
                            foreach (NetBenchClient client in clients.Values) {
                                packet.to = client.id;
                                Send(packet, chan, client.id);
                                relayActivity++;
                            }
                        } else {
                            dataPackets.Add(packet);
                        }
                    }
                }
                break;
            // The host clears all PDUs only when the sender is an admin, and sends no relay. A
            // client clears its PDUs and queues the packet.
            case NetBenchPacket.MessageType.PersistentDataNuke:
                if (_localConnectionIndex == 0) {
                    NetBenchClient nukeClient = null;
                    if (clients.TryGetValue(fromID, out nukeClient) && nukeClient.isAdmin) {
                        PersistentDataClear();
                    }
                } else {//pass along
                    PersistentDataClear();
                    dataPackets.Add(packet);
                }
                break;
            // Claim takes a PDU only while it is unowned, Steal takes it from anyone, Release and
            // Donate act only when the sender is the owner, and Free unowns it regardless. Donate
            // from owner 4 with to set to 9 makes 9 the owner.
            case NetBenchPacket.MessageType.ClaimPDU:
            case NetBenchPacket.MessageType.ReleasePDU:
            case NetBenchPacket.MessageType.FreePDU:
            case NetBenchPacket.MessageType.DonatePDU:
            case NetBenchPacket.MessageType.StealPDU:
                if (packet.data1 != null) {
                    object pdu = DeserializeData(packet.data1);
                    if (pdu != null) {
                        int id = (int)pdu;
                        NetBenchPersistentData Npdu = null;
                        persistentData.TryGetValue(id, out Npdu);
                        if (Npdu != null) {
                            switch (packet.msgType) {
                                case NetBenchPacket.MessageType.ClaimPDU:
                                    if (Npdu.owner == -1) {
                                        Npdu.owner = packet.from;
                                        if (_localConnectionIndex == 0) Log("PDU " + Npdu.id + " claimed by client " + packet.from);
                                    }
                                    break;
                                case NetBenchPacket.MessageType.StealPDU:
                                    if (Npdu.owner != packet.from) {
                                        Npdu.owner = packet.from;
                                        if (_localConnectionIndex == 0) Log("PDU " + Npdu.id + " stolen by client " + packet.from);
                                    }
                                    break;
                                case NetBenchPacket.MessageType.ReleasePDU:
                                    if (Npdu.owner == packet.from) {
                                        Npdu.owner = -1;
                                        if (_localConnectionIndex == 0) Log("PDU " + Npdu.id + " released by client " + packet.from);
                                    }
                                    break;
                                case NetBenchPacket.MessageType.FreePDU:
                                    Npdu.owner = -1;
                                    if (_localConnectionIndex == 0) Log("PDU " + Npdu.id + " freed by client " + packet.from);
                                    break;
                                case NetBenchPacket.MessageType.DonatePDU:
                                    if (Npdu.owner == packet.from) {
                                        Npdu.owner = packet.to;
                                        if (_localConnectionIndex == 0) Log("PDU " + Npdu.id + " donated to client " + packet.from);
                                    }
                                    break;
                            }
                            // The host relays the packet unchanged to every client, the sender
                            // included, so each copy applies the same rule and Donate keeps its
                            // recipient in to.
                            if (_localConnectionIndex == 0) {
                                //relay to other clients
                                byte chan = (byte)channelId;
                                foreach (NetBenchClient client in clients.Values) {
                                    Send(packet, chan, client.id);
                                    relayActivity++;
                                }
                            } else {
                                dataPackets.Add(packet);
                            }
                        }
                    }
                }
                break;
            // The password arrives as a serialized string. When it matches a non-empty admin
            // password, the sender is flagged as admin and gets AdminGranted; a wrong password
            // gets no reply.
            case NetBenchPacket.MessageType.AdminLogin:
                if (_localConnectionIndex == 0) {

                    object d = DeserializeData(packet.data1);
                    if (d is string) {
                        if (!string.IsNullOrEmpty(serverInfo.adminPassword) && serverInfo.adminPassword == (string)d) {
                            NetBenchPacket bk = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.AdminGranted };

                            NetBenchClient client = null;
                            clients.TryGetValue(fromID, out client);
                            if (client != null) {
                                client.isAdmin = true;
                            }

                            Send(bk, m_Channel_ReliableSequenced, fromID);
                        }
                    }
                }
                break;
            case NetBenchPacket.MessageType.AdminGranted:
                if (_localConnectionIndex != 0) {
                    dataPackets.Add(packet);
                }
                break;
            // Admin only. A connected client with that hash is recorded with its address and name,
            // and every connection with that hash is dropped. An unknown hash is recorded with the
            // address "null ip" unless it is already listed, so CHStore turns it away when it next
            // connects.
            case NetBenchPacket.MessageType.BanClientHsh:
                if (_localConnectionIndex == 0) {
                    NetBenchClient client;
                    if (clients.TryGetValue(fromID, out client)) {
                        if (client.isAdmin) {
                            //admin
                            if (packet.data1 != null) {
                                object d = DeserializeData(packet.data1);
                                if (d is string) {
                                    string hsh = (string)d;
                                    string name = "???";
                                    NetBenchClient banned = null;
                                    foreach (NetBenchClient cl in clients.Values) {
                                        if (cl.devHsh == hsh) {
                                            banned = cl;
                                            break;
                                        }
                                    }
                                    if (banned != null) {

                                        ClientRecord cr = new ClientRecord();
                                        {
                                            cr.ip = banned.ip;
                                            cr.hsh = banned.devHsh;
                                            cr.name = banned.clientName;
                                        }

                                        bannedClients.Add(cr);

                                        foreach (NetBenchClient cli in clients.Values) {
                                            if (cli.devHsh == banned.devHsh) {
                                                NetworkTransport.Disconnect(ID_Host, cli.id, out byte invalidConn);
                                            }
                                        }
                                    } else {
                                        bool inStore = false;
                                        foreach (ClientRecord cr in bannedClients) {
                                            if (cr.hsh == hsh) {
                                                inStore = true;
                                                name = cr.name;
                                                break;
                                            }
                                        }
                                        if (!inStore) {
                                            ClientRecord cr = new ClientRecord();
                                            {
                                                cr.ip = "null ip";
                                                cr.hsh = hsh;
                                                cr.name = name;
                                            }
                                            bannedClients.Add(cr);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                break;
            // Admin only: removes every record with that hash; they are collected first because
            // the list cannot change during enumeration.
            case NetBenchPacket.MessageType.UnBanClientHsh:
                if (_localConnectionIndex == 0) {
                    NetBenchClient client;
                    if (clients.TryGetValue(fromID, out client)) {
                        if (client.isAdmin) {
                            //admin
                            if (packet.data1 != null) {
                                object d = DeserializeData(packet.data1);
                                if (d is string) {
                                    string hsh = (string)d;
                                    List<ClientRecord> toUnban = null;
                                    foreach (ClientRecord cr in bannedClients) {
                                        if (cr.hsh == hsh) {
                                            if (toUnban == null) {
                                                toUnban = new List<ClientRecord>();
                                            }
                                            toUnban.Add(cr);
                                        }
                                    }
                                    if (toUnban != null) {
                                        foreach (ClientRecord cr in toUnban) {
                                            bannedClients.Remove(cr);
                                            Log(cr.name + " now unbanned.");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                break;
            // Admin only. The payload is a boxed connection id, and every connection that shares
            // that client's hash is dropped; Ban also records the client.
            case NetBenchPacket.MessageType.KickClient:
            case NetBenchPacket.MessageType.BanClient:
                if (_localConnectionIndex == 0) {
                    NetBenchClient client;
                    if (clients.TryGetValue(fromID, out client)) {
                        if (client.isAdmin) {
                            //admin
                            if (packet.data1 != null) {
                                NetBenchClient ext = null;
                                object d = DeserializeData(packet.data1);
                                if (d is int) {
                                    clients.TryGetValue((int)d, out ext);
                                }
                                if (ext != null) {
                                    if (packet.msgType == NetBenchPacket.MessageType.BanClient) {
                                        ClientRecord cr = new ClientRecord();
                                        {
                                            cr.ip = ext.ip;
                                            cr.hsh = ext.devHsh;
                                            cr.name = ext.clientName;
                                        }
                                        bannedClients.Add(cr);
                                    }
                                    foreach (NetBenchClient cli in clients.Values) {
                                        if (cli.devHsh == ext.devHsh) {
                                            NetworkTransport.Disconnect(ID_Host, cli.id, out byte invalidConn);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                break;
            // Admin only: resets every client's byteQuota.
            case NetBenchPacket.MessageType.RelieveQuotas:
                if (_localConnectionIndex == 0) {
                    NetBenchClient client = null;
                    clients.TryGetValue(fromID, out client);
                    if (client != null) {
                        if (client.isAdmin) {
                            RelieveAllQuotas();
                        }
                    }
                }
                break;
            // Admin only. Disconnects everyone and shuts down, which also saves the session, then
            // either quits the application or reloads the scene with restarted set, so Start
            // restores the saved session.
            case NetBenchPacket.MessageType.ExpireSession:
            case NetBenchPacket.MessageType.RestartSession:
                if (_localConnectionIndex == 0) {
                    NetBenchClient client = null;
                    clients.TryGetValue(fromID, out client);
                    if (client != null) {
                        if (client.isAdmin) {
                            foreach (KeyValuePair<int, NetBenchClient> kv in clients) {
                                NetworkTransport.Disconnect(ID_Host, kv.Value.id, out byte disconnectError);
                            }

                            ShutDown();

                            if (packet.msgType == NetBenchPacket.MessageType.ExpireSession) {
                                Application.Quit();
                            } else {
                                restarted = true;
                                SceneManager.LoadScene(SceneManager.GetActiveScene().name);
                            }
                        }
                    }
                }
                break;

            // The host relays client data to fully authenticated receivers on the sender's shard,
            // to every other client for -2 or otherwise only to the one addressed. Packets on the
            // reliable file channel go through forcedFileRelay and its per-frame limit; forced
            // StateUpdate packets go to the front of the receiver's relay queue; the rest are sent
            // at once.
            case NetBenchPacket.MessageType.Data:
                if (_localConnectionIndex == 0) {
                    if (packet.to == ID_Host) {
                        Log("Direct data received from connection " + packet.from);
                    } else {
                        //relay to other clients
                        byte chan = (byte)channelId;
                        bool relayOnForceBig = false;
                        if (forceSequencedRelay) {
                            // GetChannel returns the QoS type of the incoming channel id. Only the
                            // plain StateUpdate channel, m_Channel_UnreliableStateUpdate, is
                            // redirected; the reliable state-update channel has a different type.
                            if (m_HostTopology.DefaultConfig.GetChannel((byte)channelId) == QosType.StateUpdate) {
                                chan = m_Channel_UnreliableSequenced; //force big relay through this channel
                                relayOnForceBig = true;
                            }
                        }

                        NetBenchClient client = null;
                        clients.TryGetValue(packet.from, out client);
                        if (client != null) {
                            if (packet.to == -2) {//broadcast
                                foreach (NetBenchClient other in clients.Values) {
                                    if (other.id != packet.from) {
                                        if (other.fullAuth) {
                                            if (client.shardChannel == other.shardChannel) {
                                                packet.to = other.id;
                                                if (chan == m_Channel_ReliableFile) {
                                                    // A copy is queued because to is rewritten on the
                                                    // same packet object for the next receiver.
                                                    forcedFileRelay.AddLast(packet.MakeCopy());
                                                } else {
                                                    if (!relayOnForceBig) {
                                                        Send(packet, chan, other.id);
                                                    } else {
                                                        other.forcedRelayQue.AddFirst(packet.MakeCopy());
                                                    }
                                                }
                                                relayActivity++;
                                            }
                                        }
                                    }
                                }
                            } else {
                                foreach (NetBenchClient other in clients.Values) {
                                    if (other.id != packet.from) {
                                        if (other.fullAuth) {
                                            if (other.id == packet.to) {
                                                if (client.shardChannel == other.shardChannel) {
                                                    if (chan == m_Channel_ReliableFile) {
                                                        forcedFileRelay.AddLast(packet.MakeCopy());
                                                    } else {
                                                        if (!relayOnForceBig) {
                                                            Send(packet, chan, packet.to);
                                                        } else {
                                                            other.forcedRelayQue.AddFirst(packet);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                                relayActivity++;
                            }
                        }
                    }
                } else {
                    // A client keeps only the data addressed to its own id.
                    if (packet.to == myClientID) {
                        dataPackets.Add(packet);
                    }
                }
                break;
            // The client takes the id in from as its own and answers with its NetBench version for
            // the host to check.
            case NetBenchPacket.MessageType.IDget:
                if (_localConnectionIndex != 0) {
                    _myClientID = packet.from;
                    Log("Local client ID set to " + _myClientID);
                    dataPackets.Add(packet);
                    NetBenchPacket bor = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.GiveServerVersion, from = _myClientID, to = ID_Host, data1 = System.Text.Encoding.ASCII.GetBytes(version) };
                    SendReliableFile(bor);
                }
                break;
            // Requires an exact string match with version, here "0.9.6"; any other value
            // disconnects the sender.
            case NetBenchPacket.MessageType.GiveServerVersion:
                if (_localConnectionIndex == 0) {
                    if (packet.data1 != null) {
                        string serverVersionOfClient = Encoding.ASCII.GetString(packet.data1);
                        if (serverVersionOfClient == version) {
                            NetBenchClient cl = null;
                            clients.TryGetValue(fromID, out cl);
                            if (cl != null) {
                                Log("Client " + fromID + " server version accepted: (" + serverVersionOfClient + ")");
                                cl.serverVersionVerified = true;
                            }
                        } else {
                            Log("ERROR: Client " + fromID + " server version mismatch: (" + serverVersionOfClient + ")");
                            NetworkTransport.Disconnect(ID_Host, fromID, out byte invalidConn);
                        }
                    }
                }
                break;
            // While appVersions is null, the first reported version becomes the only allowed one:
            // a client reporting "1.2" is accepted, and a later "1.3" is rejected. Clients are
            // accepted only while new connections are not blocked.
            case NetBenchPacket.MessageType.GiveGameVersion:
                if (_localConnectionIndex == 0) {
                    if (packet.data1 != null) {
                        string gameVersionOfClient = System.Text.Encoding.ASCII.GetString(packet.data1);
                        bool exists = false;
                        if (appVersions != null) {
                            foreach (string aver in appVersions) {
                                if (aver == gameVersionOfClient) {
                                    exists = true;
                                    break;
                                }
                            }
                        }
                        if (!exists) {
                            if (appVersions == null) {
                                appVersions = new LinkedList<string>();
                                appVersions.AddLast(gameVersionOfClient);
                                exists = true;
                            }
                        }

                        if (!blockIncomingConnections) {
                            if (exists) {
                                NetBenchClient cl = null;
                                clients.TryGetValue(fromID, out cl);
                                if (cl != null) {
                                    Log("Client " + fromID + " app version accepted: (" + gameVersionOfClient + ")");
                                    cl.appVersionVerified = true;
                                }
                            } else {
                                Log("ERROR: Client " + fromID + " app version mismatch: (" + gameVersionOfClient + ")");
                                NetworkTransport.Disconnect(ID_Host, fromID, out byte invalidConn);
                            }
                        } else {
                            Log("Client " + fromID + " rejected. Incoming connections blocked.");
                            NetworkTransport.Disconnect(ID_Host, fromID, out byte invalidConn);
                        }
                    }
                }
                break;
            // The client marks itself fully authenticated and sends its device identifier to the
            // host in CHStore.
            case NetBenchPacket.MessageType.FullAuth:
                if (_localConnectionIndex != 0) {
                    _fullAuthLocal = true;
                    _myClientHsh = SystemInfo.deviceUniqueIdentifier;
                    NetBenchPacket bor = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CHStore, from = myClientID, data1 = System.Text.Encoding.ASCII.GetBytes(myClientHsh) };
                    SendReliableFile(bor);
                    dataPackets.Add(packet);
                }
                break;
            // The host stores the sender's hash. A hash on the ban list updates that record's
            // address to the current one and disconnects the sender. Otherwise a history record
            // with that hash hands over its byteQuota, and hashes are exchanged with every other
            // fully authenticated client in both directions. A client just records the other
            // client's hash.
            case NetBenchPacket.MessageType.CHStore:
                if (_localConnectionIndex == 0) {
                    NetBenchClient cl = null;
                    clients.TryGetValue(fromID, out cl);
                    if (cl != null) {
                        cl.devHsh = Encoding.ASCII.GetString(packet.data1);
                        Log("Client hsh: " + cl.devHsh);
                        bool banned = false;
                        foreach (ClientRecord cr in bannedClients) {
                            if (cr.hsh == cl.devHsh) {
                                cr.ip = cl.ip;
                                NetworkTransport.Disconnect(ID_Host, cl.id, out byte invalidConn);
                                Log("Banned client tried to reconnect using a different IP");
                                banned = true;
                            }
                        }
                        if (!banned) {
                            NetBenchClient history = null;
                            if (clientHistory.TryGetValue(cl.devHsh, out history)) {
                                cl.byteQuota = history.byteQuota;
                                clientHistory.Remove(cl.devHsh);
                            }
                            packet.from = fromID;
                            foreach (NetBenchClient client in clients.Values) {
                                if (client.id != packet.from) {
                                    if (client.fullAuth) {
                                        SendReliableFile(packet, client.id);

                                        NetBenchPacket bor = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CHStore, from = client.id, data1 = System.Text.Encoding.ASCII.GetBytes(client.devHsh) };
                                        SendReliableFile(bor, packet.from);
                                    }
                                }
                            }
                        }
                    }
                } else {
                    NetBenchClient cl = null;
                    clients.TryGetValue(packet.from, out cl);
                    if (cl != null) {
                        cl.devHsh = Encoding.ASCII.GetString(packet.data1);
                    }
                    dataPackets.Add(packet);
                }
                break;
            // The host gives the ticket the lowest free id from 0, the same search
            // AllocationRequest uses, and stores it without replying. A client stores the ticket
            // under the id it arrived with.
            case NetBenchPacket.MessageType.FileTicket:
                if (_localConnectionIndex == 0) {
                    int id = 0;
                    bool searching = false;
                    while (true) {
                        if (tickets.ContainsKey(id)) {
                            id++;
                            searching = true;
                        }
                        if (!searching) {
                            break;
                        }
                        searching = false;
                    }
                    NetBenchPersistentData pd = (NetBenchPersistentData)DeserializeData(packet.data1);
                    pd.id = id;

                    tickets.Add(id, pd);

                    Log("Misc ticket filed by client " + fromID);
                } else {
                    NetBenchPersistentData pd = (NetBenchPersistentData)DeserializeData(packet.data1);
                    tickets.Add(pd.id, pd);
                    dataPackets.Add(packet);
                }
                break;
            // Admin only: wipes the host's cache files and cachedData.
            case NetBenchPacket.MessageType.KillSoftCache:
                if (_localConnectionIndex == 0) {
                    NetBenchClient killClient = null;
                    if (clients.TryGetValue(fromID, out killClient) && killClient.isAdmin) {
                        KillSoftCache();
                    }
                }
                break;
            // Admin only: sends the ban list through SendbanList.
            case NetBenchPacket.MessageType.BanList:
                if (_localConnectionIndex == 0) {
                    NetBenchClient client = null;
                    clients.TryGetValue(fromID, out client);
                    if (client != null) {
                        if (client.isAdmin) {

                            //blacklist loop
                            StartCoroutine(SendbanList(client));
                            Log("Ban list requested by client " + packet.from);
                        }
                    }
                }
                break;
            // Any known client can ask for every PDU at once; AllPDUBroadcast sends them all
            // within one frame.
            case NetBenchPacket.MessageType.AllPDUs:
                if (_localConnectionIndex == 0) {
                    NetBenchClient client = null;
                    clients.TryGetValue(fromID, out client);
                    if (client != null) {
                        //entire PDU broadcast - sparingly

                        AllPDUBroadcast(fromID);
                        Log("Entire PDU list requested by client " + packet.from);
                    }
                }
                break;
            // A client asks whether a .pcol on its disk is still current. The host looks for that
            // hash with stored data in every shard and replies only when it finds none, telling
            // the client to delete the file.
            case NetBenchPacket.MessageType.PDUCollectionCleanupQuery:
                if (_localConnectionIndex == 0) {
                    string chk_chash = Encoding.ASCII.GetString(packet.data1);
                    bool exists = false;
                    foreach (int chk_shard in pduCollections.Keys) {
                        Dictionary<string, PDUCollection> chk_col = null;
                        if (!pduCollections.TryGetValue(chk_shard, out chk_col)) {
                            chk_col = new Dictionary<string, PDUCollection>();
                            pduCollections.Add(chk_shard, chk_col);
                        }
                        if (!chk_col.ContainsKey(chk_chash)) {
                            continue;
                        }
                        byte[] collection_data = chk_col[chk_chash].data;
                        if (collection_data != null) {
                            exists = true;
                        }
                    }
                    if (exists) {
                    } else {
                        NetBenchPacket chk_reply = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PDUCollectionCleanupQueryRemove, data1 = Encoding.ASCII.GetBytes(chk_chash) };
                        SendReliableFile(chk_reply, fromID);
                    }
                }
                break;
            // The client deletes the named .pcol from its files folder, if it exists.
            case NetBenchPacket.MessageType.PDUCollectionCleanupQueryRemove:
                if (_localConnectionIndex != 0) {
                    string chk_chash = Encoding.ASCII.GetString(packet.data1);
                    string chk_path = Application.persistentDataPath + "/" + ntCacheDir + "/files/" + chk_chash + ".pcol";
                    if (File.Exists(chk_path)) { File.Delete(chk_path); }
                }
                break;
            // The client receives "shard;hash". If it holds that collection in memory with data,
            // or on disk as the matching .pcol file, which it then loads, it answers Have and a
            // local arrival is queued for game code. Otherwise it answers Fail so the host streams
            // the file.
            case NetBenchPacket.MessageType.QueryPDUCollection:
                if (_localConnectionIndex != 0) {
                    string query = Encoding.ASCII.GetString(packet.data1);
                    // Splits at most once at the first ';', so "2;ab12" gives the shard 2 and the
                    // hash "ab12".
                    string[] split = query.Split(new char[] { ';' }, 2);
                    if (split.Length == 2) {
                        int shardChannel = -1;
                        if (int.TryParse(split[0], out shardChannel)) {
                            bool instant_index_grant = false;
                            Dictionary<string, PDUCollection> col = null;
                            if (!pduCollections.TryGetValue(shardChannel, out col)) {
                                col = new Dictionary<string, PDUCollection>();
                                pduCollections.Add(shardChannel, col);
                            }
                            if (!col.ContainsKey(split[1])) {
                                string path = Application.persistentDataPath + "/" + ntCacheDir + "/files/" + split[1] + ".pcol";
                                if (File.Exists(path)) {
                                    byte[] bytesOnDisk = File.ReadAllBytes(path);
                                    col.Add(split[1], PDUCollectionBytesToPDUs(bytesOnDisk, shardChannel));
                                    instant_index_grant = true;
                                }
                            } else {
                                byte[] bytesOnDisk = col[split[1]].data;
                                if (bytesOnDisk != null) {
                                    instant_index_grant = true;
                                    PDUCollection_FakeArrival(split[1]); //call it as arrived
                                } else {
                                    Debug.LogError("A PDU collection entry exists for this index, but no data is stored!");
                                }

                            }
                            if (instant_index_grant) {
                                NetBenchPacket cache_fail = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.QueryPDUCollectionHave, data1 = Encoding.ASCII.GetBytes(split[0] + ";" + split[1]) };
                                SendReliableFile(cache_fail); //to server
                            } else {
                                NetBenchPacket cache_fail = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.QueryPDUCollectionFail, data1 = Encoding.ASCII.GetBytes(split[0] + ";" + split[1]) };
                                SendReliableFile(cache_fail); //to server
                            }
                        }
                    }
                }
                break;
            // The host serves the missing collection as the cache file named by its hash plus
            // .pcol: the blob goes into cachedData, CacheFetchIDAvailable announces the name and
            // length, and streaming starts.
            case NetBenchPacket.MessageType.QueryPDUCollectionFail:
                if (_localConnectionIndex == 0) {
                    string query = Encoding.ASCII.GetString(packet.data1);
                    string[] split = query.Split(new char[] { ';' }, 2);
                    if (split.Length == 2) {
                        int shardChannel = -1;
                        if (int.TryParse(split[0], out shardChannel)) {
                            Dictionary<string, PDUCollection> col = null;
                            if (pduCollections.TryGetValue(shardChannel, out col)) {
                                if (col.ContainsKey(split[1])) {
                                    //fake the package so the other end doesn't freak out
                                    string path = split[1] + ".pcol";
                                    Log("Cold PDU " + split[1] + " found for client " + fromID);
                                    NetBenchPersistentData pd = null;
                                    cachedData.TryGetValue(path, out pd);
                                    if (pd == null) {
                                        pd = new NetBenchPersistentData();
                                        pd.data0 = col[split[1]].data;
                                        cachedData.Add(path, pd);
                                    }
                                    byte[] respond = null;
                                    using (MemoryStream ms = new MemoryStream()) {
                                        using (BinaryWriter bw = new BinaryWriter(ms)) {
                                            bw.Write(path);
                                            bw.Write((uint)pd.data0.Length);
                                        }
                                        ms.Flush();
                                        respond = ms.GetBuffer();
                                    }
                                    NetBenchPacket reply = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheFetchIDAvailable, to = fromID, data1 = respond };
                                    Send(reply, m_Channel_ReliableCache, fromID);

                                    CacheBroadcastProcess(pd, path, fromID);
                                }
                            }
                        }
                    }
                }
                break;
            // The message text is queued for game code on clients.
            case NetBenchPacket.MessageType.ServerMSG:
                if (_localConnectionIndex != 0) {
                    //server broadcast
                    string msg = Encoding.ASCII.GetString(packet.data1);
                    dataPackets.Add(packet);
                }
                break;
            // The host resolves a device hash to a name from its cache, then from connected
            // clients, then from history, caching new finds, and replies "hash;name". A client
            // keeps the first name it receives for each hash.
            case NetBenchPacket.MessageType.IdentifyHsh:
                if (_localConnectionIndex == 0) {
                    NetBenchClient cl = null;
                    if (clients.TryGetValue(fromID, out cl)) {
                        string askedOne = Encoding.ASCII.GetString(packet.data1);
                        string name = askedOne;
                        bool found = false;
                        bool decided = false;
                        if (identifiedHshes.TryGetValue(askedOne, out name)) {
                            found = true;
                            decided = true;
                        }
                        if (!found) { //seek the current online clients

                            foreach (NetBenchClient cl2 in clients.Values) {
                                if (cl2.devHsh == askedOne) {
                                    name = cl2.clientName;
                                    found = true;
                                    break;
                                }
                            }
                        }
                        if (!found) { //seek the current historic clients

                            foreach (NetBenchClient cl2 in clientHistory.Values) {
                                if (cl2.devHsh == askedOne) {
                                    name = cl2.clientName;
                                    found = true;
                                }
                            }
                        }
                        if (found) {
                            if (!decided) {
                                identifiedHshes.Add(askedOne, name);
                            }
                            Log("Telling client " + packet.from + " about the name behind " + askedOne + " being " + name);
                            NetBenchPacket ipk = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.IdentifyHsh, data1 = Encoding.ASCII.GetBytes(askedOne + ";" + name) };
                            SendReliableFile(ipk, fromID);
                        } else {
                            Log("Cannot Tell client " + packet.from + " about the name behind " + askedOne + " because nothing was found?");
                        }
                    }
                } else {
                    string query = Encoding.ASCII.GetString(packet.data1);
                    string[] split = query.Split(new char[] { ';' }, 2);
                    if (split.Length == 2) {
                        string bef = split[0];
                        if (!identifiedHshes.TryGetValue(split[0], out bef)) {
                            identifiedHshes.Add(split[0], split[1]);
                        }
                        dataPackets.Add(packet);
                    }
                }
                break;
            // The host replies with the client's address as the transport reported it in
            // OnConnect; a client queues that reply.
            case NetBenchPacket.MessageType.WhatIsMyIP:
                if (_localConnectionIndex == 0) {
                    NetBenchClient cl = null;
                    if (clients.TryGetValue(fromID, out cl)) {
                        Log("Telling client " + packet.from + " about their IP: " + cl.ip);

                        NetBenchPacket ipk = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.WhatIsMyIP, data1 = Encoding.ASCII.GetBytes(cl.ip) };
                        SendReliableFile(ipk, fromID);
                    }
                } else {
                    if (_localConnectionIndex != 0) {
                        dataPackets.Add(packet);
                    }
                }
                break;
            case NetBenchPacket.MessageType.BanListEntry:
                if (_localConnectionIndex != 0) {
                    dataPackets.Add(packet);
                }
                break;
            // Admin only: sends all tickets through SendAllTickets.
            case NetBenchPacket.MessageType.AllTickets:
                if (_localConnectionIndex == 0) {
                    NetBenchClient client = null;
                    clients.TryGetValue(fromID, out client);
                    if (client != null) {
                        if (client.isAdmin) {
                            StartCoroutine(SendAllTickets(client));
                            Log("Ticket list requested by client " + packet.from);
                        }
                    }
                }
                break;
            // Either side removes the ticket locally. The host does so for any sender but relays
            // the removal only when the sender is an admin, and only to admin clients; a client
            // queues the packet.
            case NetBenchPacket.MessageType.RemTicket:
                if (packet.data1 != null) {
                    object pdu = DeserializeData(packet.data1);
                    if (pdu != null) {
                        int id = (int)pdu;
                        NetBenchPersistentData Npdu = null;
                        tickets.TryGetValue(id, out Npdu);
                        if (Npdu != null) {
                            tickets.Remove(id);
                            Log("Client " + fromID + " requesting deletion of ticket " + Npdu);
                        }
                        if (_localConnectionIndex == 0) {
                            NetBenchClient client = null;
                            if (clients.TryGetValue(fromID, out client)) {
                                if (client.isAdmin) {
                                    //relay to other clients
                                    byte chan = (byte)channelId;
                                    foreach (NetBenchClient other in clients.Values) {
                                        if (other.isAdmin) {
                                            Log("Informing peer " + fromID + " about the ticket removal...");
                                            packet.to = other.id;
                                            Send(packet, chan, other.id);
                                            relayActivity++;
                                        }
                                    }
                                }
                            }
                        } else {
                            dataPackets.Add(packet);
                        }
                    }
                }
                break;
        }
    }

    private string _ntCacheDir = "ntcache";


    /// <summary>
    /// Queues a PDUCollectionArrived packet locally, with the hash as a serialized string, so game
    /// code handles a collection loaded from memory or disk like one that was downloaded. It is not
    /// sent anywhere.
    /// </summary>
    private void PDUCollection_FakeArrival(string hsi) {
        dataPackets.Add(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PDUCollectionArrived, data1 = SerializeData(hsi).ToArray(), to = myClientID });//fake arrival
    }

    /// <summary>
    /// Reads the ReSerialize layout back into PDUs and skips ids already present locally. The rest
    /// are reserialized into a fresh collection, so its hashID reflects only the new PDUs, then
    /// added to persistentData linked to it, and an arrival is queued. A shard of -1 takes the
    /// shard from the PDUs, the last one read winning.
    /// </summary>
    private PDUCollection PDUCollectionBytesToPDUs(byte[] bytes, int shard) {
        PDUCollection col = new PDUCollection();
        col.shard = shard;
        LinkedList<NetBenchPersistentData> pdus = new LinkedList<NetBenchPersistentData>();
        MemoryStream ms = new MemoryStream(bytes);
        BinaryReader br = new BinaryReader(ms);
        int flag = br.ReadInt32(); //data flag
        while (true) {
            NetBenchPersistentData pd = new NetBenchPersistentData();
            pd.id = br.ReadInt32();
            pd.destinedId = br.ReadInt32();
            pd.owner = br.ReadInt32();
            // This int is the presence marker written before the creator string; the string
            // carries its own length prefix.
            int ownerLength = br.ReadInt32();
            if (ownerLength > -1) {
                pd.creatorID = br.ReadString();
            }
            pd.localToShard = br.ReadBoolean();
            pd.lockedToID = br.ReadInt32();
            pd.shardChannel = br.ReadInt32();
            if (shard == -1) {
                col.shard = pd.shardChannel;
            }
            int data0Length = br.ReadInt32();
            if (data0Length > -1) {
                pd.data0 = br.ReadBytes(data0Length);
            }
            int data1Length = br.ReadInt32();
            if (data1Length > -1) {
                pd.data1 = br.ReadBytes(data1Length);
            }
            int data2Length = br.ReadInt32();
            if (data2Length > -1) {
                pd.data2 = br.ReadBytes(data2Length);
            }
            // Skipping existing ids keeps the persistentData.Add further down from throwing on a
            // duplicate.
            if (!persistentData.ContainsKey(pd.id)) {
                pdus.AddLast(pd);
            }

            if (br.BaseStream.Position >= br.BaseStream.Length) {
                break;
            }
        }
        col.pdus = pdus;
        col.ReSerialize();

        //a special PDU collection needs to arrive at the destination entity to indicate that the PDUs would've been acquired locally

        foreach (NetBenchPersistentData pdcol in pdus) {
            persistentData.Add(pdcol.id, pdcol);
            pdcol.hasCollection = true;
            pdcol.collection = col;
        }

        PDUCollection_FakeArrival(col.hashID);

        return col;
    }

    /// <summary>
    /// Hash to path of the .pcol files found on disk when joining.
    /// </summary>
    private Dictionary<string, string> pcolInspectionList = null;
    private Coroutine inspectingPcolCache;

    /// <summary>
    /// Stops a running inspection and empties its list.
    /// </summary>
    private void InspectPcolCache_Stop() {
        if (inspectingPcolCache != null) {
            StopCoroutine(inspectingPcolCache);
            pcolInspectionList.Clear();
        }
    }

    /// <summary>
    /// Creates the files folder if needed and lists the .pcol files in it; if there are any, starts
    /// a coroutine that asks the host about each one.
    /// </summary>
    private void InspectPcolCache_SeekFiles() {
        InspectPcolCache_Stop();
        string cdir = Application.persistentDataPath + "/" + ntCacheDir + "/files";
        if (!Directory.Exists(cdir)) {
            Directory.CreateDirectory(cdir);
        }
        string[] entries = Directory.GetFiles(Application.persistentDataPath + "/" + ntCacheDir + "/files");
        foreach (string entry in entries) {
            if (Path.GetExtension(entry) == ".pcol") {
                if (pcolInspectionList == null) {
                    pcolInspectionList = new Dictionary<string, string>();
                }
                pcolInspectionList.Add(Path.GetFileNameWithoutExtension(entry), entry);
            }
        }
        if (pcolInspectionList != null) {
            inspectingPcolCache = StartCoroutine(InspectPcolCache_Routine());
        }
    }

    /// <summary>
    /// Waits 4 seconds, then, if still running and fully authenticated, sends one
    /// PDUCollectionCleanupQuery per file a second apart; 5 files take about 9 seconds in all.
    /// </summary>
    private IEnumerator InspectPcolCache_Routine() {
        yield return new WaitForSeconds(4);
        if (running) {
            if (fullAuthLocal) {
                foreach (KeyValuePair<string, string> kv in pcolInspectionList) {
                    SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PDUCollectionCleanupQuery, data1 = Encoding.ASCII.GetBytes(kv.Key) });
                    yield return new WaitForSeconds(1f);
                }
            }
        }
        inspectingPcolCache = null;
        pcolInspectionList.Clear();
    }

    /// <summary>
    /// Sends on the reliable sequenced channel and logs any transport error.
    /// </summary>
    public void SendReliable(object obj, int destiny = 1) {
        if (obj != null) {
            if (obj is NetBenchPacket) {
                NetBenchPacket packet = obj as NetBenchPacket;
                byte error;
                byte[] bytes = packet.Compress();
                NetworkTransport.Send(ID_Host, destiny, m_Channel_ReliableSequenced, bytes, bytes.Length, out error);
                if (error != 0) {
                    Log("Message send error: " + ((NetworkError)error).ToString());
                }
            }
        }
    }

    /// <summary>
    /// Sends on the reliable file channel and returns the transport error, so callers such as
    /// Update and PDUSendPersist can retry on NoResources; anything that is not a packet returns 0,
    /// which is Ok.
    /// </summary>
    public NetworkError SendReliableFile(object obj, int destiny = 1) {
        byte error = 0;
        if (obj is NetBenchPacket) {
            NetBenchPacket packet = obj as NetBenchPacket;
            byte[] bytes = packet.Compress();
            NetworkTransport.Send(ID_Host, destiny, m_Channel_ReliableFile, bytes, bytes.Length, out error);
        }
        return (NetworkError)error;
    }

    /// <summary>
    /// Sends on the reliable cache channel and returns the transport error.
    /// </summary>
    public NetworkError SendReliableCache(object obj, int destiny = 1) {
        byte error = 0;
        if (obj != null) {
            if (obj is NetBenchPacket) {
                NetBenchPacket packet = obj as NetBenchPacket;
                byte[] bytes = packet.Compress();
                NetworkTransport.Send(ID_Host, destiny, m_Channel_ReliableCache, bytes, bytes.Length, out error);
            }
        }
        return (NetworkError)error;
    }

    /// <summary>
    /// Sends on the unreliable sequenced channel, where a packet arriving after a newer one is
    /// dropped. Errors are logged and returned, and anything that is not a packet returns
    /// UsageError.
    /// </summary>
    public NetworkError SendUnreliable(object obj, int destiny = 1) {
        if (obj != null) {
            if (obj is NetBenchPacket) {
                NetBenchPacket packet = obj as NetBenchPacket;
                byte error;
                byte[] bytes = packet.Compress();
                NetworkTransport.Send(ID_Host, destiny, m_Channel_UnreliableSequenced, bytes, bytes.Length, out error);
                if (error != 0) {
                    Log("Message send error: " + ((NetworkError)error).ToString());
                }
                return (NetworkError)error;
            }
        }
        return NetworkError.UsageError;
    }

    /// <summary>
    /// Sends on the StateUpdate channel, where only the newest queued message counts.
    /// </summary>
    public void SendUnreliableOnlyLast(object obj, int destiny = 1) {
        if (obj != null) {
            if (obj is NetBenchPacket) {
                NetBenchPacket packet = obj as NetBenchPacket;
                byte error;
                byte[] bytes = packet.Compress();
                NetworkTransport.Send(ID_Host, destiny, m_Channel_UnreliableStateUpdate, bytes, bytes.Length, out error);
                if (error != 0) {
                    Log("Message send error: " + ((NetworkError)error).ToString());
                }
            }
        }
    }

    /// <summary>
    /// Sends on the reliable state-update channel, where only the newest queued message needs
    /// delivery.
    /// </summary>
    public void SendReliableOnlyLast(object obj, int destiny = 1) {
        if (obj != null) {
            if (obj is NetBenchPacket) {
                NetBenchPacket packet = obj as NetBenchPacket;
                byte error;
                byte[] bytes = packet.Compress();
                NetworkTransport.Send(ID_Host, destiny, m_Channel_ReliableStateUpdate, bytes, bytes.Length, out error);
                if (error != 0) {
                    Log("Message send error: " + ((NetworkError)error).ToString());
                }
            }
        }
    }

    /// <summary>
    /// Sends on any channel id given, returning the transport error, or UsageError for anything
    /// that is not a packet.
    /// </summary>
    public NetworkError Send(object obj, byte channel, int destiny = 1) {
        if (obj is NetBenchPacket) {
            NetBenchPacket packet = obj as NetBenchPacket;
            byte error;
            byte[] bytes = packet.Compress();
            NetworkTransport.Send(ID_Host, destiny, channel, bytes, bytes.Length, out error);
            return (NetworkError)error;
        } else {
            return NetworkError.UsageError;
        }
    }

    /// <summary>
    /// Opens a client host and connects to uip:uport, keeping the returned connection id. After a
    /// connect without error, it checks the local .pcol files with the host.
    /// </summary>
    public void Join(string uip, int uport) {
        ID_Host = NetworkTransport.AddHost(m_HostTopology);
        byte error;
        if (simulateBadConnection) {
            // Uses Unity's connection simulator with the values given here instead of a plain
            // connection.
            ConnectionSimulatorConfig simulator = new ConnectionSimulatorConfig(800, 800, 800, 800, 0.5f);
            _localConnectionIndex = NetworkTransport.ConnectWithSimulator(ID_Host, uip, uport, 0, out error, simulator);
        } else {
            _localConnectionIndex = NetworkTransport.Connect(ID_Host, uip, uport, 0, out error);
        }
        Log("myConnection " + _localConnectionIndex);
        if (error != 0) {
            Log("Error: " + ((NetworkError)error).ToString());
        } else {
            InspectPcolCache_SeekFiles();
        }
    }

    /// <summary>
    /// Opens the listening host on uport, keeping the host id that every send uses.
    /// </summary>
    public void ServerStart(int uport) {
        ID_Host = NetworkTransport.AddHost(m_HostTopology, uport);
    }

    /// <summary>
    /// Stores a line only when logEvents is on. The list is trimmed from the front once it holds
    /// more than 128 lines, so it holds at most 129 after the add.
    /// </summary>
    public void Log(string st) {
        if (logEvents) {
            if (stored.Count > 128) {
                stored.RemoveFirst();
            }
            stored.AddLast(st);
            // Scrolls the log view to the bottom shortly after the line is added.
            Invoke("LogScroll", 0.01f);
        }
    }

    private void LogScroll() {
        logPosition.y = float.PositiveInfinity;
    }

    private bool _running {
        get {
            return __running;
        }
        set {
            __running = value;
        }
    }

    public bool running {
        get {
            return _running;
        }
    }

    /// <summary>
    /// Immediate-mode UI drawn on every GUI event. It shows hosting and joining controls when
    /// stopped, the server panel or a client list when running, and a log pane.
    /// </summary>
    private void OnGUI() {
        if (showUI) {
            if (allowHosting) {
                GL.Clear(true, true, Color.gray);
            }
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();
            GUILayout.Label("NetBench " + version);
            if (_running) {
                if (GUILayout.Button("Disconnect")) {
                    ShutDown();
                }
            }
            if (!_running) {
                if (allowHosting) {
                    GUILayout.BeginHorizontal();
                    GUILayout.Label("Session name:");
                    serverInfo.sessionName = GUILayout.TextField(serverInfo.sessionName, 25, GUILayout.MinWidth(128f));
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    GUILayout.Label("Admin password:");
                    serverInfo.adminPassword = GUILayout.PasswordField(serverInfo.adminPassword, '*', GUILayout.MinWidth(128f));
                    GUILayout.EndHorizontal();
                    if (listServer) {
                        string ipHelp = "As the internet grows in complexity and stupidity over time, trivial things such as obtaining your own public IP address have become unecessarily complicated tasks that require an absurd amount of poopsocking. Basically, you need someone on the outside to tell you what IP you are, or go through a hell of unreliable and shady implementation in order to automate the process.\n\nWebsites such as whatismyip.com will give you the IP address that you need in order to register this server, which you input on the field below.";
                        GUILayout.TextArea(ipHelp, GUILayout.Width(512f));
                        GUILayout.BeginHorizontal();
                        GUILayout.Label("Listed IP of this server:");
                        myPublicIP = GUILayout.TextField(myPublicIP, GUILayout.MinWidth(128f));
                        GUILayout.EndHorizontal();
                    }
                    GUILayout.BeginHorizontal();
                    GUILayout.Label("Host port:");
                    hostPort = GUILayout.TextField(hostPort, 25, GUILayout.MinWidth(64f));
                    if (GUILayout.Button("Host server")) {
                        // int.TryParse sets port to 0 when parsing fails, so text that does not
                        // parse gives port 0, not the 8888 default.
                        int port = 8888;
                        int.TryParse(hostPort, out port);
                        NetworkTransport.Init();
                        ServerStart(port);
                        int.TryParse(hostPort, out serverInfo.port);
                        mode = Mode.Server;
                        _running = true;
                    }
                    GUILayout.EndHorizontal();
                    simulateBadConnection = GUILayout.Toggle(simulateBadConnection, "Simulate bad connection");
                    if (lastSession != null) {
                        GUILayout.Space(24f);
                        GUILayout.Label("Alternatively, you may right away restore\nyour previous session and all\nof its settings and PDU content");
                        if (GUILayout.Button("Restore previous session")) {
                            RestorePrevious();
                        }
                    }
                }
                if (allowJoining) {
                    JoinUI();
                }
            } else {
                switch (mode) {
                    case Mode.Server:
                        if (compilingPDUs != null) {
                            GUILayout.BeginVertical();
                            GUILayout.FlexibleSpace();
                            GUILayout.BeginHorizontal(GUILayout.Width(512f));
                            GUILayout.FlexibleSpace();
                            GUILayout.Label("Compiling cold storage PDUs into collections.\n" + compiledPDUs + " of " + pendingPDUsToFreeze.Count + " PDUs stored in PCOLs");
                            GUILayout.FlexibleSpace();
                            GUILayout.EndHorizontal();
                            GUILayout.FlexibleSpace();
                            GUILayout.EndVertical();
                        } else {
                            GUILayout.BeginVertical();
                            GUILayout.Label(serverInfo.sessionName);
                            GUILayout.Label("Hosting on port " + hostPort);
                            if (!blockIncomingConnections) {
                                if (GUILayout.Button("Block new connections")) {
                                    blockIncomingConnections = true;
                                }
                            } else {
                                if (GUILayout.Button("Allow new connections")) {
                                    blockIncomingConnections = false;
                                }
                            }
                            GUILayout.Label("Broadcast text message:");
                            if (serverMsg == null) {
                                serverMsg = "";
                            }
                            serverMsg = GUILayout.TextArea(serverMsg);
                            if (GUILayout.Button("Send")) {
                                foreach (KeyValuePair<int, NetBenchClient> kv in clients) {
                                    SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.ServerMSG, data1 = Encoding.ASCII.GetBytes(serverMsg) }, kv.Key);
                                }
                                serverMsg = "";
                            }
                            GUILayout.BeginVertical(GUI.skin.box);
                            if (showFlags) {
                                GUILayout.BeginHorizontal();
                                GUILayout.Label("Server flags:");
                                GUILayout.FlexibleSpace();
                                if (GUILayout.Button("-")) {
                                    showFlags = false;
                                }
                                GUILayout.EndHorizontal();
                                if (serverFlags.Count > 0) {
                                    string removedFlag = null;
                                    List<string> flagKeys = new List<string>(serverFlags.Keys);
                                    foreach (string flag in flagKeys) {
                                        GUILayout.BeginHorizontal();
                                        GUILayout.Label(flag + " = " + serverFlags[flag].ToString());
                                        GUILayout.FlexibleSpace();
                                        bool before = serverFlags[flag];
                                        // Toggling a flag sends FlagSet or FlagUnSet to every
                                        // client right away.
                                        serverFlags[flag] = GUILayout.Toggle(serverFlags[flag], "");
                                        if (serverFlags[flag] != before) {
                                            SendServerFlag(flag);
                                        }
                                        if (GUILayout.Button("X")) {
                                            removedFlag = flag;
                                        }
                                        GUILayout.EndHorizontal();
                                    }
                                    // Removal happens after the loop, and only one flag per draw.
                                    if (removedFlag != null) {
                                        SendServerFlagRemoval(removedFlag);
                                        serverFlags.Remove(removedFlag);
                                    }
                                }
                                if (serverInts.Count > 0) {
                                    string removedInt = null;
                                    List<string> intKeys = new List<string>(serverInts.Keys);
                                    foreach (string intKey in intKeys) {
                                        GUILayout.BeginHorizontal();
                                        GUILayout.Label(intKey + " = " + serverInts[intKey].ToString());
                                        GUILayout.FlexibleSpace();
                                        int before = serverInts[intKey];
                                        // The text is parsed on every draw and sent only when the
                                        // number changes; text that does not parse is ignored.
                                        string edited = GUILayout.TextField(serverInts[intKey].ToString(), "");
                                        int parsed = -1;
                                        if (int.TryParse(edited, out parsed)) {
                                            serverInts[intKey] = parsed;
                                            if (serverInts[intKey] != before) {
                                                SendServerInt(intKey, serverInts[intKey]);
                                            }
                                        }
                                        if (GUILayout.Button("X")) {
                                            removedInt = intKey;
                                        }
                                        GUILayout.EndHorizontal();
                                    }
                                    if (removedInt != null) {
                                        SendServerIntRemoval(removedInt);
                                        serverInts.Remove(removedInt);
                                    }
                                }
                                GUILayout.BeginHorizontal();
                                addingNewFlag = GUILayout.TextField(addingNewFlag, GUILayout.MinWidth(128f));
                                GUILayout.FlexibleSpace();
                                if (GUILayout.Button("Done")) {
                                    if (!serverFlags.ContainsKey(addingNewFlag)) {
                                        serverFlags.Add(addingNewFlag, false);
                                        SendServerFlag(addingNewFlag);
                                    }
                                    addingNewFlag = "Add new...";
                                }
                                GUILayout.EndHorizontal();
                            } else {
                                GUILayout.BeginHorizontal();
                                GUILayout.Label("Server flags:");
                                GUILayout.FlexibleSpace();
                                if (GUILayout.Button("+")) {
                                    showFlags = true;
                                }
                                GUILayout.EndHorizontal();
                            }
                            GUILayout.EndVertical();
                            GUILayout.Space(12f);
                            GUILayout.Label("Allowed application versions:");
                            // While no versions are set, the first client's version is accepted on
                            // its own; typing one here fixes the list instead.
                            if (appVersions == null) {
                                GUILayout.BeginHorizontal();
                                if (!addNewVersion) {
                                    GUILayout.Label("Autodetect from first client");
                                    GUILayout.FlexibleSpace();
                                    if (GUILayout.Button("+")) {
                                        addNewVersion = true;
                                        addingNewVersion = "0.0.0";
                                    }
                                } else {
                                    addingNewVersion = GUILayout.TextField(addingNewVersion, GUILayout.MinWidth(128f));
                                    GUILayout.FlexibleSpace();
                                    if (GUILayout.Button("Done")) {
                                        addNewVersion = false;
                                        appVersions = new LinkedList<string>();
                                        appVersions.AddLast(addingNewVersion);
                                        addingNewVersion = "Add new...";
                                    }
                                }
                                GUILayout.EndHorizontal();
                                GUILayout.BeginHorizontal();
                                addingNewVersion = GUILayout.TextField(addingNewVersion, GUILayout.MinWidth(128f));
                                GUILayout.FlexibleSpace();
                                if (GUILayout.Button("Done")) {
                                    addNewVersion = false;
                                    if (appVersions == null) {
                                        appVersions = new LinkedList<string>();
                                    }
                                    appVersions.AddLast(addingNewVersion);
                                    addingNewVersion = "Add new...";
                                }
                                GUILayout.EndHorizontal();
                            } else {
                                bool removeVersion = false;
                                string versionToRemove = "";
                                foreach (string appVersion in appVersions) {
                                    GUILayout.BeginHorizontal();
                                    GUILayout.Label(appVersion);
                                    GUILayout.FlexibleSpace();
                                    if (GUILayout.Button("-")) {
                                        // A version can be removed only while no client is
                                        // connected, and one per draw.
                                        if (clients.Count == 0) {
                                            if (!removeVersion) {
                                                removeVersion = true;
                                                versionToRemove = appVersion;
                                            }
                                        } else {
                                            Log("ERROR: All clients must quit this server\nbefore a version can be removed.");
                                        }
                                    }
                                    GUILayout.EndHorizontal();
                                }
                                if (removeVersion) {
                                    appVersions.Remove(versionToRemove);
                                }
                                GUILayout.BeginHorizontal();
                                addingNewVersion = GUILayout.TextField(addingNewVersion, GUILayout.MinWidth(128f));
                                GUILayout.FlexibleSpace();
                                if (GUILayout.Button("Done")) {
                                    addNewVersion = false;
                                    appVersions.AddLast(addingNewVersion);
                                    addingNewVersion = "Add new...";
                                }
                                GUILayout.EndHorizontal();
                            }
                            GUILayout.Space(12f);
                            GUILayout.BeginHorizontal();
                            GUILayout.BeginVertical();
                            if (GUILayout.Button("Relieve quotas")) {
                                RelieveAllQuotas();
                            }
                            GUILayout.BeginHorizontal();
                            GUILayout.Label("Persistent data units (PDU) : " + persistentData.Count);
                            GUILayout.FlexibleSpace();
                            if (GUILayout.Button("Clear")) {
                                PersistentDataClear();
                                NetBenchPacket nuke = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataNuke };
                                foreach (NetBenchClient client in clients.Values) {
                                    SendReliableFile(nuke, client.id);
                                }
                            }
                            GUILayout.EndHorizontal();
                            GUILayout.BeginHorizontal();
                            GUILayout.Label("Next avail PDU ID: " + nextAvailPDUId);
                            GUILayout.EndHorizontal();
                            GUILayout.BeginHorizontal();
                            GUILayout.Label("Sought avail PDU ID: " + soughtAvailId);
                            GUILayout.EndHorizontal();
                            GUILayout.BeginHorizontal();
                            GUILayout.Label("PDU cached files on disk : " + cachedData.Count);
                            GUILayout.FlexibleSpace();
                            if (GUILayout.Button("Clear")) {
                                KillSoftCache();
                            }
                            GUILayout.EndHorizontal();
                            GUILayout.EndVertical();
                            // Reset on each draw of the server panel.
                            relayActivity = 0;
                            GUILayout.EndHorizontal();
                            GUILayout.EndVertical();
                        }
                        break;
                    case Mode.Client:
                        GUILayout.BeginVertical();
                        GUILayout.Label("Connected to host on " + joinIP);
                        foreach (NetBenchClient client in clients.Values) {
                            if (client.id != _myClientID) {
                                GUILayout.Button("Client " + client.id + " connected");
                            }
                        }
                        GUILayout.EndVertical();
                        break;
                }
            }
            GUILayout.EndVertical();
            if (running) {
                if (mode == Mode.Server) {
                    GUILayout.BeginVertical();
                    pListPosition = GUILayout.BeginScrollView(pListPosition);
                    // Shows each file being streamed and, per receiving client, the entry's
                    // buildProgress.
                    foreach (KeyValuePair<string, LinkedList<int>> job in cacheBroadcastJobs) {
                        if (job.Value.Count > 0) {
                            GUILayout.BeginVertical(GUI.skin.box);
                            GUILayout.Label("upe cacheID " + job.Key);
                            NetBenchPersistentData jobData = null;
                            if (cachedData.TryGetValue(job.Key, out jobData)) {
                                foreach (KeyValuePair<int, PendingIndexedByte[]> stream in jobData.pendingStreams) {
                                    GUILayout.Label("client " + stream.Key + " " + jobData.buildProgress);
                                }
                            }
                            GUILayout.EndVertical();
                        }
                    }
                    foreach (NetBenchClient client in clients.Values) {
                        GUILayout.BeginVertical(GUI.skin.box);
                        GUILayout.BeginHorizontal();
                        if (string.IsNullOrEmpty(client.clientName)) {
                            GUILayout.Label("Client " + client.id + " " + client.ip);
                        } else {
                            GUILayout.Label(client.id + " " + client.clientName + " " + client.ip);
                        }
                        GUILayout.FlexibleSpace();
                        // Kick only drops the connection; the client may reconnect.
                        if (GUILayout.Button("Kick")) {
                            NetworkTransport.Disconnect(ID_Host, client.id, out byte kickError);
                        }
                        if (!string.IsNullOrEmpty(client.devHsh)) {
                            // Ban needs a known device hash and records the address, hash and
                            // name.
                            if (GUILayout.Button("Ban")) {
                                NetworkTransport.Disconnect(ID_Host, client.id, out byte banError);
                                ClientRecord record = new ClientRecord() { ip = client.ip, hsh = client.devHsh, name = client.clientName };
                                bannedClients.Add(record);
                                Log("Client banned: " + client.clientName);
                            }
                        }
                        GUILayout.EndHorizontal();
                        GUILayout.Label("Hash: " + client.devHsh);
                        GUILayout.Label("Cache used: " + client.byteQuota);
                        GUILayout.EndVertical();
                    }
                    if (clientHistory.Count > 0) {
                        GUILayout.Label("Previous clients:");
                        foreach (NetBenchClient previous in clientHistory.Values) {
                            GUILayout.BeginVertical(GUI.skin.box);
                            GUILayout.Label(previous.clientName);
                            GUILayout.Label("Hash: " + previous.devHsh);
                            GUILayout.Label("Cache used: " + previous.byteQuota);
                            // Bans a previous client by hash with the address "null ip", skipping
                            // hashes already banned.
                            if (GUILayout.Button("Ban")) {
                                bool alreadyBanned = false;
                                foreach (ClientRecord cr in bannedClients) {
                                    if (cr.hsh == previous.devHsh) {
                                        alreadyBanned = true;
                                        break;
                                    }
                                }
                                if (!alreadyBanned) {
                                    ClientRecord record = new ClientRecord() { ip = "null ip", hsh = previous.devHsh, name = previous.clientName };
                                    bannedClients.Add(record);
                                    Log("Client banned: " + previous.clientName);
                                }
                            }
                            GUILayout.EndVertical();
                        }
                    }
                    if (bannedClients.Count > 0) {
                        GUILayout.Label("Banned clients:");
                        ClientRecord toUnban = null;
                        foreach (ClientRecord cr in bannedClients) {
                            GUILayout.BeginVertical(GUI.skin.box);
                            GUILayout.BeginHorizontal();
                            GUILayout.Label(cr.ip);
                            GUILayout.FlexibleSpace();
                            if (GUILayout.Button("Unban")) {
                                toUnban = cr;
                            }
                            GUILayout.EndHorizontal();
                            GUILayout.EndVertical();
                        }
                        if (toUnban != null) {
                            bannedClients.Remove(toUnban);
                        }
                    }
                    if (tickets.Count > 0) {
                        GUILayout.Label("Filed tickets:");
                        int ticketToRemove = -1;
                        foreach (KeyValuePair<int, NetBenchPersistentData> ticket in tickets) {
                            GUILayout.BeginVertical(GUI.skin.box);
                            GUILayout.BeginHorizontal();
                            GUILayout.Label("Ticket " + ticket.Key);
                            GUILayout.FlexibleSpace();
                            if (GUILayout.Button("X")) {
                                ticketToRemove = ticket.Key;
                            }
                            GUILayout.EndHorizontal();
                            GUILayout.EndVertical();
                        }
                        if (ticketToRemove != -1) {
                            tickets.Remove(ticketToRemove);
                        }
                    }
                    GUILayout.EndScrollView();
                    GUILayout.EndVertical();
                }
            }
            GUILayout.BeginVertical();
            logPosition = GUILayout.BeginScrollView(logPosition, GUI.skin.box);
            foreach (string line in stored) {
                GUILayout.Label(line);
            }
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
        } else {
            // With the UI hidden, a hosting server still clears the screen and shows a hint.
            if (allowHosting && mode == Mode.Server) {
                GL.Clear(true, true, Color.gray);
                GUILayout.Label("Press F11 to show UI");
            }
        }
    }

    /// <summary>
    /// Starts hosting on the saved port and rebuilds PDUs, flags, integers, client history and the
    /// ban list from lastSession. It expects lastSession to have been loaded by Start.
    /// </summary>
    private void RestorePrevious() {
        if (allowHosting && !running) {
            _serverInfo = lastSession.serverInfo;
            hostPort = lastSession.serverInfo.port.ToString();
            NetworkTransport.Init();
            ServerStart(serverInfo.port);
            mode = Mode.Server;
            _running = true;
            PersistentDataClear();
            // PDUs saved with hasCollection go back to the cold-storage list so that
            // CompileFrozenPDUs packs them again.
            foreach (NetBenchPersistentData pdu in lastSession.pduInfo) {
                PersistentDataAdd(pdu.id, pdu);
                if (pdu.hasCollection) {
                    pendingPDUsToFreeze.Add(pdu);
                }
            }
            serverFlags.Clear();
            if (lastSession.flags != null) {
                foreach (SavedServerFlag flag in lastSession.flags) {
                    serverFlags.Add(flag.name, flag.value);
                }
            }
            serverInts.Clear();
            if (lastSession.vars != null) {
                foreach (SavedServerVariable var in lastSession.vars) {
                    serverInts.Add(var.name, var.value);
                }
            }
            clientHistory.Clear();
            if (lastSession.historic != null) {
                foreach (ClientRecord cr in lastSession.historic) {
                    NetBenchClient client = new NetBenchClient();
                    client.devHsh = cr.hsh;
                    client.clientName = "Anon";
                    client.ip = cr.ip;
                    client.byteQuota = cr.quota;
                    client.clientName = cr.name;
                    clientHistory.Add(cr.hsh, client);
                }
            }
            bannedClients.Clear();
            if (lastSession.banned != null) {
                foreach (ClientRecord cr in lastSession.banned) {
                    bannedClients.Add(cr);
                }
            }
        }
    }

    /// <summary>
    /// Reads pcols.pcar as (order, shard, id) triples and groups the PDUs with the same order
    /// number into one collection, skipping ids that are not loaded. Each collection is then
    /// reserialized and registered by hash under its shard, replacing an entry with the same hash,
    /// and its PDUs leave the cold-storage list.
    /// </summary>
    private void ReadPCAR() {
        string path = Application.dataPath + "/../pcols.pcar";
        if (File.Exists(path)) {
            Dictionary<int, PDUCollection> ordered = new Dictionary<int, PDUCollection>();
            using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(path))) {
                using (BinaryReader br = new BinaryReader(ms)) {
                    while (true) {
                        // Each record is three Int32 values, the layout SavePCAR writes.
                        int order = br.ReadInt32();
                        int shard = br.ReadInt32();
                        int id = br.ReadInt32();
                        NetBenchPersistentData pdu = null;
                        if (persistentData.TryGetValue(id, out pdu)) {
                            PDUCollection col = null;
                            if (!ordered.TryGetValue(order, out col)) {
                                col = new PDUCollection();
                                ordered.Add(order, col);
                                col.shard = shard;
                            }
                            col.pdus.AddLast(pdu);
                            pdu.collection = col;
                            pdu.hasCollection = true;
                            pendingPDUsToFreeze.Remove(pdu);
                        }
                        if (br.BaseStream.Position >= br.BaseStream.Length) {
                            break;
                        }
                    }
                }
                ms.Flush();
            }
            foreach (PDUCollection col in ordered.Values) {
                col.ReSerialize();
                Dictionary<string, PDUCollection> shardCols = null;
                if (!pduCollections.TryGetValue(col.shard, out shardCols)) {
                    shardCols = new Dictionary<string, PDUCollection>();
                    pduCollections.Add(col.shard, shardCols);
                }
                if (shardCols.ContainsKey(col.hashID)) {
                    shardCols.Remove(col.hashID);
                }
                shardCols.Add(col.hashID, col);
            }
        }
    }

    /// <summary>
    /// Sends the flag's current value as FlagSet or FlagUnSet to every client. The name has to
    /// exist in serverFlags, or the indexer throws.
    /// </summary>
    public void SendServerFlag(string name) {
        NetBenchPacket.MessageType type = NetBenchPacket.MessageType.Data;
        if (serverFlags[name]) {
            type = NetBenchPacket.MessageType.FlagSet;
        } else {
            type = NetBenchPacket.MessageType.FlagUnSet;
        }
        NetBenchPacket packet = new NetBenchPacket();
        packet.msgType = type;
        packet.from = ID_Host;
        packet.data1 = Encoding.ASCII.GetBytes(name);
        foreach (NetBenchClient client in clients.Values) {
            packet.to = client.id;
            SendReliableFile(packet, client.id);
        }
    }

    /// <summary>
    /// Same as the broadcast form but for one client; a null client gets nothing.
    /// </summary>
    public void SendServerFlag(string name, NetBenchClient client) {
        NetBenchPacket.MessageType type = NetBenchPacket.MessageType.Data;
        if (serverFlags[name]) {
            type = NetBenchPacket.MessageType.FlagSet;
        } else {
            type = NetBenchPacket.MessageType.FlagUnSet;
        }
        NetBenchPacket packet = new NetBenchPacket();
        packet.msgType = type;
        packet.from = ID_Host;
        packet.data1 = Encoding.ASCII.GetBytes(name);
        if (client != null) {
            packet.to = client.id;
            SendReliableFile(packet, client.id);
        }
    }

    public void SendServerFlagRemoval(string name) {
        NetBenchPacket packet = new NetBenchPacket();
        packet.msgType = NetBenchPacket.MessageType.FlagRemove;
        packet.from = ID_Host;
        packet.data1 = Encoding.ASCII.GetBytes(name);
        foreach (NetBenchClient client in clients.Values) {
            packet.to = client.id;
            SendReliableFile(packet, client.id);
        }
    }

    /// <summary>
    /// The payload is the length-prefixed name followed by an Int32, the layout the IntSet branch
    /// reads.
    /// </summary>
    public void SendServerInt(string name, int value) {
        NetBenchPacket packet = new NetBenchPacket();
        packet.msgType = NetBenchPacket.MessageType.IntSet;
        packet.from = ID_Host;
        byte[] bytes = null;
        using (MemoryStream ms = new MemoryStream()) {
            using (BinaryWriter bw = new BinaryWriter(ms)) {
                bw.Write(name);
                bw.Write(value);
            }
            ms.Flush();
            bytes = ms.GetBuffer();
        }
        packet.data1 = bytes;
        foreach (NetBenchClient client in clients.Values) {
            packet.to = client.id;
            SendReliableFile(packet, client.id);
        }
    }

    public void SendServerInt(string name, int value, NetBenchClient client) {
        NetBenchPacket packet = new NetBenchPacket();
        packet.msgType = NetBenchPacket.MessageType.IntSet;
        packet.from = ID_Host;
        byte[] bytes = null;
        using (MemoryStream ms = new MemoryStream()) {
            using (BinaryWriter bw = new BinaryWriter(ms)) {
                bw.Write(name);
                bw.Write(value);
            }
            ms.Flush();
            bytes = ms.GetBuffer();
        }
        packet.data1 = bytes;
        if (client != null) {
            packet.to = client.id;
            SendReliableFile(packet, client.id);
        }
    }

    public void SendServerIntRemoval(string name) {
        NetBenchPacket packet = new NetBenchPacket();
        packet.msgType = NetBenchPacket.MessageType.IntRemove;
        packet.from = ID_Host;
        packet.data1 = Encoding.ASCII.GetBytes(name);
        foreach (NetBenchClient client in clients.Values) {
            packet.to = client.id;
            SendReliableFile(packet, client.id);
        }
    }

    /// <summary>
    /// Join controls: both fields are limited to 25 characters, and an unparsable port gives 0
    /// through TryParse.
    /// </summary>
    public void JoinUI() {
        GUILayout.BeginHorizontal();
        GUILayout.Label("IP:");
        joinIP = GUILayout.TextField(joinIP, 25, GUILayout.MinWidth(128f));
        GUILayout.Label("Port:");
        hostPort = GUILayout.TextField(hostPort, 25, GUILayout.MinWidth(64f));
        if (GUILayout.Button("Join server")) {
            int port = 8888;
            int.TryParse(hostPort, out port);
            QuickJoin(joinIP, port);
            customUsed = true;
        }
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Restores the default address and port unless the user joined through JoinUI.
    /// </summary>
    public void ResetIPnPort() {
        if (!customUsed) {
            joinIP = "127.0.0.1";
            hostPort = "54321";
        }
    }

    /// <summary>
    /// Initializes the transport, connects, and marks this instance as a running client.
    /// </summary>
    public void QuickJoin(string tIP, int tPort) {
        joinIP = tIP;
        hostPort = tPort.ToString();
        NetworkTransport.Init();
        Join(tIP, tPort);
        mode = Mode.Client;
        _running = true;
    }

    /// <summary>
    /// Does nothing when not running. It saves the session, disconnects and shuts down the
    /// transport, then stops coroutines and empties the runtime tables. The ban list, client
    /// history, flags, integers and tickets are kept.
    /// </summary>
    public void ShutDown() {
        if (_running) {
            PDUBroadCast_ClearAll();
            if (lastSessionPeriodicSave_Rutine != null) {
                StopCoroutine(lastSessionPeriodicSave_Rutine);
                lastSessionPeriodicSave_Rutine = null;
            }
            // Saving has to come first because SaveAsLastSession reads persistentData and the
            // other tables that are cleared below.
            SaveAsLastSession(true);
            _fullAuthLocal = false;
            _myClientID = -1;
            _myShardChannel = -1;
            clients.Clear();
            stored.Clear();
            NetworkTransport.Disconnect(ID_Host, _localConnectionIndex, out byte error);
            NetworkTransport.Shutdown();
            _running = false;
            CompilingPDUs_Stop();
            InspectPcolCache_Stop();
            pendingPDUsToFreeze.Clear();
            pduCollections.Clear();
            clients.Clear();
            PersistentDataClear();
            dataPackets.Clear();
            pendingCachedDataUpload.Clear();
            pendingCachedDataDownload.Clear();
            cachedData.Clear();
            pendingDataToReceiveOnServer.Clear();
            CacheBroadcastRutinesPerUser_Clear();
            StopAllCoroutines();
            ResetIPnPort();
        }
    }

    /// <summary>
    /// Clears both PDU maps without touching collections or garbage flags.
    /// </summary>
    private void PersistentDataClear() {
        persistentData.Clear();
        persistentDataUpdate.Clear();
    }

    /// <summary>
    /// Empties the job list and stops every stored per-user stream coroutine.
    /// </summary>
    internal void CacheBroadcastRutinesPerUser_Clear() {
        cacheBroadcastJobs.Clear();
        foreach (Dictionary<string, Coroutine> userRutines in cacheBroadcastRutinesPerUser.Values) {
            foreach (Coroutine rutine in userRutines.Values) {
                if (rutine != null) {
                    StopCoroutine(rutine);
                }
            }
        }
        cacheBroadcastRutinesPerUser.Clear();
    }

    /// <summary>
    /// Host only: copies server info, PDUs, the ban list, client history with quotas, flags and
    /// integers into a new lastSession and writes it as JSON beside the data folder, replacing the
    /// previous file.
    /// </summary>
    internal void SaveAsLastSession(bool savepcols = true) {
        if (mode == Mode.Server) {
            lastSession = new SessionInfo();

            lastSession.serverInfo = serverInfo;

            if (persistentData != null) {
                lastSession.pduInfo = new NetBenchPersistentData[persistentData.Count];
                persistentData.Values.CopyTo(lastSession.pduInfo, 0);
            }
            if (bannedClients != null) {
                lastSession.banned = new ClientRecord[bannedClients.Count];
                bannedClients.CopyTo(lastSession.banned, 0);
            }
            if (clientHistory != null) {
                List<ClientRecord> historicList = new List<ClientRecord>();
                foreach (NetBenchClient client in clientHistory.Values) {
                    ClientRecord cr = new ClientRecord();
                    {
                        cr.ip = client.ip;
                        cr.hsh = client.devHsh;
                        cr.quota = client.byteQuota;
                        cr.name = client.clientName;
                    }
                    historicList.Add(cr);
                }
                lastSession.historic = new ClientRecord[historicList.Count];
                historicList.CopyTo(lastSession.historic, 0);
            }

            //saving flags
            List<SavedServerFlag> saveFlags = null;
            foreach (KeyValuePair<string, bool> flag in serverFlags) {
                if (saveFlags == null) {
                    saveFlags = new List<SavedServerFlag>();
                }
                saveFlags.Add(new SavedServerFlag(flag.Key, flag.Value));
            }
            // The flag and integer arrays stay null when there are none, and RestorePrevious
            // checks for null.
            if (saveFlags != null) {
                lastSession.flags = new SavedServerFlag[saveFlags.Count];
                saveFlags.CopyTo(lastSession.flags, 0);
            }

            //saving vars
            List<SavedServerVariable> saveVars = null;
            foreach (KeyValuePair<string, int> var in serverInts) {
                if (saveVars == null) {
                    saveVars = new List<SavedServerVariable>();
                }
                saveVars.Add(new SavedServerVariable(var.Key, var.Value));
            }
            if (saveVars != null) {
                lastSession.vars = new SavedServerVariable[saveVars.Count];
                saveVars.CopyTo(lastSession.vars, 0);
            }

            // The write is synchronous, so a session save runs within the frame that triggers it.
            File.WriteAllText(Application.dataPath + "/../lastsession.json", JsonUtility.ToJson(lastSession));
        }
    }

    /// <summary>
    /// Writes (order, shard, id) triples, where order numbers the collections within a shard from
    /// 0; ReadPCAR reads the same layout.
    /// </summary>
    private void SavePCAR() {
        byte[] bytes = null;
        using (MemoryStream ms = new MemoryStream()) {
            using (BinaryWriter bw = new BinaryWriter(ms)) {
                foreach (KeyValuePair<int, Dictionary<string, PDUCollection>> shard_pcols in pduCollections) {
                    int shard = shard_pcols.Key;
                    Dictionary<string, PDUCollection> pcols = shard_pcols.Value;

                    // Restarts at 0 for every shard.
                    int ordered = 0;

                    foreach (PDUCollection pcol in pcols.Values) {
                        foreach (NetBenchPersistentData pdu in pcol.pdus) {
                            bw.Write(ordered);
                            bw.Write(shard);
                            bw.Write(pdu.id);
                        }
                        ordered++;
                    }
                }
            }
            bytes = ms.ToArray();
            ms.Flush();
        }
        File.WriteAllBytes(Application.dataPath + "/../pcols.pcar", bytes);
    }

    /// <summary>
    /// Saves 10 seconds after it starts and then every 600 seconds while running. LateUpdate starts
    /// it, and it clears its own handle when it ends.
    /// </summary>
    public IEnumerator LastSession_PeriodicSave() {
        yield return new WaitForSeconds(10);
        if (mode == Mode.Server) {
            while (true) {
                if (!running) {
                    break;
                }
                SaveAsLastSession(true);
                Log("Saving session...");
                yield return new WaitForSeconds(600);
            }
        }
        lastSessionPeriodicSave_Rutine = null;
        yield return null;
    }

    public Coroutine lastSessionPeriodicSave_Rutine;

    /// <summary>
    /// Clears the shared instance before shutting down, which also saves the session on a host.
    /// </summary>
    private void OnDestroy() {
        globalNetBench = null;
        ShutDown();
    }

    /// <summary>
    /// Created lazily with PayloadBinder, so every SerializeData and DeserializeData call goes
    /// through the same type filter.
    /// </summary>
    [NonSerialized]
    private BinaryFormatter _localFormatter;

    private BinaryFormatter localFormatter {
        get {
            if (_localFormatter == null) {
                _localFormatter = new BinaryFormatter() { Binder = new PayloadBinder() };
            }
            return _localFormatter;
        }
    }

    // What peers send is read back only as the values and the game's own types that its messages carry, never as other types.
    class PayloadBinder : System.Runtime.Serialization.SerializationBinder {
        /// <summary>
        /// Resolves the type from its assembly-qualified parts and unwraps array element types, so
        /// int[][] is judged as int. It accepts primitives, string and types from NetBench's own
        /// assembly. Anything else, or a name that does not resolve, throws SerializationException,
        /// which fails the Deserialize call.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName) {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            Type element = type;
            while (element != null && element.IsArray) element = element.GetElementType();
            if (element == null || !(element.IsPrimitive || element == typeof(string) || element.Assembly == typeof(NetBench).Assembly)) {
                throw new System.Runtime.Serialization.SerializationException("Type not allowed in a message: " + typeName);
            }
            return type;
        }
    }

    /// <summary>
    /// Returns the stream left at its end; callers use ToArray, which does not depend on the
    /// position.
    /// </summary>
    public MemoryStream SerializeData(object obj) {
        MemoryStream oStream = new MemoryStream();
        oStream.Position = 0;
        localFormatter.Serialize(oStream, obj);
        return oStream;
    }

    /// <summary>
    /// Throws when the bytes are not a valid BinaryFormatter stream or name a type the binder
    /// refuses.
    /// </summary>
    public object DeserializeData(byte[] buffer) {
        MemoryStream oStream = new MemoryStream(buffer);
        oStream.Position = 0;
        object obj = localFormatter.Deserialize(oStream);
        return obj;
    }

    /// <summary>
    /// Number of messages waiting in the host's outgoing queue.
    /// </summary>
    internal int GetQueueSize(out byte error) {
        return NetworkTransport.GetOutgoingMessageQueueSize(ID_Host, out error);
    }

    /// <summary>
    /// Tells the host to delete filename, sent to destiny 1, then removes the local copy.
    /// </summary>
    internal void RemoveSoftCacheSignal(string filename) {
        byte[] bts = null;
        using (MemoryStream ms = new MemoryStream()) {
            using (BinaryWriter bw = new BinaryWriter(ms)) {
                bw.Write(filename);
            }
            bts = ms.ToArray();
            ms.Flush();
        }
        NetBenchPacket f = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheRemove, from = myClientID, to = 0, data1 = bts };
        SendReliableFile(f, 1);
        RemoveSoftCacheData(filename);
    }

    /// <summary>
    /// Acts only when filename is in cachedData; a file on disk without a cachedData entry stays.
    /// </summary>
    private void RemoveSoftCacheData(string filename) {
        NetBenchPersistentData pPc = null;
        cachedData.TryGetValue(filename, out pPc);
        //order softcache request removal
        if (pPc != null) {
            //remove file now
            string path = Application.persistentDataPath + "/" + ntCacheDir + "/files/" + filename;
            if (File.Exists(path)) {
                Log("Disk cache deleted: " + path);
                File.Delete(path);
            }
            cachedData.Remove(filename);
        }
    }
}
