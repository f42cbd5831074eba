using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Mech3DotNet;
using Mech3DotNet.Types.Anim;
using Mech3DotNet.Types.Anim.Events;
using SimpleJSON;
using static MainUI;
using static Main;

/// <summary>
/// Runtime form of one raw animation definition. It owns its sequences and the node pointers its
/// events use, and it holds health for hit-driven activation. It is marked Serializable, but its
/// dictionaries and ZNode references are ordinary fields filled by FromLib.
/// </summary>
[Serializable]
public class AnimDef
{
    /// <summary>
    /// Set in FromLib from the raw activation. SetHealthProcess checks it before starting sequences
    /// when health runs out. SetupWorldAnimMachine checks it for OnStartup. InvalidateAnimation
    /// overwrites it with Invalid, and CallAnimation.Execute then skips this definition.
    /// </summary>
    public AnimDef.AnimActivation activation;
    public bool auto_reset_node_states = true;
    /// <summary>
    /// Copied from the raw resetTime, with 0 used when the raw value is absent. Nothing in this
    /// file reads it.
    /// </summary>
    public float reset_time;
    /// <summary>
    /// Built from the raw resetState under the fixed name RESET_SEQUENCE with Initial activation.
    /// It is kept outside the sequences dictionary, so Stop and CallAllSequencesOfType do not touch
    /// it. Only ResetSequenceStart runs it.
    /// </summary>
    public AnimDef.SeqDef reset_sequence;
    public bool has_callbacks = false;
    public bool proximity_damage = true;
    /// <summary>
    /// World node chosen by FromLib as the definition's anchor. If.FlowCheck measures PlayerRange
    /// from it, CallAnimation measures ByRange from it and may move it, and it stays null when no
    /// matching node exists.
    /// </summary>
    public ZNode mainManagerNode = null;
    /// <summary>
    /// Component that FromLib adds to the manager node's GameObject; its def field points back
    /// here. CallAnimation finds definitions on a target node through these components.
    /// </summary>
    public ZAnimDefInstance defInstance = null;
    /// <summary>
    /// Read through prereqReady on the definitions that other definitions list as prerequisites.
    /// Nothing in this file sets it.
    /// </summary>
    public bool ranAtLeastOnce = false;

    public bool executingAnySequence
    {
        get
        {
            return runningSequences.Count > 5 ? true : false;
        }
    }
    internal List<SeqDef> runningSequences = new List<SeqDef>();

    public AnimDef()
    {
        
    }

    #region Primary Data

    /// <summary>
    /// Unconverted source definition, kept as a reference alongside the copied fields.
    /// </summary>
    public Mech3DotNet.Types.Anim.AnimDef rawData;
    /// <summary>
    /// Raw name of the definition. FromLib matches it against world node names to find the manager
    /// node.
    /// </summary>
    public string topNodeName;
    /// <summary>
    /// Key under which ReadAllAnimFiles stores the definition and under which networked health
    /// state is looked up. A "#n" suffix picks which same-named node becomes the manager, as traced
    /// in FromLib.
    /// </summary>
    public string anim_name;
    public string anim_root;
    public string file_name;
    /// <summary>
    /// Converted execution rule that CallAnimation.Execute reads before starting this definition.
    /// It is null when the raw execution was null.
    /// </summary>
    public AnimDef.Execution execution;
    public bool network_log;
    public bool save_log;

    public float health;
    public int activ_prereq_min_to_satisfy;
    /// <summary>
    /// object names, 3d childrens
    /// </summary>
    public string[] objects;
    /// <summary>
    /// Named pointers in raw order. FromLib binds their node fields under the manager node.
    /// SoundNode.FromLib may later fill unbound entries with placeholder nodes, and CommonExt
    /// resolves event targets against them.
    /// </summary>
    public AnimDef.NamePtr[] nodes;
    /// <summary>
    /// When this is non-null, CommonExt.actualNode looks node names up here by GameObject name
    /// instead of using nodes.
    /// </summary>
    public GameObject[] overrideNodes;
    /// <summary>
    /// Named light pointers. FromLib does not bind them; CommonExt.actualNode binds them on first
    /// use, creating placeholder light nodes for unbound entries.
    /// </summary>
    public AnimDef.NamePtr[] lights;
    public Dictionary<string, GameObject> puffers;
    public AnimDef.NamePtr[] dynamic_sounds;
    public string[] static_sounds; // event 0x0

    //required to start either or both "reset" and "init style" sequences
    public AnimDef.ActivationPrereq[] activ_prereqs;
    public string[] anim_refs;
    /// <summary>
    /// Maps each sequence name to a SeqDef, or to a List&lt;SeqDef&gt; when the raw data repeats
    /// that name. Callers that look names up here handle both shapes.
    /// </summary>
    public Dictionary<string, object> sequences;

    #endregion
    #region Helper data

    #endregion

    /// <summary>
    /// True when there are no prerequisites. Otherwise every prerequisite whose cachedPrereq has
    /// been resolved must have ranAtLeastOnce set. Unresolved prerequisites do not block. For
    /// example, one resolved prerequisite that has run plus one that Recache never found gives
    /// true.
    /// </summary>
    public bool prereqReady
    {
        get
        {
            if (activ_prereqs != null)
            {
                bool ready = true;
                foreach (var prereq in activ_prereqs)
                {
                    if (prereq.cachedPrereq != null)
                    {
                        if (prereq.cachedPrereq.ranAtLeastOnce == false)
                        {
                            ready = false;
                            break;
                        }
                    }
                }

                return ready;
            }
            else
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Builds a runtime definition and returns null for null input. If onSpecificNode is given,
    /// that node becomes the manager and the name search is skipped. Node binding happens before
    /// any sequence is built, because event payload constructors look up topParent.nodes.
    /// </summary>
    public static AnimDef FromLib(Mech3DotNet.Types.Anim.AnimDef data, ZNode onSpecificNode = null)
    {
        if (data == null)
            return null;

        AnimDef results = new AnimDef();
        results.rawData = data;
        results.topNodeName = data.name;
        results.anim_name = data.animName.name;
        results.anim_root = data.animRoot.name;
        results.file_name = data.fileName;
        results.health = data.health;
        // resetTime is nullable in the raw data; the cast narrows it to float.
        results.reset_time = data.resetTime.HasValue ? (float)data.resetTime.Value : 0f;
        results.activation = Conversions.ToUnity(data.activation);
        // Only the three hit-driven activations take part in the health adjustment below; every
        // other activation keeps its raw health.
        switch (results.activation)
        {
            case AnimActivation.WeaponHit:
            case AnimActivation.CollideHit:
            case AnimActivation.WeaponOrCollideHit:
                //hit driven animations need some health to lose
                if (results.health <= 0f)
                {
                    // A raw health of 0 or less becomes 0.001. A hit that sets health to 0
                    // therefore reaches the health <= 0 branch of SetHealthProcess and starts the
                    // definition's Initial sequences.
                    results.health = 0.001f;
                }
                break;
        }

        // Each converted prerequisite is also added to reader.fineTuneCallAnimEvents, so its
        // cachedPrereq can be resolved through Recache after all definitions exist.
        results.activ_prereqs = AnimDef.ActivationPrereq.FromLib(data.activPrereqs);
        results.nodes = AnimDef.NamePtr.FromLib(data.nodes);
        results.lights = AnimDef.NamePtr.FromLib(data.lights);
        results.objects = Conversions.ToUnity(data.objects);
        results.static_sounds = Conversions.ToUnity(data.staticSounds);
        results.execution = AnimDef.Execution.FromLib(data.execution);

        // Node binding needs the reader's world. Without it the definition gets no manager node
        // and no bound pointers, but its sequences and events are still built below.
        if (reader != null)
        {
            ZNode managerNode = null;
            if (onSpecificNode == null)
            {
                //"name#2" picks the third node carrying that name
                int wantedIndex = 0;
                if (results.anim_name != null)
                {
                    // Splitting with a count of 2 keeps anything after the first '#' together.
                    // "door#2" gives wantedIndex 2. "door" leaves it at 0. "door#x" fails
                    // TryParse, which also writes 0.
                    string[] nameParts = results.anim_name.Split(new char[] { '#' }, 2);
                    if (nameParts.Length == 2)
                    {
                        int.TryParse(nameParts[1], out wantedIndex);
                    }
                }

                int foundIndex = 0;
                // Walks world nodes in the dictionary's enumeration order and counts only nodes
                // that have a GameObject and whose name equals topNodeName, not anim_name. With
                // wantedIndex 2 the third such node is chosen. If fewer than three match,
                // managerNode stays null.
                foreach (ZNode node in reader.world.nodes.Values)
                {
                    if (node.unityOb != null)
                    {
                        if (results.topNodeName == node.name)
                        {
                            if (foundIndex == wantedIndex)
                            {
                                managerNode = node;
                                break;
                            }
                            foundIndex++;
                        }
                    }
                }
            }
            else
            {
                managerNode = onSpecificNode;
            }

            if (managerNode != null)
            {
                // AddComponent adds a new component on every call, so a node that anchors several
                // definitions carries one ZAnimDefInstance per definition. CallAnimation relies on
                // this when it calls GetComponents.
                results.defInstance = managerNode.unityOb.AddComponent<ZAnimDefInstance>();
                results.defInstance.def = results;
                results.mainManagerNode = managerNode;
            }

            // Pointers bind only when a manager node exists. The manager itself matches by name.
            // Other names are searched under the manager's transform with Main.FindByName, and
            // they bind only if the found child carries a ZNodeInstance.
            if (results.nodes != null)
            {
                foreach (AnimDef.NamePtr item in results.nodes)
                {
                    if (managerNode != null)
                    {
                        if (managerNode.name == item.name)
                        {
                            item.node = managerNode;
                        }
                        else
                        {
                            Transform child = Main.FindByName(managerNode.unityOb.transform, item.name);
                            if (child != null)
                            {
                                ZNodeInstance childInstance = child.gameObject.GetComponent<ZNodeInstance>();
                                if (childInstance != null)
                                {
                                    item.node = childInstance.zNode;
                                    // Only pointers that bind to a child reach this call, which
                                    // passes the child and this definition to
                                    // ZAnimDefRefNode.AddRef.
                                    ZAnimDefRefNode.AddRef(child.gameObject, results);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Sequences are built last because event constructors such as AtNodeTransform,
        // SoundNode.FromLib and ObjectAddChild.FromLib read the bound node pointers through the
        // owner chain.
        results.reset_sequence = AnimDef.SeqDef.FromLib(data.resetState, results);
        results.sequences = new Dictionary<string, object>();
        // Sequences with a repeated name are merged. For raw sequences "idle", "fire", "idle", the
        // result is {"idle": [seq0, seq2], "fire": seq1}, with list order following raw order. A
        // third "idle" would be appended to that same list.
        for (int i = 0; i < data.sequences.Count; i++)
        {
            AnimDef.SeqDef newSeq = AnimDef.SeqDef.FromLib(data.sequences[i], results);
            if (!results.sequences.ContainsKey(newSeq.name))
            {
                results.sequences.Add(newSeq.name, newSeq);
            }
            else
            {
                object existing = results.sequences[newSeq.name];
                if (existing is AnimDef.SeqDef)
                {
                    List<AnimDef.SeqDef> sequenceList = new List<AnimDef.SeqDef>();
                    sequenceList.Add(existing as AnimDef.SeqDef);
                    sequenceList.Add(newSeq);
                    // Removing and re-adding swaps the single SeqDef value for a list that holds
                    // both sequences.
                    results.sequences.Remove(newSeq.name);
                    results.sequences.Add(newSeq.name, sequenceList);
                }
                else if (existing is List<AnimDef.SeqDef>)
                {
                    List<AnimDef.SeqDef> sequenceList = results.sequences[newSeq.name] as List<AnimDef.SeqDef>;
                    sequenceList.Add(newSeq);
                }
            }
        }

        return results;
    }

    /// <summary>
    /// Converts every raw definition and keys the result by each definition's anim_name, not by the
    /// input dictionary key. Definitions sharing an anim_name are gathered into a
    /// List&lt;AnimDef&gt; in enumeration order. Returns null for null input.
    /// </summary>
    public static Dictionary<string, object> ReadAllAnimFiles(Dictionary<string, Mech3DotNet.Types.Anim.AnimDef> data)
    {
        if (data == null)
            return null;

        Dictionary<string, object> results = new Dictionary<string, object>();
        foreach (KeyValuePair<string, Mech3DotNet.Types.Anim.AnimDef> item in data)
        {
            AnimDef def = FromLib(item.Value, null);
            if (def != null)
            {
                // TryAdd fails only when anim_name is already present. The existing value is then
                // either extended if it is already a list, or replaced by a two-element list.
                if (!results.TryAdd(def.anim_name, def))
                {
                    object existing;
                    if (results.TryGetValue(def.anim_name, out existing))
                    {
                        if (existing is List<AnimDef>)
                        {
                            (existing as List<AnimDef>).Add(def);
                        }
                        else if (existing is AnimDef)
                        {
                            List<AnimDef> defList = new List<AnimDef>();
                            defList.Add(existing as AnimDef);
                            defList.Add(def);
                            results.Remove(def.anim_name);
                            results.Add(def.anim_name, defList);
                        }
                    }
                }
            }
        }

        return results;
    }

    /// <summary>
    /// Runs the reset sequence with Initial activation. If InvalidateAnimation has set that
    /// sequence to Invalid, the activation check in Start makes this call do nothing.
    /// </summary>
    public void ResetSequenceStart()
    {
        if (reset_sequence != null)
        {
            reset_sequence.Start(AnimDef.SeqActivation.Initial);
        }
    }

    public void InitSequencesStart()
    {
        StartSequences(AnimDef.SeqActivation.Initial);
    }

    /// <summary>
    /// Starts every sequence whose activation equals actType. SetHealthProcess and CallAnimation
    /// use this entry point.
    /// </summary>
    public void StartSequences(AnimDef.SeqActivation actType = AnimDef.SeqActivation.Initial)
    {
        CallAllSequencesOfType(actType);
    }

    /// <summary>
    /// SeqDef.Start ignores sequences whose activation differs, so passing Initial starts only
    /// Initial sequences and leaves OnCall sequences for CallSequence or Bounce.
    /// </summary>
    public void CallAllSequencesOfType(AnimDef.SeqActivation activationType)
    {
        if (sequences != null)
        {
            foreach (object item in sequences.Values)
            {
                if (item is AnimDef.SeqDef)
                {
                    (item as AnimDef.SeqDef).Start(activationType);
                }
                else if (item is List<AnimDef.SeqDef>)
                {
                    foreach (AnimDef.SeqDef seq in (item as List<AnimDef.SeqDef>))
                    {
                        seq.Start(activationType);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stops the coroutines of every sequence in the dictionary without resetting event timers. The
    /// reset sequence is not stopped here.
    /// </summary>
    public void Stop()
    {
        if (sequences != null)
        {
            foreach (object item in sequences.Values)
            {
                if (item is AnimDef.SeqDef)
                {
                    (item as AnimDef.SeqDef).FullStop();
                }
                else if (item is List<AnimDef.SeqDef>)
                {
                    foreach (AnimDef.SeqDef seq in (item as List<AnimDef.SeqDef>))
                    {
                        seq.FullStop();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears every node and light pointer that refers to z, so later events on those names find no
    /// node. Casting to object makes the comparison a reference check.
    /// </summary>
    public void RemoveNodePointer(ZNode z)
    {
        if (z != null)
        {
            if (nodes != null)
            {
                foreach (AnimDef.NamePtr item in nodes)
                {
                    if ((object)item.node == (object)z)
                    {
                        item.node = null;
                    }
                }
            }

            if (lights != null)
            {
                foreach (AnimDef.NamePtr item in lights)
                {
                    if ((object)item.node == (object)z)
                    {
                        item.node = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds reader.world.worldAnimation, calls reader.FineTuneAnimations, then starts sequences.
    /// Both definition shapes are flattened into one list first, so the starting loop below handles
    /// single definitions and duplicates alike.
    /// </summary>
    public static void SetupWorldAnimMachine()
    {
        reader.world.worldAnimation = ReadAllAnimFiles(reader.world.rawWorldAnimStateMachineData);
        reader.FineTuneAnimations();
        if (reader.world.worldAnimation != null)
        {
            List<AnimDef> allDefs = new List<AnimDef>();
            foreach (object item in reader.world.worldAnimation.Values)
            {
                if (item is AnimDef)
                {
                    allDefs.Add((AnimDef)item);
                }
                else if (item is List<AnimDef>)
                {
                    foreach (AnimDef def in (item as List<AnimDef>))
                    {
                        allDefs.Add(def);
                    }
                }
            }

            foreach (AnimDef def in allDefs)
            {
                // Every definition runs its reset sequence. Only OnStartup definitions also start
                // their Initial sequences here; hit-driven ones wait for SetHealthProcess, and
                // called ones wait for CallAnimation.
                def.ResetSequenceStart();
                if (def.activation == AnimDef.AnimActivation.OnStartup)
                {
                    def.CallAllSequencesOfType(AnimDef.SeqActivation.Initial);
                }

                // In networked play, the stored health for this anim_name is applied locally with
                // broadcast false. A stored life at or below 0 starts a hit-driven definition's
                // sequences straight away.
                if (reader.networked)
                {
                    NetworkedZNodeState netState = null;
                    reader.netBenchWrapper.NetZNodeList(Main.worldIDUnsafe).TryGetValue(def.anim_name, out netState);
                    if (netState != null)
                    {
                        def.SetHealthProcess(netState.life, false);
                    }
                }
            }
        }
        else
        {
            // worldAnimation is null only when ReadAllAnimFiles received null raw data.
            Debug.LogError("No anim.zbd has been loaded!");
        }
    }

    /// <summary>
    /// With broadcast on and networking active, a changed value is queued in netZnodeQue and not
    /// applied locally. Otherwise health is assigned directly, and a value of 0 or less starts the
    /// Initial sequences of hit-driven definitions. Passing the current health is not queued and
    /// goes straight to the local branch.
    /// </summary>
    internal void SetHealthProcess(float newHealth, bool broadcast = true)
    {
        bool applyLocally = true;
        if (broadcast && reader.networked)
        {
            if (newHealth != health)
            {
                NetworkedZNodeState netState = null;
                reader.netBenchWrapper.netZnodeQue.TryGetValue(anim_name, out netState);
                if (netState != null)
                {
                    // An already queued entry is lowered by the damage rather than replaced. With
                    // health 100, newHealth 70 and a queued life of 90, MoveTowards(90, 0, 30)
                    // gives 60, and MoveTowards never goes past 0.
                    netState.life = Mathf.MoveTowards(netState.life, 0f, health - newHealth);
                }
                else
                {
                    // First change for this anim_name: a new entry is queued that carries the new
                    // value and the local shard channel.
                    netState = new NetworkedZNodeState();
                    netState.nodeName = anim_name;
                    netState.shard = reader.network.myShardChannel;
                    netState.life = newHealth;
                    reader.netBenchWrapper.netZnodeQue.Add(anim_name, netState);
                }

                applyLocally = false;
            }
        }

        if (applyLocally)
        {
            health = newHealth;
            // This check runs on every local assignment, so setting a value at or below 0 again
            // restarts the sequences of a hit-driven definition.
            if (health <= 0f)
            {
                switch (activation)
                {
                    case AnimActivation.WeaponHit:
                    case AnimActivation.CollideHit:
                    case AnimActivation.WeaponOrCollideHit:
                        StartSequences(AnimDef.SeqActivation.Initial);
                        break;
                }
            }
        }
    }

    #region Class

    /// <summary>
    /// Parameter holders that CallAnimation uses. atNode and TargetNode are AtNode objects that
    /// resolve their pointer when their name is set.
    /// </summary>
    public class Parameters
    {

        public class AtNode
        {
            /// <summary>
            /// Name of AnimDef node
            /// </summary>

            private string _name;
            /// <summary>
            /// Setting a new name looks it up among parentAnimDef.nodes by each bound node's name
            /// (item.node.name, not item.name) and stores the first match in ptr. An empty string
            /// clears ptr. A name with no match leaves ptr unchanged. Setting the same name again
            /// does nothing.
            /// </summary>
            public string name
            {
                get
                {
                    return _name;
                }

                set
                {
                    if (value != _name)
                    {
                        if (value == "")
                        {
                            ptr = null;
                        }
                        else
                        {
                            if (parentAnimDef != null)
                            {
                                if (parentAnimDef.nodes != null)
                                {
                                    foreach (var item in parentAnimDef.nodes)
                                    {
                                        if (item.node != null)
                                        {
                                            if (item.node.name == value)
                                            {
                                                ptr = item;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    _name = value;
                }
            }
            /// <summary>
            /// AnimDef node
            /// </summary>
            public AnimDef parentAnimDef;




            /// <summary>
            /// Pointer into the parent definition's nodes, filled by the name setter or directly by
            /// CommonExt.AtNodeNoTransform and AtNodeTransform.
            /// </summary>
            public AnimDef.NamePtr ptr;
            /// <summary>
            /// Translation
            /// </summary>
            public Vector3 translation;

            public Vector3 vecB;

            /// <summary>
            /// parentAnimDef must be set before name, because the name setter searches its nodes.
            /// The object initializers in CallAnimation.FromLib rely on the constructor running
            /// first.
            /// </summary>
            public AtNode(AnimDef parent)
            {
                this.parentAnimDef = parent;
            }

        }

        public class WithNode
        {
            /// <summary>
            /// optional, any_string ::= String
            /// </summary>
            public string str;
            public Vector3 vecA;
        }

        public AtNode atNode;
        public WithNode withNode;
        public AtNode TargetNode;
    }

    /// <summary>
    /// Decides where CallAnimation.Execute may start the definition it calls.
    /// </summary>
    public class Execution
    {
        public enum ExecType
        {
            ByRange,
            ByZone,
            None
        }
        public ExecType execType;
        /// <summary>
        /// Distance bounds for ByRange. CallAnimation requires the player's distance from the
        /// manager node to be strictly greater than x and strictly less than y.
        /// </summary>
        public Vector2 ByRange;

        public static AnimDef.Execution FromLib(Mech3DotNet.Types.Anim.Execution data)
        {
            if (data == null)
                return null;

            // ByRange carries its range. ByZone carries no data. None and any unlisted variant
            // both become None, which CallAnimation treats as always allowed.
            switch (data.Variant)
            {
                case Mech3DotNet.Types.Anim.Execution.Variants.ByRange:
                    Mech3DotNet.Types.Range byRange = data.AsByRange();
                    return new AnimDef.Execution()
                    {
                        execType = AnimDef.Execution.ExecType.ByRange,
                        ByRange = Conversions.ToUnity(byRange)
                    };
                case Mech3DotNet.Types.Anim.Execution.Variants.ByZone:
                    return new AnimDef.Execution()
                    {
                        execType = ExecType.ByZone,
                    };
                case Mech3DotNet.Types.Anim.Execution.Variants.None:
                default:
                    return new AnimDef.Execution()
                    {
                        execType = ExecType.None,
                    };
            }
        }
    }

    [Serializable]
    public class NamePtr
    {
        public string name;
        public static AnimDef.NamePtr[] FromLib(List<Mech3DotNet.Types.Anim.NamePtr> data)
        {
            if (data == null)
                return null;

            // Output has the same length and order as the input. Only names are copied; binding
            // happens later.
            NamePtr[] results = new NamePtr[data.Count];
            for (int i = 0; i < data.Count; i++)
            {
                results[i] = new NamePtr()
                {
                    name = data[i].name
                };
            }

            return results;
        }

        public ZNode node;
    }

    public class NamePtrFlags
    {
        public string name;
        public int pointer;
        public int flags;
    }
    #endregion

    /// <summary>
    /// Names another definition that must have run before this one counts as ready. It is resolved
    /// after loading through Recache.
    /// </summary>
    public class ActivationPrereq
    {
        public static AnimDef.ActivationPrereq[] FromLib(List<Mech3DotNet.Types.Anim.ActivationPrereq> data)
        {
            if (data == null)
                return null;

            AnimDef.ActivationPrereq[] results = new AnimDef.ActivationPrereq[data.Count];
            for (int i = 0; i < data.Count; i++)
            {
                Mech3DotNet.Types.Anim.ActivationPrereq raw = data[i];
                // The Animation, Object and Parent variants all reduce to the target name. Any
                // other variant is skipped with continue, which leaves that array slot null.
                string targetName;
                //Difference between all 3 is non existent so far.
                switch (raw.Variant)
                {
                    case Mech3DotNet.Types.Anim.ActivationPrereq.Variants.Animation:
                        targetName = raw.AsAnimation().name;
                        break;
                    case Mech3DotNet.Types.Anim.ActivationPrereq.Variants.Object:
                        targetName = raw.AsObject().name;
                        break;
                    case Mech3DotNet.Types.Anim.ActivationPrereq.Variants.Parent:
                        targetName = raw.AsParent().name;
                        break;
                    default:
                        continue;
                }

                ActivationPrereq newData = new ActivationPrereq()
                {
                    animation = targetName
                };

                // Registered so the fine-tune pass can resolve cachedPrereq once all definitions
                // exist.
                reader.fineTuneCallAnimEvents.Add(newData);
                results[i] = newData;
            }

            return results;
        }

        public string animation;
        public AnimDef topParent;

        /// <summary>
        /// Filled by Recache and read by AnimDef.prereqReady. It stays null when no definition with
        /// that name is found.
        /// </summary>
        public AnimDef cachedPrereq;

        /// <summary>
        /// Looks up the first world definition with this name through
        /// reader.world.WorldAnimation_FirstOf. A null name leaves the cache unchanged.
        /// </summary>
        public void Recache()
        {
            if (animation != null)
            {
                cachedPrereq = reader.world.WorldAnimation_FirstOf(animation);
            }
        }
    }

    


    #region Inheritable Classes

    /// <summary>
    /// One ordered list of events, run as a coroutine. activation decides which Start calls may
    /// launch it. events keeps raw order, so Loop.goToEventIndex values index straight into it.
    /// </summary>
    [Serializable]
    public class SeqDef
    {
        public AnimDef owner { get; set; }

        public string name;
        public AnimDef.SeqActivation activation;
        public List<AnimDef.Event> events;
        /// <summary>
        /// Event that Flow is currently on. Flow resets its timer before moving to the next event
        /// and clears it to null when the list ends.
        /// </summary>
        public AnimDef.Event currentEventExecution;

        /// <summary>
        /// Wraps a reset state as a sequence with a fixed name and Initial activation, so
        /// ResetSequenceStart can launch it like any Initial sequence.
        /// </summary>
        public static SeqDef FromLib(Mech3DotNet.Types.Anim.ResetState data, AnimDef owner)
        {
            if (data == null)
                return null;

            SeqDef results = new SeqDef()
            {
                owner = owner,
                name = "RESET_SEQUENCE",
                activation = AnimDef.SeqActivation.Initial,
                events = new List<AnimDef.Event>()
            };

            SetupEvents(results, data.events);
            return results;
        }

        public static SeqDef FromLib(Mech3DotNet.Types.Anim.SeqDef data, AnimDef owner)
        {
            if (data == null)
                return null;

            SeqDef results = new SeqDef()
            {
                owner = owner,
                name = data.name,
                activation = Conversions.ToUnity(data.activation),
                events = new List<AnimDef.Event>()
            };

            SetupEvents(results, data.events);
            return results;
        }

        /// <summary>
        /// Each Event is added to the list and given its owner before its EventData is built. The
        /// payload constructors reach the AnimDef through ownerEvent.owner.owner, so reversing this
        /// order would leave their topParent null.
        /// </summary>
        static void SetupEvents(SeqDef s, List<Mech3DotNet.Types.Anim.Events.Event> events)
        {
            foreach (Mech3DotNet.Types.Anim.Events.Event item in events)
            {
                AnimDef.Event newItem = new AnimDef.Event();
                s.events.Add(newItem);
                newItem.owner = s;
                newItem.data = AnimDef.Event.EventData.FromLib(item.data, newItem);
                // A start offset is attached only when the raw event has one. Flow then waits its
                // duration before running the event.
                if (item.start.HasValue)
                    newItem.start = AnimDef.Event.StartOffsetVar.FromLib(item.start);
            }
        }

        /// <summary>
        /// Only a matching activation starts the sequence. It resets every event's timer, stops the
        /// coroutines already running for this sequence, zeroes the run counter, and launches a
        /// fresh Flow, so a repeated call restarts rather than overlaps.
        /// </summary>
        public void Start(AnimDef.SeqActivation actType = AnimDef.SeqActivation.Initial)
        {
            if (activation == actType)
            {
                // Because we have to re - run  the sequences , then the events needs to signal again.
                foreach (Event e in events)
                {
                    e.ResetEventTimer();
                }

                FullStop();
                timesRunning = 0;
                KickStart();
            }
        }

        /// <summary>
        /// Count of Flow runs in progress. Flow increments it on entry and decrements it on exit,
        /// and Start sets it to 0. While it exceeds 10, Flow stalls each frame before reaching the
        /// next event.
        /// </summary>
        internal int timesRunning = 0;

        /// <summary>
        /// Passes a new Flow enumerator to ZAnimSeqProcess.StartRutine together with this sequence.
        /// FullStop uses the same sequence when it calls ZAnimSeqProcess.StopAll.
        /// </summary>
        public void KickStart()
        {
            ZAnimSeqProcess.StartRutine(this, Flow());
        }

        /// <summary>
        /// Walks events by index. flowExec records whether the current conditional branch passes:
        /// If and Elif set it, Else flips it, EndIf restores it to true. Other events run only
        /// while it is true. Loop can send index backwards. An empty event list goes straight to
        /// the cleanup at the end.
        /// </summary>
        public IEnumerator Flow()
        {
            timesRunning++;
            bool flowExec = true;
            if (events.Count > 0)
            {
                int index = 0;

                while (true)
                {

                    while (timesRunning > 10)
                    {
                        yield return null;
                    }

                    // Events advance only while the UI stage is InGame. In any other stage Flow
                    // yields one frame and retries the same index, so no events are skipped.
                    if (MainUI.mainUI.stage == Stage.InGame)
                    {
                        bool foundLoop = false;

                        Event ev = events[index];
                        // Resetting the outgoing event's timer means a time-based event reached
                        // again through a Loop starts from zero.
                        if (currentEventExecution != null)
                        {
                            currentEventExecution.ResetEventTimer();
                        }
                        currentEventExecution = ev;

                        switch (ev.data.rawData.Variant)
                        {

                            // The condition is checked only while flow is passing. Once it is
                            // false, later If events leave it false until an Elif, Else or EndIf
                            // changes it.
                            case Mech3DotNet.Types.Anim.Events.EventData.Variants.If:

                                if (flowExec == true)
                                {
                                    flowExec = ev.data.IfC.FlowCheck();
                                }
                                break;


                            // An Elif evaluates its condition only when the branch before it
                            // failed. When that branch passed, flowExec stays true here.
                            case Mech3DotNet.Types.Anim.Events.EventData.Variants.Elif:

                                if (flowExec == false)
                                {
                                    flowExec = ev.data.elifC.ifC.FlowCheck();
                                }

                                break;

                            case Mech3DotNet.Types.Anim.Events.EventData.Variants.Else:

                                // For example, an If that fails sets flowExec to false, and the
                                // following Else flips it to true, so the events after the Else
                                // run.
                                flowExec = !flowExec;

                                break;

                            case Mech3DotNet.Types.Anim.Events.EventData.Variants.EndIf:

                                // Resets to true after a conditional block, so events after EndIf
                                // run whatever the branches decided.
                                flowExec = true;

                                break;

                            // A Loop jumps back while loop_count is below maxLoopCount. With
                            // maxLoopCount 3, the jump happens three times and the fourth visit
                            // falls through. loop_count lives on the event data, and nothing in
                            // Start resets it.
                            case Mech3DotNet.Types.Anim.Events.EventData.Variants.Loop:

                                if (flowExec == true)
                                {
                                    if (ev.start != null)
                                    {
                                        switch (ev.start.startOffset)
                                        {
                                            case AnimDef.Event.StartOffset.Animation:
                                                break;
                                            case AnimDef.Event.StartOffset.Sequence:
                                                break;
                                            case AnimDef.Event.StartOffset.Event:
                                                break;
                                            default:
                                                break;
                                        }
                                        // Each offset kind is handled the same way: a plain delay
                                        // of duration seconds before the event acts.
                                        yield return new WaitForSeconds(ev.start.duration);
                                    }

                                    if (ev.data.loop.loop_count < ev.data.loop.maxLoopCount)
                                    {
                                        ev.data.loop.loop_count += 1;
                                        foundLoop = true;
                                        index = ev.data.loop.goToEventIndex; //go to index entry directly, foundLoop skips the increment of [index] below.
                                    }
                                }
                                break;
                            // Every other variant is an acting event, and it runs only while
                            // flowExec is true.
                            default:
                                if (flowExec == true)
                                {
                                    if (ev.start != null)
                                    {
                                        switch (ev.start.startOffset)
                                        {
                                            case AnimDef.Event.StartOffset.Animation:
                                                break;
                                            case AnimDef.Event.StartOffset.Sequence:
                                                break;
                                            case AnimDef.Event.StartOffset.Event:
                                                break;
                                            default:
                                                break;
                                        }
                                        yield return new WaitForSeconds(ev.start.duration);
                                    }

                                    // A positive timeLeft marks an event that lasts over time. Its
                                    // Execute is called once per frame, after WaitForEndOfFrame,
                                    // until timeLeft drops to 0 or below. For example,
                                    // ObjectMotionFromTo with runTimeMax 2 runs for about two
                                    // seconds of frames. Events with no time left run once and
                                    // Flow moves on.
                                    if (ev.data.timeLeft > 0f)
                                    {
                                        while (true)
                                        {
                                            ev.ExecuteEventData();
                                            yield return new WaitForEndOfFrame();
                                            if (ev.data.timeLeft <= 0f)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ev.ExecuteEventData();
                                    }
                                }

                                break;
                        }

                        if (!foundLoop)
                        {
                            // The index advances only when no loop jump happened. Reaching the end
                            // of the list breaks out to cleanup.
                            index += 1;
                            if (index == events.Count)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        yield return null;
                    }
                }
            }

            // Clears the current event, stops this sequence's coroutines through FullStop, and
            // lowers the run counter.
            currentEventExecution = null;
            FullStop();
            timesRunning--;
        }

        /// <summary>
        /// Asks ZAnimSeqProcess to stop every coroutine registered for this sequence. Event timers
        /// are left as they are.
        /// </summary>
        internal void FullStop()
        {
            ZAnimSeqProcess.StopAll(this);
        }
    }
    
    [Serializable]
    public class Event
    {
        public AnimDef.Event.EventData data;
        public AnimDef.Event.StartOffsetVar start;
        internal AnimDef.Event myNext;
        internal AnimDef.Event myPrevious;

        public enum StartOffset
        {
            Animation = 0x1,
            Sequence = 0x2,
            Event = 0x3,
        }

        public class StartOffsetVar
        {
            /// <summary>
            /// A null start gives null. An offset outside the three known kinds logs an error and
            /// leaves startOffset at its default of 0, which is not a named member, while duration
            /// is still copied.
            /// </summary>
            public static AnimDef.Event.StartOffsetVar FromLib(EventStart? data)
            {
                if (data == null)
                    return null;

                StartOffsetVar results = new StartOffsetVar();
                switch (data.Value.offset)
                {
                    case Mech3DotNet.Types.Anim.Events.StartOffset.Animation:
                        results.startOffset = AnimDef.Event.StartOffset.Animation;
                        break;
                    case Mech3DotNet.Types.Anim.Events.StartOffset.Sequence:
                        results.startOffset = AnimDef.Event.StartOffset.Sequence;
                        break;
                    case Mech3DotNet.Types.Anim.Events.StartOffset.Event:
                        results.startOffset = AnimDef.Event.StartOffset.Event;
                        break;
                    default:
                        Debug.LogError("that's...weird");
                        break;
                }
                results.duration = data.Value.time;
                return results;
            }

            public AnimDef.Event.StartOffset startOffset;
            public float duration; //in (seconds)
        }

        public AnimDef.SeqDef owner { get; set; }

        /// <summary>
        /// True when any of the If, Elif, Else or EndIf payloads is set, meaning the event only
        /// steers flow in Flow.
        /// </summary>
        public bool isConditional
        {
            get
            {
                return !(data.IfC == null && data.elifC == null && data.elseC == null) || data.endifC != null;
            }
        }

        /// <summary>
        /// Dispatches on the raw variant to the matching payload's Execute. PufferState is handled
        /// inline from the raw data, because EventData.FromLib builds no payload for it. Variants
        /// not listed here, such as the If family, ObjectConnector and CallObjectConnector, do
        /// nothing.
        /// </summary>
        public void ExecuteEventData()
        {
            switch (data.rawData.Variant)
            {
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectActiveState:
                    data.object_active_state.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectScaleState:
                    data.object_scale_state.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectTranslateState:
                    data.object_translate_state.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectRotateState:
                    data.object_rotate_state.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.CallAnimation:
                    data.call_animation.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.StopAnimation:
                    data.stopAnimation.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.InvalidateAnimation:
                    data.invalidateAnimation.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.CallSequence:
                    data.callSequence.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.StopSequence:
                    data.stopSequence.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ResetAnimation:
                    data.resetAnimation.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.FogState:
                    data.fog_state.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotion:
                    data.object_motion.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotionFromTo:
                    data.object_motion_from_to.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectAddChild:
                    data.object_add_child.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.Sound:
                    data.sound.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.SoundNode:
                    data.sound_node.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.Loop:
                    data.loop.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectOpacityState:
                    data.object_opacity_state.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectOpacityFromTo:
                    data.object_opacity_from_to.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.LightState:
                    data.light_state.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotionSIScript:
                    data.object_motion_si_script.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.LightAnimation:
                    data.light_animation.Execute();
                    break;
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.PufferState:
                    Mech3DotNet.Types.Anim.Events.PufferState puffer = data.rawData.AsPufferState();
                    // Only a puffer whose state is true spawns particles. A false state does
                    // nothing.
                    if (puffer.state)
                    {
                        // A clone of the first template in reader.puffers is configured and then
                        // played.
                        GameObject pufferOb = UnityEngine.Object.Instantiate<GameObject>(reader.puffers[0]);
                        ParticleSystem particles = pufferOb.GetComponent<ParticleSystem>();
                        // Unity does not allow the duration of a playing particle system to be
                        // changed, so the clone is stopped before the main module is edited below.
                        particles.Stop();
                        // MainModule and EmissionModule are struct handles that write through to
                        // the particle system, so setting their properties changes the clone
                        // without assigning the modules back.
                        ParticleSystem.MainModule mainModule = particles.main;
                        ParticleSystem.EmissionModule emission = particles.emission;
                        // Each puffer gets its own copy of the material, so setting a texture does
                        // not change other particle systems that use the shared material.
                        Material pufferMaterial = UnityEngine.Object.Instantiate<Material>(ParticleMachine.mat_particlesAlpha);

                        if (puffer.textures != null)
                        {
                            // Non-null texture names are collected, and one is picked at random.
                            // Random.Range with int bounds excludes the maximum, so with three
                            // names the index is 0, 1 or 2. The name is then looked up in
                            // reader.world.zTextures.
                            List<string> textureNames = new List<string>();
                            if (puffer.textures.texture1 != null)
                                textureNames.Add(puffer.textures.texture1);
                            if (puffer.textures.texture2 != null)
                                textureNames.Add(puffer.textures.texture2);
                            if (puffer.textures.texture3 != null)
                                textureNames.Add(puffer.textures.texture3);
                            if (puffer.textures.texture4 != null)
                                textureNames.Add(puffer.textures.texture4);
                            if (puffer.textures.texture5 != null)
                                textureNames.Add(puffer.textures.texture5);
                            if (puffer.textures.texture6 != null)
                                textureNames.Add(puffer.textures.texture6);

                            pufferMaterial.SetTexture("_MainTex", reader.world.zTextures[textureNames[UnityEngine.Random.Range(0, textureNames.Count)]].texture);
                        }

                        particles.gameObject.GetComponent<ParticleSystemRenderer>().material = pufferMaterial;

                        // With a lifetime range of 1 to 3, duration becomes 3, each particle
                        // lifetime is a random value in that range, the system destroys itself
                        // when it stops, and the GameObject is also destroyed after 6 seconds.
                        if (puffer.lifetimeRange.HasValue)
                        {
                            mainModule.duration = puffer.lifetimeRange.Value.max;
                            mainModule.loop = false;
                            mainModule.stopAction = ParticleSystemStopAction.Destroy;
                            mainModule.startLifetime = UnityEngine.Random.Range(puffer.lifetimeRange.Value.min, puffer.lifetimeRange.Value.max);
                            UnityEngine.Object.Destroy(pufferOb, mainModule.duration * 2f);
                        }

                        if (puffer.interval != null)
                        {
                            // Unset gives one particle per second. Time uses the value as
                            // particles per second. Distance uses it as particles per unit moved.
                            switch (puffer.interval.intervalType)
                            {
                                case Mech3DotNet.Types.Anim.Events.IntervalType.Unset:
                                    emission.rateOverTime = 1f;
                                    break;
                                case Mech3DotNet.Types.Anim.Events.IntervalType.Time:
                                    emission.rateOverTime = puffer.interval.intervalValue;
                                    break;
                                case Mech3DotNet.Types.Anim.Events.IntervalType.Distance:
                                    emission.rateOverDistance = puffer.interval.intervalValue;
                                    break;
                            }
                        }

                        // The puffer is placed at the named node of the owning definition, with
                        // the translation applied in that node's local space through
                        // TransformPoint. The first pointer whose name matches is used.
                        if (puffer.atNode != null)
                        {
                            foreach (AnimDef.NamePtr item in owner.owner.nodes)
                            {
                                if (item.name == puffer.atNode.node)
                                {
                                    pufferOb.transform.position = item.node.unityOb.transform.TransformPoint(Conversions.ToUnity(puffer.atNode.translation));
                                    break;
                                }
                            }
                        }

                        particles.Play();
                    }
                    break;
            }
        }

        /// <summary>
        /// Zeroes the progress of the four payloads that keep their own timer, so their timeLeft is
        /// full again. Start calls this for every event, and Flow calls it for each event it
        /// leaves.
        /// </summary>
        public void ResetEventTimer()
        {
            if (data.rawData != null)
            {
                switch (data.rawData.Variant)
                {
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotionFromTo:
                        data.object_motion_from_to.runTime = 0f;
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectOpacityFromTo:
                        data.object_opacity_from_to.runtime = 0f;
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotionSIScript:
                        data.object_motion_si_script.ellapsedTime = 0f;
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.LightAnimation:
                        data.light_animation.runtime = 0f;
                        break;
                }
            }
        }

        [Serializable]
        public class EventData
        {
            public AnimDef.Event ownerEvent { get; set; }

            /// <summary>
            /// Logs and returns null when the raw data is null. Each variant's converter receives
            /// this EventData so its CommonExt can reach the AnimDef through ownerEvent.
            /// ObjectConnector, CallObjectConnector and PufferState get no payload.
            /// </summary>
            public static AnimDef.Event.EventData FromLib(Mech3DotNet.Types.Anim.Events.EventData data, AnimDef.Event owner)
            {
                if (data == null)
                {
                    Debug.LogError("Data is null and cannot further execute for " + owner.owner.name);
                    return null;
                }

                EventData results = new EventData();
                results.ownerEvent = owner;
                results.rawData = data;

                switch (data.Variant)
                {
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.Sound:
                        results.sound = Sound.FromLib(data.AsSound(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.SoundNode:
                        results.sound_node = SoundNode.FromLib(data.AsSoundNode(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.LightState:
                        results.light_state = LightState.FromLib(data.AsLightState(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.LightAnimation:
                        results.light_animation = LightAnimation.FromLib(data.AsLightAnimation(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectActiveState:
                        results.object_active_state = ObjectActiveState.FromLib(data.AsObjectActiveState(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectTranslateState:
                        results.object_translate_state = ObjectTranslateState.FromLib(data.AsObjectTranslateState(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectScaleState:
                        results.object_scale_state = ObjectScaleState.FromLib(data.AsObjectScaleState(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectRotateState:
                        results.object_rotate_state = ObjectRotateState.FromLib(data.AsObjectRotateState(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotion:
                        results.object_motion = ObjectMotion.FromLib(data.AsObjectMotion(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotionFromTo:
                        results.object_motion_from_to = ObjectMotionFromTo.FromLib(data.AsObjectMotionFromTo(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotionSIScript:
                        results.object_motion_si_script = ObjectMotionSIScript.FromLib(data.AsObjectMotionSIScript(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectOpacityState:
                        results.object_opacity_state = ObjectOpacityState.FromLib(data.AsObjectOpacityState(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectOpacityFromTo:
                        results.object_opacity_from_to = ObjectOpacityFromTo.FromLib(data.AsObjectOpacityFromTo(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectAddChild:
                        results.object_add_child = ObjectAddChild.FromLib(data.AsObjectAddChild(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectConnector:
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.CallObjectConnector:
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.CallSequence:
                        results.callSequence = CallSequence.FromLib(data.AsCallSequence(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.StopSequence:
                        results.stopSequence = StopSequence.FromLib(data.AsStopSequence(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.CallAnimation:
                        results.call_animation = CallAnimation.FromLib(data.AsCallAnimation(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.StopAnimation:
                        results.stopAnimation = StopAnimation.FromLib(data.AsStopAnimation(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ResetAnimation:
                        results.resetAnimation = ResetAnimation.FromLib(data.AsResetAnimation(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.InvalidateAnimation:
                        results.invalidateAnimation = InvalidateAnimation.FromLib(data.AsInvalidateAnimation(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.FogState:
                        results.fog_state = FogState.FromLib(data.AsFogState(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.Loop:
                        results.loop = Loop.FromLib(data.AsLoop(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.If:
                        results.IfC = If.FromLib(data.AsIf(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.Else:
                        // Else and EndIf carry no data. Flow only needs their variant, and
                        // isConditional only needs the fields to be non-null.
                        results.elseC = new If.Else();
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.Elif:
                        results.elifC = If.Elseif.FromLib(data.AsElif(), results);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.EndIf:
                        results.endifC = new Endif();
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.PufferState:
                        break;
                    default:
                        break;
                }

                return results;
            }

            /// <summary>
            /// Its Variant chooses which payload field ExecuteEventData, timeLeft, ResetEventTimer
            /// and Flow use.
            /// </summary>
            public Mech3DotNet.Types.Anim.Events.EventData rawData;
            /// <summary>
            /// 1
            /// </summary>
            public Sound sound;

            /// <summary>
            /// 2
            /// </summary>
            public SoundNode sound_node;

            /// <summary>
            /// 3
            /// </summary>
            public LightState light_state;

            /// <summary>
            /// 4
            /// </summary>
            public LightAnimation light_animation;
            /// <summary>
            /// 5
            /// </summary>
            public ObjectActiveState object_active_state;

            /// <summary>
            /// 6
            /// </summary>
            public ObjectTranslateState object_translate_state;

            /// <summary>
            /// 7
            /// </summary>
            public ObjectScaleState object_scale_state;

            /// <summary>
            /// 8
            /// </summary>
            public ObjectRotateState object_rotate_state;

            /// <summary>
            /// 9
            /// </summary>
            public ObjectMotion object_motion;

            /// <summary>
            /// 10
            /// </summary>
            public ObjectMotionFromTo object_motion_from_to;

            /// <summary>
            /// 11
            /// </summary>
            public ObjectMotionSIScript object_motion_si_script;

            /// <summary>
            /// 12
            /// </summary>
            public ObjectOpacityState object_opacity_state; //Toggle/ set

            /// <summary>
            /// 13
            /// </summary>
            public ObjectOpacityFromTo object_opacity_from_to;

            /// <summary>
            /// 14
            /// </summary>
            public ObjectAddChild object_add_child;

            /// <summary>
            /// 15
            /// </summary>
            public ObjectConnector object_connector;

            /// <summary>
            /// 16
            /// </summary>
            public CallObjectConnector call_object_connector;

            /// <summary>
            /// 18
            /// </summary>
            public CallSequence callSequence;

            /// <summary>
            /// 19
            /// </summary>
            public StopSequence stopSequence;

            /// <summary>
            /// 20
            /// </summary>
            public CallAnimation call_animation;

            /// <summary>
            /// 21
            /// </summary>
            public StopAnimation stopAnimation;

            /// <summary>
            /// 22
            /// </summary>
            public ResetAnimation resetAnimation;

            /// <summary>
            /// 23
            /// </summary>
            public InvalidateAnimation invalidateAnimation;

            /// <summary>
            /// 24
            /// </summary>
            public FogState fog_state;

            /// <summary>
            /// 25
            /// </summary>
            public Loop loop;

            /// <summary>
            /// 26
            /// </summary>
            public If IfC;
            /// <summary>
            /// 27
            /// </summary>
            public If.Else elseC;
            /// <summary>
            /// 28
            /// </summary>
            public If.Elseif elifC;
            /// <summary>
            /// 29
            /// </summary>
            public Endif endifC;


            /// <summary>
            /// Remaining seconds for the five time-based payloads, and 0 for every other variant.
            /// Flow uses this to choose between executing once and executing every frame until the
            /// value reaches 0.
            /// </summary>
            public float timeLeft
            {
                get
                {
                    switch (rawData.Variant)
                    {
                        case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotionFromTo:
                            return object_motion_from_to.timeLeft;
                        case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectOpacityFromTo:
                            return object_opacity_from_to.timeLeft;
                        case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotion:
                            return object_motion.timeLeft;
                        case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotionSIScript:
                            return object_motion_si_script.timeLeft;
                        case Mech3DotNet.Types.Anim.Events.EventData.Variants.LightAnimation:
                            return light_animation.timeLeft;
                        case Mech3DotNet.Types.Anim.Events.EventData.Variants.CallAnimation:
                            return 0f;
                        default:
                            return 0;
                    }
                }
            }


            #region Classes

           
            /// <summary>
            /// Converter for connector calls. EventData.FromLib leaves call_object_connector unset,
            /// so this converter is not reached from there.
            /// </summary>
            public class CallObjectConnector
            {
                public static CallObjectConnector FromLib(Mech3DotNet.Types.Anim.Events.CallObjectConnector data, EventData owner)
                {
                    CallObjectConnector results = new CallObjectConnector();
                    results.node = data.node;
                    results.from_node = data.fromNode;
                    results.to_node = data.toNode;
                    results.to_pos = Conversions.ToUnity(data.toPos);
                    return results;
                }
                /// <summary>
                /// object node?
                /// </summary>
                public string node;
                /// <summary>
                /// position begin node
                /// </summary>
                public string from_node;
                /// <summary>
                /// position end node
                /// </summary>
                public string to_node;
                /// <summary>
                /// offset coordinates for 
                /// </summary>
                public Vector3 to_pos;
            }

            public class Sound
            {
                /// <summary>
                /// Resolves the sound name to a clip when the event is built, so Execute does no
                /// lookup. at_node is resolved without moving anything.
                /// </summary>
                public static AnimDef.Event.EventData.Sound FromLib(Mech3DotNet.Types.Anim.Events.Sound data, AnimDef.Event.EventData owner)
                {
                    Sound results = new Sound();
                    results.common = new CommonExt(results, owner);
                    results.at_node = results.common.AtNodeNoTransform(data.atNode);
                    results.common.name = data.name;

                    //Find the sound in the world sets first, then in the common set.
                    string fn = null;
                    // The sound definitions are read from reader.mainReaderSoundDefs[0] under
                    // "SETS/" followed by reader.cWorld. Each entry is an array whose first
                    // element is the sound name and whose second is a file path.
                    JSONNode thisNode = ZMechDFN.ZRDnode(reader.mainReaderSoundDefs[0], "SETS/" + reader.cWorld);
                    foreach (KeyValuePair<string, JSONNode> item in thisNode)
                    {
                        // SimpleJSON converts the key/value pair to its value node, so the
                        // indexing below reads that entry's array.
                        JSONNode soundSetValue = item;
                        if (soundSetValue[0] == results.common.name)
                        {
                            // Only the bare file name goes to ZSound.FromFile. For example,
                            // "sfx/door_open.wav" becomes "door_open".
                            fn = Path.GetFileNameWithoutExtension(soundSetValue[1]);
                            break;
                        }
                    }

                    if (fn == null)
                    {
                        JSONNode commonNode = ZMechDFN.ZRDnode(reader.mainReaderSoundDefs[0], "SETS/common");
                        foreach (KeyValuePair<string, JSONNode> item in commonNode)
                        {
                            JSONNode soundSetValue = item;
                            if (soundSetValue[0] == results.common.name)
                            {
                                fn = Path.GetFileNameWithoutExtension(soundSetValue[1]);
                                break;
                            }
                        }
                    }

                    if (fn != null)
                    {
                        // When neither set names the sound, cached stays null and Execute does
                        // nothing.
                        results.cached = ZSound.FromFile(fn);
                    }
                    
                    return results;
                }
                public CommonExt common;

                /// <summary>
                /// Sound file from "sets/soundset_id".
                /// </summary>
                public ZSound cached;

                /// <summary>
                /// positional offset of
                /// </summary>
                public Parameters.AtNode at_node;

                /// <summary>
                /// Plays the clip at a resolved base position plus the at-node translation. The
                /// base position is the at-node's world position when its node and GameObject
                /// exist, otherwise the event node's position, otherwise the origin. For example,
                /// an at-node at (10, 0, 5) with translation (0, 2, 0) plays at (10, 2, 5).
                /// </summary>
                public void Execute()
                {
                    if (cached != null)
                    {
                        bool posNode = false;
                        Vector3 transNodePos = Vector3.zero;
                        Vector3 srcNodePos = Vector3.zero;
                        if (at_node != null)
                        {
                            Vector3 offsetPos = at_node.translation;
                            if (at_node.ptr != null)
                            {
                                if (at_node.ptr.node != null)
                                {
                                    if (at_node.ptr.node.unityOb != null)
                                    {
                                        transNodePos = at_node.ptr.node.unityOb.transform.position;
                                        posNode = true;
                                    }
                                }
                            }

                            srcNodePos = at_node.translation;
                        }

                        if (posNode == false)
                        {
                            if (common.actualNode != null)
                            {
                                transNodePos = common.actualNode.transform.position;
                            }
                        }

                        //I heard the engine is buggy with spam. This should help.
                        for (int i = 0; i < 10; i++)
                        {
                            // AudioSource.PlayClipAtPoint creates a temporary one-shot source on
                            // each call, at reader.soundVolume.
                            AudioSource.PlayClipAtPoint(cached.clip, (transNodePos + srcNodePos), reader.soundVolume);
                        }
                    }


                }
            }

            public class SoundNode
            {
                /// <summary>
                /// Unlike Sound, this event plays through an AudioSource attached to the target
                /// node, so the node must exist first. Unbound pointers with the sound's name get
                /// an inactive placeholder node before actualNode is read.
                /// </summary>
                public static AnimDef.Event.EventData.SoundNode FromLib(Mech3DotNet.Types.Anim.Events.SoundNode data, AnimDef.Event.EventData owner)
                {
                    SoundNode results = new SoundNode();
                    results.common = new CommonExt(results, owner);
                    results.at_node = results.common.AtNodeNoTransform(data.atNode);
                    results.common.name = data.name;

                    //check anim defs that they exist!
                    foreach (var item in results.common.topParent.nodes)
                    {
                        if (item.name == results.common.name)
                        {
                            if (item.node == null)
                            {
                                // The placeholder is an Empty node parented under the first world
                                // node's GameObject and marked with ZAnimDefRefNode. Binding it to
                                // the pointer lets CommonExt.actualNode resolve it on the Nodes
                                // path.
                                ZEmpty zEmpty = new ZEmpty()
                                {
                                    name = item.name,
                                    parent = -1,
                                };

                                ZNode z = new ZNode()
                                {
                                    abstractNodeType = ZNode.NodeType.Empty,
                                    obj = zEmpty,
                                    name = item.name,                                    
                                };

                                GameObject c = new GameObject(z.name);
                                z.unityOb = c;
                                c.AddComponent<ZNodeInstance>().zNode = z;
                                c.AddComponent<ZAnimDefRefNode>().parentAnimDef = results.common.topParent;
                                item.node = z;

                                c.transform.SetParent(reader.world.nodes[0].unityOb.transform);
                                c.SetActive(false);
                            }
                        }
                    }

                    if (results.common.actualNode != null)
                    {
                        // A fully 3D AudioSource, with spatialBlend at 1, so the sound is heard
                        // from the node's position.
                        results.aSource = results.common.actualNode.AddComponent<AudioSource>();
                        results.aSource.spatialBlend = 1;
                    }

                    string fn = null;
                    bool isLooping = false;
                    JSONNode thisNode = ZMechDFN.ZRDnode(reader.mainReaderSoundDefs[0], "SETS/" + reader.cWorld);
                    foreach (KeyValuePair<string, JSONNode> item in thisNode)
                    {
                        JSONNode soundSetValue = item;
                        if (soundSetValue[0] == results.common.name)
                        {
                            fn = Path.GetFileNameWithoutExtension(soundSetValue[1]);
                            break;
                        }
                    }

                    if (fn == null)
                    {
                        JSONNode commonNode = ZMechDFN.ZRDnode(reader.mainReaderSoundDefs[0], "SETS/common");
                        foreach (KeyValuePair<string, JSONNode> item in commonNode)
                        {
                            JSONNode soundSetValue = item;
                            //sets/common contains a reference to generic sound. (such as tracks, jump jet, and etc.) but also the default entry (which should be ignorable, unneeded, as its just the string name of the mech (top element))
                            if (soundSetValue[0] == results.common.name)
                            {
                                fn = Path.GetFileNameWithoutExtension(soundSetValue[1]);

                                // Any child value equal to "LOOPED" marks the sound as looping.
                                // This is checked only for sounds found in the common set.
                                foreach (KeyValuePair<string, JSONNode> flags in soundSetValue)
                                {
                                    if (((JSONNode)flags).Value == "LOOPED")
                                    {
                                        isLooping = true;
                                    }
                                }
                                break;
                            }
                        }
                    }

                    if (fn != null)
                    {
                        results.cached = ZSound.FromFile(fn);
                        // The looping flag is stored on the cached ZSound, and Execute copies it
                        // to the AudioSource each time it plays.
                        if (results.cached != null)
                            results.cached.looped = isLooping;
                    }

                    return results;
                }

                public CommonExt common;
                public bool active_state;
                public Parameters.AtNode at_node;

                /// <summary>
                /// Cached sound file, contianing name reference and "active / inactive" state
                /// </summary>
                public ZSound cached;
                public AudioSource aSource;

                /// <summary>
                /// Works out the same base position plus translation as Sound.Execute, but moves
                /// the event's node there and plays through its own AudioSource. The clip is
                /// reassigned only when it differs, and Play restarts playback from the beginning.
                /// </summary>
                public void Execute()
                {
                    if (cached != null)
                    {
                        bool posNode = false;
                        Vector3 transNodePos = Vector3.zero;
                        Vector3 srcNodePos = Vector3.zero;
                        if (at_node != null)
                        {
                            Vector3 offsetPos = at_node.translation;
                            if (at_node.ptr != null)
                            {
                                if (at_node.ptr.node != null)
                                {
                                    transNodePos = at_node.ptr.node.unityOb.transform.position;
                                    posNode = true;
                                }
                            }

                            srcNodePos = at_node.translation;
                        }

                        if (posNode == false)
                        {
                            if (common.actualNode != null)
                            {
                                transNodePos = common.actualNode.transform.position;
                            }
                        }



                        if (common.actualNode != null)
                        {

                            common.actualNode.transform.position = transNodePos + srcNodePos;

                            if (aSource != null)
                            {
                                if (aSource.clip != cached.clip)
                                {
                                    aSource.clip = cached.clip;
                                }

                                aSource.loop = cached.looped;
                                aSource.volume = reader.soundVolume;
                                aSource.Play();
                            }
                        }

                    }
                }
            }

            public class LightState
            {
                /// <summary>
                /// onList is set to Lights and name is set before AtNodeTransform runs, because
                /// that call reads actualNode, and on the Lights path that read can create a
                /// placeholder light node. Optional raw fields keep the C# default when absent;
                /// diffuse is never set.
                /// </summary>
                public static AnimDef.Event.EventData.LightState FromLib(Mech3DotNet.Types.Anim.Events.LightState data, AnimDef.Event.EventData owner)
                {
                    LightState results = new LightState();
                    results.common = new CommonExt(results, owner);
                    results.common.onList = CommonExt.OnList.Lights;
                    results.common.name = data.name;
                    results.at_node = results.common.AtNodeTransform(data.atNode);
                    results.active_state = data.activeState;
                    if (data.ambient.HasValue)
                        results.ambient = data.ambient.Value;
                    if (data.color.HasValue)
                        results.color = Conversions.ToUnity(data.color.Value);
                    if (data.directional.HasValue)
                        results.directional = data.directional.Value;
                    if (data.directional.HasValue)
                        results.directional = data.directional.Value;
                    if (data.range.HasValue)
                        results.range = Conversions.ToUnity(data.range.Value);
                     if (data.saturated.HasValue)
                        results.saturated = data.saturated.Value;
                    if (data.static_.HasValue)
                        results.static_ = data.static_.Value;
                    if (data.subdivide.HasValue)
                        results.subdivide = data.subdivide.Value;

                    return results;
                }

                /// <summary>
                /// Adds a Light component on first use and gives it reader.lightFlare. Type comes
                /// from directional, and range is range.y multiplied by 8. With an at-node, the
                /// light is moved to that node's position plus translation and parented to it. The
                /// active state switches the GameObject and uses hard shadows only when on.
                /// </summary>
                public void Execute()
                {

                    if (common.actualNode != null)
                    {
                        Light lightComponent = common.actualNode.GetComponent<Light>();
                        if (lightComponent == null)
                        {
                            lightComponent = common.actualNode.AddComponent<Light>();
                            lightComponent.flare = reader.lightFlare;
                        }

                        if (directional == true)
                        {
                            lightComponent.type = LightType.Directional;
                        }
                        else
                        {
                            lightComponent.type = LightType.Point;
                        }

                        lightComponent.color = color;
                        lightComponent.range = (range.y * 8);

                        if (at_node != null)
                        {
                            common.actualNode.transform.position = (at_node.ptr.node.unityOb.transform.position + at_node.translation);
                            common.actualNode.transform.SetParent(at_node.ptr.node.unityOb.transform);
                        }

                        lightComponent.gameObject.SetActive(active_state);
                        if (active_state)
                        {
                            lightComponent.shadows = LightShadows.Hard;
                        }
                        else
                        {
                            lightComponent.shadows = LightShadows.None;
                        }
                    }
                }

                /// <summary>
                ///  The "original"/ passed Light node.
                /// </summary>
                public CommonExt common;
                public bool active_state;
                /// <summary>
                /// primary color.
                /// </summary>
                public Color color;
                public float ambient;
                public float diffuse; //divided by 3 for base struct color
                public Vector2 range; // weird estimation of distance
                public bool directional; // whether or not the light is shining infinitely
                public bool saturated;
                public bool subdivide;
                public bool static_;

                public Parameters.AtNode at_node;

            }

            /// <summary>
            /// How the light should behave.
            /// 
            /// </summary>
            public class LightAnimation
            {
                /// <summary>
                /// The light node is taken from the owning definition's lights when the event is
                /// built. An entry bound later, for example a placeholder created by
                /// CommonExt.actualNode, is not seen by this event.
                /// </summary>
                public static AnimDef.Event.EventData.LightAnimation FromLib(Mech3DotNet.Types.Anim.Events.LightAnimation data, AnimDef.Event.EventData owner)
                {
                    LightAnimation results = new LightAnimation();
                    results.common = new CommonExt(results, owner);
                    results.common.onList = CommonExt.OnList.Lights;
                    results.lightAnimation = data;
                    results.common.name = data.name;

                    foreach (var item in results.common.sequence.owner.lights)
                    {
                        if (item.name == data.name)
                        {
                            results.nodeWithLight = item.node;
                            break;
                        }
                    }

                    return results;
                }

                /// <summary>
                /// The "original"/ passed Light node.
                /// </summary>
                public CommonExt common;
                public Mech3DotNet.Types.Anim.Events.LightAnimation lightAnimation;

                /// <summary>
                /// Seconds played so far. ResetEventTimer sets it to 0, and Execute moves it toward
                /// lightAnimation.runtime.
                /// </summary>
                public float runtime;
                private ZNode nodeWithLight;
                internal float timeLeft
                {
                    get
                    {
                        return lightAnimation.runtime - runtime;
                    }
                }

                private Light lightComponent = null;

                /// <summary>
                /// Colours the light with alpha 1 and sets its range by interpolating between the
                /// raw minimum and maximum by progress, never going below 0. With range 2 to 10 and
                /// 3 of 6 seconds played, the range is 6. Runtime advances even when no node or
                /// light is found, so the event still ends.
                /// </summary>
                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        //We can get away with not using a target sequence

                        if (nodeWithLight != null)
                        {
                            if (lightComponent == null)
                            {
                                lightComponent = nodeWithLight.unityOb.GetComponent<Light>();
                            }

                            if (lightComponent != null)
                            {
                                lightComponent.color = new Color(lightAnimation.color.r, lightAnimation.color.g, lightAnimation.color.b, 1);
                                lightComponent.range = Mathf.Clamp(Mathf.Lerp(lightAnimation.range.min, lightAnimation.range.max, (runtime / lightAnimation.runtime)), 0, Mathf.Infinity);
                            }
                        }
                    }

                    // MoveTowards stops exactly at the target, so timeLeft reaches 0 and Flow
                    // moves on.
                    runtime = Mathf.MoveTowards(runtime, lightAnimation.runtime, Time.deltaTime);
                }
            }

            public class ObjectMotion
            {
                /// <summary>
                /// NOT 3D object!
                /// </summary>
                public CommonExt common;

                /// <summary>
                /// Copies the raw motion parameters into Unity types once. Execute then combines
                /// gravity, forward travel, spin, rotation, translation and scale each frame, and
                /// may trigger a bounce sequence.
                /// </summary>
                public static AnimDef.Event.EventData.ObjectMotion FromLib(Mech3DotNet.Types.Anim.Events.ObjectMotion data, AnimDef.Event.EventData owner)
                {
                    ObjectMotion results = new ObjectMotion();
                    results.common = new CommonExt(results, owner);
                    //We check from the top down! Since NodePtr ARE important.
                    results.common.name = data.node;
                    results.data = data;
                    results.impact_force = data.impactForce;
                    results.gravity = data.gravity;

                    if (data.xyzRotation != null)
                    {
                        results.xyz_rotation = new FixedBiVector3();
                        results.xyz_rotation.a = Conversions.ToUnity(data.xyzRotation.value);
                        results.xyz_rotation.b = Conversions.ToUnity(data.xyzRotation.unk);

                        // 57.29578 is 180/π, which converts radians to degrees. For example,
                        // 1.5708 becomes about 90. The result is then mirrored across the X axis
                        // with Main.ReflectRotation.
                        results.xyz_rotation.a *= 57.29578f;
                        results.xyz_rotation.b *= 57.29578f;
                        results.xyz_rotation.a = Main.ReflectRotation(Quaternion.Euler(results.xyz_rotation.a), Vector3.right).eulerAngles;
                        results.xyz_rotation.b = Main.ReflectRotation(Quaternion.Euler(results.xyz_rotation.b), Vector3.right).eulerAngles;
                    }

                    if (data.scale != null)
                    {
                        results.scale = new FixedBiVector3();
                        results.scale.a = Conversions.ToUnity(data.scale.value);
                        results.scale.b = Conversions.ToUnity(data.scale.unk);
                    }

                    if (data.translation != null)
                    {
                        // a holds the raw delta, b the initial value and c the raw unk field.
                        // Execute treats b as a velocity that moves toward c at a rate of |a| per
                        // second.
                        results.translation = new FixedTriVector3();
                        results.translation.a = Conversions.ToUnity(data.translation.delta);
                        results.translation.b = Conversions.ToUnity(data.translation.initial);
                        results.translation.c = Conversions.ToUnity(data.translation.unk);
                    }

                    if (data.translationRangeMin != null)
                    {
                        // Execute picks each x, y, z and w component randomly between these two
                        // bounds on its first call.
                        results.translation_range_min = new Vector4(data.translationRangeMin.Value.x, data.translationRangeMin.Value.y, data.translationRangeMin.Value.z, data.translationRangeMin.Value.w);
                    }

                    if (data.translationRangeMax != null)
                    {
                        results.translation_range_max = new Vector4(data.translationRangeMax.Value.x, data.translationRangeMax.Value.y, data.translationRangeMax.Value.z, data.translationRangeMax.Value.w);
                    }

                    if (data.forwardRotation != null)
                    {
                        results.forward_rotation = new ForwardRotation();
                        if (data.forwardRotation.IsTime())
                        {
                            ForwardRotationTime time = data.forwardRotation.AsTime();
                            results.forward_rotation.Time = new Vector2(time.v1, time.v2);
                        }

                        if (data.forwardRotation.IsDistance())
                        {
                            ForwardRotationDistance distance = data.forwardRotation.AsDistance();
                            results.forward_rotation.distance = distance.v1;
                        }
                    }

                    // Without a raw runtime the motion never runs out. timeLeft stays infinite, so
                    // Flow keeps calling Execute until the sequence is stopped.
                    if (data.runtime.HasValue)
                    {
                        results.maxRuntime = (data.runtime ?? 0f);
                    }
                    else
                    {
                        results.maxRuntime = Mathf.Infinity;
                    }

                    results.bounceSequence = data.bounceSequence;
                    // randomB is drawn once per event. Its x component chooses the scale rate
                    // between scale.a and scale.b in Execute.
                    results.randomB = new Vector3(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
                    
                    return results;
                }

                #region Fields
                public class ForwardRotation
                {
                    public Vector2 Time;
                    public float distance;
                }


                /// <summary>
                /// Sound file, short
                /// no time or anything
                /// volume
                /// </summary>
                public class BounceSound
                {
                    public string name;
                    public float volume;
                }

                public class FixedTriVector3
                {
                    public Vector3 a;
                    public Vector3 b;
                    public Vector3 c;
                }

                public class FixedBiVector3
                {
                    public Vector3 a;
                    public Vector3 b;
                }

                public class FixedTriString
                {
                    public string a;
                    public string b;
                    public string c;
                }

                public enum GravityMode
                {
                    Local,
                    Complex,
                    NoAltitude
                }

                #endregion
                private Mech3DotNet.Types.Anim.Events.ObjectMotion data;
                public bool impact_force;
                private Mech3DotNet.Types.Anim.Events.Gravity? gravity;

                public Vector4 translation_range_min;
                public Vector4 translation_range_max;
                private bool _translation_range_chosen = false;
                private Vector4 _translation_range_sel;
                public FixedTriVector3 translation;
                public ForwardRotation forward_rotation;
                public FixedBiVector3 xyz_rotation;
                public FixedBiVector3 scale;
                public string bounce_sound;

                public float maxRuntime;
                public float runtime;

                public Vector3 custom1;
                public Vector3 custom2;
                public Vector3 custom3;
                public float customF1;
                public float timeLeft
                {
                    get
                    {
                        return maxRuntime - runtime;
                    }
                }

                private Mech3DotNet.Types.Anim.Events.BounceSequence bounceSequence;

                private Vector3 randomB;

                /// <summary>
                /// Each frame this accumulates gravity into a velocity, moves along a randomly
                /// chosen heading at a speed that changes over time, and applies the optional spin,
                /// rotation, translation and scale. It then checks for ground between the old and
                /// new positions. Runtime advances even when the node is missing.
                /// </summary>
                public void Execute()
                {
                    if (common != null)
                    {
                        if (common.actualNode != null)
                        {
                            Vector3 oldPosition = common.actualNode.transform.position;

                            bool hasGrav = false;
                            if (gravity != null)
                            {
                                switch (gravity.Value.mode)
                                {
                                    case Mech3DotNet.Types.Anim.Events.GravityMode.Local:
                                    case Mech3DotNet.Types.Anim.Events.GravityMode.Complex:
                                        // custom1 works as a velocity. With a gravity value of
                                        // -9.8, after one second custom1.y is about -9.8, and the
                                        // node moves by custom1 times deltaTime along its local
                                        // axes.
                                        custom1 += (Vector3.up * (gravity.Value.value) * Time.deltaTime);
                                        common.actualNode.transform.Translate(custom1 * Time.deltaTime, Space.Self);
                                        break;
                                    case Mech3DotNet.Types.Anim.Events.GravityMode.NoAltitude:
                                        custom1 += (Vector3.up * (gravity.Value.value) * Time.deltaTime);
                                        common.actualNode.transform.Translate(custom1 * Time.deltaTime, Space.Self);
                                        // NoAltitude moves the node like the other modes, but it
                                        // also sets hasGrav, which skips the ground check below.
                                        hasGrav = true;
                                        break;
                                    default:
                                        break;
                                }

                            }

                            Vector3 forwardC = Vector3.forward;
                            float dTime = Time.deltaTime;
                            // The heading and speed are chosen only once in this object's
                            // lifetime. Later frames, and later runs of the sequence, reuse the
                            // same pick.
                            if (_translation_range_chosen == false)
                            {
                                _translation_range_chosen = true;
                                _translation_range_sel = new Vector4
                                    (UnityEngine.Random.Range(translation_range_min.x, translation_range_max.x),
                                    UnityEngine.Random.Range(translation_range_min.y, translation_range_max.y), UnityEngine.Random.Range(translation_range_min.z, translation_range_max.z),
                                    UnityEngine.Random.Range(translation_range_min.w, translation_range_max.w)
                                    );
                            }

                            // The chosen y is a pitch and the chosen x a yaw, applied to the
                            // forward vector. In the next step, z is the speed and w its change
                            // per second, doubled. With z 10, w 1 and a frame of 0.5 s, z becomes
                            // 11 and the node moves 5.5 units.
                            forwardC = (Quaternion.Euler(-_translation_range_sel.y, 0, 0) * forwardC); // x
                            forwardC = (Quaternion.Euler(0, _translation_range_sel.x, 0) * forwardC); // y

                            _translation_range_sel.z += (_translation_range_sel.w * (dTime *2));
                            forwardC = forwardC.normalized * _translation_range_sel.z;

                            common.actualNode.transform.Translate(forwardC * dTime, Space.Self);
                            // Spins about the axis perpendicular to up and to the motion, only
                            // when the node has a parent. The angle per frame is Time.x converted
                            // to degrees times deltaTime divided by 3, so Time.x of 3 gives about
                            // 57.3 degrees per second.
                            if (forward_rotation != null)
                            {
                                if (common.actualNode.transform.parent != null)
                                {
                                    Vector3 axis = Vector3.Cross(Vector3.up, forwardC).normalized * forwardC.magnitude;
                                    common.actualNode.transform.rotation = common.actualNode.transform.rotation * Quaternion.AngleAxis(57.29578f * (forward_rotation.Time.x) * (Time.deltaTime / 3f), axis);
                                }
                            }

                            // Turns toward xyz_rotation.a only for a finite runtime. On the first
                            // frame, while runtime is 0, customF1 stores the total angle to cover,
                            // and each frame covers customF1 times deltaTime over maxRuntime. For
                            // example, 90 degrees over 2 seconds is 45 degrees per second.
                            if (xyz_rotation != null)
                            {
                                if (maxRuntime < Mathf.Infinity)
                                {
                                    if (runtime == 0f)
                                    {
                                        customF1 = Quaternion.Angle(common.actualNode.transform.localRotation, Quaternion.Euler(xyz_rotation.a));
                                    }

                                    common.actualNode.transform.localRotation =
                                    Quaternion.RotateTowards(common.actualNode.transform.localRotation, Quaternion.Euler(xyz_rotation.a),
                                        customF1 * (Time.deltaTime / maxRuntime));
                                }
                            }




                            //bb10_glow_fiat (lights rotateZ),  stage_deck_glowing_curve_a (bounce event xyz_rotation)

                            if (translation != null)
                            {
                                // Each component of the velocity b moves toward c by |a| per
                                // second. With mirrorData set, the velocity's x is negated before
                                // it is applied.
                                translation.b.x = Mathf.MoveTowards(translation.b.x, translation.c.x, (Mathf.Abs(translation.a.x) * dTime));
                                translation.b.y = Mathf.MoveTowards(translation.b.y, translation.c.y, (Mathf.Abs(translation.a.y) * dTime));
                                translation.b.z = Mathf.MoveTowards(translation.b.z, translation.c.z, (Mathf.Abs(translation.a.z) * dTime));


                                if (Main.mirrorData)
                                {
                                    common.actualNode.transform.Translate(Vector3.Reflect(translation.b, Vector3.right) * Time.deltaTime, Space.Self);
                                }
                                else
                                {
                                    common.actualNode.transform.Translate(translation.b * Time.deltaTime, Space.Self);
                                }
                            }

                            if (scale != null)
                            {
                                // The scale grows each second by a rate between scale.a and
                                // scale.b, chosen by randomB.x.
                                common.actualNode.transform.localScale += (Vector3.Lerp(scale.a, scale.b, randomB.x) * Time.deltaTime);
                            }

                            if (hasGrav == false)
                            {
                                //no grav, does it hit the ground?
                                if (RaycastCheck(oldPosition))
                                {
                                    Bounce();
                                }
                            }
                        }
                    }

                    runtime = Mathf.MoveTowards(runtime, maxRuntime, Time.deltaTime);
                }

                /// <summary>
                /// Starts the definition's sequence named by the bounce data with OnCall
                /// activation. It then clears gravity, translation, scale and both rotations, so
                /// later frames apply only the forward range motion.
                /// </summary>
                private void Bounce()
                {
                    if (bounceSequence != null)
                    {
                        object holdValue = null;
                        if (common.topParent.sequences.TryGetValue(bounceSequence.seqName0, out holdValue))
                        {
                            if (holdValue is List<SeqDef>)
                            {
                                foreach (var item in (holdValue as List<SeqDef>))
                                {
                                    item.Start(SeqActivation.OnCall);
                                    this.gravity = null;
                                    this.translation = null;
                                    this.scale = null;
                                    this.xyz_rotation = null;
                                    this.forward_rotation = null;
                                }
                            }
                            else if (holdValue is SeqDef)
                            {
                                SeqDef holdValueAsSetDef = (holdValue as SeqDef);
                                holdValueAsSetDef.Start(SeqActivation.OnCall);
                                this.gravity = null;
                                this.translation = null;
                                this.scale = null;
                                this.xyz_rotation = null;
                                this.forward_rotation = null;
                            }

                        }
                    }
                }

                /// <summary>
                /// Casts a ray from the old position to the new one, with a length equal to the
                /// distance moved. The parent GameObject is switched off during the cast so its own
                /// colliders are ignored, because Physics.Raycast skips inactive objects. A hit
                /// counts only on a ZNodeInstance whose 3D object has the altitude_surface flag.
                /// </summary>
                private bool RaycastCheck(Vector3 oldPosition)
                {
                    bool retValue = false;

                    if (bounceSequence != null)
                    {
                        RaycastHit hitInfo;
                        bool hit = false;
                        bool activeState = common.actualNode.transform.parent.gameObject.activeInHierarchy;
                        common.actualNode.transform.parent.gameObject.SetActive(false);
                        hit = Physics.Raycast(oldPosition, common.actualNode.transform.position - oldPosition, out hitInfo, Vector3.Distance(common.actualNode.transform.position, oldPosition));
                        if (hit == true)
                        {
                            ZNodeInstance znodeinst = hitInfo.collider.gameObject.GetComponent<ZNodeInstance>();
                            if (znodeinst != null)
                            {
                                if (znodeinst.zNode.object3D != null)
                                {
                                    retValue = znodeinst.zNode.object3D.flags.altitude_surface;
                                }
                            }
                        }
                        common.actualNode.transform.parent.gameObject.SetActive(activeState);
                    }

                    return retValue;
                }
            }

            public class ObjectMotionFromTo
            {
                /// <summary>
                /// Prepares start and end values for translate, rotate and scale. Translate and
                /// scale are mirrored through VectorHack. Rotate is converted from radians to
                /// degrees and reflected with Main.ReflectRotation. Morph and the delta values are
                /// stored but not used by Execute.
                /// </summary>
                public static ObjectMotionFromTo FromLib(Mech3DotNet.Types.Anim.Events.ObjectMotionFromTo data, EventData owner)
                {
                    ObjectMotionFromTo results = new ObjectMotionFromTo();
                    results.common = new CommonExt(results, owner);
                    results.common.name = data.node;
                    results.runTimeMax = data.runTime;

                    if (data.morph != null)
                    {
                        results.morph = new FloatFromTo();
                        results.morph.from = data.morph.from;
                        results.morph.to = data.morph.to;
                        results.morph.delta = data.morph.delta;
                    }

                    if (data.translate != null) 
                    {
                        results.translate = new Vec3FromTo();
                        results.translate.from = Conversions.ToUnity(data.translate.from);
                        results.translate.to = Conversions.ToUnity(data.translate.to);
                        results.translate.delta = Conversions.ToUnity(data.translate.delta);

                        //Mirror
                        results.translate.from = CommonExt.VectorHack(results.translate.from);
                        results.translate.to = CommonExt.VectorHack(results.translate.to);
                        results.translate.delta = CommonExt.VectorHack(results.translate.delta);

                    }


                    if (data.rotate != null)
                    {
                        results.rotate = new Vec3FromTo();
                        results.rotate.from = Conversions.ToUnity(data.rotate.from);
                        results.rotate.to = Conversions.ToUnity(data.rotate.to);
                        results.rotate.delta = Conversions.ToUnity(data.rotate.delta);

                        //Mirror
                        results.rotate.to *= 57.29578f;
                        results.rotate.from *= 57.29578f;
                        results.rotate.delta *= 57.29578f;
                        results.rotate.from = Main.ReflectRotation(Quaternion.Euler(results.rotate.from), Vector3.right).eulerAngles;
                        results.rotate.to = Main.ReflectRotation(Quaternion.Euler(results.rotate.to), Vector3.right).eulerAngles;
                    }

                    if (data.scale != null)
                    {
                        results.scale = new Vec3FromTo();
                        results.scale.from = Conversions.ToUnity(data.scale.from);
                        results.scale.to = Conversions.ToUnity(data.scale.to);
                        results.scale.delta = Conversions.ToUnity(data.scale.delta);

                        //Mirror
                        results.scale.from = CommonExt.VectorHack(results.scale.from);
                        results.scale.to = CommonExt.VectorHack(results.scale.to);
                        results.scale.delta = CommonExt.VectorHack(results.scale.delta);
                    }





                    return results;
                }

                public CommonExt common;
                public float runTime;
                public float runTimeMax;
                public FloatFromTo morph;
                public Vec3FromTo translate;
                public Vec3FromTo rotate;
                public Vec3FromTo scale;


                public class FloatFromTo
                {
                    public float from;
                    public float to;
                    public float delta;

                }

                public class Vec3FromTo
                {
                    public Vector3 from;
                    public Vector3 to;
                    public Vector3 delta;

                }

                internal float timeLeft
                {
                    get
                    {
                        return runTimeMax - runTime;
                    }
                }

                /// <summary>
                /// Advances the timer first and then sets local transforms directly from the
                /// progress fraction. With runTimeMax 2 and runTime 0.5, the fraction is 0.25, so
                /// the node sits a quarter of the way from each from value to its to value.
                /// </summary>
                public void Execute()
                {
                    runTime = Mathf.MoveTowards(runTime, runTimeMax, Time.deltaTime);
                    float newTime = runTime / runTimeMax;
                    if (translate != null)
                    {
                        common.actualNode.transform.localPosition = Vector3.Lerp(translate.from, translate.to, newTime);
                    }
                    if (scale != null)
                    {
                        common.actualNode.transform.localScale = Vector3.Lerp(scale.from, scale.to, newTime);
                    }
                    if (rotate != null)
                    {
                        common.actualNode.transform.localRotation = Quaternion.Slerp(Quaternion.Euler(rotate.from), Quaternion.Euler(rotate.to), newTime);
                    }
                }
            }

            public class ObjectMotionSIScript
            {
                /// <summary>
                /// totalTime becomes the largest frame end time, so timeLeft covers the whole
                /// script including gaps between frames.
                /// </summary>
                public static ObjectMotionSIScript FromLib(Mech3DotNet.Types.Anim.Events.ObjectMotionSiScript data, AnimDef.Event.EventData owner)
                {
                    ObjectMotionSIScript results = new ObjectMotionSIScript();
                    results.sisAnim = data;
                    results.common = new CommonExt(results, owner);
                    results.common.name = data.node;
                    foreach (var item in results.sisAnim.frames)
                    {
                        if (item.endTime > results.totalTime)
                        {
                            results.totalTime = item.endTime;
                        }
                    }

                    return results;
                }

                /// <summary>
                /// The node being affected.
                /// </summary>
                public CommonExt common;

                /// <summary>
                /// (Seconds)
                /// Total time including delays.
                /// </summary>
                public float totalTime;
                /// <summary>
                /// (Seconds)
                /// Active time runningw
                /// </summary>
                public float ellapsedTime;

                public float timeLeft { get { return (totalTime - ellapsedTime); } }

                private Mech3DotNet.Types.Anim.Events.ObjectMotionSiScript sisAnim;

                private Quaternion prevRot;
                private Vector3 prevPos;
                private Mech3DotNet.Types.Anim.Events.ObjectMotionSiFrame prevFrame;
                /// <summary>
                /// Uses the first frame whose start and end times contain the elapsed time. When
                /// that frame first becomes current, the node's local position and rotation are
                /// stored, and the node is then interpolated from them toward the frame's target.
                /// For a frame from 1 to 3 seconds, at 2 seconds moveT is 0.5. Times that fall in
                /// gaps between frames leave the node unchanged.
                /// </summary>
                public void Execute()
                {
                    ellapsedTime = Mathf.MoveTowards(ellapsedTime, totalTime, Time.deltaTime);
                    foreach (var frame in sisAnim.frames)
                    {
                        if (ellapsedTime >= frame.startTime)
                        {
                            if (ellapsedTime < frame.endTime)
                            {

                                if (prevFrame != frame)
                                {

                                    prevFrame = frame;
                                    prevRot = common.actualNode.transform.localRotation;
                                    prevPos = common.actualNode.transform.localPosition;


                                }

                                float moveT = Main.Remap(ellapsedTime, frame.startTime, frame.endTime, 0, 1);

                                if (frame.translation != null)
                                {
                                    common.actualNode.transform.localPosition = Vector3.Lerp(prevPos, CommonExt.VectorHack(Conversions.ToUnity(frame.translation.value)), moveT);
                                }
                                if (frame.rotation != null)
                                {
                                    common.actualNode.transform.localRotation = Quaternion.Slerp(prevRot, Main.HackRotation(Conversions.ToUnity(frame.rotation.value)), moveT);
                                }
                                break;
                            }
                        }
                    }
                } //think its just node lerp

                public class ZTranslation
                {
                    public Vector3 value { get; set; }
                }

                public class ZRotation
                {
                    public Quaternion value { get; set; }
                }

                public class ZScale
                {
                    public Vector3 value { get; set; }
                }
            }

            public class ObjectConnector
            {
                /// <summary>
                /// Converter for connector events. EventData.FromLib leaves object_connector unset,
                /// so this converter is not reached from there, and to_node is never assigned.
                /// </summary>
                public static ObjectConnector FromLib(Mech3DotNet.Types.Anim.Events.ObjectConnector data, EventData owner)
                {
                    ObjectConnector results = new ObjectConnector();
                    results.node = data.node;
                    results.from_node = data.fromNode;
                    results.from_pos = Conversions.ToUnity(data.fromPos);
                    results.to_pos = Conversions.ToUnity(data.toPos);
                    results.max_length = (data.maxLength ?? 0);
                    return results;
                }
                public string node;
                public string from_node;
                public string to_node;
                public Vector3 from_pos;
                public Vector3 to_pos;
                public float max_length;
            }

            public class ObjectActiveState
            {
                public static ObjectActiveState FromLib(Mech3DotNet.Types.Anim.Events.ObjectActiveState data, EventData owner)
                {
                    ObjectActiveState results = new ObjectActiveState();
                    results.common = new CommonExt(results, owner);
                    results.common.name = data.node;
                    results.state = data.state;
                    return results;
                }

                public CommonExt common;
                public bool state;

                /// <summary>
                /// Shows or hides the resolved node. Nothing happens when the node cannot be found.
                /// </summary>
                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        common.actualNode.SetActive(state);
                    }
                }
            }

            public class ObjectScaleState
            {
                public static ObjectScaleState FromLib(Mech3DotNet.Types.Anim.Events.ObjectScaleState data, EventData owner)
                {
                    ObjectScaleState results = new ObjectScaleState();
                    results.common = new CommonExt(results, owner);
                    results.common.name = data.node;
                    results.scale = Conversions.ToUnity(data.scale);
                    return results;
                }

                public CommonExt common;
                public Vector3 scale;

                /// <summary>
                /// Sets the node's local scale to the stored value, replacing any scale that
                /// earlier events changed.
                /// </summary>
                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        common.actualNode.transform.localScale = scale;
                    }
                }
            }

            /// <summary>
            /// Shared by most payloads. It finds the GameObject an event acts on, by name, in the
            /// owning definition's node or light pointers, and it gives access to the owning
            /// sequence and definition.
            /// </summary>
            public class CommonExt
            {
                public enum OnList
                {
                    Nodes,
                    Lights,
                }

                /// <summary>
                /// Defaults to Nodes. Light events switch it to Lights before anything reads
                /// actualNode.
                /// </summary>
                public OnList onList;
                public string name;

                private GameObject _overrideNode;
                private GameObject _actualNode;
                public CommonExt(object owner)
                {
                    this.obj = owner;
                }

                public CommonExt(object owner, AnimDef.Event.EventData parent)
                {
                    this.obj = owner;
                    this.parentData = parent;
                }

                public AnimDef.Event.EventData parentData { get; set; }


                public object obj { get; set; }

                /// <summary>
                /// On the Nodes path, the first bound pointer with a matching name gives the
                /// GameObject, which is then cached. If overrideNodes is set, GameObjects are
                /// matched by their own name instead, and that result is cached separately. A
                /// cached object is reused until it compares equal to null, as a destroyed Unity
                /// object does.
                /// </summary>
                public GameObject actualNode
                {
                    get
                    {
                        switch (onList)
                        {
                            case OnList.Nodes:
                                if (topParent != null)
                                {
                                    if (topParent.overrideNodes == null)
                                    {
                                        if (_actualNode == null)
                                        {
                                            foreach (var item in topParent.nodes)
                                            {
                                                if (item.node != null)
                                                {
                                                    if (item.name == name)
                                                    {
                                                        _actualNode = item.node.unityOb;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        _overrideNode = null;
                                        return _actualNode;
                                    }
                                    else
                                    {
                                        if (_overrideNode == null)
                                        {
                                            foreach (var item in topParent.overrideNodes)
                                            {
                                                if (item.name == name)
                                                {
                                                    _overrideNode = item;
                                                    break;
                                                }

                                            }
                                        }

                                        return _overrideNode;
                                    }
                                }
                                else
                                {
                                    // Without an owning definition there is nothing to search, so
                                    // the cache is cleared.
                                    _actualNode = null;
                                    return null;
                                }

                            case OnList.Lights:
                                if (_actualNode == null)
                                {
                                    if (topParent != null && topParent.lights != null)
                                    {
                                        foreach (var item in topParent.lights)
                                        {
                                            if (item.name == name)
                                            {
                                                if (item.node == null)
                                                {
                                                    //Dead end node, create the link
                                                    ZEmpty zEmpty = new ZEmpty()
                                                    {
                                                        name = item.name,
                                                        parent = (-1),
                                                    };

                                                    // The placeholder is typed as a Light node, parented
                                                    // under the first world node and left inactive.
                                                    // LightState.Execute later adds the Light component
                                                    // to it and switches it on.
                                                    ZNode z = new ZNode()
                                                    {
                                                        abstractNodeType = ZNode.NodeType.Light,
                                                        obj = zEmpty,
                                                        name = item.name,
                                                    };

                                                    GameObject c = new GameObject(z.name);
                                                    z.unityOb = c;
                                                    c.AddComponent<ZNodeInstance>().zNode = z;
                                                    c.AddComponent<ZAnimDefRefNode>().parentAnimDef = topParent;
                                                    item.node = z;

                                                    c.transform.SetParent(reader.world.nodes[0].unityOb.transform);
                                                    c.SetActive(false);
                                                }

                                                _actualNode = item.node.unityOb;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        return _actualNode;
                                    }
                                }
                                else
                                {
                                    return _actualNode;
                                }
                                return _actualNode;
                        }

                        return _actualNode;
                    }
                }

                /// <summary>
                /// Converts the Euler angles to angle-axis form, negates the axis z, converts back,
                /// and with mirrorData also negates the resulting z angle.
                /// </summary>
                public static Vector3 EulerHack(Vector3 eulerDegrees)
                {

                    Quaternion.Euler(eulerDegrees).ToAngleAxis(out float angle, out Vector3 axis);
                    axis.z *= -1;
                    eulerDegrees = Quaternion.AngleAxis(angle, axis).eulerAngles;

                    if (Main.mirrorData)
                    {                        
                        eulerDegrees.z *= -1;
                    }
                    return eulerDegrees;
                }

                /// <summary>
                /// Vector3.Reflect across the right-pointing normal negates x only when mirrorData
                /// is set. For example, (1, 2, 3) becomes (-1, 2, 3).
                /// </summary>
                public static Vector3 VectorHack(Vector3 inputVector)
                {
                    if (Main.mirrorData)
                    {
                        inputVector = Vector3.Reflect(inputVector, Vector3.right);
                    }

                    return inputVector;
                }

                /// <summary>
                /// Gets the topParent AnimDef - SLOW!
                /// </summary>
                public AnimDef topParent
                {
                    // Walks from EventData to Event to SeqDef to AnimDef on every call and returns
                    // null if any link is missing. This works during FromLib only because
                    // SeqDef.SetupEvents links the owners before building the payload.
                    get
                    {
                        AnimDef results = null;
                        if (parentData != null)
                        {
                            if (parentData.ownerEvent != null)
                            {
                                if (parentData.ownerEvent.owner != null)
                                {
                                    if (parentData.ownerEvent.owner.owner != null)
                                    {
                                        results = parentData.ownerEvent.owner.owner;
                                    }
                                }
                            }
                        }
                        return results;
                    }
                }

                private SeqDef _sequence;


                /// <summary>
                /// Cached after the first successful lookup through the owning event.
                /// </summary>
                public SeqDef sequence
                {
                    get
                    {
                        if (_sequence == null)
                        {
                            if (parentData != null)
                            {
                                if (parentData.ownerEvent != null)
                                {
                                    _sequence = parentData.ownerEvent.owner;
                                }
                            }
                        }

                        return _sequence;
                    }
                }

                /// <summary>
                /// Returns an AtNode for the first pointer of the owning definition whose name
                /// matches, even when that pointer is not bound yet. It returns null when no name
                /// matches. Errors while searching, such as a missing topParent or nodes list, are
                /// logged and also give null.
                /// </summary>
                public AnimDef.Parameters.AtNode AtNodeNoTransform(AtNode atNode)
                {
                    if (atNode == null)
                        return null;

                    try
                    {
                        //Each of the animDef.nodes, we get passed useless ref in node.
                        foreach (var item in topParent.nodes)
                        {
                            if (item.name == atNode.node)
                            {
                                Parameters.AtNode newValue = new Parameters.AtNode(topParent);
                                newValue.ptr = item;
                                newValue.translation = Conversions.ToUnity(atNode.translation);
                                return newValue;
                            }
                        }
                    }
                    catch
                    {
                        Debug.Log("Error parsing AtNode entry.");
                    }

                    return null;
                }

                /// <summary>
                /// Same lookup as AtNodeNoTransform. When the pointer is bound, it also moves this
                /// event's node to that node's position plus the translation, once, while the event
                /// is being built.
                /// </summary>
                public AnimDef.Parameters.AtNode AtNodeTransform(AtNode atNode)
                {
                    if (atNode == null)
                        return null;

                    try
                    {
                        //Each of the animDef.nodes, we get passed useless ref in node.
                        foreach (var item in topParent.nodes)
                        {
                            if (item.name == atNode.node)
                            {
                                Parameters.AtNode newValue = new Parameters.AtNode(topParent);
                                newValue.ptr = item;
                                newValue.translation = Conversions.ToUnity(atNode.translation);
                                if (item.node != null)
                                {
                                    //This is our refpoint node, take away the offset. its un-reliable as it doesnt work for things that are moving.
                                    actualNode.transform.position = (item.node.unityOb.transform.position + newValue.translation);
                                }
                                return newValue;
                            }
                        }
                    }
                    catch
                    {
                        Debug.Log("Error parsing AtNode entry.");
                    }

                    return null;
                }
            }

            /// <summary>
            /// Stops every sequence of the named definition. The target is resolved after loading
            /// through Recache.
            /// </summary>
            public class StopAnimation
            {
                public static StopAnimation FromLib(Mech3DotNet.Types.Anim.Events.StopAnimation data, EventData owner)
                {
                    StopAnimation results = new StopAnimation();
                    results.common = new CommonExt(results, owner);
                    results.name = data.name;
                    reader.fineTuneCallAnimEvents.Add(results);
                    return results;
                }

                /// <summary>
                /// Owning ref.
                /// </summary>
                public CommonExt common;

                public string name;
                public AnimDef cachedAnimDef;

                /// <summary>
                /// Resolves the first world definition with this name. Execute does nothing until
                /// this has found one.
                /// </summary>
                public void Recache()
                {
                    if (name != null)
                    {
                        cachedAnimDef = reader.world.WorldAnimation_FirstOf(name);
                    }
                }

                public void Execute()
                {
                    if (cachedAnimDef != null)
                    {
                        cachedAnimDef.Stop();
                    }
                }
            }

            /// <summary>
            /// Resolved through Recache like the other animation events. Execute only writes an
            /// error-level log entry naming the target, the calling sequence and the file.
            /// </summary>
            public class ResetAnimation
            {
                public static ResetAnimation FromLib(Mech3DotNet.Types.Anim.Events.ResetAnimation data, EventData owner)
                {
                    AnimDef.Event.EventData.ResetAnimation results = new ResetAnimation();
                    results.common = new CommonExt(results, owner);
                    results.name = data.name;
                    reader.fineTuneCallAnimEvents.Add(results);
                    return results;
                }

                /// <summary>
                /// Owning ref.
                /// </summary>
                public CommonExt common;

                public AnimDef cachedAnimDef;
                public string name;

                public void Recache()
                {
                    if (name != null)
                    {
                        cachedAnimDef = reader.world.WorldAnimation_FirstOf(name);
                    }
                }

                public void Execute()
                {
                    if (cachedAnimDef != null)
                    {
                        Debug.LogError("resetting...  " + cachedAnimDef.anim_name + " from " + common.sequence.name + " on " + common.topParent.file_name);
                    }
                }
            }

            /// <summary>
            /// Marks the named definition Invalid, which stops CallAnimation from starting it. It
            /// also marks its reset sequence Invalid, and any of its sequences with the same name,
            /// so later Start calls no longer match their activation.
            /// </summary>
            public class InvalidateAnimation
            {
                public static InvalidateAnimation FromLib(Mech3DotNet.Types.Anim.Events.InvalidateAnimation data, EventData owner)
                {
                    AnimDef.Event.EventData.InvalidateAnimation results = new InvalidateAnimation();
                    results.common = new CommonExt(results, owner);
                    results.name = data.name;
                    reader.fineTuneCallAnimEvents.Add(results);
                    return results;
                }

                /// <summary>
                /// Owning ref.
                /// </summary>
                public CommonExt common;

                public AnimDef cachedAnimDef;
                public string name;

                public void Recache()
                {
                    if (name != null)
                    {
                        cachedAnimDef = reader.world.WorldAnimation_FirstOf(name);
                    }
                }

                public void Execute()
                {
                    if (cachedAnimDef != null)
                    {
                        cachedAnimDef.activation = AnimDef.AnimActivation.Invalid;
                        if (cachedAnimDef.reset_sequence != null)
                        {
                            cachedAnimDef.reset_sequence.activation = AnimDef.SeqActivation.Invalid;
                        }

                        //We can get away with not using a target sequence
                        object outHoldSeq = null;
                        // The sequence lookup reuses the animation name, so it only finds
                        // sequences in the target that share that name.
                        if (cachedAnimDef.sequences.TryGetValue(name, out outHoldSeq))
                        {
                            if (outHoldSeq is AnimDef.SeqDef)
                            {
                                (outHoldSeq as AnimDef.SeqDef).activation = SeqActivation.Invalid;
                            }
                            else if (outHoldSeq is List<AnimDef.SeqDef>)
                            {
                                foreach (var item in (outHoldSeq as List<AnimDef.SeqDef>))
                                {
                                    item.activation = SeqActivation.Invalid;
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Fog settings from the event. Execute applies only colour and the two range ends, as
            /// global shader values.
            /// </summary>
            public class FogState
            {
                public enum FogType
                {
                    Off,
                    Linear,
                    Exponential
                }

                public AnimDef.Event.EventData owner;
                public string name; // only one (botoom to top)
                public AnimDef.Event.EventData.FogState.FogType fog_type; // only one
                public Color color;
                public Vector2 altitude;
                public Vector2 range;


                /// <summary>
                /// Same owner walk as CommonExt.topParent, used here because FogState keeps its
                /// EventData directly rather than through a CommonExt.
                /// </summary>
                public AnimDef topParent
                {
                    get
                    {
                        AnimDef results = null;
                        if (owner != null)
                        {
                            if (owner.ownerEvent != null)
                            {
                                if (owner.ownerEvent.owner != null)
                                {
                                    if (owner.ownerEvent.owner.owner != null)
                                    {
                                        results = owner.ownerEvent.owner.owner;
                                    }
                                }
                            }
                        }
                        return results;
                    }
                }

                public static FogState FromLib(Mech3DotNet.Types.Anim.Events.FogState data, EventData owner)
                {
                    FogState results = new FogState();
                    results.owner = owner;
                    results.name = data.name;
                    switch (data.fogType)
                    {
                        case Mech3DotNet.Types.Anim.Events.FogType.Off:
                            results.fog_type = FogType.Off;
                            break;
                        case Mech3DotNet.Types.Anim.Events.FogType.Linear:
                            results.fog_type = FogType.Linear;
                            break;
                        case Mech3DotNet.Types.Anim.Events.FogType.Exponential:
                            results.fog_type = FogType.Exponential;
                            break;
                        default:
                            break;
                    }

                    results.color = Conversions.ToUnity(data.color);
                    results.altitude = Conversions.ToUnity(data.altitude);
                    results.range = Conversions.ToUnity(data.range);
                    return results;
                }

                public void Execute()
                {
                    Shader.SetGlobalColor("_FogColor", color);
                    Shader.SetGlobalFloat("_FogStart", range.x);
                    Shader.SetGlobalFloat("_FogEnd", range.y);
                }
            }

            /// <summary>
            /// Loop data read by Flow itself. goToEventIndex indexes the sequence's event list, and
            /// loop_count counts the jumps already taken. Execute is empty because Flow performs
            /// the jump.
            /// </summary>
            public class Loop
            {
                public static Loop FromLib(Mech3DotNet.Types.Anim.Events.Loop data, EventData owner)
                {
                    Loop results = new Loop();
                    results.common = new CommonExt(results, owner);
                    results.goToEventIndex = data.start;
                    results.maxLoopCount = data.loopCount;
                    return results;
                }

                public CommonExt common;

                public int goToEventIndex;
                public int loop_count;
                public int maxLoopCount;
                public void Execute()
                {

                }
            }

            public class If
            {
                /// <summary>
                /// Maps each raw condition variant to a ConditionType and its value. An unmatched
                /// variant leaves conditionType at its default, RandomWeight, with weight 0, which
                /// FlowCheck always passes.
                /// </summary>
                public static AnimDef.Event.EventData.If FromLib(Mech3DotNet.Types.Anim.Events.If data, EventData owner)
                {
                    If results = new If();
                    results.common = new CommonExt(results, owner);
                    switch (data.Variant)
                    {
                        case Mech3DotNet.Types.Anim.Events.If.Variants.RandomWeight:
                            results.conditionType = ConditionType.RandomWeight;
                            results.randomWeight = data.AsRandomWeight().value;
                            break;
                        case Mech3DotNet.Types.Anim.Events.If.Variants.PlayerRange:
                            results.conditionType = ConditionType.PlayerRange;
                            results.playerRange = data.AsPlayerRange().value;
                            break;
                        case Mech3DotNet.Types.Anim.Events.If.Variants.PlayerFirstPerson:
                            results.conditionType = ConditionType.PlayerFirstPerson;
                            results.playerFirstPerson = data.AsPlayerFirstPerson().value;
                            break;
                        case Mech3DotNet.Types.Anim.Events.If.Variants.AnimationLod:
                            results.conditionType = ConditionType.AnimationLod;
                            results.animationLod = (int)data.AsAnimationLod().value;
                            break;
                        case Mech3DotNet.Types.Anim.Events.If.Variants.HwRender:
                            results.conditionType = ConditionType.HwRender;
                            results.hwRender = data.AsHwRender().value;
                            break;
                        default:
                            break;
                    }

                    return results;
                }

                public enum ConditionType
                {
                    RandomWeight,
                    PlayerRange,
                    AnimationLod,
                    HwRender,
                    PlayerFirstPerson
                }

                /// <summary>
                /// Base and default if
                /// </summary>
                public CommonExt common;

                public ConditionType conditionType;
                public float randomWeight;
                public float playerRange;
                public int animationLod;
                public bool hwRender;
                public bool playerFirstPerson;

                private List<Elseif> _elseIfs;
                public List<Elseif> elseIfs
                {
                    get
                    {
                        if (_elseIfs == null)
                        {
                            _elseIfs = new List<Elseif>();
                        }

                        return _elseIfs;
                    }
                }

                private AnimDef.Event.EventData.If.Else _finalElse;
                public AnimDef.Event.EventData.If.Else finalElse
                {
                    get
                    {
                        if (_finalElse == null)
                        {
                            _finalElse = new Else();
                        }
                        return _finalElse;
                    }
                }

                private List<AnimDef.Event> _events;
                public List<AnimDef.Event> events
                {
                    get
                    {
                        if (_events == null)
                        {
                            _events = new List<AnimDef.Event>();
                        }

                        return _events;
                    }
                }

                //If returns true, we continue execution of this. Else, we look for the next if in the chain and do it.
                internal bool FlowCheck()
                {
                    // RandomWeight passes when a random value from 0 to 1 is at least the weight,
                    // so a weight of 0.25 passes about 75 percent of the time. PlayerFirstPerson
                    // passes in first-person camera. PlayerRange passes when the player is
                    // strictly closer than the range to the manager node. HwRender passes when its
                    // value is false. AnimationLod passes for 2 or less. A missing player or
                    // manager node fails.
                    bool passValue = false;

                    switch (conditionType)
                    {
                        case ConditionType.RandomWeight:
                            {
                                if (UnityEngine.Random.Range(0f, 1f) >= randomWeight)
                                {
                                    passValue = true;
                                }
                            }
                            break;
                        case ConditionType.PlayerFirstPerson:
                            if (reader.playerMech != null)
                            {
                                passValue = reader.playerMech.cameraMode == Mech.CameraMode.First;
                            }
                            break;
                        case ConditionType.PlayerRange:
                            if (common.topParent.mainManagerNode != null)
                            {
                                if (reader.playerMech != null)
                                {
                                    passValue = (playerRange > Vector3.Distance(reader.playerMech.mNode.transform.position, common.topParent.mainManagerNode.unityOb.transform.position));
                                }
                            }
                            break;
                        case ConditionType.HwRender:
                            passValue = !(hwRender);
                            break;
                        case ConditionType.AnimationLod:
                            passValue = (2 >= animationLod);
                            break;
                        default:
                            break;
                    }

                    return passValue;
                }

                public class Else
                {
                    private List<AnimDef.Event> _events;
                    public List<AnimDef.Event> events
                    {

                        get
                        {
                            if (_events == null)
                            {
                                _events = new List<AnimDef.Event>();
                            }

                            return _events;
                        }
                    }
                }

                /// <summary>
                /// Wraps an If condition so Flow can evaluate Elif events through FlowCheck on ifC.
                /// </summary>
                public class Elseif
                {
                    private If _ifC;
                    public If ifC
                    {

                        get
                        {
                            if (_ifC == null)
                            {
                                _ifC = new If();
                            }
                            return _ifC;
                        }
                    }

                    /// <summary>
                    /// Uses the same variant mapping as If.FromLib. An unmatched variant leaves the
                    /// default RandomWeight with weight 0, which always passes. The nested class
                    /// may set the private _ifC field directly.
                    /// </summary>
                    public static AnimDef.Event.EventData.If.Elseif FromLib(Mech3DotNet.Types.Anim.Events.ElseIf data, EventData owner)
                    {
                        If newIfC = new If();
                        newIfC.common = new CommonExt(newIfC, owner);
                        switch (data.Variant)
                        {
                            case Mech3DotNet.Types.Anim.Events.ElseIf.Variants.RandomWeight:
                                newIfC.conditionType = ConditionType.RandomWeight;
                                newIfC.randomWeight = data.AsRandomWeight().value;
                                break;
                            case Mech3DotNet.Types.Anim.Events.ElseIf.Variants.PlayerRange:
                                newIfC.conditionType = ConditionType.PlayerRange;
                                newIfC.playerRange = data.AsPlayerRange().value;
                                break;
                            case Mech3DotNet.Types.Anim.Events.ElseIf.Variants.PlayerFirstPerson:
                                newIfC.conditionType = ConditionType.PlayerFirstPerson;
                                newIfC.playerFirstPerson = data.AsPlayerFirstPerson().value;
                                break;
                            case Mech3DotNet.Types.Anim.Events.ElseIf.Variants.AnimationLod:
                                newIfC.conditionType = ConditionType.AnimationLod;
                                newIfC.animationLod = (int)data.AsAnimationLod().value;
                                break;
                            case Mech3DotNet.Types.Anim.Events.ElseIf.Variants.HwRender:
                                newIfC.conditionType = ConditionType.HwRender;
                                newIfC.hwRender = data.AsHwRender().value;
                                break;
                        }

                        return new If.Elseif()
                        { _ifC = newIfC };
                    }
                }
            }

            public class Endif
            {
            }



            public class CallAnimation
            {
                /// <summary>
                /// Setting name inside the object initializer runs the AtNode name setter, which
                /// resolves ptr against the owning definition's bound nodes. So the owner chain
                /// must already be linked when this is called. The event is registered so Recache
                /// can find the called definition later.
                /// </summary>
                public static CallAnimation FromLib(Mech3DotNet.Types.Anim.Events.CallAnimation data, EventData owner)
                {
                    CallAnimation results = new CallAnimation();
                    results.common = new CommonExt(results, owner);
                    results.name = data.name;
                    if (data.waitForCompletion.HasValue)
                        results.wait_for_completion = (ushort)data.waitForCompletion;

                    results.parameters = new Parameters();
                    switch (data.parameters.Variant)
                    {
                        case Mech3DotNet.Types.Anim.Events.CallAnimationParameters.Variants.AtNode:
                            CallAnimationAtNode atNode = data.parameters.AsAtNode();
                            results.parameters.atNode = new Parameters.AtNode(results.common.topParent)
                            {
                                name = atNode.node,
                                translation = Conversions.ToUnity(atNode.translation)
                            };
                            break;
                        case Mech3DotNet.Types.Anim.Events.CallAnimationParameters.Variants.NoParameters:
                            break;
                        case Mech3DotNet.Types.Anim.Events.CallAnimationParameters.Variants.TargetNode:
                            CallAnimationTargetNode targetNode = data.parameters.AsTargetNode();
                            results.parameters.TargetNode = new Parameters.AtNode(results.common.topParent);
                            results.parameters.TargetNode.name = targetNode.operandNode;
                            break;
                        case Mech3DotNet.Types.Anim.Events.CallAnimationParameters.Variants.String:
                            break;
                    }

                    reader.fineTuneCallAnimEvents.Add(results);

                    return results;
                }

                /// <summary>
                /// Owning ref.
                /// </summary>
                public CommonExt common;

                public string name;
                public AnimDef cachedAnimDef;
                public ushort wait_for_completion;
                public Parameters parameters;

                public void Recache()
                {
                    if (name != null)
                    {
                        cachedAnimDef = reader.world.WorldAnimation_FirstOf(name);
                    }
                }

                /// <summary>
                /// Starts the called definition only when its execution rule allows it and it is
                /// not Invalid. None always allows. ByRange allows a player distance strictly
                /// between the range bounds. Any other type never allows.
                /// </summary>
                public void Execute()
                {
                    if (cachedAnimDef != null)
                    {
                        bool hasPermission = false;
                        switch (cachedAnimDef.execution.execType)
                        {
                            case AnimDef.Execution.ExecType.None:
                                hasPermission = true;
                                break;
                            case AnimDef.Execution.ExecType.ByRange:
                                if (reader.playerMech != null && cachedAnimDef.mainManagerNode != null)
                                {
                                    float distanceScale = Vector3.Distance(cachedAnimDef.mainManagerNode.unityOb.transform.position, reader.playerMech.transform.position);
                                    if (distanceScale > cachedAnimDef.execution.ByRange.x && distanceScale < cachedAnimDef.execution.ByRange.y)
                                    {
                                        hasPermission = true;
                                    }
                                }
                                break;
                        }

                        if (hasPermission)
                        {
                            if (cachedAnimDef.activation != AnimActivation.Invalid)
                            {
                                bool useTarget = false;

                                if (cachedAnimDef.mainManagerNode != null)
                                {
                                    if (parameters.atNode != null)
                                    {
                                        if (parameters.atNode.ptr != null)
                                        {
                                            // An at-node parameter moves the called definition's
                                            // manager node to the at-node's world position before
                                            // its sequences start. The stored translation is not
                                            // added.
                                            cachedAnimDef.mainManagerNode.unityOb.transform.position = parameters.atNode.ptr.node.unityOb.transform.position;
                                        }
                                    }

                                    // With a resolved target, the Initial sequences of every
                                    // ZAnimDefInstance on the target node whose anim_name equals
                                    // the pointer name are started instead of the called
                                    // definition. For example, two definitions on that node, one
                                    // named like the pointer, start only that one.
                                    if (parameters.TargetNode != null)
                                    {

                                        if (parameters.TargetNode.ptr != null)
                                        {
                                            useTarget = true;

                                            ZAnimDefInstance[] nwAnimDefSeq = parameters.TargetNode.ptr.node.unityOb.GetComponents<ZAnimDefInstance>();

                                            if (nwAnimDefSeq != null)
                                            {
                                                foreach (var item in nwAnimDefSeq)
                                                {
                                                    if (item.def.anim_name == parameters.TargetNode.ptr.name)
                                                    {
                                                        item.def.StartSequences(SeqActivation.Initial);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                if (useTarget == false)
                                    cachedAnimDef.StartSequences(SeqActivation.Initial);

                            }
                        }
                    }
                }
            }
            #endregion
            public class ObjectTranslateState
            {
                public CommonExt common;
                public Vector3 translate;
                public string at_node;

                public static AnimDef.Event.EventData.ObjectTranslateState FromLib(Mech3DotNet.Types.Anim.Events.ObjectTranslateState data, EventData owner)
                {
                    ObjectTranslateState results = new ObjectTranslateState();
                    results.common = new CommonExt(results, owner);
                    results.common.name = data.node;
                    results.translate = Conversions.ToUnity(data.translate);
                    return results;
                }

                /// <summary>
                /// Sets the node's world position to the stored translation, replacing it rather
                /// than adding an offset. at_node is not read.
                /// </summary>
                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        Vector3 offSetter = translate;
                        common.actualNode.transform.position = offSetter;
                    }
                }
            }
            public class ObjectRotateState
            {
                public class RotateState
                {
                    public enum RotateStateType
                    {
                        Absolute,
                        AtNodeXYZ,
                        AtNodeMatrix
                    }

                    public RotateStateType rotateState;

                    /// <summary>
                    /// used when != 0
                    /// </summary>
                    public Vector3 absolute;
                    public int atNodeXYZ;
                    public int atNodeMatrix;
                }

                public CommonExt common;
                public string node;
                private Mech3DotNet.Types.Anim.Events.RotateState rotateData;
                public RotateState rotate;

                /// <summary>
                /// Stores the raw rotate data. Execute switches on its variant. Only the Absolute
                /// variant copies angles; AtNodeMatrix and AtNodeXYZ keep a zero absolute vector.
                /// </summary>
                public static AnimDef.Event.EventData.ObjectRotateState FromLib(Mech3DotNet.Types.Anim.Events.ObjectRotateState data, EventData owner)
                {
                    ObjectRotateState results = new ObjectRotateState();
                    results.common = new CommonExt(results, owner);
                    results.common.name = data.node;
                    results.node = data.node;
                    results.rotateData = data.rotate;
                    switch (data.rotate.Variant)
                    {
                        case Mech3DotNet.Types.Anim.Events.RotateState.Variants.Absolute:
                            Mech3DotNet.Types.Vec3 results_abs = data.rotate.AsAbsolute();
                            results.rotate = new RotateState()
                            {
                                rotateState = RotateState.RotateStateType.Absolute,
                                absolute = Conversions.ToUnity(results_abs)
                            };
                            break;
                        case Mech3DotNet.Types.Anim.Events.RotateState.Variants.AtNodeMatrix:
                            results.rotate = new RotateState()
                            {
                                rotateState = RotateState.RotateStateType.AtNodeMatrix
                            };
                            break;
                        case Mech3DotNet.Types.Anim.Events.RotateState.Variants.AtNodeXYZ:
                            results.rotate = new RotateState()
                            {
                                rotateState = RotateState.RotateStateType.AtNodeXYZ,
                            };
                            break;
                    }

                    return results;
                }

                /// <summary>
                /// Absolute sets the world rotation from the stored angles through
                /// Main.HackRotation. AtNodeMatrix sets the local rotation the same way from the
                /// zero vector. AtNodeXYZ does nothing.
                /// </summary>
                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        switch (rotateData.Variant)
                        {
                            case Mech3DotNet.Types.Anim.Events.RotateState.Variants.Absolute:
                                common.actualNode.transform.rotation = Main.HackRotation(Quaternion.Euler(rotate.absolute));
                                break;
                            case Mech3DotNet.Types.Anim.Events.RotateState.Variants.AtNodeMatrix:
                                {
                                    common.actualNode.transform.localRotation = Main.HackRotation(Quaternion.Euler(rotate.absolute));
                                }
                                break;
                        }
                    }
                }
            }
            public class ObjectAddChild
            {
                private CommonExt common;

                public NamePtr parent;
                public NamePtr child;

                /// <summary>
                /// Resolves the parent and child names to the first matching pointers of the owning
                /// definition when the event is built. A missing name leaves that side null, and
                /// Execute then does nothing.
                /// </summary>
                public static ObjectAddChild FromLib(Mech3DotNet.Types.Anim.Events.ObjectAddChild data, EventData owner)
                {
                    ObjectAddChild results = new ObjectAddChild();
                    results.common = new CommonExt(results, owner);
                    foreach (NamePtr item in results.common.topParent.nodes)
                    {
                        if (item.name == data.parent)
                        {
                            results.parent = item;
                            break;
                        }
                    }

                    foreach (NamePtr item in results.common.topParent.nodes)
                    {
                        if (item.name == data.child)
                        {
                            results.child = item;
                            break;
                        }
                    }

                    return results;
                }

                /// <summary>
                /// Reparents the child's GameObject under the parent and resets its local position,
                /// rotation and scale. The nodes are read from the pointers at this moment, so
                /// bindings made after loading are used.
                /// </summary>
                public void Execute()
                {
                    if (parent != null && child != null)
                    {
                        if (parent != child)
                        {
                            child.node.unityOb.transform.SetParent(parent.node.unityOb.transform);
                            child.node.unityOb.transform.localPosition = Vector3.zero;
                            child.node.unityOb.transform.localRotation = Quaternion.identity;
                            child.node.unityOb.transform.localScale = Vector3.one;
                        }
                    }
                }
            }
            public class CallSequence
            {
                public CommonExt common;
                public string name;

                public static AnimDef.Event.EventData.CallSequence FromLib(Mech3DotNet.Types.Anim.Events.CallSequence data, EventData owner)
                {
                    CallSequence results = new CallSequence();
                    results.common = new CommonExt(results, owner);
                    results.name = data.name;
                    return results;
                }

                /// <summary>
                /// Looks up the named sequence, or all sequences with that name, in the owning
                /// definition and starts them with OnCall activation. Sequences not marked OnCall
                /// ignore the call.
                /// </summary>
                public void Execute()
                {
                    if (common != null)
                    {
                        if (name != null)
                        {
                            //We can get away with not using a target sequence
                            object outHoldSeq = null;
                            if (common.topParent.sequences.TryGetValue(name, out outHoldSeq))
                            {
                                if (outHoldSeq is AnimDef.SeqDef)
                                {
                                    (outHoldSeq as AnimDef.SeqDef).Start(SeqActivation.OnCall);
                                }
                                else if (outHoldSeq is List<AnimDef.SeqDef>)
                                {
                                    foreach (var item in (outHoldSeq as List<AnimDef.SeqDef>))
                                    {
                                        item.Start(SeqActivation.OnCall);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            public class StopSequence
            {
                public CommonExt common;

                public string name;

                public static AnimDef.Event.EventData.StopSequence FromLib(Mech3DotNet.Types.Anim.Events.StopSequence data, EventData owner)
                {
                    StopSequence results = new StopSequence();
                    results.common = new CommonExt(results, owner);
                    results.name = data.name;
                    return results;
                }

                /// <summary>
                /// Stops the coroutines of the named sequence, or of every sequence with that name,
                /// in the owning definition. Event timers are not reset, though the next Start
                /// resets them.
                /// </summary>
                public void Execute()
                {
                    object outHolderVal = null;
                    if (common.topParent.sequences.TryGetValue(name, out outHolderVal))
                    {
                        if (outHolderVal is List<SeqDef>)
                        {
                            foreach (var item in (outHolderVal as List<SeqDef>))
                            {
                                item.FullStop();
                            }
                        }
                        else if (outHolderVal is SeqDef)
                        {
                            (outHolderVal as SeqDef).FullStop();
                        }
                    }
                }
            }
            public class ObjectOpacityFromTo
            {
                /// <summary>
                /// Keeps both opacity endpoints with their value and state. Execute reads only the
                /// values.
                /// </summary>
                public static ObjectOpacityFromTo FromLib(Mech3DotNet.Types.Anim.Events.ObjectOpacityFromTo data, EventData owner)
                {
                    ObjectOpacityFromTo results = new ObjectOpacityFromTo();
                    results.common = new CommonExt(results, owner);
                    results.common.name = data.node;
                    results.maxRunTime = data.runtime;
                    results.opacity_from = new FloatInt()
                    {
                        f = data.opacityFrom.value,
                        i = data.opacityFrom.state,
                    };

                    results.opacity_to = new FloatInt()
                    {
                        f = data.opacityTo.value,
                        i = data.opacityTo.state,
                    };

                    return results;
                }

                public CommonExt common;

                public string node;
                public FloatInt opacity_from;
                public FloatInt opacity_to;
                public float maxRunTime;
                public float runtime;

                internal float timeLeft
                {
                    get
                    {
                        return maxRunTime - runtime;
                    }
                }

                public class FloatInt
                {
                    public float f;
                    public short i;
                }

                /// <summary>
                /// Progress advances only while the node resolves. With no node, timeLeft stays at
                /// maxRunTime and Flow keeps calling Execute. Alpha is interpolated from the start
                /// value to the end value by progress and clamped to 0 to 1. Reading
                /// renderer.materials gives this renderer its own material instances.
                /// </summary>
                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        runtime = Mathf.MoveTowards(runtime, maxRunTime, Time.deltaTime);
                        MeshRenderer renderer = common.actualNode.GetComponent<MeshRenderer>();
                        if (opacity_to != null && opacity_from != null)
                        {
                            if (renderer != null)
                            {
                                foreach (Material material in renderer.materials)
                                {
                                    material.color = new Color(material.color.r, material.color.g, material.color.b, Mathf.Clamp01(Mathf.Lerp(opacity_from.f, opacity_to.f, runtime / maxRunTime)));
                                }
                            }
                        }
                    }
                }
            }
            public class ObjectOpacityState
            {
                public static ObjectOpacityState FromLib(Mech3DotNet.Types.Anim.Events.ObjectOpacityState data, EventData owner)
                {
                    ObjectOpacityState results = new ObjectOpacityState();
                    results.common = new CommonExt(results, owner);
                    results.common.name = data.node;
                    results.opacity = data.opacity;
                    results.state = data.state;
                    results.is_set = data.isSet;
                    return results;
                }

                public CommonExt common;

                public bool is_set;
                public bool state;
                public float opacity;

                /// <summary>
                /// Sets alpha to 1 minus the opacity on every material that has a _Color property,
                /// so an opacity of 0.25 gives alpha 0.75. is_set and state are not read.
                /// </summary>
                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        MeshRenderer renderer = common.actualNode.GetComponent<MeshRenderer>();
                        if (renderer != null)
                        {
                            foreach (Material material in renderer.materials)
                            {
                                if (material.HasProperty("_Color"))
                                {
                                    material.color = new Color(material.color.r, material.color.g, material.color.b, 1 - opacity);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Activation flags for whole definitions. Call combines 0x01, 0x04 and 0x20 into 0x25, and
    /// HitLauncher combines 0x02 and 0x04 into 0x06. InvalidateAnimation sets Invalid at runtime.
    /// </summary>
    public enum AnimActivation
    {
        Invalid = 0x00000000, //engine cannot execute code
        WeaponHit = 0x00000001,
        CollideHit = 0x00000002,
        WeaponOrCollideHit = 0x00000004,
        OnCall = 0x00000008,
        OnStartup = 0x00000010,
        ActionedThenIdle = 0x00000020,
        Call = WeaponHit | WeaponOrCollideHit | ActionedThenIdle,
        HitLauncher = CollideHit | WeaponOrCollideHit
    }
    /// <summary>
    /// SeqDef.Start compares activations with equality, so a sequence runs only for its exact
    /// value. None of the callers in this file pass Invalid, so a sequence set to Invalid is never
    /// started by them.
    /// </summary>
    public enum SeqActivation
    {
        Invalid = -1,
        Initial = 0,
        OnCall = 3
    }
    #endregion
}
