/*
 * Builds and caches one loaded game world, and places AI units, turrets, valves and navigation
 * nets in the Unity scene from that world's data. GetCachedOrNew reads the world's materials,
 * meshes and nodes, trying the MW format first, then PM, then RC. It keeps each world in a static
 * list so a second request for the same name returns the same instance. Reader archives, animation
 * definitions and the "World" root node are each loaded on first access and then reused. The Load*
 * methods parse JSON held in named archive blocks and create GameObjects and components from it.
 * CleanupHierarchy moves parentless Empty subtrees out of nodes into unknownPurposeNodes.
 */
using Mech3DotNet;
using Mech3DotNet.Types.Nodes.Mw;
using Mech3AxInterop;
using static Mech3AxInterop.Wrapper;
using Mech3DotNet.Zbd;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class ZRoot
{
    /// <summary>
    /// Starts as MW. GetCachedOrNew sets it to PM or RC when the MW load throws. It picks the
    /// format used for the reader archive and whether animation data is loaded.
    /// </summary>
    public GameType worldType = GameType.MW;
    ZNode _worldNode;

    /// <summary>
    /// Returns the first node in nodes named "World", or null if there is none. The result is
    /// cached. If its Unity object has since been destroyed, Unity's overloaded null check makes
    /// the cache drop it and search again.
    /// </summary>
    public ZNode worldNode
    {
        get
        {
            if (_worldNode != null)
                if (_worldNode.unityOb == null)
                    _worldNode = null;

            if (_worldNode == null)
            {
                foreach (ZNode zn in nodes.Values)
                {
                    if (zn.name == "World")
                    {
                        _worldNode = zn;
                        break;
                    }
                }
            }

            return _worldNode;
        }
    }

    Dictionary<string, ZNode> _rootNodes;
    /// <summary>
    /// Maps each direct child of the World object to the ZNode of its ZNodeInstance component,
    /// keyed by the GameObject name. It is built once and never rebuilt, so children added later
    /// are missing. It throws if worldNode is null. Children without the component are left out.
    /// </summary>
    public Dictionary<string, ZNode> rootNodes
    {
        get
        {
            if (_rootNodes == null)
            {
                _rootNodes = new Dictionary<string, ZNode>();

                Transform t = worldNode.unityOb.transform;
                for (int i = 0; i < t.childCount; i++)
                {
                    Transform tt = t.GetChild(i);
                    // If two children share a name, only the first is kept. This reads the
                    // property, which at this point simply returns _rootNodes.
                    if (!rootNodes.ContainsKey(tt.gameObject.name))
                    {
                        ZNodeInstance componentZni = tt.gameObject.GetComponent<ZNodeInstance>();
                        if (componentZni != null)
                        {
                            _rootNodes.Add(tt.name, componentZni.zNode);
                        }
                    }
                }

            }

            return _rootNodes;
        }
    }

    public AStar.Net reg_ionet;
    public AStar.Net waynet;

    List<AStar.Net> _aiNets;
    /// <summary>
    /// Created empty on first access. LoadAINet_Specific fills it with AINet-type nets, and
    /// LoadAINets can clear it.
    /// </summary>
    public List<AStar.Net> aiNets
    {
        get
        {
            if (_aiNets == null)
            {
                _aiNets = new List<AStar.Net>();
            }

            return _aiNets;
        }
    }

    LinkedList<AStar.Net> _regions;
    /// <summary>
    /// Created empty on first access. It holds nets loaded with the Region type, in load order.
    /// </summary>
    public LinkedList<AStar.Net> regions
    {
        get
        {
            if (_regions == null)
            {
                _regions = new LinkedList<AStar.Net>();
            }

            return _regions;
        }
    }

    // *** Ai stuff

    public void LoadAIVehiclesAndMechs()
    {
        // Setting this to null clears the cached mission archive, so the getter below reads the
        // mission file from disk again. If that read fails, the property stays null and the method
        // does nothing.
        readerMissionFile = null;

        string aivFileName = "aiv";
        if (readerMissionFile != null)
        {

            foreach (var block in readerMissionFile)
            {
                // Only the block named "aiv" is parsed. The entry is looked up again by that name,
                // not taken from the block variable.
                if (block.onlyFileName == aivFileName)
                {
                    var zData = SimpleJSON.JSONNode.Parse(Wrapper.GetBlockEntry(readerMissionFile, aivFileName).dataAsText);

                    if (zData != null)
                    {
                        // The first element is a flat list that alternates unit name and unit
                        // data, so the loop steps by two. It reads k[i + 1], so an odd count
                        // throws.
                        var k = zData[0];

                        for (int i = 0; i < k.Count; i += 2)
                        {
                            string veName = k[i];

                            var d = k[i + 1];
                            // The unit data holds the x, y, z origin at index 1. When mirroring,
                            // reflecting across the plane whose normal is Vector3.right negates x:
                            // (5, 0, 3) becomes (-5, 0, 3).
                            var origin = d[1];

                            Vector3 pos = new Vector3(origin[0], origin[1], origin[2]);
                            if (Main.mirrorData)
                                pos = Vector3.Reflect(pos, Vector3.right);

                            // The heading is cut to an integer and then negated before it becomes
                            // a Y rotation. For example, 90.7 becomes -90.
                            float ang = -(int)d[2];
                            int unkOne = d[3];
                            // The stored value is turned into a zero-based IFF.teams index: 1
                            // selects teams[0].
                            unkOne--;


                            bool isPlayer = veName == "player";
                            Mech player = Main.reader.playerMech;

                            // The entry named "player" moves the existing player mech to this
                            // position. If no player mech exists, nothing is moved.
                            if (isPlayer)
                            {
                                if (player != null)
                                    player.mNode.TeleportToPosition(pos);
                            }

                            bool isMech = false;

                            Mech.Chassis mChassis = Mech.Chassis.Annihilator;

                            int skinIndex = 0;
                            // The unit data is scanned for keyword tags. The value of each tag is
                            // in the element right after it.
                            for (int x = 0; x < d.Count; x++)
                            {
                                if (d[x] == "vlist")
                                {
                                    // Region entry hooks are set up only for the player entry, and
                                    // only when a player mech exists.
                                    if (isPlayer && player != null)
                                    {
                                        foreach (KeyValuePair<string, JSONNode> kvp in d[x+1])
                                        {
                                            var dd = (JSONNode)kvp;
                                            // Each entry's element 9 names a region net and
                                            // element 15 names a valve.
                                            string subregName = dd[9];

                                            string doCom = dd[15];

                                            ZRegInstance chosenReg = null;

                                            // The loop has no break, so when several regions share
                                            // the name, the last match in worldRegs is used.
                                            foreach (ZRegInstance reg in ZRegInstance.worldRegs)
                                            {
                                                if (reg.myNet.name == subregName)
                                                {
                                                    chosenReg = reg;
                                                }
                                            }

                                            if (chosenReg != null)
                                            {
                                                foreach (Valve v in Valve.worldValves)
                                                {
                                                    if (v.valveName == doCom)
                                                    {
                                                        // Adds a handler to the player's EntryCommands for
                                                        // each valve with this name. The handler runs the
                                                        // valve only when the entity the collider reports is
                                                        // this region. The handlers pile up, so calling this
                                                        // method again adds duplicates.
                                                        player.regCol.EntryCommands += () =>
                                                        {
                                                            if (player.regCol.entity == chosenReg)
                                                            {
                                                                v.Execute(player, chosenReg);
                                                            }
                                                        };

                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                if (d[x] == "skin")
                                {
                                    // The skin index is the first element of the value that
                                    // follows the tag. It is applied to the chosen variant if the
                                    // unit turns out to be a mech.
                                    skinIndex = d[x + 1][0];
                                }

                                if (d[x] == "p12")
                                {
                                    string cName = d[x + 1][0].Value;

                                    // The value "notmech" makes the chassis lookup use the unit
                                    // name minus its last three characters instead.
                                    if (cName == "notmech")
                                        cName = veName.Substring(0, veName.Length - 3);

                                    // The match ignores case. When it fails, TryParse still
                                    // overwrites mChassis with the enum default, but isMech stays
                                    // false, so the fallback below decides.
                                    if (Enum.TryParse(cName, true, out mChassis))
                                    {
                                        if (Mech.ChassisAvailable(mChassis))
                                        {
                                            isMech = true;
                                        }
                                    }
                                }

                            }

                            // Drops the last three characters of the unit name, so "apc001"
                            // becomes "apc". This stripped name is the fallback chassis name and
                            // the key the vehicle switch uses.
                            string strStripActNumFromName = veName.Substring(0, veName.Length - 3);

                            // The name fallback is tried only when no p12 tag produced an
                            // available chassis.
                            if (!isMech)
                            {
                                if (Enum.TryParse(strStripActNumFromName, true, out mChassis))
                                {
                                    if (Mech.ChassisAvailable(mChassis))
                                    {
                                        isMech = true;
                                    }
                                }
                            }

                            if (isMech)
                            {
                                GameObject newMech = new GameObject("Mech");
                                newMech.transform.position = pos;
                                newMech.transform.rotation = Quaternion.Euler(0, ang, 0);

                                var mech = newMech.AddComponent<Mech>();
                                var variantFiles = MainUI.MechLab.allVariants;

                                var variantFilesDictionary = variantFiles[mChassis];
                                // Picks a random variant of the chassis. Random.Range with int
                                // arguments excludes the upper bound, so the index is 0 through
                                // Count-1. The indexer throws if MechLab has no entry for the
                                // chassis.
                                var variant = (VariantMini)variantFilesDictionary.ElementAt(UnityEngine.Random.Range(0, variantFilesDictionary.Values.Count)).Value;

                                mech.variant = variant;
                                mech.variant.skin = skinIndex;
                                mech.controlMode = UnitEntity.ControlMode.AI;
                                mech.iff = IFF.teams[unkOne];
                                mech.task.taskType = Mech.Task.TaskType.EngageAtWill;

                                // SetUp is called after variant, skin, control mode, team and task
                                // are assigned.
                                mech.SetUp();
                            }
                            else
                            {
                                // Vehicles copy the first animation definition whose name matches
                                // the stripped name. They clone that definition's manager node
                                // object and add a Vehicle component. Names not listed below
                                // create nothing.
                                var globalParent = Main.reader.world.worldNode.unityOb.transform;
                                switch (strStripActNumFromName)
                                {
                                    case "mobilehq":

                                        var aMC = Main.reader.world.WorldAnimation_FirstOf(strStripActNumFromName);
                                        if (aMC != null)
                                        {
                                            GameObject newMhq = GameObject.Instantiate(aMC.mainManagerNode.unityOb, globalParent);
                                            newMhq.transform.position = pos;
                                            newMhq.transform.rotation = Quaternion.Euler(0, ang, 0);
                                            var mhq = newMhq.AddComponent<Vehicle>();
                                            mhq.iff = IFF.teams[unkOne];
                                            mhq.type = Vehicle.VehicleType.MFB;
                                        }

                                        break;
                                    case "harasser":
                                        var aHa = Main.reader.world.WorldAnimation_FirstOf(strStripActNumFromName);
                                        if (aHa != null)
                                        {
                                            GameObject newHar = GameObject.Instantiate(aHa.mainManagerNode.unityOb, globalParent);
                                            newHar.transform.position = pos;
                                            newHar.transform.rotation = Quaternion.Euler(0, ang, 0);
                                            var har = newHar.AddComponent<Vehicle>();
                                            har.iff = IFF.teams[unkOne];
                                            har.type = Vehicle.VehicleType.Harasser;
                                        }
                                        break;
                                    case "bulldog":
                                        var aBD = Main.reader.world.WorldAnimation_FirstOf(strStripActNumFromName);
                                        if (aBD != null)
                                        {
                                            GameObject newBd = GameObject.Instantiate(aBD.mainManagerNode.unityOb, globalParent);
                                            newBd.transform.position = pos;
                                            newBd.transform.rotation = Quaternion.Euler(0, ang, 0);
                                            var bd = newBd.AddComponent<Vehicle>();
                                            bd.iff = IFF.teams[unkOne];
                                            bd.type = Vehicle.VehicleType.Bulldog;
                                        }
                                        break;
                                    case "ttruck":
                                        var aTT = Main.reader.world.WorldAnimation_FirstOf(strStripActNumFromName);
                                        if (aTT != null)
                                        {
                                            // This case and the APC case call Instantiate without
                                            // a parent, so those clones sit at the scene root
                                            // instead of under the World node.
                                            GameObject ttruck = GameObject.Instantiate(aTT.mainManagerNode.unityOb);
                                            ttruck.transform.position = pos;
                                            ttruck.transform.rotation = Quaternion.Euler(0, ang, 0);
                                            var t = ttruck.AddComponent<Vehicle>();
                                            t.iff = IFF.teams[unkOne];
                                            t.type = Vehicle.VehicleType.TTruck;
                                        }
                                        break;
                                    case "apc":
                                        var aAP = Main.reader.world.WorldAnimation_FirstOf(strStripActNumFromName);
                                        if (aAP != null)
                                        {
                                            GameObject newApc = GameObject.Instantiate(aAP.mainManagerNode.unityOb);
                                            newApc.transform.position = pos;
                                            newApc.transform.rotation = Quaternion.Euler(0, ang, 0);
                                            var apc = newApc.AddComponent<Vehicle>();
                                            apc.iff = IFF.teams[unkOne];
                                            apc.type = Vehicle.VehicleType.APC;
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turret profiles go into the static Turret.Turrets table only while it is empty, so later
    /// calls reuse it. Components are attached on every call, so repeated calls add more Turret
    /// components to the same objects.
    /// </summary>
    public void LoadAITurrets()
    {
        if (Turret.Turrets.Count == 0)
        {
            Dictionary<string, int> dictTurretNames = new Dictionary<string, int>();

            // Turret definitions come from the main reader data, not from the world or mission
            // archive.
            var s = Main.reader.rawMainReaderData;
            string aivFileName = "aiTurrets";
            if (s != null)
            {
                foreach (var block in s)
                {
                    if (block.onlyFileName == aivFileName)
                    {
                        var zData = SimpleJSON.JSONNode.Parse(Wrapper.GetBlockEntry(s, aivFileName).dataAsText);

                        if (zData != null)
                        {

                            // Turret names and their settings alternate in the list at
                            // zData[0][1], so the loop steps by two.
                            var everything = zData[0][1];

                            for (int i = 0; i < everything.Count; i += 2)
                            {
                                JSONNode tNameJson = everything[i];

                                // If a turret name appears twice, only the first definition is
                                // kept.
                                if (!Turret.Turrets.ContainsKey(tNameJson))
                                {
                                    TurretProfile tp = new TurretProfile();
                                    tp.name = tNameJson;
                                    Turret.Turrets.Add(tNameJson, tp);

                                    // Every setting is optional. A missing path leaves the
                                    // profile's default in place.
                                    var yawLimiting = everything[i + 1].ZRDnode("LIMITS/YAW");
                                    if (yawLimiting != null)
                                    {
                                        tp.yawLimit = new TurretProfile.YawLimit() { l = yawLimiting[0], r = yawLimiting[1] };
                                    }

                                    var wName = everything[i + 1].ZRDnode("WEAPON/NAME");
                                    if (wName != null)
                                    {
                                        string weaponAttached = wName[0];
                                        // Converts the weapon's name to an ID with
                                        // Critical.OldNameToID and adds it to the profile's list.
                                        tp.weaponIds.Add(Critical.OldNameToID(weaponAttached));
                                    }

                                    var health = everything[i + 1].ZRDnode("HEALTH");
                                    if (health != null)
                                    {
                                        tp.health = health[0];
                                    }

                                    var destroyAnim = everything[i + 1].ZRDnode("DESTROY_ANIM");
                                    if (destroyAnim != null)
                                    {
                                        string dAnimName = destroyAnim[0];
                                        // The destroy animation is resolved against this root's
                                        // worldAnimation. If no definition has that name, the
                                        // profile keeps no animation.
                                        var act = WorldAnimation_FirstOf(dAnimName);
                                        if (act != null)
                                        {
                                            tp.destroyAnimation = act;
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }

            foreach (var kvp in dictTurretNames)
            {
                Debug.LogError(kvp.Key);
            }
        }

        // Scans the nodes of the current reader world, not this instance. A node gets one Turret
        // for each profile name contained in its name, so a node matching two names gets two
        // components. Every turret is put on IFF.teams[1].
        foreach (ZNode zn in Main.reader.world.nodes.Values)
        {
            foreach (var kvp in Turret.Turrets)
            {
                
                if (zn.name.Contains(kvp.Key))
                {
                    Turret newTurret = zn.unityOb.gameObject.AddComponent<Turret>();
                    newTurret.profile = kvp.Value;
                    newTurret.iff = IFF.teams[1];
                }
            }
        }
    }


    public void LoadValves()
    {
        // Clears the cached mission archive so the getter below reads it again. Only the block
        // named "valves" is used.
        readerMissionFile = null;

        string aivFileName = "valves";
        if (readerMissionFile != null)
        {

            foreach (var block in readerMissionFile)
            {
                if (block.onlyFileName == aivFileName)
                {
                    var zData = JSONNode.Parse(Wrapper.GetBlockEntry(readerMissionFile, block.onlyFileName).dataAsText);

                    if (zData != null)
                    {
                        // The first element alternates valve name and command list, read two at a
                        // time.
                        zData = zData[0];

                        for (int i = 0; i < zData.Count; i += 2)
                        {
                            string volName = zData[i];

                            var d = zData[i + 1];

                            GameObject newValve = new GameObject("Valve " + volName);
                            var v = newValve.AddComponent<Valve>();
                            v.valveName = volName;

                            // Valves are parented to the node stored under key 0. The indexer
                            // throws if that key is absent.
                            newValve.transform.SetParent(nodes[0].unityOb.transform);

                            // The command list alternates command type and its variables. Each
                            // pair overwrites the same fields, so only the last pair is in place
                            // when Init runs.
                            for (int x = 0; x < d.Count; x += 2)
                            {
                                v.commandType = d[x];
                                var commandVars = d[x + 1];
                                v.unk1 = commandVars[0];
                                v.unk2 = commandVars[1];
                            }

                            v.Init();


                        }
                    }
                }
            }
        }
    }





    /// <summary>
    /// Reads the archive at &lt;game&gt;/zbd/&lt;areaAndMis&gt;.zbd and loads the nets of the given
    /// type from it.
    /// </summary>
    public void LoadAINet_Specific(string areaAndMis, AStar.Net.NetType nType = AStar.Net.NetType.AINet)
    {
        var b = Wrapper.ReaderMain(Main.reader.mech3GameLocation + "/zbd/" + areaAndMis + ".zbd");
        LoadAINet_Specific(b, nType);
    }

    /// <summary>
    /// Loads every block whose name is longer than four characters and starts with "net_" for AINet
    /// or "reg_" for Region. Each one becomes a ZRegInstance GameObject under the node at key 0.
    /// The net is added to aiNets or regions, and Init is called last, after the net's type and
    /// list membership are set. Blocks that LoadNetPath cannot parse return null and are skipped.
    /// Nothing is cleared first, so a second call adds duplicates.
    /// </summary>
    public void LoadAINet_Specific(RawDataBlock[] readerData, AStar.Net.NetType nType = AStar.Net.NetType.AINet)
    {
        if (readerData != null)
        {
            string tgtPrefix = "net_";

            // Any other net type keeps the "net_" prefix but is never added to either list.
            switch (nType)
            {
                case AStar.Net.NetType.AINet:
                    tgtPrefix = "net_";
                    break;
                case AStar.Net.NetType.Region:
                    tgtPrefix = "reg_";
                    break;
            }

            foreach (var block in readerData)
            {
                if (block.onlyFileName.Length > 4)
                {
                    if (block.onlyFileName.Substring(0, 4) == tgtPrefix)
                    {
                        var net = LoadNetPath(readerData, block.onlyFileName);

                        if (net != null)
                        {
                            GameObject newNavNode = new GameObject(tgtPrefix + " instance");
                            ZRegInstance inst = newNavNode.AddComponent<ZRegInstance>();
                            inst.myNet = net;

                            newNavNode.transform.SetParent(nodes[0].unityOb.transform);


                            switch (nType)
                            {
                                case AStar.Net.NetType.AINet:
                                    net.netType = AStar.Net.NetType.AINet;
                                    aiNets.Add(net);
                                    break;
                                case AStar.Net.NetType.Region:
                                    net.netType = AStar.Net.NetType.Region;
                                    regions.AddLast(net);
                                    break;
                            }

                            inst.Init();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets the mission archive cache, optionally empties the target list, and then loads nets of
    /// that type from a freshly read mission archive. If the archive cannot be read, the list just
    /// stays cleared.
    /// </summary>
    public void LoadAINets(AStar.Net.NetType nType = AStar.Net.NetType.AINet, bool clearPrevious = true)
    {
        readerMissionFile = null;

        if (clearPrevious)
        {
            switch (nType)
            {
                case AStar.Net.NetType.AINet:
                    aiNets.Clear();
                    break;
                case AStar.Net.NetType.Region:
                    regions.Clear();
                    break;
            }
        }

        if (readerMissionFile != null)
        {
            LoadAINet_Specific(readerMissionFile, nType);
        }

    }

    /// <summary>
    /// Parses a named JSON block into an AStar.Net. It returns null when readerData is null, and on
    /// any exception during parsing, which it also logs. Nodes are built first. Links are made in a
    /// second pass because neighbour indices can point to nodes defined later.
    /// </summary>
    public static AStar.Net LoadNetPath(RawDataBlock[] readerData, string internalFileName)
    {
        if (readerData != null)
        {
            try
            {
                var rDat = Wrapper.GetBlockEntry(readerData, internalFileName).dataAsText;
                var zData = JSONNode.Parse(rDat);
                AStar.Net net = null;

                if (zData != null)
                {
                    net = new AStar.Net();
                    net.name = internalFileName;

                    var k = zData[0];

                    // The list alternates node name and node data. The first four entries are
                    // skipped, so parsing starts at the third name/data pair.
                    for (int i = 4; i < k.Count; i += 2)
                    {
                        var cse = k[i + 1];

                        if (cse != null)
                        {
                            string nodeName = k[i];

                            // SimpleJSON converts the three-element array at index 1 to a Vector3.
                            // Mirroring negates its x component.
                            Vector3 prePos = cse[1];
                            Vector3 pos = Main.mirrorData ? Vector3.Reflect(prePos, Vector3.right) : prePos;

                            AStar.Node newNode = new AStar.Node(net, pos);


                            newNode.neighborIndices = new int[cse[2].Count];
                            for (int y = 0; y < newNode.neighborIndices.Length; y++)
                            {
                                newNode.neighborIndices[y] = cse[2][y];
                            }

                            // A node name shorter than five characters throws here. The catch then
                            // turns that into a null result for the whole net.
                            if (nodeName.Substring(0, 5) == "node_")
                            {
                                // hasCoordinates is set only for names starting with "node_" whose
                                // first data element equals 12.
                                if (cse[0] == 12)
                                {
                                    newNode.hasCoordinates = true;
                                }
                            }

                            newNode.nameInArray = nodeName;
                            // The node's index is parsed from the name after its first five
                            // characters, so "node_17" gives 17. If parsing fails, the index is 0.
                            int.TryParse(newNode.nameInArray.Substring(5), out newNode.myIndex);

                            // The name, auxname and arrangenodes labels are optional. Each one is
                            // copied only when its key is present.
                            var labelName = cse.ZRDnode("name");
                            if (labelName != null)
                            {
                                newNode.name = labelName[0];
                            }

                            var auxName = cse.ZRDnode("auxname");
                            if (auxName != null)
                            {
                                newNode.auxname = auxName[0];
                            }

                            var arrangeNodes = cse.ZRDnode("arrangenodes");
                            if (arrangeNodes != null)
                            {
                                newNode.arrangenodes = arrangeNodes[0];
                            }





                            net.nodes.AddLast(newNode);
                        }
                    }

                    // Compares every ordered pair of distinct nodes, which is quadratic in the
                    // node count. A Connection is recorded whenever one node's neighbour list
                    // holds the other node's index. Adjacency is added in both directions without
                    // duplicates. Two nodes that list each other produce two Connection entries
                    // but only one neighbour link each way. Indices that match no node are
                    // ignored.
                    foreach (AStar.Node b in net.nodes)
                    {
                        foreach (AStar.Node a in net.nodes)
                        {
                            if (b != a)
                            {
                                foreach (int index in b.neighborIndices)
                                {
                                    if (a.myIndex == index)
                                    {
                                        AStar.Connection conn = new AStar.Connection();
                                        conn.a = b;
                                        conn.b = a;
                                        if (!conn.a.neighbors.Contains(conn.b)) conn.a.neighbors.AddLast(conn.b);
                                        if (!conn.b.neighbors.Contains(conn.a)) conn.b.neighbors.AddLast(conn.a);
                                        net.connections.AddLast(conn);
                                    }
                                }
                            }
                        }
                    }
                }

                return net;
            }
            catch
            {
                Debug.LogError("Error loading net data.");
                return null;
            }
        }

        return null;
    }

    public RawDataBlock[] _rawWorldReaderData;
    /// <summary>
    /// Read on first access from &lt;game&gt;/zbd/&lt;world&gt;/reader.zbd using the world's
    /// format. It is then reused. Errors are not caught, so if the read throws, the next access
    /// tries again.
    /// </summary>
    public RawDataBlock[] rawWorldReaderData
    {
        get
        {
            if (_rawWorldReaderData == null)
            {
                _rawWorldReaderData = Wrapper.ReaderMain(Main.reader.mech3GameLocation + "/zbd/" + worldName + "/reader.zbd", worldType);
            }

            return _rawWorldReaderData;
        }
    }

    public RawDataBlock[] _readerMissionFile;
    /// <summary>
    /// On first access, reads &lt;game&gt;/zbd/&lt;world&gt;/&lt;mission&gt;.zbd. A failed read is
    /// logged and leaves the property null, so every later access retries the read. The setter only
    /// accepts null, which empties the cache. Any other assigned value is ignored.
    /// </summary>
    public RawDataBlock[] readerMissionFile
    {
        get
        {
            if (_readerMissionFile == null)
            {
                try
                {
                    _readerMissionFile = Wrapper.ReaderMain(Main.reader.mech3GameLocation + "/zbd/" + worldName + "/" + missionName + ".zbd");
                }
                catch
                {
                    Debug.Log("Specific mission reader not loaded. Could not exist at all, or it's a new-format multiplayer session or mission.");
                }
            }

            return _readerMissionFile;
        }

        set
        {
            if (value == null)
            {
                _readerMissionFile = value;
            }
        }
    }

    Dictionary<string, Mech3DotNet.Types.Anim.AnimDef> _rawWorldAnimStateMachineData;
    /// <summary>
    /// Only MW worlds load animation definitions, keyed by name, from anim.zbd. PM and RC worlds
    /// get null, and because the result stays null, the switch runs again on every access.
    /// </summary>
    public Dictionary<string, Mech3DotNet.Types.Anim.AnimDef> rawWorldAnimStateMachineData
    {
        get
        {
            if (_rawWorldAnimStateMachineData == null)
            {
                switch (worldType)
                {
                    case GameType.MW:
                        _rawWorldAnimStateMachineData = Mech3DotNet.Zbd.AnimMw.ReadAsDict(Main.reader.mech3GameLocation + "/zbd/" + worldName + "/anim.zbd");
                        break;
                    case GameType.PM:
                    case GameType.RC:
                        _rawWorldAnimStateMachineData = null;
                        break;
                }
            }

            return _rawWorldAnimStateMachineData;
        }
    }

    static LinkedList<ZRoot> _cachedWorlds;

    internal Dictionary<string, ZMaterial> cachedMaterials = new Dictionary<string, ZMaterial>();

    /// <summary>
    /// A static list shared by every ZRoot, created on first access. Entries are only ever added,
    /// so every loaded world stays referenced.
    /// </summary>
    public static LinkedList<ZRoot> cachedWorlds
    {
        get
        {
            if (_cachedWorlds == null)
            {
                _cachedWorlds = new LinkedList<ZRoot>();
            }

            return _cachedWorlds;
        }
    }

    /// <summary>
    /// Returns the first cached world with this name. Otherwise it builds a new one and tries the
    /// MW, PM and RC loaders in that order, falling through each time the previous one throws.
    /// worldType is set to the format that loaded. If the RC load also throws, the exception
    /// reaches the caller and nothing is cached.
    /// </summary>
    public static ZRoot GetCachedOrNew(string worldName)
    {
        ZRoot newOrCached;

        foreach (ZRoot zr in cachedWorlds)
        {
            if (zr.worldName == worldName)
            {
                return zr;
            }
        }

        newOrCached = new ZRoot();
        newOrCached.worldName = worldName;

        try
        {
            var gameDataW = Main.reader.LoadGamezMw(worldName);

            newOrCached.materialsDotNet = gameDataW.materials;
            newOrCached.meshesDotNet_mw = gameDataW.meshes;
            newOrCached.nodesDotNet_mw = gameDataW.nodes;
        }
        catch
        {
            try
            {

                var gameDataPM = Main.reader.LoadGamezPm(worldName);

                newOrCached.materialsDotNet = gameDataPM.materials;
                newOrCached.meshesDotNet_ng = gameDataPM.meshes;
                newOrCached.nodesDotNet_pm = gameDataPM.nodes;

                newOrCached.worldType = GameType.PM;
            }
            catch
            {
                var gameDataRC = Main.reader.LoadGamezRc(worldName);

                newOrCached.materialsDotNet = gameDataRC.materials;
                newOrCached.meshesDotNet_rc = gameDataRC.meshes;
                newOrCached.nodesDotNet_rc = gameDataRC.nodes;

                newOrCached.worldType = GameType.RC;
            }
        }


        cachedWorlds.AddLast(newOrCached);
        return newOrCached;
    }

    Dictionary<int, ZNode> _nodes;
    public Dictionary<string, ZTexture> zTextures;

    public ZMaterial[] materials;
    public ZMesh[] meshes;

    public Dictionary<string, object> worldAnimation;

    public class CachedMechMesh
    {
        public Mech.Chassis chassis;
        public GameObject cachedWhole;
    }

    /// <summary>
    /// Never returns null. If the backing dictionary was cleared, it creates a new empty one on
    /// first access.
    /// </summary>
    public Dictionary<int, ZNode> nodes
    {
        get
        {
            if (_nodes == null)
            {
                _nodes = new Dictionary<int, ZNode>();
            }

            return _nodes;
        }

        set
        {
            _nodes = value;
        }
    }

    public Material[] sceneMaterials;

    /// <summary>
    /// Values in worldAnimation are either a single AnimDef or a list of them. For a list, the
    /// first element is returned. Missing names, empty lists, other value types and a null
    /// dictionary all return null.
    /// </summary>
    public AnimDef WorldAnimation_FirstOf(string name)
    {
        object result;
        if (worldAnimation != null && worldAnimation.TryGetValue(name, out result))
        {
            if (result is AnimDef)
            {
                return (AnimDef)result;
            }
            else if (result is List<AnimDef>)
            {
                var list = (List<AnimDef>)result;
                if (list.Count > 0)
                {
                    return list.First();
                }
            }
        }
        return null;
    }

    public enum WorldType { MW, PM, RC, CS };


    public List<NodeMw> nodesDotNet_mw;
    public List<Mech3DotNet.Types.Nodes.Rc.NodeRc> nodesDotNet_rc;
    public List<Mech3DotNet.Types.Nodes.Pm.NodePm> nodesDotNet_pm;
    public List<Mech3DotNet.Types.Gamez.Mesh.Mw.MeshMw> meshesDotNet_mw;
    public List<Mech3DotNet.Types.Gamez.Mesh.Ng.MeshNg> meshesDotNet_ng;
    public List<Mech3DotNet.Types.Gamez.Mesh.Rc.MeshRc> meshesDotNet_rc;
    public List<Mech3DotNet.Types.Gamez.Materials.Material> materialsDotNet;
    public string worldName;
    public string missionName;
    public string abbreviatedMissionName;

    public ZNode[] unknownPurposeNodes;

    /// <summary>
    /// Destroy node objects related to the terrain, loading and cleaning up the world.
    /// Though, a lot won't be garbage collected since this isn't purely a MonoBehaviour.
    /// Mesh and Material, etc, will still have to be GC'ed separately when no references
    /// exist anymore.
    /// </summary>
    public void ClearNodeData()
    {
        // The getter never returns null, so this block always runs. After the Destroy calls, the
        // next access to nodes gets a new empty dictionary.
        if (nodes != null)
        {
            foreach (var item in nodes.Values)
            {
                if (item.unityOb != null)
                {
                    // Destroy is deferred until the end of the current frame, so these objects
                    // still exist during the rest of this call.
                    UnityEngine.GameObject.Destroy(item.unityOb);
                }
            }

            _nodes = null;
        }

        if (unknownPurposeNodes != null)
        {
            foreach (var item in unknownPurposeNodes)
            {
                if (item.unityOb != null)
                {
                    UnityEngine.GameObject.Destroy(item.unityOb);
                }
            }

            unknownPurposeNodes = null;
        }
    }

    /// <summary>
    /// The result is cached by texture name the first time, including a null result when no
    /// material matches. A name that was missing keeps returning null even if materials changes
    /// later. Otherwise it returns the first material whose textured data has a texture with that
    /// name.
    /// </summary>
    internal ZMaterial GetCachedMaterial(string name)
    {
        ZMaterial zm = null;

        if (cachedMaterials.TryGetValue(name, out zm))
        {
            return zm;
        }
        else
        {
            // Throws if materials has not been set and the name is not cached yet.
            foreach (ZMaterial z in materials)
            {
                if (z.textured != null)
                {
                    if (z.textured.zTex != null)
                    {
                        if (z.textured.zTex.name == name)
                        {
                            zm = z;
                            break;
                        }
                    }
                }
            }

            cachedMaterials.Add(name, zm);
            return zm;
        }
    }

    public void CleanupHierarchy()
    {
        // Find Empty's with no mesh obs, take those and their children out
        // and stick 'em into unknownBuffer.

        List<ZNode> unknownBuffer = new List<ZNode>();

        // Start with Empty's without parents
        foreach (ZNode zn in nodes.Values)
        {
            if (zn.abstractNodeType == ZNode.NodeType.Empty)
            {
                // Only top-level Empty nodes are taken out. Empty nodes that have a parent stay
                // unless an ancestor is taken out.
                if (zn.unityOb.transform.parent == null)
                {
                    Filter(zn, unknownBuffer);
                }
            }
        }

        var readyFilter = new List<ZNode>();

        // Take what remains and filter out the unknown buffered items
        // so that they won't end up terrain as they're unknown items.
        // (Sometimes, they may have valid names.)
        foreach (ZNode zn in nodes.Values)
        {
            readyFilter.Add(zn);
        }

        foreach (ZNode n in unknownBuffer)
        {
            readyFilter.Remove(n);
        }

        // Rebuilds nodes keyed by each node's realIndex instead of its previous key. Two kept
        // nodes with the same realIndex make Add throw.
        _nodes = null;

        // The actual normal parent nodes.
        foreach (ZNode zn in readyFilter)
        {
            nodes.Add(zn.realIndex, zn);
        }

        // Everything else resides here.
        unknownPurposeNodes = new ZNode[unknownBuffer.Count];
        // Each call replaces the array, so nodes moved by an earlier call are no longer listed
        // here.
        unknownBuffer.CopyTo(unknownPurposeNodes, 0);
    }

    /// <summary>
    /// Adds a node and, by recursion, every descendant reached through children that carry a
    /// ZNodeInstance. A child without that component is skipped, and so is its whole subtree. A
    /// node whose Unity object is gone is neither added nor searched.
    /// </summary>
    private void Filter(ZNode n, List<ZNode> filterList)
    {
        if (n.unityOb != null)
        {
            filterList.Add(n);

            foreach (Transform t in n.unityOb.transform)
            {
                var componentZni = t.gameObject.GetComponent<ZNodeInstance>();
                if (componentZni != null)
                {
                    Filter(componentZni.zNode, filterList);
                }
            }
        }
    }


}
