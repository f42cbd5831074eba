/*
 * Runs a free-flying commander camera. While commander mode is on and the UI stage is InGame, each
 * frame moves the camera with eased velocity from the input axes and turns it while right Alt is
 * held. A left click raycasts into the scene, marks the hit point with a waypoint marker and opens
 * a deploy panel. The panel's dropdowns and toggle write into the fields chas, vari, variIndex and
 * chosenTeam, which keep their values between panels, and its Deploy button sends a spawn request
 * for the marked point. Leaving that mode resets the first-frame setup and destroys any open
 * panel.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class CommanderCamera: MonoBehaviour
{
	GameObject _clickedPointer;

	/// <summary>
	/// Builds a 512x256 panel with two vertical columns: chassis and variant selection, then team,
	/// toggle and Deploy. Update stores the returned rect in dropPanel.
	/// </summary>
	RectTransform CreateDropPanel()
	{
		var image = MainUI.CreateImageRect( reader.ui.transform );
		image.color = new Color( 0f, 0.25f, 0f, 0.25f );
		MainUI.SetRectSize( image.rectTransform, 512f, 256f );

		int pad = 16;
		var bgColor = new Color( 0f, 0.125f, 0f, 0.25f );
		var rect = image.rectTransform;
		var rel = rect.gameObject.AddComponent<HorizontalLayoutGroup>();
		rel.padding.left = pad;
		rel.padding.right = pad;
		rel.padding.top = pad;
		rel.padding.bottom = pad;
		rel.spacing = 8f;

		// MECH SELECT
		{
			var img = MainUI.CreateImageRect( rect );
			img.color = bgColor;

			var leyo = img.gameObject.AddComponent<VerticalLayoutGroup>();
			leyo.childForceExpandHeight = false;
			leyo.childControlHeight = false;
			leyo.spacing = 8f;

			// Declared before the chassis block so the chassis listener's closure can reach the
			// dropdown, which is created further down before any user input can fire.
			Dropdown variants = null;

			// Chassis
			{
				var chasis = reader.ui.DropDownCopy();
				chasis.gameObject.transform.SetParent( img.rectTransform, false );
				chasis.transform.localPosition = Vector3.zero;
				chasis.ClearOptions();
				var options = new List<Dropdown.OptionData>();
				Dropdown.OptionData odata = null;
				// Casts 0..31 to Mech.Chassis, so an option's index equals the enum's integer
				// value, which the value assignment and the listener both rely on.
				for( int i = 0; i < 32; i++ )
				{
					odata = new Dropdown.OptionData( ( (Mech.Chassis)i ).ToString() );
					options.Add( odata );
				}
				chasis.AddOptions( options );
				chasis.value = (int)chas;
				chasis.onValueChanged.AddListener( ( a ) => {
					chas = (Mech.Chassis)chasis.value;
					// A chassis without available variants empties the variant list and nulls
					// vari, so Deploy then does nothing.
					if( Mech.ChassisAvailable( chas ) ) VariantsRefill( variants );
					else { variants.ClearOptions(); vari = null; }
				} );
			}

			// Variants
			{
				variants = reader.ui.DropDownCopy();
				variants.gameObject.transform.SetParent( img.rectTransform, false );
				variants.transform.localPosition = Vector3.zero;
				if( Mech.ChassisAvailable( chas ) )
				{
					VariantsRefill( variants );
				}
				variants.onValueChanged.AddListener( ( a ) => {
					// The selected index is a position in the enumeration of allVariants[chas],
					// the same order VariantsRefill used to build the options.
					vari = (VariantMini)MainUI.MechLab.allVariants[chas].ElementAt( variants.value ).Value;
					variIndex = variants.value;
				} );
			}
		}

		// CONTROLS
		{
			var img = MainUI.CreateImageRect( rect );
			img.color = bgColor;

			var leyo = img.gameObject.AddComponent<VerticalLayoutGroup>();
			leyo.childForceExpandHeight = false;
			leyo.childControlHeight = false;
			leyo.spacing = 8f;

			// Team
			{
				var team = reader.ui.DropDownCopy();
				team.gameObject.transform.SetParent( img.rectTransform, false );
				team.transform.localPosition = Vector3.zero;
				team.ClearOptions();
				var options = new List<Dropdown.OptionData>();
				Dropdown.OptionData odata = null;
				foreach( var pair in IFF.teams.Values )
				{
					odata = new Dropdown.OptionData( pair.demonym );
					options.Add( odata );
				}
				team.AddOptions( options );
				// chosenTeam is a position in IFF.teams.Values order, not a dictionary key.
				team.value = chosenTeam;
				team.onValueChanged.AddListener( ( a ) => {
					chosenTeam = team.value;
				} );

				var font = MainUI.ZFont.GetByName( reader.ui.fonts, "main_darkgreen" );
				var special = reader.ui.CreateLabeledToggle( font, "SpecialSwitch1" );
				special.gameObject.transform.SetParent( img.rectTransform, false );

				var text = MainUI.CreateTextRect( font, img.rectTransform );
				text.raycastTarget = true;
				text.text = "Deploy selected";
				text.alignment = TextAnchor.MiddleCenter;

				var btn = text.gameObject.AddComponent<Button>();
				// Nothing happens unless a variant is chosen; with one chosen, the panel closes
				// even when not networked, without sending anything.
				btn.onClick.AddListener( () => {
					if( vari != null )
					{
						if( reader.networked && reader.ui.stage == MainUI.Stage.InGame )
						{
							if( chas == Mech.Chassis.Atlas )
							{
								// Atlas deploys through an op point rather than the mech spawner,
								// passing the inverse of the toggle.
								AreaAsset.NetOpPointCreate( clickedPointer.transform.position, 0f, chosenTeam, !special.isOn, true, -1 );
							}
							else
							{
								var mechSpawn = new CustomAreaMechSpawner();
								mechSpawn.chassis = chas;
								mechSpawn.variantName = vari.name;
								mechSpawn.iff = chosenTeam;
								mechSpawn.spawnLocation = (SerVector3)clickedPointer.transform.position;

								// The spawn description is serialized into persistent data owned
								// by this client, which is serialized again into an allocation
								// request packet.
								NetBenchPersistentData pers = new NetBenchPersistentData();
								pers.shardChannel = reader.network.myShardChannel;
								pers.data0 = reader.network.SerializeData( mechSpawn ).ToArray();
								pers.owner = reader.network.myClientID;

								NetBenchPacket order = new NetBenchPacket();
								order.msgType = NetBenchPacket.MessageType.AllocationRequest;
								order.data1 = reader.network.SerializeData( pers ).ToArray();
								order.from = Main.reader.network.myClientID;

								reader.netBenchWrapper.netBench.SendReliableFile( order, 1 );
							}
						}

						if( dropPanel != null ) Destroy( dropPanel.gameObject );
					}
				} );
			}
		}

		return image.rectTransform;
	}

	/// <summary>
	/// Rebuilds the options for the current chassis and selects the first variant, matching the
	/// dropdown's new index 0.
	/// </summary>
	void VariantsRefill( Dropdown variants )
	{
		variants.ClearOptions();
		var options = new List<Dropdown.OptionData>();
		var variCat = MainUI.MechLab.allVariants[chas];
		Dropdown.OptionData odata = null;
		foreach( var pair in variCat.Values )
		{
			var vari = (VariantMini)pair;
			odata = new Dropdown.OptionData( vari.name );
			options.Add( odata );
		}
		variants.AddOptions( options );
		vari = (VariantMini)MainUI.MechLab.allVariants[chas].ElementAt( 0 ).Value;
		variIndex = 0;
	}

	/// <summary>
	/// Creates the waypoint marker on first use and reuses it for every click; DontDestroyOnLoad
	/// keeps it across scene loads.
	/// </summary>
	GameObject clickedPointer
	{
		get
		{
			if( _clickedPointer == null )
			{
				_clickedPointer = new GameObject( "CommCameraPointer" );

				var mf = _clickedPointer.AddComponent<MeshFilter>();
				mf.mesh = ParticleMachine.waypointMesh;

				var mr = _clickedPointer.AddComponent<MeshRenderer>();
				mr.sharedMaterial = ParticleMachine.waypointMat;

				DontDestroyOnLoad( _clickedPointer );
			}

			return _clickedPointer;
		}
	}

	RectTransform dropPanel;
	int chosenTeam;

	/// <summary>
	/// False until the first-frame setup below has run for the current stay in commander mode.
	/// </summary>
	bool inGame = false;
	Vector3 speed;

	Mech.Chassis chas;
	VariantMini vari;
	int variIndex;

	void Start()
	{
	}

	void Update()
	{
		if( reader != null )
		{
			if( reader.commanderMode && reader.ui.stage == MainUI.Stage.InGame )
			{
				if( !inGame )
				{
					// On the first commander frame, jumps to the first spawn point if one exists
					// and loads the variant catalog that the panel reads.
					if( reader.cCustomArea != null ) if( reader.cCustomArea.spawnPoints != null ) if( reader.cCustomArea.spawnPoints.Length > 0 )
							transform.position = (Vector3)reader.cCustomArea.spawnPoints[0];
					MainUI.MechLab.ReadAllVariants();
					inGame = true;
				}

				var lR = Main.inputAxes.leftRightP;
				var uD = Main.inputAxes.upDown;

				// With full input, speed climbs 120 per second toward 120, so it reaches top speed
				// after one second and decays at the same rate when released.
				speed.x = Mathf.MoveTowards( speed.x, lR * 120f, Time.deltaTime * 120f );
				speed.z = Mathf.MoveTowards( speed.z, uD * 120f, Time.deltaTime * 120f );

				if( Keyboard.current[Key.RightAlt].isPressed )
				{
					// Holding the cursor at screen centre keeps the pointer delta usable for
					// turning each frame.
					MouseWrapper.SetMouse( Camera.main.pixelWidth / 2, Camera.main.pixelHeight / 2 );

					var delta = Pointer.current.delta.ReadValue();

					var oRot = transform.rotation;

					transform.Rotate( new Vector3( -delta.y * 90f, delta.x * 90f, 0f ) * Time.deltaTime, Space.Self );
					// LookAt with world up removes any roll that Rotate adds; the Slerp then
					// smooths the turn, e.g. at 60 fps t is 0.75.
					transform.LookAt( transform.position + transform.forward, Vector3.up );
					transform.rotation = Quaternion.Slerp( oRot, transform.rotation, Time.deltaTime * 45f );
				}
				else
				{
					// Clicks are ignored while a panel is open, so only one exists at a time.
					if( dropPanel == null )
					{
						if( Mouse.current.leftButton.wasPressedThisFrame )
						{
							RaycastHit hit;
							var ray = Camera.main.ScreenPointToRay( new Vector2( Main.mousePosition.x, Main.mousePosition.y ) );

							if( Physics.Raycast( ray, out hit ) )
							{
								clickedPointer.transform.position = hit.point;
								dropPanel = CreateDropPanel();
							}
						}
					}
				}

				// Movement is in local space, so it follows the camera's heading and pitch.
				transform.Translate( ( speed ) * Time.deltaTime, Space.Self );
			}
			else
			{
				inGame = false;
				if( dropPanel != null ) Destroy( dropPanel.gameObject );
			}
		}
	}

	/// <summary>
	/// Shortcut to the shared Main.reader instance used throughout.
	/// </summary>
	public Main reader
	{
		get
		{
			return Main.reader;
		}
	}
}
