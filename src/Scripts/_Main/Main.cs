using Mech3AxInterop;
using Mech3DotNet;
using Mech3DotNet.Types.Gamez;
using Mech3DotNet.Types.Gamez.Materials;
using Mech3DotNet.Types.Gamez.Mechlib;
using Mech3DotNet.Types.Gamez.Mesh;
using Mech3DotNet.Types.Gamez.Mesh.Mw;
using Mech3DotNet.Types.Gamez.Mesh.Ng;
using Mech3DotNet.Types.Gamez.Mesh.Rc;
using Mech3DotNet.Types.Motion;
using Mech3DotNet.Types.Nodes.Mw;
using Mech3DotNet.Types.Nodes.Pm;
using Mech3DotNet.Types.Nodes.Rc;
using Mech3DotNet.Zbd;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DotNetMaterial = Mech3DotNet.Types.Gamez.Materials.Material;
using N = Mech3DotNet.Types.Nodes;

// The game's start, the scene's root object: settings, the MW3 data read at start, what the scene held
// (MainUI, NetBench, NetWrapper, the PlayerInput), the registries of the running game and the world loading.
public class Main : MonoBehaviour
{
	public static Main reader;
	public static bool minimal;
	public static bool loadingWorld;
	// MW3 data is right-handed: positions and rotations read from it are mirrored on X (AI nets always are, see ZRoot).
	public static bool mirrorData = true;
	public static bool invertY;
	public static float heatMultiplier = 1f, damageMultiplier = 1f, throttleAcc = 1f, temperature = 24f;
	public static InputAxes inputAxes;
	public static Vector2 mousePosition;
	public static Variant[] variantSelection;
	public static Variant lastMechlabVariant;
	public static Vault vault;
	public static EnginesReader engines;
	public static UnityEngine.Material defaultMaterial, defaultMaterialAlpha, defaultColored, dummyMaterial;
	/// <summary>
	/// Layer masks: bit n is layer n.
	/// </summary>
	public const int layer_solidGround = 1 << 0;
	/// <summary>
	/// Every layer except 2 and 11 to 15.
	/// </summary>
	public const int layer_noWeaponCollidees = ~(1 << 2 | 1 << 11 | 1 << 12 | 1 << 13 | 1 << 14 | 1 << 15);
	public const int layer_damageCollider = 1 << 10;
	/// <summary>
	/// Starts at 0, so with four slots the respawns take slots 1, 2, 3, 0, 1 and so on.
	/// </summary>
	static int lanceSlot;

	public QuickSettings quickSettings;
	public string mech3GameLocation, mech3ZbdLocation, PMZbdLocation;
	public bool usePMData;
	public bool debugDamage, loadStockMechs = true, skipCockpits, showScoreBoard, commanderMode;
	public Wrapper.RawDataBlock[] rawMainReaderData, PMMainReaderData;
	public JSONNode[] mainReaderSoundDefs;
	public Dictionary<string, ZSound> sounds = new Dictionary<string, ZSound>();
	public ZMaterial[] mechMaterialsMW, mechMaterialsPM;
	MechlibArchiveMw mechlibMW;
	MechlibArchivePm mechlibPM;
	public Dictionary<string, Motion<Quaternion, Vector3>> motions, motionsPM;
	public NewMechDFN[] newMechs;
	public UnityEngine.Object[] prefabs;
	public GameObject[] puffers;
	public Flare lightFlare;
	// Recoil weight over its time, rattle oscillation over a period, rattle decay over its time (Mech.ApplyRecoil/ApplyRattle).
	public AnimationCurve[] curves =
	{
		AnimationCurve.EaseInOut(0f, 1f, 1f, 0f),
		new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.25f, 1f), new Keyframe(0.75f, -1f), new Keyframe(1f, 0f)),
		AnimationCurve.EaseInOut(0f, 1f, 1f, 0f),
	};
	public string[] strings =
	{
		"This server plays with Pirate's Moon data,\nwhich is not enabled here. Back to the lobby?",
		"The connection to the server was lost.",
		"Could not connect to the server.",
	};
	// Defeat messages: {0} the winner (or a demonym when two are given), see NetWrapper's MechDestroyed and TeamDefeat.
	public string[] miscStrings =
	{
		"ComStar's {0} has silenced you.",
		"{0} of the {1} has bested you.\nHouse {2} will remember.",
		"You fell to the pirate {0}.",
		"The mercenary {0} has defeated you.\nYour bloodname is shamed.",
		"The mercenary {0} has collected the bounty on you.",
		"{0} has put an end to your raid.",
		"The Clan warrior {0} has ended your raid.",
		"{0} has taken your share of the loot.",
		"{0} has terminated your contract.",
		"You were brought down by your ally, {0} {1}.",
		"Friendly fire: {0} {1} has brought you down.",
		"Friendly fire: you fell to {0} {1}.",
		"{0} has been defeated.",
		"{0} has been defeated!",
	};

	public ZRoot world;
	public string cWorld = "c1", cMap;
	public CustomAreaData cCustomArea;
	public Mech playerMech;
	public List<Mech> mechs = new List<Mech>();
	public List<UnitEntity> units = new List<UnitEntity>();
	public List<OpPointNode> opPointNodes = new List<OpPointNode>();
	public LinkedList<TransformOperator> tOperators = new LinkedList<TransformOperator>();
	public List<object> fineTuneCallAnimEvents = new List<object>();
	public MainUI ui;
	public NetBench network;
	public NetWrapper netBenchWrapper;
	public PlayerInput inputs;

	public bool networked => network.running;
	public float soundVolume => quickSettings.masterVolume * quickSettings.soundVolume;
	public static string playerName => reader.quickSettings.playerName;
	public static float appliedTorsoTwist { get => reader.quickSettings.appliedTorsoTwist; set => reader.quickSettings.appliedTorsoTwist = value; }
	public static float torsoTwistMouseSens { get => reader.quickSettings.torsoTwistMouseSens; set => reader.quickSettings.torsoTwistMouseSens = value; }
	// Offline the game's year; on a server the server's.
	public static int year => reader.networked ? reader.netBenchWrapper.year : 3068;
	// The network shard of the world: the area's id, while loading too (worldID is 0 until the world is in).
	public static int worldIDUnsafe => reader.cCustomArea != null ? reader.cCustomArea.ID : 0;
	/// <summary>
	/// Reads 0 while a world loads and while none is loaded.
	/// </summary>
	public static int worldID => loadingWorld || reader.world == null ? 0 : worldIDUnsafe;
	// The lance mech a respawn takes: the next slot of the selection each time.
	public static Variant nextVariant => variantSelection[lanceSlot = (lanceSlot + 1) % variantSelection.Length];

	static string SettingsPath => Application.persistentDataPath + "/quicksettings.json";

	void Awake()
	{
		reader = this;
		// In batch mode the loading bar is never touched (see Progress).
		minimal = Application.isBatchMode;

		// Fields missing from the file keep the QuickSettings defaults. With no file, the game is
		// looked for in the folder above the data folder.
		quickSettings = File.Exists(SettingsPath)
			? JsonUtility.FromJson<QuickSettings>(File.ReadAllText(SettingsPath))
			: new QuickSettings() { mech3GameLocation = Application.dataPath + "/.." };
		mech3GameLocation = quickSettings.mech3GameLocation;
		mech3ZbdLocation = mech3GameLocation + "/zbd";
		PMZbdLocation = quickSettings.pmLocation + "/zbd";
		usePMData = quickSettings.usePMData;
		cWorld = string.IsNullOrEmpty(quickSettings.map) ? cWorld : quickSettings.map; // JsonUtility saves a null string as ""
		cMap = quickSettings.mission;

		network = new GameObject("NetBench").AddComponent<NetBench>();
		network.allowHosting = false;
		network.showUI = false;
		netBenchWrapper = network.gameObject.AddComponent<NetWrapper>();

		// reader.zbd must exist. Its sounds block is parsed as JSON, and each .wav it names gets
		// an entry.
		rawMainReaderData = Wrapper.ReaderMain(mech3ZbdLocation + "/reader.zbd");
		mainReaderSoundDefs = new JSONNode[] { JSON.Parse(Wrapper.GetBlockEntry(rawMainReaderData, "sounds").dataAsText) };
		AddSounds(mainReaderSoundDefs[0]);
		motions = MotionMw.ReadAsDict<Quaternion, Vector3>(mech3ZbdLocation + "/motion.zbd");
		// The Pirate's Moon reader and motions are only read when enabled. Otherwise
		// PMMainReaderData and motionsPM stay null.
		if (usePMData)
		{
			PMMainReaderData = Wrapper.ReaderMain(PMZbdLocation + "/reader.zbd", GameType.PM);
			motionsPM = MotionPm.ReadAsDict<Quaternion, Vector3>(PMZbdLocation + "/motion.zbd");
		}
		defaultMaterial = new UnityEngine.Material(Shader.Find("Standard"));
		defaultMaterialAlpha = new UnityEngine.Material(Shader.Find("Legacy Shaders/Transparent/Cutout/Diffuse"));
		defaultColored = new UnityEngine.Material(Shader.Find("Unlit/Color"));
		dummyMaterial = new UnityEngine.Material(Shader.Find("Standard"));
		// Runs after usePMData is set, since it decides whether the Pirate's Moon mechlib is read.
		MechMaterialDataSetup();

		// Statics outlive the scene reload of RestartScene, so these are made only on the first
		// start.
		vault ??= new Vault();
		engines ??= new EnginesReader();
		// The variants must be read before ReadUserMechs looks them up. The clamp then fills any
		// slot left null or with a chassis not available.
		MainUI.MechLab.ReadAllVariants();
		variantSelection ??= new Variant[4];
		ReadUserMechs();
		VariantSelectionClamp();
		inputAxes = new InputAxes();
		// IFF.teams is static too, so the banners are made once. Four banners give twelve enemy
		// settings.
		if (IFF.teams.Count == 0)
		{
			// the banners a player can fly, each at war with the others
			IFF[] banners = { new IFF("Clan Wolf", "Wolf", "wolf", IFF.TeamType.Clan), new IFF("Clan Jade Falcon", "Jade Falcon", "jadefalcon", IFF.TeamType.Clan),
				new IFF("ComStar", "ComStar", "comstar", IFF.TeamType.InnerSphere), new IFF("Wolf's Dragoons", "Dragoon", "dragoons", IFF.TeamType.Mercenary) };
			foreach (IFF a in banners)
				foreach (IFF b in banners)
					if (a != b)
						a.SetBelligerance(b, IFF.Belligerance.Enemy);
		}

		inputs = new GameObject("PlayerInput").AddComponent<PlayerInput>();
		inputs.actions = InputActionAsset.FromJson(Resources.Load<TextAsset>("InputActions").text);
		new GameObject("Main Camera", typeof(Camera), typeof(AudioListener)).tag = "MainCamera";
		new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
		// ui must exist before LoadSceneLists fills ui.prefabs.
		ui = new GameObject("MainUI", typeof(Canvas), typeof(CanvasScaler)).AddComponent<MainUI>();
		Instantiate(Resources.Load<GameObject>("MainUI/AllebexStuff"), ui.transform); // the older tuning panel on the canvas (F12)
		LoadSceneLists();
	}

	// The lists the scene's inspector held, in the index order the code uses them.
	void LoadSceneLists()
	{
		ui.prefabs = LoadList<GameObject>("Lists/MainUIPrefabs");
		prefabs = LoadList<UnityEngine.Object>("Lists/MainPrefabs");
		// Null unless entry 2 of MainPrefabs is a Flare.
		lightFlare = prefabs[2] as Flare;
		puffers = LoadList<GameObject>("Lists/Puffers");
		// Every NewMechs entry must be a GameObject with a NewMechDFN.
		newMechs = LoadList<GameObject>("Lists/NewMechs").Select(g => g.GetComponent<NewMechDFN>()).ToArray();
	}

	// A Resources text asset naming one Resources path a line; line N is entry N (a blank line leaves it empty).
	static T[] LoadList<T>(string list) where T : UnityEngine.Object
	{
		// TrimEnd stops a final newline from adding an empty entry. Trim drops the \r of CRLF
		// lines. "a\r\n\r\nb\n" gives [a, null, b].
		return Resources.Load<TextAsset>(list).text.TrimEnd().Split('\n')
			.Select(line => line.Trim().Length == 0 ? null : Resources.Load<T>(line.Trim())).ToArray();
	}

	void Update()
	{
		// With no mouse, the last position is kept.
		mousePosition = Mouse.current?.position.ReadValue() ?? mousePosition;
		InputActionAsset a = inputs.actions;
		inputAxes.leftRight = a["Turn"].ReadValue<float>();
		inputAxes.upDown = a["Throttle"].ReadValue<float>();
		inputAxes.twist = a["Torso twist"].ReadValue<float>();
		inputAxes.pitch = a["Torso pitch"].ReadValue<float>();
		inputAxes.throttleSlider = a["Throttle slider"].ReadValue<float>();
		inputAxes.mouseAxis = Mouse.current?.delta.ReadValue() ?? Vector2.zero;
		if (playerMech == null) // a respawn (Mech.Respawn) gives the player a new mech, which the HUD then follows
		{
			playerMech = mechs.Find(m => m.controlMode == UnitEntity.ControlMode.Player);
		}
	}

	void OnApplicationQuit()
	{
		SaveSettings();
	}

	public void SaveSettings()
	{
		// Overwrites the file with indented JSON.
		File.WriteAllText(SettingsPath, JsonUtility.ToJson(quickSettings, true));
	}

	// A resolution of Screen.resolutions by index (-1 keeps it), or width and height; the scene restarts to build the UI anew.
	public void ChangeResExt(int resolution, int height)
	{
		// A height other than -1 makes the first argument a width. (1920, 1080) sets that size.
		// (3, -1) takes Screen.resolutions[3]. (-1, -1) only restarts.
		if (height != -1)
		{
			Screen.SetResolution(resolution, height, Screen.fullScreen);
		}
		else if (resolution != -1)
		{
			Resolution r = Screen.resolutions[resolution];
			Screen.SetResolution(r.width, r.height, Screen.fullScreen);
		}
		StartCoroutine(RestartScene());
	}

	IEnumerator RestartScene()
	{
		yield return new WaitForSeconds(0.5f);
		// Saved just before the reload, so Awake reads the current settings back.
		SaveSettings();
		SceneManager.LoadScene(SceneManager.GetActiveScene().name);
	}

	// Placeholder clips for every sound file the sound sets list: the stand-in has no sound archive reader.
	void AddSounds(JSONNode node)
	{
		// Walks every array and object entry. Each value ending in .wav becomes one clip keyed by
		// its file name without extension. A repeated name overwrites the earlier one.
		for (int i = 0; i < node.Count; i++)
		{
			AddSounds(node[i]);
		}
		if (node.Value.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
		{
			string name = Path.GetFileNameWithoutExtension(node.Value);
			sounds[name] = new ZSound() { name = name, clip = AudioClip.Create(name, 1, 1, 22050, false) };
		}
	}

	#region Lance
	public static void VariantSelectionClamp()
	{
		for (int i = 0; i < variantSelection.Length; i++)
		{
			if (variantSelection[i] == null || !Mech.ChassisAvailable(variantSelection[i].chassis))
			{
				variantSelection[i] = new Variant(AvailableChassis(), true);
			}
		}
	}

	// The lance MPScreen saved (usermechs.json): each entry found among the mechlab's variants takes its slot.
	static void ReadUserMechs()
	{
		string path = Application.persistentDataPath + "/usermechs.json";
		if (!File.Exists(path))
		{
			return;
		}
		UserMechListEntry[] saved = JsonUtility.FromJson<UserMechList>(File.ReadAllText(path)).variants;
		// Saved entries past the last slot are ignored. An entry not among the variants leaves its
		// slot as it was.
		for (int i = 0; i < saved.Length && i < variantSelection.Length; i++)
		{
			if (MainUI.MechLab.allVariants.TryGetValue(saved[i].mech, out var variants) && variants.TryGetValue(saved[i].variant, out var v))
			{
				variantSelection[i] = v;
			}
		}
	}

	public static void VariantSelectionEmptySet()
	{
		for (int i = 0; i < variantSelection.Length; i++)
		{
			variantSelection[i] = new Variant(AvailableChassis(), true);
		}
	}

	// The settings' chassis, or the first one the year and data allow.
	static Mech.Chassis AvailableChassis()
	{
		Mech.Chassis c = reader.quickSettings.chassis;
		// Tries chassis 0, 1, and so on only while the current one is not available. If none is,
		// this returns chassis Last - 1 without checking it.
		for (int i = 0; i < (int)Mech.Chassis.Last && !Mech.ChassisAvailable(c); i++)
		{
			c = (Mech.Chassis)i;
		}
		return c;
	}

	public NewMechDFN GetNewMechDFN(Mech.Chassis chassis)
	{
		// Null when no NewMechDFN has that chassis.
		return Array.Find(newMechs, n => n.chassis == chassis);
	}
	#endregion

	#region MW3 data
	public GameZDataMw LoadGamezMw(string world) { return GameZMw.Read(mech3ZbdLocation + "/" + world + "/gamez.zbd"); }
	public GameZDataPm LoadGamezPm(string world) { return GameZPm.Read(PMZbdLocation + "/" + world + "/gamez.zbd"); }
	public GameZDataRc LoadGamezRc(string world) { return GameZRc.Read(mech3ZbdLocation + "/" + world + "/gamez.zbd"); }

	public MechlibArchivePm LoadMechlibPM(string zbdDir)
	{
		return MechlibArchivePm.Read(zbdDir + "/mechlib.zbd");
	}

	public ModelMw LoadData_MechnameAndPrefix(string name) { return mechlibMW.models[name]; }
	public ModelPm LoadData_MechnameAndPrefixPM(string name) { return mechlibPM.models[name]; }

	// The mechlib models and their materials (once).
	public void MechMaterialDataSetup()
	{
		if (mechMaterialsMW != null)
		{
			return;
		}
		mechlibMW = MechlibArchiveMw.Read(mech3ZbdLocation + "/mechlib.zbd");
		// rmechtex.zbd is read from the zbd folder itself (no world folder).
		mechMaterialsMW = MaterialsFromDotNet(mechlibMW.materials, LoadTextures(mech3ZbdLocation, null, "rmechtex.zbd"));
		if (usePMData)
		{
			mechlibPM = LoadMechlibPM(PMZbdLocation);
			mechMaterialsPM = MaterialsFromDotNet(mechlibPM.materials, LoadTextures(PMZbdLocation, null, "rmechtex.zbd"));
		}
	}

	// The textures of an archive (zbdDir[/world]/archive) by lower-case name: blank textures of the listed sizes; a missing
	// archive gives none.
	public static Dictionary<string, ZTexture> LoadTextures(string zbdDir, string world, string archive)
	{
		Dictionary<string, ZTexture> textures = new Dictionary<string, ZTexture>();
		// "X/zbd", "c1", "rtexture.zbd" gives "X/zbd/c1/rtexture.zbd".
		string path = zbdDir + "/" + (world != null ? world + "/" : "") + archive;
		if (File.Exists(path))
		{
			foreach (TextureInfo t in TextureArchive.Read(path).textures)
			{
				// Lower-case keys make lookups ignore case. Of two textures with the same key, the
				// later one wins.
				textures[t.name.ToLowerInvariant()] = new ZTexture() { name = t.name, alpha = t.alpha == TextureAlpha.Full ? ZTexture.AlphaMode.Full : ZTexture.AlphaMode.None, texture = new Texture2D(t.width, t.height) { name = t.name } };
			}
		}
		return textures;
	}

	public static ZMaterial[] MaterialsFromDotNet(List<DotNetMaterial> materials, Dictionary<string, ZTexture> textures)
	{
		ZMaterial[] result = new ZMaterial[materials.Count];
		for (int i = 0; i < result.Length; i++)
		{
			// realIndex stays the material's index in the archive, which polygon material indices
			// refer to (mats[x] in BuildNodes).
			result[i] = new ZMaterial() { realIndex = i };
			if (materials[i].Variant == DotNetMaterial.Variants.Textured)
			{
				TexturedMaterial t = materials[i].AsTextured();
				ZTexture tex;
				if (!textures.TryGetValue(t.texture.ToLowerInvariant(), out tex))
				{
					// A texture the archive lacks is still given one, through ZTexture.GetTexture.
					tex = new ZTexture() { name = t.texture, texture = ZTexture.GetTexture(textures, t.texture) };
				}
				result[i].textured = new ZTextured() { zTex = tex, cycle = t.cycle, flag = t.flag, pointer = t.pointer, terrainType = t.soil };
				result[i].specular = t.specular;
			}
			else
			{
				ColoredMaterial c = materials[i].AsColored();
				// The 0–255 alpha becomes 0–1: 128 gives about 0.5.
				result[i].colored = new ZColored() { color = new Color32((byte)c.color.r, (byte)c.color.g, (byte)c.color.b, c.alpha), alpha = c.alpha / 255f };
			}
		}
		return result;
	}

	// A mechlib model: a GameObject holding its root node(s), meshes with their materials (in that skin) and mesh colliders.
	public static GameObject LoadIndObject3D(ModelMw model, ZMaterial[] mats, int skin = 0)
	{
		// Mechlib models are never mirrored.
		return Holder(BuildNodes(model.nodes.Select(n => Payload(n)).ToList(), i => ToMesh(model.meshes[i], false), mats, skin, false));
	}

	public static GameObject LoadIndObject3D(ModelPm model, ZMaterial[] mats, int skin = 0)
	{
		return Holder(BuildNodes(model.nodes.Select(n => Payload(n)).ToList(), i => ToMesh(model.meshes[i], false), mats, skin, false));
	}

	static GameObject Holder(ZNode[] nodes)
	{
		GameObject holder = new GameObject("Model");
		foreach (ZNode z in nodes)
		{
			// Only roots go under the holder; the others already hang under their parent node.
			if (z.unityOb.transform.parent == null)
			{
				z.unityOb.transform.SetParent(holder.transform, false);
			}
		}
		return holder;
	}

	/// <summary>
	/// Any node type not listed is taken as a Window.
	/// </summary>
	static object Payload(N.Node n) => n.Variant switch
	{
		N.Node.Variants.Object3d => n.AsObject3d(), N.Node.Variants.Empty => n.AsEmpty(), N.Node.Variants.Lod => n.AsLod(), N.Node.Variants.World => n.AsWorld(),
		N.Node.Variants.Light => n.AsLight(), N.Node.Variants.Camera => n.AsCamera(), N.Node.Variants.Display => n.AsDisplay(), _ => n.AsWindow(),
	};

	// Nodes to GameObjects, each with its ZNode (ZNodeInstance): parented as the nodes (a World's children under it), placed by
	// their transformation, Object3ds with their mesh (meshOf: the mesh and the material index of each submesh).
	static ZNode[] BuildNodes(List<object> payloads, Func<int, (Mesh, int[])> meshOf, ZMaterial[] mats, int skin, bool mirror)
	{
		ZNode[] nodes = new ZNode[payloads.Count];
		Dictionary<int, (Mesh, int[])> meshes = new Dictionary<int, (Mesh, int[])>();
		// Every GameObject exists before the second pass, so parents can be set by index whatever
		// the node order.
		for (int i = 0; i < nodes.Length; i++)
		{
			nodes[i] = ToZNode(payloads[i], i);
			nodes[i].unityOb = new GameObject(nodes[i].name);
			nodes[i].unityOb.AddComponent<ZNodeInstance>().zNode = nodes[i];
			if (payloads[i] is N.Object3d o && o.meshIndex >= 0)
			{
				// Nodes with the same mesh index share one Mesh, for both renderer and collider.
				if (!meshes.TryGetValue(o.meshIndex, out (Mesh mesh, int[] materials) m))
				{
					meshes[o.meshIndex] = m = meshOf(o.meshIndex);
				}
				nodes[i].unityOb.AddComponent<MeshFilter>().sharedMesh = m.mesh;
				nodes[i].unityOb.AddComponent<MeshRenderer>().sharedMaterials = m.materials.Select(x => mats[x].SpecificMaterial(skin)).ToArray();
				nodes[i].unityOb.AddComponent<MeshCollider>().sharedMesh = m.mesh;
			}
		}
		for (int i = 0; i < nodes.Length; i++)
		{
			Transform t = nodes[i].unityOb.transform;
			// A World places its listed children. Other nodes use their parent index, where a
			// negative one leaves the node a root.
			if (payloads[i] is N.World w)
			{
				foreach (int child in w.children)
				{
					nodes[child].unityOb.transform.SetParent(t, false);
				}
			}
			else if (nodes[i].parent >= 0)
			{
				t.SetParent(nodes[nodes[i].parent].unityOb.transform, false);
			}
			// Only Object3ds carry a transformation. Its rotation is in radians, turned to degrees
			// for Euler.
			if (payloads[i] is N.Object3d o && o.transformation != null)
			{
				Vector3 p = o.transformation.translation.ToUnity();
				Quaternion r = Quaternion.Euler(o.transformation.rotation.ToUnity() * Mathf.Rad2Deg);
				// Reflecting across the X plane negates x: (1, 2, 3) becomes (-1, 2, 3).
				t.localPosition = mirror ? Vector3.Reflect(p, Vector3.right) : p;
				t.localRotation = mirror ? ReflectRotation(r, Vector3.right) : r;
			}
		}
		return nodes;
	}

	static ZNode ToZNode(object payload, int index)
	{
		ZNode z = new ZNode() { realIndex = index };
		switch (payload)
		{
			case N.Object3d o:
				z.abstractNodeType = ZNode.NodeType.Object3d;
				z.obj = new ZObject3D() { name = o.name, flags = ZNodeBitFlags.FromDotNet(o.flags), parent = o.parent, mesh_index = o.meshIndex, transformation = new ZTransformation(), bboxes = Boxes(o.unk116, o.unk140, o.unk164), zoneID = o.zoneId };
				break;
			case N.Empty e:
				z.abstractNodeType = ZNode.NodeType.Empty;
				z.obj = new ZEmpty() { name = e.name, flags = ZNodeBitFlags.FromDotNet(e.flags), parent = e.parent, bboxes = Boxes(e.unk116, e.unk140, e.unk164), zoneID = e.zoneId };
				break;
			case N.Lod l:
				z.abstractNodeType = ZNode.NodeType.Lod;
				z.obj = new ZLod() { name = l.name, flags = ZNodeBitFlags.FromDotNet(l.flags), parent = l.parent, level = l.level, range = new[] { l.range.min, l.range.max }, unk60 = l.unk60, zoneID = l.zoneId };
				break;
			case N.World w:
				z.abstractNodeType = ZNode.NodeType.World;
				z.obj = new ZWorld() { name = w.name, area = new Vector4(w.area.left, w.area.top, w.area.right, w.area.bottom), fogColor = w.fogColor.ToUnity(), fogRange = w.fogRange.ToUnity(), fogAltitude = w.fogAltitude.ToUnity() };
				break;
			case N.Light li:
				z.abstractNodeType = ZNode.NodeType.Light;
				z.obj = new ZLight() { direction = li.direction.ToUnity(), diffuse = li.diffuse, ambient = li.ambient, color = new Vector3(li.color.r, li.color.g, li.color.b), range = li.range.ToUnity() };
				break;
			case N.Display d:
				z.abstractNodeType = ZNode.NodeType.Display;
				z.obj = new ZDisplay() { resolution = new Vector2(d.resolutionX, d.resolutionY), clear_color = new Vector3(d.clearColor.r, d.clearColor.g, d.clearColor.b) };
				break;
			case N.Camera c:
				z.abstractNodeType = ZNode.NodeType.Camera;
				z.obj = new ZCamera() { clip = c.clip.ToUnity(), fov = c.fov.ToUnity() };
				break;
			default:
				z.abstractNodeType = ZNode.NodeType.Window;
				z.obj = payload;
				break;
		}
		return z;
	}

	static ZEmpty.ZBBox Boxes(N.BoundingBox a, N.BoundingBox b, N.BoundingBox c)
	{
		ZEmpty.ZBBox boxes = new ZEmpty.ZBBox();
		boxes.unk116.asBlock = a;
		boxes.unk140.asBlock = b;
		boxes.unk164.asBlock = c;
		return boxes;
	}

	static (Mesh, int[]) ToMesh(MeshMw m, bool mirror) => ToMesh(m.vertices, m.polygons.Select(p => (p.vertexIndices, p.uvCoords, p.materialIndex)), mirror);
	static (Mesh, int[]) ToMesh(MeshNg m, bool mirror) => ToMesh(m.vertices, m.polygons.Select(p => (p.vertexIndices, p.uvCoords, p.materialIndex)), mirror);
	static (Mesh, int[]) ToMesh(MeshRc m, bool mirror) => ToMesh(m.vertices, m.polygons.Select(p => (p.vertexIndices, p.uvCoords, p.materialIndex)), mirror);

	// Polygons fanned into triangles, one submesh per material; a corner is a vertex of its own (its own uv).
	static (Mesh, int[]) ToMesh(List<Mech3DotNet.Types.Vec3> vertices, IEnumerable<(List<int> v, List<UvCoord> uv, int material)> polygons, bool mirror)
	{
		List<Vector3> positions = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		SortedDictionary<int, List<int>> triangles = new SortedDictionary<int, List<int>>();
		foreach (var p in polygons)
		{
			// Each corner is added anew, so a position shared by two polygons is stored twice,
			// once with each polygon's uv.
			int first = positions.Count;
			for (int c = 0; c < p.v.Count; c++)
			{
				Vector3 v = vertices[p.v[c]].ToUnity();
				positions.Add(mirror ? Vector3.Reflect(v, Vector3.right) : v);
				// A polygon without uvs gets (0, 0) at every corner.
				uvs.Add(p.uv == null ? Vector2.zero : new Vector2(p.uv[c].u, p.uv[c].v));
			}
			// A SortedDictionary keeps submeshes in ascending material order. The returned keys
			// follow that order, so submesh s uses key s.
			if (!triangles.TryGetValue(p.material, out List<int> t))
			{
				triangles[p.material] = t = new List<int>();
			}
			// A fan from corner 0: a quad gives (0,1,2) and (0,2,3), or (0,2,1) and (0,3,2)
			// mirrored, since a reflection flips which side faces out. Under three corners, no
			// triangle.
			for (int c = 1; c + 1 < p.v.Count; c++)
			{
				t.AddRange(mirror ? new[] { first, first + c + 1, first + c } : new[] { first, first + c, first + c + 1 });
			}
		}
		Mesh mesh = new Mesh();
		// 16-bit indices only reach 65535 vertices.
		if (positions.Count > 65535)
		{
			mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
		}
		mesh.SetVertices(positions);
		mesh.SetUVs(0, uvs);
		// subMeshCount must be set before SetTriangles fills each submesh.
		mesh.subMeshCount = triangles.Count;
		int s = 0;
		foreach (List<int> t in triangles.Values)
		{
			mesh.SetTriangles(t, s++);
		}
		// Normals come after the triangles they are computed from.
		mesh.RecalculateNormals();
		return (mesh, triangles.Keys.ToArray());
	}

	// A motion as a legacy clip on root's hierarchy: position and rotation curves of each part found by name, its frames spread over loopTime.
	public static AnimationClip GenerateClip(Motion<Quaternion, Vector3> motion, Transform root)
	{
		string[] properties = { "localPosition.x", "localPosition.y", "localPosition.z", "localRotation.x", "localRotation.y", "localRotation.z", "localRotation.w" };
		AnimationClip clip = new AnimationClip() { legacy = true };
		foreach (MotionPart<Quaternion, Vector3> part in motion.parts)
		{
			Transform t = FindByName(root, part.name);
			if (t == null)
			{
				// Parts with no transform of that name in the hierarchy are left out.
				continue;
			}
			AnimationCurve[] c = properties.Select(x => new AnimationCurve()).ToArray();
			for (int f = 0; f < part.frames.Count; f++)
			{
				// Frames are spread evenly: five frames over a loopTime of 2 sit at 0, 0.5, 1, 1.5
				// and 2. A single frame sits at 0.
				float time = part.frames.Count > 1 ? motion.loopTime * f / (part.frames.Count - 1) : 0f;
				Vector3 p = part.frames[f].translation;
				Quaternion r = part.frames[f].rotation;
				float[] values = { p.x, p.y, p.z, r.x, r.y, r.z, r.w };
				for (int k = 0; k < c.Length; k++)
				{
					c[k].AddKey(time, values[k]);
				}
			}
			string path = PathFrom(root, t);
			for (int k = 0; k < c.Length; k++)
			{
				SetCurveLinear(c[k]);
				clip.SetCurve(path, typeof(Transform), properties[k], c[k]);
			}
		}
		// Flips quaternion signs where needed so the rotation does not take the long way between
		// keys.
		clip.EnsureQuaternionContinuity();
		return clip;
	}

	static string PathFrom(Transform root, Transform t)
	{
		// The root gives "", a child of the root its name, and deeper ones "a/b".
		return t == root ? "" : t.parent == root ? t.name : PathFrom(root, t.parent) + "/" + t.name;
	}
	#endregion

	#region World
	public IEnumerator LoadWorld()
	{
		// worldID reads 0 until loading ends.
		loadingWorld = true;
		Progress(0f);
		// Each yield gives a frame to draw the loading bar.
		yield return null;
		world = ZRoot.GetCachedOrNew(cWorld);
		world.missionName = cMap;
		world.abbreviatedMissionName = cMap?.Replace("reader", "");
		if (world.zTextures == null)
		{
			// A cached world keeps its textures; the materials are rebuilt every load.
			world.zTextures = LoadTextures(world.worldType == GameType.PM ? PMZbdLocation : mech3ZbdLocation, cWorld, "rtexture.zbd");
		}
		world.materials = MaterialsFromDotNet(world.materialsDotNet, world.zTextures);
		Progress(0.25f);
		yield return null;
		ZRoot w = world;
		ZNode[] nodes = w.worldType switch
		{
			GameType.MW => BuildNodes(w.nodesDotNet_mw.Select(n => Payload(n)).ToList(), i => ToMesh(w.meshesDotNet_mw[i], mirrorData), w.materials, 0, mirrorData),
			GameType.PM => BuildNodes(w.nodesDotNet_pm.Select(n => Payload(n)).ToList(), i => ToMesh(w.meshesDotNet_ng[i], mirrorData), w.materials, 0, mirrorData),
			_ => BuildNodes(w.nodesDotNet_rc.Select(n => Payload(n)).ToList(), i => ToMesh(w.meshesDotNet_rc[i], mirrorData), w.materials, 0, mirrorData),
		};
		foreach (ZNode z in nodes)
		{
			// world.nodes is filled by each node's index in the archive.
			world.nodes[z.realIndex] = z;
		}
		world.CleanupHierarchy();
		Progress(0.5f);
		yield return null;
		AnimDef.SetupWorldAnimMachine();
		world.LoadAINets(AStar.Net.NetType.AINet);
		world.LoadAINets(AStar.Net.NetType.Region);
		world.LoadValves();
		world.LoadAITurrets();
		Progress(0.75f);
		yield return null;
		// Offline the temperature is always 24.
		temperature = networked ? cCustomArea.temperature : 24f;
		SpawnPlayerMech();
		MainUI.MechLab.ReadAllVariants(); // the mechlab reads only the chassis it shows; the mission's AI mechs pick from all
		world.LoadAIVehiclesAndMechs();
		if (networked)
		{
			foreach (AreaAsset asset in netBenchWrapper.customAreaAssets.Values)
			{
				asset.ReDeploy(true);
			}
		}
		Progress(1f);
		ui.stage = MainUI.Stage.WorldReady;
		loadingWorld = false;
	}

	void Progress(float progress)
	{
		if (!minimal)
		{
			ui.ProgressLoadingBar(progress);
		}
	}

	// The player's mech: at the chosen start op point or a spawn point of the area online; offline the mission's aiv places it.
	void SpawnPlayerMech()
	{
		GameObject go = new GameObject("Mech");
		// quickSettings.team must be a valid index into IFF.teams.
		IFF team = IFF.teams[quickSettings.team];
		// Offline the mech starts at the origin.
		if (networked)
		{
			AreaAsset start = netBenchWrapper.selectedStartOpPoint;
			if (start != null)
			{
				go.transform.position = start.spawnLocation;
				go.transform.rotation = Quaternion.Euler(0f, start.angle, 0f);
			}
			else if (cCustomArea.spawnPoints != null && cCustomArea.spawnPoints.Length > 0)
			{
				go.transform.position = cCustomArea.spawnPoints[UnityEngine.Random.Range(0, cCustomArea.spawnPoints.Length)];
			}
		}
		playerMech = go.AddComponent<Mech>();
		// lastMechlabVariant must be set before the world loads.
		playerMech.variant = lastMechlabVariant;
		playerMech.chassis = playerMech.variant.chassis;
		playerMech.iff = team;
		playerMech.controlMode = UnitEntity.ControlMode.Player;
		playerMech.SetUp();
	}

	// Takes the world down: mechs, units, op points and nodes; the world leaves the cache, to be read anew next time.
	public void DeleteWorld(bool immediate)
	{
		// Each loop runs over a copy, as the lists may change while their objects go.
		foreach (Mech m in mechs.ToArray())
		{
			m.Del(immediate);
			m.enabled = false; // its object goes at the end of the frame; till then it must not drive on the world taken down
		}
		foreach (UnitEntity u in units.ToArray())
		{
			Destroy(u.gameObject);
		}
		foreach (OpPointNode n in opPointNodes.ToArray())
		{
			Destroy(n.gameObject);
		}
		if (world != null)
		{
			world.ClearNodeData();
			// Removed from the cache, so the next load reads the world from the data again.
			ZRoot.cachedWorlds.Remove(world);
		}
		world = null;
		playerMech = null;
	}

	// Places o at a random node of the world's AI nets, away (120 m) from the enemies of iff when safe.
	public void MoveToRandomNode(GameObject o, IFF iff, bool safe)
	{
		// When safe, nodes within 120 m of an enemy mech are left out. If no node is left, o does
		// not move.
		List<AStar.Node> nodes = world.aiNets.SelectMany(net => net.nodes)
			.Where(n => !safe || !mechs.Exists(m => m.iff.IsEnemy(iff) && Vector3.Distance(m.mNode.transform.position, n.position) < 120f)).ToList();
		if (nodes.Count > 0)
		{
			o.transform.position = nodes[UnityEngine.Random.Range(0, nodes.Count)].position;
		}
	}

	// Resolves the animation names that world anim events and prerequisites call, once every AnimDef of the world exists.
	public void FineTuneAnimations()
	{
		foreach (object o in fineTuneCallAnimEvents)
		{
			switch (o)
			{
				case AnimDef.ActivationPrereq a: a.Recache(); break;
				case AnimDef.Event.EventData.CallAnimation c: c.Recache(); break;
				case AnimDef.Event.EventData.StopAnimation s: s.Recache(); break;
				case AnimDef.Event.EventData.ResetAnimation r: r.Recache(); break;
				case AnimDef.Event.EventData.InvalidateAnimation i: i.Recache(); break;
			}
		}
		// Cleared so each entry is resolved once.
		fineTuneCallAnimEvents.Clear();
	}

	public static int NametoWorldID(string name)
	{
		switch (name)
		{
			case "c1": return 1;
			case "c2": return 2;
			case "c3": return 3;
			case "c4": return 4;
			case "c4b": return 5;
			case "t1": return 6;
			// Any other name gives 0.
			default: return 0;
		}
	}
	#endregion

	#region Helpers
	public static Transform FindByName(Transform parent, string name)
	{
		if (parent.name == name)
		{
			return parent;
		}
		foreach (Transform child in parent)
		{
			Transform found = FindByName(child, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	public static float Remap(float value, float from1, float to1, float from2, float to2)
	{
		// Remap(5, 0, 10, 0, 100) is 50. Equal from1 and to1 divide by zero.
		return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
	}

	// The angle (degrees) from a to b, positive counter-clockwise about axis: a point to the right is negative
	// (SteerTowardsPoint turns right below -faceAngle, AI_Aim twists to -angle, the compass adds the torso twist).
	public static float SignedVectorAngle(Vector3 a, Vector3 b, Vector3 axis)
	{
		return -Vector3.SignedAngle(a, b, axis);
	}

	// The rotation as seen in a mirror across the plane of that normal.
	public static Quaternion ReflectRotation(Quaternion q, Vector3 normal)
	{
		// Across the X plane, (x, y, z, w) becomes (x, -y, -z, w): yaw and roll reverse, pitch
		// stays.
		Vector3 v = Vector3.Reflect(new Vector3(q.x, q.y, q.z), normal);
		return new Quaternion(-v.x, -v.y, -v.z, q.w);
	}

	// The rotation with its turn about axis reversed.
	public static Quaternion MirrorQuaternionAxis(Quaternion q, Vector3 axis)
	{
		// With axis X, (x, y, z, w) becomes (-x, y, z, w).
		Vector3 v = Vector3.Reflect(new Vector3(q.x, q.y, q.z), axis.normalized);
		return new Quaternion(v.x, v.y, v.z, q.w);
	}

	// An MW3 rotation in the world's space (mirrored like its positions, see CommonExt.VectorHack).
	public static Quaternion HackRotation(Quaternion q)
	{
		return mirrorData ? ReflectRotation(q, Vector3.right) : q;
	}

	// Straight lines between the keys.
	public static void SetCurveLinear(AnimationCurve curve)
	{
		Keyframe[] keys = curve.keys;
		for (int i = 0; i < keys.Length; i++)
		{
			if (i > 0)
			{
				// Tangents set to the slope to the neighboring key make each segment straight. Two
				// keys at the same time divide by zero.
				keys[i].inTangent = (keys[i].value - keys[i - 1].value) / (keys[i].time - keys[i - 1].time);
			}
			if (i + 1 < keys.Length)
			{
				keys[i].outTangent = (keys[i + 1].value - keys[i].value) / (keys[i + 1].time - keys[i].time);
			}
		}
		// curve.keys hands out a copy, so the edited keys must be written back.
		curve.keys = keys;
	}

	public static void SetLayerRecursively(GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform child in go.transform)
		{
			SetLayerRecursively(child.gameObject, layer);
		}
	}

	public static void DisableAllMeshColliders(Transform t)
	{
		// Inactive children are included.
		foreach (MeshCollider c in t.GetComponentsInChildren<MeshCollider>(true))
		{
			c.enabled = false;
		}
	}
	#endregion
}
