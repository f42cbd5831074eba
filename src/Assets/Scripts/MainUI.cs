/*
 * Turns typed console lines into game actions and draws an administrator-only lobby panel for
 * multiplayer sessions. ConsoleExecute splits a line into a command word and an argument string,
 * then acts on the shared Main.reader instance and the static mainUI instance. When networked, it
 * also passes every command on to the network layer. OnGUI rebuilds the lobby panel each GUI pass
 * from the network's client, area, op point and PDU collections; its buttons change those entries
 * or send removal packets. JoinArray is a standalone helper that concatenates byte arrays in
 * order.
 */
using Mech3DotNet;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour
{
    /// <summary>
    /// Runs one console line. When Main.reader is null the line is ignored entirely, including
    /// network forwarding. Commands marked as cheats do nothing, and print nothing, unless
    /// cheatsAllowed is set.
    /// </summary>
    internal static void ConsoleExecute(string command)
    {
        Main r = Main.reader;
        if (r != null)
        {
            // By default the whole line is the command and the argument is empty, so a line with
            // no space runs with d == "". A null line leaves c null; no case matches it, but it is
            // still forwarded when networked.
            string c = command;
            string d = "";
            if (command != null && command != "")
            {
                // A line starting with '#' is treated as a comment. It returns before the switch
                // and before network forwarding.
                switch (command.Substring(0, 1))
                {
                    case "#":
                        return;
                }
                // Splits on the first space only, so the argument keeps any further spaces. For
                // example, "animseq open door" gives c = "animseq" and d = "open door". With a
                // count of 2, Split returns one or two parts for a non-empty line.
                string[] parts = command.Split(new char[] { ' ' }, 2);
                if (parts.Length > 0 && parts.Length < 3)
                {
                    c = parts[0];
                    if (parts.Length > 1)
                    {
                        d = parts[1];
                    }
                }
            }
            // Shared reply for every command that needs the local player's mech when none exists.
            string noPlayerMechFound = "No player mech found for this command.";
            switch (c)
            {
                case "cstart":
                    // Launch preparation can only begin from the main stage; in any other stage
                    // the command is silently ignored and the console stays open.
                    if (r.ui.stage == Stage.Main)
                    {
                        r.ui.stage = Stage.PrepareLaunch;
                        CloseConsole();
                    }
                    break;

                case "cgamez":
                    // The argument must be "folder,textureArchive". A missing argument prints
                    // usage, but an argument without a comma matches neither path and does
                    // nothing.
                    switch (d)
                    {
                        case "":
                        case null:
                            ConsoleAddLine("Incorrect parameters. Provide a zbd folder name (EG c1, c2, t1, etc) and a texture zbd archive name.");
                            ConsoleAddLine("Example: crgamez c1,rtexture.zbd");
                            break;

                        default:
                            // Splits on the first comma only. For example, "c1,rtexture.zbd" gives
                            // folder "c1" and archive "rtexture.zbd"; any further commas stay in
                            // the archive name.
                            string[] parts = d.Split(new char[] { ',' }, 2);
                            if (parts.Length == 2)
                            {
                                r.cWorld = parts[0];
                                // The folder name is both the stored world key and the cache key,
                                // so switching back to a world already loaded reuses its cached
                                // ZRoot.
                                r.world = ZRoot.GetCachedOrNew(r.cWorld);
                                // Textures load from disk only when this world has none yet.
                                // Materials are rebuilt from the world's materialsDotNet on every
                                // call, even when the textures came from the cache.
                                if (r.world.zTextures == null)
                                {
                                    r.world.zTextures = Main.LoadTextures(Main.reader.mech3ZbdLocation, parts[0], parts[1]);
                                }
                                r.world.materials = Main.MaterialsFromDotNet(r.world.materialsDotNet, r.world.zTextures);
                            }
                            break;
                    }
                    
                    break;

                case "adminlogin":
                    // Everything after the command word, spaces included, is passed through as the
                    // login argument.
                    r.netBenchWrapper.NetAdminLogin(d);
                    break;

                case "exit":
                    CloseConsole();
                    break;

                case "cls":
                    // mainUI can be null, for example before the UI object exists, so the clear is
                    // skipped rather than dereferenced.
                    if (mainUI != null)
                    {
                        mainUI.ConsoleCls();
                    }
                    break;

                case "coord":
                    if (r.playerMech != null)
                    {
                        Vector3 actualPlayerMechCoords = r.playerMech.mNode.transform.position;
                        // Prints the world position of the player mech's node as "x,y,z" using
                        // each float's default ToString formatting.
                        ConsoleAddLine(actualPlayerMechCoords.x.ToString() + "," + actualPlayerMechCoords.y.ToString() + "," + actualPlayerMechCoords.z.ToString());
                    }
                    else
                    {
                        ConsoleAddLine(noPlayerMechFound);
                    }
                    break;

                case "kersnap":
                    if (cheatsAllowed)
                    {
                        if (r.playerMech != null)
                        {
                            if (r.playerMech.targetUnit != null)
                            {
                                // Only a targeted unit of type Mech is destroyed, by setting its
                                // owner's state. With no target, or a non-mech target, nothing is
                                // printed.
                                if (r.playerMech.targetUnit.unitType == UnitEntity.UnitType.Mech)
                                {
                                    r.playerMech.targetUnit.mechOwner.state = Mech.State.Destroyed;
                                    ConsoleAddLine("Target mech " + r.playerMech.targetUnit.mechOwner.chassis.ToString() + " destroyed.");
                                }
                            }
                        }
                        else
                        {
                            ConsoleAddLine(noPlayerMechFound);
                        }
                    }
                    break;

                case "isaid":
                    if (cheatsAllowed)
                    {
                        if (r.playerMech != null)
                        {
                            // Runs only while the player has some target, although it does not act
                            // on that target. It destroys every mech in r.mechs whose IFF the
                            // player's IFF reports as an enemy.
                            if (r.playerMech.targetUnit != null)
                            {
                                foreach (Mech m in r.mechs)
                                {
                                    if (r.playerMech.iff.IsEnemy(m.iff))
                                    {
                                        m.state = Mech.State.Destroyed;
                                    }
                                }
                                // Printed whenever the loop ran, even if no mech was hostile.
                                ConsoleAddLine("All enemy mechs destroyed.");
                            }
                        }
                        else
                        {
                            ConsoleAddLine(noPlayerMechFound);
                        }
                    }
                    break;

                case "stockmechsoff":
                    // Explicit on/off forms of the toggles below; they set the same reader flags
                    // that stockmechs and debugdamage flip.
                    Main.reader.loadStockMechs = false;
                    ConsoleAddLine("Mechlab will now skip loading stock mechs.");
                    break;

                case "stockmechson":
                    Main.reader.loadStockMechs = true;
                    ConsoleAddLine("Mechlab will now revert to loading stock mechs.");
                    break;

                case "debugdamageon":
                    Main.reader.debugDamage = true;
                    ConsoleAddLine("Inflicted damage now displayed on HUD");
                    break;

                case "debugdamageoff":
                    Main.reader.debugDamage = false;
                    ConsoleAddLine("Inflicted damage display disabled on HUD");
                    break;

                case "stockmechs":
                    // Flips the current value and echoes the new state, so repeating the command
                    // alternates between on and off.
                    Main.reader.loadStockMechs = !Main.reader.loadStockMechs;
                    ConsoleAddLine("Mechlab loading stock mechs: " + Main.reader.loadStockMechs.ToString());
                    break;

                case "debugdamage":
                    Main.reader.debugDamage = !Main.reader.debugDamage;
                    ConsoleAddLine("Inflicted damage displayed on HUD: "+ Main.reader.debugDamage.ToString());
                    break;

                case "weldatra":
                    if (cheatsAllowed)
                    {
                        if (r.playerMech != null)
                        {
                            // Infinite fuel means any finite jump-jet consumption leaves it
                            // infinite.
                            r.playerMech.jumpjetFuel = float.PositiveInfinity;
                            ConsoleAddLine("Unlimited jumpjets granted.");
                        }
                        else
                        {
                            ConsoleAddLine(noPlayerMechFound);
                        }
                    }
                    break;

                case "tampere":
                    if (cheatsAllowed)
                    {
                        if (r.playerMech != null)
                        {
                            // Clears current heat once and sets iceMode on the player mech.
                            r.playerMech.heat = 0;
                            r.playerMech.iceMode = true;
                            ConsoleAddLine("Heat tracking removed.");
                        }
                        else
                        {
                            ConsoleAddLine(noPlayerMechFound);
                        }
                    }
                    break;

                case "animseq":
                    // Looks up the first world animation matching the whole argument string. If
                    // none matches, nothing happens and the console stays open.
                    AnimDef a = Main.reader.world.WorldAnimation_FirstOf(d);
                    if (a != null)
                    {
                        // Starts the animation's sequences with the Initial activation. The
                        // console is then closed the same way CloseConsole does, so the effect is
                        // visible.
                        a.StartSequences(AnimDef.SeqActivation.Initial);
                        if (mainUI != null)
                        {
                            if (mainUI.console == true)
                            {
                                mainUI.StartCoroutine(mainUI.ConsoleUp());
                                mainUI.console = false;
                            }
                        }
                    }
                    break;

                case "closeapp":
                    Application.Quit();
                    break;
            }
            // Runs after local handling for every line that got past the '#' check, including
            // unknown commands. Other clients or the server therefore see the same command word
            // and argument.
            if (r.networked == true)
            { 
                r.netBenchWrapper.ConsoleCommands(c, d); 
            }

            command = null;
        }
    }

    /// <summary>
    /// Slides the console away only if it is currently open. The ConsoleUp coroutine runs on the
    /// mainUI component, and the flag is cleared at once, so repeated calls do not start a second
    /// coroutine.
    /// </summary>
    internal static void CloseConsole()
    {
        if (mainUI != null)
        {
            if (mainUI.console == true)
            {
                mainUI.StartCoroutine(mainUI.ConsoleUp());
                mainUI.console = false;
            }
        }
    }

    /// <summary>
    /// Unity calls OnGUI for each GUI event, possibly several times per frame, so this panel is
    /// rebuilt from live network state every time. It shows only in the multiplayer lobby stage,
    /// when no mech lab is open, and only for an administrator.
    /// </summary>
    private void OnGUI()
    {
        if (stage == Stage.MultiplayerLobby && mechLab == null)
        {
            if (reader.netBenchWrapper.admin)
            {
                // Minimum width of the panel column in pixels.
                int lobbyOptionsWidth = 576;
                GUI.skin = default2DSkin;
                GUI.backgroundColor = Color.white;
                // A full-screen area with a flexible space before the vertical box pushes the
                // panel to the right edge. Every Begin call here must be matched by its End call,
                // in reverse order, on every path, or the IMGUI layout fails.
                GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
                GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    GUILayout.BeginVertical(GUI.skin.box, GUILayout.MinWidth(lobbyOptionsWidth));
                        // The toggle's previous value is kept so that reader.commanderMode is
                        // written only when the user actually clicks it.
                        bool old = reader.commanderMode;
                        bool commanderDisplay = reader.commanderMode;
                        commanderDisplay = GUILayout.Toggle(commanderDisplay, "Commander mode");
                        if (old != commanderDisplay)
                        {
                            if (reader.netBenchWrapper.admin)
                            {
                                reader.commanderMode = commanderDisplay;
                            }
                            else
                            {
                                MessageBox.QuickMessageBox("Administrator privileges required.");
                            }
                        }
                        // Lists every server-side flag and integer setting as "key=value" lines.
                        foreach (var flag in reader.network.serverFlags)
                        {
                            GUILayout.Label(flag.Key + "=" + flag.Value.ToString());
                        }
                        foreach (var str in reader.network.serverInts)
                        {
                            GUILayout.Label(str.Key + "=" + str.Value.ToString());
                        }
                        GUILayout.Label("Area status:", GUI.skin.customStyles[1]);
                        GUIscrollPos = GUILayout.BeginScrollView(GUIscrollPos);
                        // Runs exactly once and wraps the roster in a styled box.
                        for (int i = 0; i < 1; i++)
                        {
                            GUILayout.Space(8f);
                            GUILayout.BeginVertical(GUI.skin.customStyles[0]);
                        GUILayout.BeginHorizontal();
                        GUILayout.Label("Enlisted 'MechWarriors:", GUI.skin.customStyles[1]);
                        GUILayout.FlexibleSpace();
                        GUILayout.EndHorizontal();
                        GUILayout.BeginHorizontal();
                        GUILayout.Space(48);
                        GUILayout.Label("Warrior");
                        GUILayout.FlexibleSpace();
                        GUILayout.Label("Frags",GUILayout.Width(64));
                        GUILayout.Label("Defeats",GUILayout.Width(64));
                        GUILayout.EndHorizontal();
                        // One row per connected client. The local client shows its own configured
                        // player name instead of its network name. customInt1 and customInt2 fill
                        // the Frags and Defeats columns.
                        foreach (var item in reader.network.clients.Values)
                        {
                            GUILayout.BeginHorizontal();
                            GUILayout.Space(48);
                            if (item.id == reader.network.myClientID)
                            {
                                GUILayout.Label(Main.reader.quickSettings.playerName);
                            }
                            else
                            {
                                GUILayout.Label(item.clientName);
                            }
                            GUILayout.FlexibleSpace();
                            GUILayout.Label(item.customInt1.ToString(),GUILayout.Width(64));
                            GUILayout.Label(item.customInt2.ToString(),GUILayout.Width(64));
                            GUILayout.EndHorizontal();
                        }
                            GUILayout.EndVertical();
                        }
                        // Groups op points by shard channel but keeps only those of the local
                        // team. A channel whose op points all belong to other teams still gets an
                        // entry, holding an empty list.
                        Dictionary<int, List<AreaAsset>> OpPointsByChannel = new Dictionary<int, List<AreaAsset>>();
                        foreach (var item in reader.netBenchWrapper.customAreaAssets.Values)
                        {
                            List<AreaAsset> areaAssets = null;
                            OpPointsByChannel.TryGetValue(item.pdu.shardChannel, out areaAssets);
                            if (areaAssets == null)
                            {
                                areaAssets = new List<AreaAsset>();
                                OpPointsByChannel.Add(item.pdu.shardChannel, areaAssets);
                            }
                            if (item.iff == reader.quickSettings.team)
                            {
                                areaAssets.Add(item);
                            }
                        }
                        foreach (var item in reader.netBenchWrapper.customAreas.Values)
                        {
                            // Non-administrators do not see hidden areas. Because the panel only
                            // draws for administrators, every area is shown here.
                            bool nullArea = true;
                            if (!reader.netBenchWrapper.admin)
                            {
                                if (item.hidden)
                                {
                                    nullArea = false;
                                }
                            }
                            if (nullArea)
                            {
                                List<AreaAsset> areaAssets = null;
                                OpPointsByChannel.TryGetValue(item.ID, out areaAssets);
                                // An empty op point list is treated like a missing one. For
                                // example, an area whose only op point is another team's behaves
                                // as having none for this player, so the direct Launch button
                                // appears.
                                if (areaAssets != null)
                                {
                                    if (areaAssets.Count == 0)
                                    {
                                        areaAssets = null;
                                    }
                                }
                                GUILayout.Space(8f);
                                GUILayout.BeginVertical(GUI.skin.customStyles[0]);
                                GUILayout.BeginHorizontal();
                                // Hot-drop areas skip the deploy phase. When the local team has no
                                // op points there, Launch joins the area's room and launches at
                                // once; otherwise launching goes through the op point list below.
                                if (item.hotDrop)
                                {
                                    GUILayout.Label(item.ID.ToString() + " " + item.name, GUI.skin.customStyles[1]);
                                    GUILayout.FlexibleSpace();
                                    if (areaAssets == null)
                                    {
                                        if (GUILayout.Button("Launch"))
                                        {
                                            reader.netBenchWrapper.JoinRoom(item.ID);
                                            LaunchMP(item);
                                        }
                                    }
                                }
                                else
                                {
                                    GUILayout.Label(item.ID.ToString() + " " + item.name, GUI.skin.customStyles[1]);
                                    GUILayout.FlexibleSpace();
                            // Converts the area's life in seconds to m:ss. For example, life 125.7
                            // gives ss = 125, mi = 2, ml = 5, shown as "2:05".
                            string minutes = "00:00";
                            int ss = (int)item.pdu.life;
                            int mi = (int)item.pdu.life / 60;
                            int ml = ss - mi * 60;
                            minutes = mi.ToString() + ":" + ml.ToString("00");
                            if (!item.launched)
                            {
                                GUILayout.Label("Deploying (" + minutes + ")", GUI.skin.customStyles[1]);
                            }
                            else
                            {
                                GUILayout.Label("Launched (" + minutes + ")", GUI.skin.customStyles[1]);
                            }
                            // localClient.customInt3 is compared with the area ID to decide which
                            // button to show. While deploying, a client whose customInt3 differs
                            // sees Join, and the area's owner with a matching value sees Launch.
                            // After launch, only clients whose customInt3 matches see Launch.
                            if (reader.netBenchWrapper.localClient != null)
                            {
                                if (!item.launched)
                                {
                                    if (reader.netBenchWrapper.localClient.customInt3 != item.ID)
                                    {
                                        if (GUILayout.Button("Join"))
                                        {
                                            reader.netBenchWrapper.JoinRoom(item.ID);
                                        }
                                    }
                                    else
                                    {
                                        if (item.pdu.owner == reader.network.myClientID)
                                        {
                                            if (GUILayout.Button("Launch"))
                                            {
                                                // The owner's launch also marks the area launched
                                                // and repackages it for the network, so other
                                                // clients switch from Deploying to Launched.
                                                LaunchMP(item);
                                                item.launched = true;
                                                item.RepackageAndSend();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (reader.netBenchWrapper.localClient.customInt3 == item.ID)
                                    {
                                                    if (GUILayout.Button("Launch"))
                                                    {
                                                        LaunchMP(item);
                                                    }
                                    }
                                }
                            }
                            // Only the client that owns the area's PDU can remove the area from
                            // this row.
                            if (item.pdu.owner == reader.network.myClientID)
                            {
                                if (GUILayout.Button("X"))
                                {
                                    reader.netBenchWrapper.RemoveCustomArea(item);
                                }
                            }
                        }
                        // Administrator visibility toggle. "oo" hides a visible area and "--"
                        // shows a hidden one, and each change is sent to the network so other
                        // clients apply it.
                        if (reader.netBenchWrapper.admin)
                        {
                            if (item.hidden == false)
                            {
                                if (GUILayout.Button("oo"))
                                {
                                    item.hidden = true;
                                    item.RepackageAndSend();
                                }
                            }
                            else
                            {
                                if (GUILayout.Button("--"))
                                {
                                    item.hidden = false;
                                    item.RepackageAndSend();
                                }
                            }
                        }

                        GUILayout.EndHorizontal();
                                // Lists this area's op points for the local team. Each one offers
                                // a Launch that starts the player there.
                                if (areaAssets != null)
                                {
                                    GUILayout.Space(8f);
                                    GUILayout.Label("OP Points:");
                                    foreach (var oa in areaAssets)
                                    {
                                        IFF i = IFF.teams[oa.iff];
                                        GUILayout.BeginHorizontal();
                                        if (oa.iff == reader.quickSettings.team)
                                        {
                                            GUILayout.Space(48);
                                            GUILayout.Label(i.demonym + " " + MPScreen.OpPointGenericName(oa.nameIndex, IFF.TeamType.InnerSphere), GUI.skin.customStyles[1]);
                                            GUILayout.FlexibleSpace();
                                            if (GUILayout.Button("Launch"))
                                            {
                                                // The chosen op point is stored before the room is
                                                // joined and the launch starts.
                                                reader.netBenchWrapper.selectedStartOpPoint = oa;
                                                reader.netBenchWrapper.JoinRoom(item.ID);
                                                LaunchMP(item);
                                            }
                                        }
                                        GUILayout.EndHorizontal();
                                    }
                                    GUILayout.Space(18f);
                                }
                                // A client is listed under an area when it is in that area's
                                // shard, or when it is in shard 0 with customInt3 equal to the
                                // area ID.
                                foreach (var pp in reader.network.clients.Values)
                        {
                                    if (pp.shardChannel == item.ID || (pp.shardChannel == 0 && pp.customInt3 == item.ID))
                                    {
                                        GUILayout.BeginHorizontal();
                                        GUILayout.Space(48);
                                        if (pp.id == reader.network.myClientID)
                                        {
                                            GUILayout.Label(Main.reader.quickSettings.playerName);
                                        }
                                        else
                                        {
                                            GUILayout.Label(pp.clientName);
                                        }
                                        GUILayout.EndHorizontal();
                                    }
                                }
                                // Lists mech spawns whose PDU is in this area's shard, by team
                                // demonym and chassis.
                                foreach (var asp in reader.netBenchWrapper.customAMekSpawn.Values)
                                {
                                    if (asp.pdu.shardChannel == item.ID)
                                    {
                                        GUILayout.BeginHorizontal();
                                        GUILayout.Space(48);
                                        GUILayout.Label(IFF.teams[asp.iff].demonym + " " + asp.chassis, GUI.skin.customStyles[1]);
                                        GUILayout.EndHorizontal();
                                    }
                                }
                            GUILayout.EndVertical();
                            }
                        }
                        // Administrator PDU diagnostics. Each persistent-data entry in the bench
                        // is first queued, and each entry shown in a known category below is
                        // removed from that queue. Whatever remains at the end is listed as
                        // unclassified.
                        if (reader.netBenchWrapper.admin)
                        {
                            GUILayout.Label(reader.network.persistentData.Count.ToString() + " PDUs in server", GUI.skin.customStyles[1]);
                            GUILayout.BeginVertical(GUI.skin.customStyles[0]);
                            List<NetBenchPersistentData> queueForDeletion = new List<NetBenchPersistentData>();
                            foreach (var item in reader.netBenchWrapper.netBench.persistentData.Values)
                            {
                                queueForDeletion.Add(item);
                            }
                            foreach (var item in reader.netBenchWrapper.customAMekSpawn.Values)
                            {
                                GUILayout.BeginHorizontal();
                                queueForDeletion.Remove(item.pdu);
                                // A deployedBy of -1 means no client controls the spawn. Otherwise
                                // the controller's ID is shown as a button, and clicking it hands
                                // the spawn back to -1.
                                if (item.deployedBy == -1)
                                {
                                    GUILayout.Label(" " + item.pdu.id.ToString() + " " + item.variantName, GUI.skin.customStyles[1]);
                                }
                                else
                                {
                                    if (GUILayout.Button(item.deployedBy.ToString()))
                                    {
                                        item.TakeOverByID(-1);
                                    }
                                    GUILayout.Label(" " + item.pdu.id.ToString() + " " + item.variantName, GUI.skin.customStyles[1]);
                                }
                                GUILayout.FlexibleSpace();
                                if (GUILayout.Button("X"))
                                {
                                    // Removal is requested, not done locally. A reliable
                                    // PersistentDataRemove packet carries the PDU id as
                                    // BitConverter bytes, in the platform's byte order, sent on
                                    // channel 1, and the row stays until the data is actually
                                    // removed.
                                    reader.network.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = BitConverter.GetBytes(item.pdu.id), from = reader.network.myClientID}, 1);
                                }
                                GUILayout.EndHorizontal();
                            }
                            if (reader.netBenchWrapper.customAreaAssets.Count > 0)
                            {
                                GUILayout.Space(10f);
                            }
                            // Unlike the earlier grouping, this one keeps op points of every team,
                            // so administrators see every op point in every channel.
                            Dictionary<int, List<AreaAsset>> allOpPointsByChannel = new Dictionary<int, List<AreaAsset>>();
                            foreach (var item in reader.netBenchWrapper.customAreaAssets.Values)
                            {
                                List<AreaAsset> areaAssets = null;
                                if (!allOpPointsByChannel.TryGetValue(item.pdu.shardChannel, out areaAssets))
                                {
                                    areaAssets = new List<AreaAsset>();
                                    allOpPointsByChannel.Add(item.pdu.shardChannel, areaAssets);
                                }
                                areaAssets.Add(item);
                            }
                            foreach (var item in allOpPointsByChannel)
                            {
                                GUILayout.Label("Area " + item.Key.ToString() + " Op Points:");
                                foreach (var item2 in item.Value)
                                {
                                    GUILayout.BeginHorizontal();
                                    queueForDeletion.Remove(item2.pdu);
                                    string teamShort = "Neutral";
                                    // Team indices below 0 mean neutral. An index outside
                                    // IFF.teams throws, which is caught here and shown as "NULL"
                                    // instead of breaking the GUI pass.
                                    if (item2.iff > -1)
                                    {
                                        try
                                        {
                                            teamShort = IFF.teams[item2.iff].shortName;
                                        }
                                        catch
                                        {
                                            teamShort = "NULL";
                                        }
                                    }
                                    // "R" resets a captured op point. It restores the original
                                    // team, sets deploy progress back to 0.5 and releases control
                                    // to -1.
                                    if (item2.deployedBy > -1)
                                    {
                                        if (GUILayout.Button("R"))
                                        {
                                            item2.iff = item2.iffOriginal;
                                            item2.deployProgress = 0.5f;
                                            item2.TakeOverByID(-1);
                                        }
                                    }
                                    string teamIndexField = MPScreen.OpPointGenericName(item2);
                                    // The button shows the current state: "s" while selectable,
                                    // "n" while not. Clicking flips the flag and forces a network
                                    // update.
                                    if (item2.selectable)
                                    {
                                        if (GUILayout.Button("s"))
                                        {
                                            item2.selectable = false;
                                            item2.ForceNetUpdate();
                                        }
                                    }
                                    else
                                    {
                                        if (GUILayout.Button("n"))
                                        {
                                            item2.selectable = true;
                                            item2.ForceNetUpdate();
                                        }
                                    }
                                    // Uncontested op points are labelled static. Contested ones
                                    // show capture progress as a rounded percentage; for example,
                                    // deployProgress 0.734 shows "73% taken".
                                    if (!item2.contested)
                                    {
                                        GUILayout.Label(teamShort + " (static) " + teamIndexField, GUI.skin.customStyles[1]);
                                    }
                                    else
                                    {
                                        if (item2.iff == item2.iffOriginal)
                                        {
                                            GUILayout.Label(teamShort + " (" + Mathf.RoundToInt(item2.deployProgress *100f).ToString() + "% taken) " + teamIndexField, GUI.skin.customStyles[1]);
                                        }
                                        else
                                        {
                                            // When the current team differs from the original, the
                                            // team name becomes a button. Clicking it restores the
                                            // original team at 0.5 progress.
                                            if (GUILayout.Button(teamShort))
                                            {
                                                item2.iff = item2.iffOriginal;
                                                item2.deployProgress = 0.5f;
                                                item2.ForceNetUpdate();
                                            }
                                            GUILayout.Label(" (" + Mathf.RoundToInt(item2.deployProgress * 100f).ToString() + "% taken) " + teamIndexField, GUI.skin.customStyles[1]);
                                        }
                                    }
                                    GUILayout.FlexibleSpace();
                                    if (GUILayout.Button("X"))
                                    {
                                        reader.network.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = BitConverter.GetBytes(item2.pdu.id), from = reader.network.myClientID }, 1);
                                    }

                                    GUILayout.EndHorizontal();
                                }
                                GUILayout.Space(10f);
                            }
                            if (reader.netBenchWrapper.netZNodes.Count > 0)
                            {
                                GUILayout.Space(10f);
                            }
                            // netZNodes is keyed by shard and then by a node key, and each row
                            // shows both keys and the node's PDU id.
                            foreach (var item in reader.netBenchWrapper.netZNodes)
                            {
                                foreach (var item2 in item.Value)
                                {
                                    GUILayout.BeginHorizontal();
                                    queueForDeletion.Remove(item2.Value.pdu);
                                    GUILayout.Label(item2.Value.pdu.id.ToString() + " (shard " + item.Key.ToString() + "/" + item2.Key + ") " + item2.Value.pdu.id.ToString(), GUI.skin.customStyles[1]);
                                    GUILayout.FlexibleSpace();
                                    // Removal buttons are hidden while PDUs are being flushed, so
                                    // no new removals are queued during that pass.
                                    if (!reader.netBenchWrapper.flushingPDUS)
                                    {
                                        if (GUILayout.Button("X"))
                                        {
                                            reader.network.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = BitConverter.GetBytes(item2.Value.pdu.id), from = reader.network.myClientID }, 1);
                                        }
                                    }
                                    GUILayout.EndHorizontal();
                                }
                                if (item.Value.Count > 0)
                                {
                                    GUILayout.BeginHorizontal();
                                    GUILayout.FlexibleSpace();
                                    if (!reader.netBenchWrapper.flushingPDUS)
                                    {
                                        // Marks every node PDU in this shard for deletion, then
                                        // runs the wrapper's cleanup once for the whole batch.
                                        if (GUILayout.Button("Clear all"))
                                        {
                                            foreach (var item2 in item.Value)
                                            {
                                                reader.netBenchWrapper.MarkForDeletion(item2.Value.pdu);
                                            }
                                            reader.netBenchWrapper.PDUList_Cleanup();
                                        }
                                    }
                                    else
                                    {
                                        // Shows the restoring state in the button's place;
                                        // clicking it does nothing.
                                        if (GUILayout.Button("Restoring..."))
                                        {
                                        }
                                    }
                                    GUILayout.EndHorizontal();
                                    GUILayout.Space(12f);
                                }
                            }
                            if (reader.netBenchWrapper.customAreas.Count > 0)
                            {
                                GUILayout.Space(10f);
                            }
                            foreach (var item in reader.netBenchWrapper.customAreas)
                            {
                                GUILayout.BeginHorizontal();
                                queueForDeletion.Remove(item.Value.pdu);
                                GUILayout.Label(item.Value.ID.ToString() + " (PDU shard " + item.Value.pdu.id.ToString() + ") " + item.Value.name, GUI.skin.customStyles[1]);
                                GUILayout.FlexibleSpace();
                                if (!reader.netBenchWrapper.flushingPDUS)
                                {
                                    if (GUILayout.Button("X"))
                                    {
                                        // Goes through the same area removal as the owner's X
                                        // button in the area list above.
                                        reader.netBenchWrapper.RemoveCustomArea(item.Value);
                                    }
                                }
                                else
                                {
                                    if (GUILayout.Button("Wait..."))
                                    {
                                    }
                                }
                                GUILayout.EndHorizontal();
                            }
                            if (queueForDeletion.Count > 0)
                            {
                                GUILayout.Space(10f);
                            }
                            // Remaining entries belong to no category above. Each is deserialized
                            // only to show its runtime type next to its shard channel and id.
                            foreach (var item in queueForDeletion)
                            {
                                GUILayout.BeginHorizontal();
                                object obj = reader.netBenchWrapper.netBench.DeserializeData(item.data0);
                                GUILayout.Label(item.shardChannel.ToString() + "/pdu? " + obj.GetType()?.ToString() + " " + item.id.ToString(), GUI.skin.customStyles[1]);
                                GUILayout.FlexibleSpace();
                                if (GUILayout.Button("X"))
                                {
                                    reader.network.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = BitConverter.GetBytes(item.id), from = reader.network.myClientID }, 1);
                                }
                                GUILayout.EndHorizontal();
                            }
                            GUILayout.EndVertical();
                        }
                        GUILayout.EndScrollView();
                        GUILayout.FlexibleSpace();
                    GUILayout.EndVertical();
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
            }
        }
    }

    /// <summary>
    /// Concatenates the arrays in list order. For example, [1,2] and [3] become [1,2,3]. A null
    /// list returns null and an empty list returns an empty array. A null array inside the list
    /// throws when enumerated.
    /// </summary>
    public static byte[] JoinArray(List<byte[]> arrays)
    {
        if (arrays != null)
        {
            // ArrayList boxes each byte, and CopyTo then unboxes them into a byte array sized to
            // the total count.
            ArrayList arrayList = new ArrayList();
            foreach (byte[] i in arrays)
            {
                foreach (byte j in i)
                {
                    arrayList.Add(j);
                }
            }
            byte[] outArray = new byte[arrayList.Count];
            arrayList.CopyTo(outArray, 0);
            return outArray;
        }
        return null;
    }
}
