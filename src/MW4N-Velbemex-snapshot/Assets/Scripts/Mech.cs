/*
 * Builds a mech's runtime rig one time: it creates a movement node that carries physics and speed
 * limits, then reparents the loaded model under it. It also sets up the animation clips, bones,
 * camera anchors, cockpit, sounds, colliders and lights. SetUp is guarded by _began, which is set
 * only at its end, so later calls return at once. UpdateEngineSpeed derives top speed,
 * acceleration and turning from engine rate, leg actuators, armor and MASC state. It writes those
 * values into mNode only once _began is true, so the call inside SetUp computes without applying.
 * QuickSoundLoad resolves sound keys through the sound definitions and keeps results in a static
 * cache shared by all mechs.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public partial class Mech : MonoBehaviour {
	/// <summary>
	/// Order matters: the rotation is zeroed first so the node, model and every child below are
	/// placed in an unrotated frame, and the saved yaw is only restored through
	/// mNode.ForceDirection just before _began is set.
	/// </summary>
	public void SetUp() {
		if (_began) {
			return;
		}
		
		// Only the Y angle is kept, so any pitch or roll the mech had before SetUp is dropped when
		// the yaw is restored at the end.
		var oldYeulerAngleRestore = transform.eulerAngles.y;
		
		transform.rotation = Quaternion.identity;

		FirepointsReset();
		
		//Mech node setup
		GameObject moveNodeObj = new GameObject("Mech node");
		mNode = moveNodeObj.AddComponent<MovementNode>();
		// Rates are scaled by 3.6, the same gValue UpdateEngineSpeed uses later; an accel_rate of
		// 1.0 becomes 3.6.
		mNode.acceleration = DFN_AccelRate(chassis) * 3.6f;
		mNode.deceleration = DFN_DecclRate(chassis) * 3.6f;
		mNode.topForwardSpeed = TemporaryMaxSpeedValues(chassis);
		// Reverse top speed is 70% of forward speed and negative, so a forward speed of 20 gives
		// -14.
		mNode.topBackwardSpeed = -mNode.topForwardSpeed * 0.7f;
		mNode.unit = unit;
		mNode.turningDampenByForwardSpeedRatio = 0.365f;

		//mech model setup
		
		moveNodeObj.transform.position = transform.position;
		moveNodeObj.transform.rotation = transform.rotation;
		
		mNode.SetUp();
		// From here the mech is a child of the node, so moving the node moves the mech; the
		// Rigidbody is later added to the node, not to the mech.
		transform.SetParent(moveNodeObj.transform);
		// Only a pirate-team mech with skin 0 gets skin -1 for the model; every other team or skin
		// passes through unchanged, and a null iff skips the check.
		int skinActual = variant.skin;
		if (iff != null) { //This shouldn't happen, but just in case...
			if (iff.teamType == IFF.TeamType.Pirate) {
				if (skinActual == 0) {
					skinActual = -1;
				}
			}
		}
		GameObject mechModelout = MechModel(chassis, skinActual);
		//model root
		Main.SetLayerRecursively(mechModelout, 2);
		// The loaded root is only a wrapper: its first child moves under this mech and the wrapper
		// is destroyed, after which mechModelout points at the mech itself. The local resets below
		// assume the moved model is child 0.
		mechModelout.transform.GetChild(0).SetParent(transform);
		Destroy(mechModelout);
		mechModelout = gameObject;
		mechModelout.transform.GetChild(0).localPosition = Vector3.zero;
		mechModelout.transform.GetChild(0).localRotation = Quaternion.identity;
		mechModelout.transform.GetChild(0).localScale = Vector3.one;
		// Turns the whole mech 180 degrees about its own Y axis inside the node.
		mechModelout.transform.Rotate(0, 180, 0, Space.Self);
		myAnimator = new CustomAnimator();
		myAnimator.owner = this;
		
		ChassisGame chasGame = ChassisFromGame(chassis);
		// Mech3 and PM build clips from motion data and put the Animation on the model child;
		// UnMech3 takes ready clips from NewMechDFN and puts the Animation on the mech object. For
		// any other value animComp is never assigned, so the AddClip calls below need one of these
		// three cases.
		switch (chasGame) {
			case ChassisGame.Mech3: //Classic mechs.
			case ChassisGame.PM: {
				myAnimator.animComp = transform.GetChild(0).gameObject.AddComponent<Animation>();
				// PM chassis read motionsPM and Mech3 chassis keep the default motions table.
				var m3Motions = Main.reader.motions;
				switch (ChassisFromGame(chassis)) {
					case ChassisGame.PM:
						m3Motions = Main.reader.motionsPM;
						break;
				}
				
				anim_Stand = GenerateMechAnimation(MechAnimType.Stand, mechDfn.anim_stand, m3Motions);
				anim_Step = GenerateMechAnimation(MechAnimType.Step, mechDfn.anim_step, m3Motions);
				anim_Walk = GenerateMechAnimation(MechAnimType.Walk, mechDfn.anim_walk, m3Motions);
				anim_Trot = GenerateMechAnimation(MechAnimType.Trot, mechDfn.anim_trot, m3Motions);
				anim_Run = GenerateMechAnimation(MechAnimType.Run, mechDfn.anim_run, m3Motions);
				anim_Limp = GenerateMechAnimation(MechAnimType.Limp, mechDfn.anim_limp, m3Motions);
				anim_fallf = GenerateMechAnimation(MechAnimType.FallenF, mechDfn.anim_fallf, m3Motions);
				anim_fallb = GenerateMechAnimation(MechAnimType.FallenB, mechDfn.anim_fallb, m3Motions);
				anim_getupf = GenerateMechAnimation(MechAnimType.GetUpF, mechDfn.anim_getupf, m3Motions);
				anim_getupb = GenerateMechAnimation(MechAnimType.GetUpB, mechDfn.anim_getupb, m3Motions);

				anim_collapse = GenerateMechAnimation(MechAnimType.Collapser, mechDfn.anim_collapser, m3Motions, "collapser");

				// Gait clips loop, while fall, get-up and collapse clips play once and stop.
				anim_Stand.wrapMode = WrapMode.Loop;
				anim_Step.wrapMode = WrapMode.Loop;
				anim_Walk.wrapMode = WrapMode.Loop;
				anim_Trot.wrapMode = WrapMode.Loop;
				anim_Run.wrapMode = WrapMode.Loop;
				anim_Limp.wrapMode = WrapMode.Loop;

				anim_fallf.wrapMode = WrapMode.Once;
				anim_fallb.wrapMode = WrapMode.Once;
				anim_getupf.wrapMode = WrapMode.Once;
				anim_getupb.wrapMode = WrapMode.Once;
				anim_collapse.wrapMode = WrapMode.Once;
				break;
			}				
			case ChassisGame.UnMech3: {
				myAnimator.animComp = gameObject.AddComponent<Animation>();
				
				NewMechDFN ndn = reader.GetNewMechDFN(chassis);
			
			
				anim_Stand = ndn.stand;
				anim_Step = ndn.step;
				anim_Walk = ndn.walk;
				anim_Trot = ndn.trot;
				anim_Run = ndn.run;
				anim_Limp = ndn.limp;
				anim_fallf = ndn.fallenF;
				anim_fallb = ndn.fallenB;
				anim_getupf = ndn.getUpF;
				anim_getupb = ndn.getUpB;
				anim_collapse = ndn.collapser;

				// The legacy Animation component only plays clips marked legacy, so each of the
				// eleven clips is flagged.
				anim_Stand.legacy = true;
				anim_Step.legacy = true;
				anim_Walk.legacy = true;
				anim_Trot.legacy = true;
				anim_Run.legacy = true;
				anim_Limp.legacy = true;

				anim_fallf.legacy = true;
				anim_fallb.legacy = true;
				anim_getupf.legacy = true;
				anim_getupb.legacy = true;
				anim_collapse.legacy = true;
				
				ndn.AnimSpeeds(this);
				break;
			}
		}
		
		// Each clip is registered under its own name, and later lookups such as
		// animComp[anim_Stand.name] depend on that name.
		myAnimator.animComp.AddClip(anim_Stand, anim_Stand.name);
		myAnimator.animComp.AddClip(anim_Step, anim_Step.name);
		myAnimator.animComp.AddClip(anim_Walk, anim_Walk.name);
		myAnimator.animComp.AddClip(anim_Trot, anim_Trot.name);
		myAnimator.animComp.AddClip(anim_Run, anim_Run.name);
		myAnimator.animComp.AddClip(anim_Limp, anim_Limp.name);
		myAnimator.animComp.AddClip(anim_fallf, anim_fallf.name);
		myAnimator.animComp.AddClip(anim_fallb, anim_fallb.name);
		myAnimator.animComp.AddClip(anim_getupf, anim_getupf.name);
		myAnimator.animComp.AddClip(anim_getupb, anim_getupb.name);
		myAnimator.animComp.AddClip(anim_collapse, anim_collapse.name);
		
		// Every state starts disabled so nothing plays until myAnimator starts the stand clip
		// below.
		foreach (AnimationState animState in myAnimator.animComp) {
			animState.enabled = false;
		}

		head = Main.FindByName(transform, "head");
		torso = Main.FindByName(transform, "torso");
		// A "torso_polys" node must exist, since its renderer is read without a null check. The
		// visible mesh casts no shadow, and a copy under the same parent casts shadows only.
		_torsoPolygons = Main.FindByName(transform, "torso_polys");
		_torsoMesh = _torsoPolygons.gameObject.GetComponent<MeshRenderer>();
		_torsoMesh.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		_torsoShadowCaster = Instantiate(_torsoPolygons.gameObject, _torsoPolygons.parent).transform;
		_torsoShadowCaster.gameObject.GetComponent<MeshRenderer>().shadowCastingMode =
			UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
		
		rThigh = Main.FindByName(transform, "rthigh");
		rCalf = Main.FindByName(transform, "rcalf");
		rFoot = Main.FindByName(transform, "rfoot");
		// Foot leaves hang under the calves and are moved onto the feet only after the stand pose
		// starts, so they hold foot positions in calf space.
		rFootLeaf = new GameObject("rfootleaf").transform;
		rFootLeaf.SetParent(rCalf);
		
		lThigh = Main.FindByName(transform, "lthigh");
		lCalf = Main.FindByName(transform, "lcalf");
		lFoot = Main.FindByName(transform, "lfoot");
		lFootLeaf = new GameObject("lfootleaf").transform;
		lFootLeaf.SetParent(lCalf);

		rarm = Main.FindByName(transform, "rarm");
		// Hands are searched only under their arm; when absent, an empty hand is made at the arm's
		// origin so every later use has a transform.
		rhand = Main.FindByName(rarm, "rhand");
		if (rhand == null) {
			rhand = new GameObject("rhand").transform;
			rhand.SetParent(rarm);
			rhand.localPosition = Vector3.zero;
			rhand.localRotation = Quaternion.identity;
		}
		// Starting local rotations and positions of arms and hands are stored after any hand is
		// created, so they hold the rest values.
		rhandRotation = rhand.localRotation;

		larm = Main.FindByName(transform, "larm");
		lhand = Main.FindByName(larm, "lhand");
		if (lhand == null) {
			lhand = new GameObject("lhand").transform;
			lhand.SetParent(larm);
			lhand.localPosition = Vector3.zero;
			lhand.localRotation = Quaternion.identity;
		}
		lhandRotation = lhand.localRotation;
		rarmLocPosition = rarm.localPosition;
		larmLocPosition = larm.localPosition;
		rHandLocPosition = rhand.localPosition;
		lHandLocPosition = lhand.localPosition;
		myAnimator.PlaySimple(myAnimator.animComp[anim_Stand.name], 0);
		rFootLeaf.position = rFoot.position;
		lFootLeaf.position = lFoot.position;
		// Camera anchors sit in the mech's local frame, which is already turned 180 degrees: node
		// 2 at (-4, 2, 10) and node 3 at (0, 14, 15) from the center.
		cameraNodes_center = new GameObject().transform;
		cameraNode_2 = new GameObject().transform;
		cameraNode_2.SetParent(cameraNodes_center);
		cameraNodes_center.SetParent(this.transform);
		cameraNodes_center.localPosition = Vector3.zero;
		cameraNodes_center.localRotation = Quaternion.identity;
		cameraNode_2.localPosition = new Vector3(-4, 2, 10);
		cameraNode_2.localRotation = Quaternion.identity;
		cameraNode_3 = new GameObject().transform;
		cameraNode_3.SetParent(cameraNodes_center);
		cameraNode_3.localRotation = Quaternion.identity;
		cameraNode_3.localPosition = new Vector3(0, 14, 15);
		// The aim point starts 30 units out along the torso's negative forward axis.
		aimPoint.position = torso.position + -torso.forward * 30;
		
		// Mech3 and PM load a separate hud model named after chassisCodename, while UnMech3 uses a
		// "cockpit" child already under the torso. Any exception in this block sets skipCockpits
		// on the shared reader, so this mech and every mech set up later skip loading.
		if (!Main.reader.skipCockpits) {
			try {
				GameObject cockpitModel_root = null;
				string cockpitPath = $"mech_{chassisCodename}_hud.flt";
				switch (chasGame) {
					case ChassisGame.Mech3: {
						var mm = Main.reader.LoadData_MechnameAndPrefix(cockpitPath);
						cockpitModel_root = Main.LoadIndObject3D(mm, Main.reader.mechMaterialsMW);
					} break;
					case ChassisGame.PM: {
						Mech3DotNet.Types.Gamez.Mechlib.ModelPm mm = Main.reader.LoadData_MechnameAndPrefixPM(cockpitPath);
						cockpitModel_root = Main.LoadIndObject3D(mm, Main.reader.mechMaterialsPM);
					} break;
					case ChassisGame.UnMech3: {
						cockpit = torso.Find("cockpit");
					} break;
				}

				switch (chasGame) {
					case ChassisGame.Mech3:
					case ChassisGame.PM: {
						// The cockpit reference is taken before its reparent to the torso, so
						// destroying the emptied root below leaves the cockpit alive.
						cockpit = cockpitModel_root.transform.GetChild(0);
						cockpitModel_root.transform.GetChild(0).SetParent(torso);
						cockpit.localPosition = Vector3.zero;
						break;
					}
				}

				cockpit.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				if (cockpitModel_root != null) {
					Destroy(cockpitModel_root);
				}
				
				cockpit.localRotation = Quaternion.identity;
				// Cockpit child 1 holds the decals; children whose names contain "crack" or "ding"
				// are switched off.
				if (cockpit.childCount > 1) {
					foreach (Transform child in cockpit.GetChild(1)) {
						if (child.gameObject.name.Contains("crack") || child.gameObject.name.Contains("ding")) {
							child.gameObject.SetActive(false); //Both of our collider-wise active "damage decals" should be off on start.
						}
					}
				}
			} catch {
				Debug.LogError("No-Cockpit patch found! Cockpits will not be loaded from this point.");
				Main.reader.skipCockpits = true;
			}
		}

		// Also reached right after a failed load, because the catch sets the flag, so cockpit is a
		// transform for the light setup below.
		if (Main.reader.skipCockpits) {
			cockpit = new GameObject("Dummy cockpit").transform;
			cockpit.SetParent(torso, false);
		}
		
		// Maps translation speed to animation speed, with keys at rest, step, walk, trot and run;
		// a speed between two gait translations gets an animation speed between their values.
		Keyframe[] keys = new Keyframe[5];
		keys[0] = new Keyframe(0, 0); //standing still
		keys[1] = new Keyframe(animation_Translation_Step, animation_Speed_Step); // step translation
		keys[2] = new Keyframe(animation_Translation_Walk, animation_Speed_Walk); // mech walking speed
		keys[3] = new Keyframe(animation_Translation_Trot, animation_Speed_Trot); // mech trotting speed
		keys[4] = new Keyframe(animation_Translation_Run, animation_Speed_Run); // mech running speed
		speedBlendCurve = new AnimationCurve(keys);
		Main.SetCurveLinear(speedBlendCurve);

		// The limp curve has only rest, step and limp keys, so limping never blends into walk,
		// trot or run speeds.
		Keyframe[] keysLimp = new Keyframe[3];
		keysLimp[0] = new Keyframe(0, 0); //standing still
		keysLimp[1] = new Keyframe(animation_Translation_Step, animation_Speed_Step); // step translation
		keysLimp[2] = new Keyframe(animation_Translation_Limp,
			animation_Speed_Limp); //mech limping speed.
		speedBlendCurveLimp = new AnimationCurve(keysLimp);
		Main.SetCurveLinear(speedBlendCurveLimp);

		// Walk keys over a 0 to 1 cycle: left goes 1 at 0, 0 at 0.033, -1 at 0.25, 0 at 0.5, 1 at
		// 0.75 and 1 at 1; right goes 0, 1 at 0.25, 1 at 0.5, 0 at 0.533, -1 at 0.75 and 0 at 1.
		Keyframe[] footStepCurve_walk_L_keys = new Keyframe[6];
		Keyframe[] footStepCurve_walk_R_keys = new Keyframe[6];
		footStepCurve_walk_L_keys[0] = new Keyframe(0, 1);
		footStepCurve_walk_L_keys[1] = new Keyframe(1f / 30f, 0.0f);
		footStepCurve_walk_L_keys[2] = new Keyframe(1f / 30f * 7.5f, -1);
		footStepCurve_walk_L_keys[3] = new Keyframe(1f / 2f, 0.0f);
		footStepCurve_walk_L_keys[4] = new Keyframe(1f / 2f + 1f / 30f * 7.5f, 1f);
		footStepCurve_walk_L_keys[5] = new Keyframe(1f, 1f);
		// ------
		footStepCurve_walk_R_keys[0] = new Keyframe(0, 0f);
		footStepCurve_walk_R_keys[1] = new Keyframe(1f / 30f * 7.5f, 1f);
		footStepCurve_walk_R_keys[2] = new Keyframe(1f / 2f, 1f);
		footStepCurve_walk_R_keys[3] = new Keyframe(1f / 2f + 1f / 30f, 0f);
		footStepCurve_walk_R_keys[4] = new Keyframe(1f / 2f + 1f / 30f * 7.5f, -1f);
		footStepCurve_walk_R_keys[5] = new Keyframe(1f, 0f);
		footStepCurve_walk_L = new AnimationCurve(footStepCurve_walk_L_keys);
		footStepCurve_walk_R = new AnimationCurve(footStepCurve_walk_R_keys);
		Main.SetCurveLinear(footStepCurve_walk_L);
		Main.SetCurveLinear(footStepCurve_walk_R);

		// Trot keys: left is 1 at 0, 0 at 0.033, -1 at about 0.117, 0 at 0.25, 1 at 0.75 and 1 at
		// 1; right uses times 0, 0.5, 0.533, 0.75, 1.25 and 1 with values 1, 0, -1, 0, 1 and 1.
		Keyframe[] footStepCurve_trot_L_keys = new Keyframe[6];
		Keyframe[] footStepCurve_trot_R_keys = new Keyframe[6];
		footStepCurve_trot_L_keys[0] = new Keyframe(0, 1);
		footStepCurve_trot_L_keys[1] = new Keyframe(1f / 30f, 0f);
		footStepCurve_trot_L_keys[2] = new Keyframe(1f / 30f * 3.5f, -1);
		footStepCurve_trot_L_keys[3] = new Keyframe(1f / 2f * 0.5f, 0.0f);
		footStepCurve_trot_L_keys[4] = new Keyframe(1f / 2f * 1.5f, 1f);
		footStepCurve_trot_L_keys[5] = new Keyframe(1f, 1f);

		footStepCurve_trot_R_keys[0] = new Keyframe(0, 1f);
		footStepCurve_trot_R_keys[1] = new Keyframe(1f / 2f, 0f);
		footStepCurve_trot_R_keys[2] = new Keyframe(1f / 2f + 1f / 30, -1f);
		footStepCurve_trot_R_keys[3] = new Keyframe(1f / 2f * 1.5f, 0f);
		footStepCurve_trot_R_keys[4] = new Keyframe(1f / 2f * 2.5f, 1f);
		footStepCurve_trot_R_keys[5] = new Keyframe(1f, 1f);
		footStepCurve_trot_L = new AnimationCurve(footStepCurve_trot_L_keys);
		footStepCurve_trot_R = new AnimationCurve(footStepCurve_trot_R_keys);
		Main.SetCurveLinear(footStepCurve_trot_L);
		Main.SetCurveLinear(footStepCurve_trot_R);

		// Each call returns null when the key is missing from the sound set, and the result is
		// stored without a check.
		footTestSound = QuickSoundLoad("soilDefault");
		sound_destroyed = QuickSoundLoad("mech_crushed");
		sound_powerup = QuickSoundLoad("mech_engine_up");
		sound_shutDown = QuickSoundLoad("mech_engine_down");
		sound_landing = QuickSoundLoad("mech_landing");
		sound_fallen = QuickSoundLoad("mech_falling");
		sound_flush = QuickSoundLoad("mech_flush_coolant");
		torsoCollider = torso.gameObject.AddComponent<BoxCollider>();
		// Mech3 and PM size the torso box from the ZNodeInstance bounding box when that component
		// exists, else the collider keeps its default size; UnMech3 uses half of torsoBox's size
		// and its center.
		switch (ChassisFromGame(chassis)) {
			case ChassisGame.Mech3:
			case ChassisGame.PM: {
				var zn = torsoPolygons.gameObject.GetComponent<ZNodeInstance>();
				if (zn != null) {
					torsoCollider.size = torsoPolygons.gameObject.GetComponent<ZNodeInstance>().zNode.object3D.bboxes.unk140
						.size;
					torsoCollider.center = torsoPolygons.gameObject.GetComponent<ZNodeInstance>().zNode.object3D.bboxes
						.unk140.center;
				}

				break;
			}
			case ChassisGame.UnMech3: {
				NewMechDFN ndn = reader.GetNewMechDFN(chassis);
				torsoCollider.size = ndn.torsoBox.size / 2;
				torsoCollider.center = ndn.torsoBox.center;
				break;
			}
		}

		// The Rigidbody goes on the movement node with rotation frozen, no gravity, and infinite
		// drag and angular drag.
		rBody = mNode.gameObject.AddComponent<Rigidbody>();

		rBody.isKinematic = false;
		rBody.constraints = RigidbodyConstraints.FreezeRotation;
		rBody.useGravity = false;
		rBody.angularDrag = Mathf.Infinity;
		rBody.drag = Mathf.Infinity;
		unitColliderManager = torso.gameObject.AddComponent<UnitColliderManager>();
		unitColliderManager.owner = unit;

		// Only criticals with dateValid are mounted, and each AMS among them gets its own
		// GameObject holding an AMS component linked to that critical.
		foreach (var critical in criticals) {
			if (critical.dateValid) {
				critical.MountIfWeapon();
				switch (critical.blueprint.specificType) {
					case CriticalBlueprint.SpecificType.AMS: {
						GameObject amsHolder = new GameObject("AMS");
						AMS amsComp = amsHolder.AddComponent<AMS>();
						amsComp.critical = critical;
						break;
					}
				}
			}
		}

		// Runs while _began is still false, so it computes speed without writing to mNode, though
		// it can switch MASC off when leg actuators are missing.
		UpdateEngineSpeed();
		betty = gameObject.AddComponent<Betty>();
		betty.SetOwner(this);
		cockpitSounds = new CockpitSounds(this);

		engineSound = torso.gameObject.AddComponent<AudioSource>();
		// A missing sound makes QuickSoundLoad return null, so .clip throws; the catch logs it and
		// the source still plays with no clip.
		try {
			engineSound.clip = QuickSoundLoad("mech_engine").clip; //Yes I allow a failsafe to this.
		} catch {
			Debug.LogError("Error loading sound file");
		}

		engineSound.spatialBlend = 1f;
		engineSound.loop = true;
		// The engine loop starts at volume 0 as a 3D source with no doppler.
		engineSound.volume = 0;
		engineSound.dopplerLevel = 0;
		engineSound.Play();

		// The jump jet source is set up the same way but is not started here.
		jumpJetSound = torso.gameObject.AddComponent<AudioSource>();
		try {
			jumpJetSound.clip = QuickSoundLoad("mech_jumpjet").clip;
		} catch {
			Debug.LogError("Error loading sound file");
		}

		jumpJetSound.spatialBlend = 1f;
		jumpJetSound.loop = true;
		jumpJetSound.dopplerLevel = 0;

		// Adds the mech to the shared list only once, even if it is already present.
		if (!Main.reader.mechs.Contains(this)) {
			Main.reader.mechs.Add(this);
		}

		torsoCollider.gameObject.layer = LayerMask.NameToLayer("Mech");

		//Must be defined as SECOND, to define 2nd state spot.
		cameraMode = CameraMode.ThirdHigh;
		//Must be defined as FIRST.
		cameraMode = CameraMode.First;

		// Player mechs power up 2 seconds later through Invoke, and each missing sensors, life
		// support or cockpit gets a dock entry with infinite duration.
		if (controlMode == UnitEntity.ControlMode.Player) {
			Invoke(nameof(AutoPowerup), 2F);
			if (variant.sensors == null) {
				HDock.AddEntry("Sensors not installed.", 0, Mathf.Infinity);
			}

			if (variant.lifeSupport == null) {
				HDock.AddEntry("Life support not installed.", 0, Mathf.Infinity);
			}

			if (variant.cockpit == null) {
				HDock.AddEntry("Cockpit not installed.", 0, Mathf.Infinity);
			}
		}
		
		headLight = new GameObject("HeadLightParent");
		GameObject headLight_go = new GameObject("Headlight");
		headLightComponent = headLight_go.AddComponent<Light>();
		headLightComponent.type = LightType.Spot;
		headLightComponent.range = 300;
		headLightComponent.spotAngle = 90;
		headLightComponent.shadows = LightShadows.Hard;
		headLightComponent.shadowNearPlane = 5F;
		headLightComponent.intensity = 0;
		headLightComponent.shadowResolution = UnityEngine.Rendering.LightShadowResolution.FromQualitySettings;
		headLightComponent.enabled = false;
		// Only non-player mechs get the flare from reader.prefabs[2].
		if (controlMode != UnitEntity.ControlMode.Player) {
			headLightComponent.flare = (reader.prefabs[2] as Flare);
		}

		// The light parent first snaps onto a firepoint: center then left torso for the Vulture,
		// head then center torso for the rest. If both lookups return null, fp.transform throws.
		switch (chassis) {
			case Chassis.Vulture: {
				Firepoint fp = NextAvailFirepoint(Critical.MechPart.TorsoC);
				if (fp == null) {
					fp = NextAvailFirepoint(Critical.MechPart.TorsoL);
				}

				headLight.transform.SetParent(fp.transform, false);
				break;
			}
			default:{
				Firepoint fp = NextAvailFirepoint(Critical.MechPart.Head);
				if (fp == null) {
					fp = NextAvailFirepoint(Critical.MechPart.TorsoC);
				}
				headLight.transform.SetParent(fp.transform, false);
				break;
			}
		}
		
		// Reparenting keeps the world position, so the light stays where the firepoint put it but
		// now follows the torso.
		headLight.transform.SetParent(torso);
		headLight_go.transform.SetParent(headLight.transform, false);
		// The self light sits 2 units behind the light parent, then moves under the torso keeping
		// that world position.
		GameObject selfLight_go = new GameObject("SelfLight");
		selfLight_go.transform.SetParent(headLight.transform, false);
		selfLight_go.transform.localPosition = new Vector3(0, 0, -2);
		selfLightComponent = selfLight_go.AddComponent<Light>();
		selfLightComponent.type = LightType.Point;
		selfLightComponent.range = 10;
		selfLightComponent.intensity = 0;
		selfLightComponent.enabled = false;
		selfLightComponent.shadows = LightShadows.None;
		selfLight_go.transform.SetParent(torso.transform);

		// The cockpit light is placed at the chassis camera position inside the cockpit and is lit
		// only for player mechs.
		var cockpitLight_go = new GameObject("CockpitLight");
		this.cockpitLightComponent = cockpitLight_go.AddComponent<Light>();
		cockpitLightComponent.range = 2f;
		cockpitLightComponent.intensity = 2f;
		cockpitLight_go.transform.SetParent(cockpit.transform, false);
		cockpitLight_go.transform.localPosition = this.DFN_CockpitCameraPos(this.chassis);
		cockpitLightComponent.enabled = controlMode == UnitEntity.ControlMode.Player;

		this.regCol = (new GameObject("Region collidee")).AddComponent<RegionCollidee>();
		this.regCol.trackedTransform = this.transform;

		// Restores the yaw saved at the start, and _began is set last so UpdateEngineSpeed starts
		// writing to mNode.
		mNode.ForceDirection(oldYeulerAngleRestore);
		_began = true;
	}

	/// <summary>
	/// Mech3 and PM use the definition's camera position, while UnMech3 returns the cockpit's own
	/// local position.
	/// </summary>
	private Vector3 DFN_CockpitCameraPos(Chassis chassis) {
		switch (ChassisFromGame(chassis)) {
			default:
				return this.mechDfn.attachCamera.desired_pos;
			case ChassisGame.UnMech3:
				return cockpit.localPosition;
		}
	}

	/// <summary>
	/// The Catapult uses a fixed 1.2 deceleration instead of its definition value.
	/// </summary>
	private float DFN_DecclRate(Chassis chassis) {
		switch (chassis) {
			case Chassis.Catapult:
				return 1.2f;
			default:
				return this.mechDfn.decel_rate;
		}
	}

	/// <summary>
	/// The Catapult uses a fixed 0.6 acceleration instead of its definition value.
	/// </summary>
	private float DFN_AccelRate(Chassis chassis) {
		switch (chassis) {
			case Chassis.Catapult:
				return 0.6f;
			default:
				return this.mechDfn.accel_rate;
		}
	}

	/// <summary>
	/// Called by name through Invoke from SetUp for player mechs.
	/// </summary>
	void AutoPowerup() {
		power = true;
	}

	
    public bool tc {
        // True only when a TC is installed and functional.
        get { return variant.tc != null && variant.tc.functional; }
    }

    /// <summary>
    /// The setter only changes the state when MASC is installed and functional. The engage sound
    /// plays only on a change from off to on, for a player mech with a Betty. For a broken MASC the
    /// value is ignored, and with no MASC the cache is cleared.
    /// </summary>
    public bool mascEngaged {
	    set {
		    if (variant.masc != null) {
			    if (variant.masc.functional) {
				    if (variant.masc.mascEngaged != value) {
					    if (value) {
						    if (betty != null) {
							    if (controlMode == UnitEntity.ControlMode.Player)
								    betty.Play(betty.snd_mascEngaged);
						    }
					    }
				    }
				    variant.masc.mascEngaged = value;
			    }
			    _mascEngaged = variant.masc.mascEngaged;
		    } else {
			    _mascEngaged = false;
		    }
	    }
	    // The getter always reads the installed MASC, or gives false when none is installed, and
	    // refreshes _mascEngaged as it goes.
	    get {
		    bool s = _mascEngaged;
		    if (variant.masc != null) {
			    s = variant.masc.mascEngaged;
		    } else {
			    s = false;
		    }

		    _mascEngaged = s;
		    return s;
	    }
    }

    public static float WalkSpeed(int engineRate, float tonnage) {
	    // The int rate divided by a float tonnage gives a float quotient: rate 300 at 60 tons
	    // gives 5 × 10.8 = 54.
	    return engineRate / tonnage * 10.8f;
    }

    public static float RunSpeed(int engineRate, float tonnage) {
	    // The quotient times 1.5 is rounded up before scaling: 300 and 60 tons give 7.5, then 8,
	    // then 86.4.
	    return Mathf.Ceil(engineRate / tonnage * 1.5f) * 10.8f;
    }

    public void UpdateEngineSpeed() {
        // Does nothing when no engine is installed.
        switch (variant.engine) {
            case null:
                break;
            default:
	            float temporarySpeed = 0;

	            // Holds the MASC state read before the leg check below can turn MASC off, and it
	            // is this value that later picks the 2x multiplier.
	            bool masc_engaged = mascEngaged;
	            
	            
	            float ratio = 0f;

	            if (variant.armorType != null) {
		            // When the armor's customInt2 is 3, ratio becomes 16.2; otherwise ratio stays
		            // 0 and the speed is left unchanged below.
		            if (variant.armorType.blueprint.customInt2 == 3) {
			            ratio = 16.2f;
		            }
	            }

	            // Each leg has 4 actuator slots, and every missing one costs a penalty equal to
	            // tonnage. At 60 tons with 3 left and 4 right, the penalty is 60.
	            int legsNo = 4;

	            legsNo -= leftLegActuators;
	            int legsNoR = 4;
	            legsNoR -= rightLegActuators;
	            float legsPenalty = 0;
	            legsPenalty = tonnage * (legsNo + legsNoR);

	            bool leftLegAssumedOK = leftLegOK;
	            bool rightLegAssumedOK = rightLegOK;
	            // Once any actuator is missing, each leg counts as working only through its hip
	            // actuator and not being blown off, and MASC is forced off.
	            if (legsNo > 0 || legsNoR > 0) {
		            leftLegAssumedOK = hipActuatorL.functional && !variant.legLblownOff;
		            rightLegAssumedOK = hipActuatorR.functional && !variant.legRblownOff;
		            
		            if (this.mascEngaged) {
			            this.mascEngaged = false;
		            }
	            }

	            int effectiveEngineRate = variant.engine.engineRate;
	            // Each failed leg removes half the engine rate, truncated to an integer: with 300,
	            // one bad leg leaves 150 and two leave 0.
	            int effectiveRateSlice = (int)(effectiveEngineRate / 2f);
	            if (!leftLegAssumedOK) {
		            effectiveEngineRate -= effectiveRateSlice;
	            }

	            if (!rightLegAssumedOK) {
		            effectiveEngineRate -= effectiveRateSlice;
	            }
	            
	            // After the penalty, the rate is clamped to between tonnage and 500. With engine
	            // 300, 60 tons and a penalty of 60, 240 gives a run speed of 6 × 10.8 = 64.8.
	            temporarySpeed = RunSpeed(Mathf.Clamp(effectiveEngineRate - (int)(legsPenalty), (int) tonnage, 500), tonnage);
	            
				// With MASC, speed becomes twice a walk speed reduced by walk × ratio / run, and
				// ratio becomes reduced walk over plain walk. With ratio 0, engine 300 and 60
				// tons, the result is 108 with ratio 1. Without MASC, ratio is subtracted from the
				// run speed and becomes new speed over old.
				if (mascEngaged) {
					float oldWalk = WalkSpeed(effectiveEngineRate, this.tonnage);
					float defaultWalk = oldWalk;
					

					oldWalk -= (oldWalk * ratio) / temporarySpeed;//temporarySpeed is run by value, since we don't have walk anymore.
																	//ratio is the MASC min speed value.
					temporarySpeed = oldWalk * 2f;
					ratio = oldWalk / defaultWalk;
				} else {
					float oldRun = temporarySpeed;

					temporarySpeed -= ratio;
					
					ratio = temporarySpeed / oldRun;
				}
	            
	            // Conversion from km/h to m/s: 86.4 becomes 24. Top speeds move toward the target
	            // by 8 × deltaTime per call, so repeated calls ease into a new limit.
	            if (_began) {
		            temporarySpeed *= 0.277778f; //KPH to MPS. Works.
		            float b = Time.deltaTime * 8f; //Speed change power.
		            this.topSpeedLimit = temporarySpeed;
		            mNode.topForwardSpeed = Mathf.MoveTowards(mNode.topForwardSpeed, temporarySpeed, b);
		            mNode.topBackwardSpeed = Mathf.MoveTowards(mNode.topBackwardSpeed, -temporarySpeed * 0.7f, b);
		            var accSpeedMul = 1f;


		            if (masc_engaged) {
			            accSpeedMul = 2f;
		            }

		            // Rates are rebuilt from the chassis each call before the multipliers, so
		            // repeated calls do not compound them.
		            float gValue = 3.6F; //g value for mech.
		            
		            mNode.acceleration = DFN_AccelRate(chassis) * gValue;
		            mNode.deceleration = DFN_DecclRate(chassis) * gValue;
		            mNode.unit = unit;
		            
		            float chasClampupperRate = 3.39F;
		            float chasClamplowerRate = 1.8F;
		            float chasTurnRate = DFN_MaxTurnRate(chassis);
		            
		            //just some legacy things to clamp in bounds.
		            float maxTurnSpeed = Main.Remap(chasTurnRate, 
			            chasClampupperRate,
			            chasClamplowerRate,45f,33.75f);	
		            
		            // The turn rate is remapped using the endpoint pairs 3.39 to 45 and 1.8 to
		            // 33.75; turning acceleration is twice that speed and turning deceleration
		            // equals it.
		            mNode.maxTurningSpeed = maxTurnSpeed;
		            
		            mNode.turningAcceleration = maxTurnSpeed * 2f;
		            mNode.turningDeceleration = maxTurnSpeed;
		            
		            // MASC doubles all five rates, then ratio scales all five, so a ratio under 1
		            // from the armor rule slows turning as well.
		            mNode.acceleration *= accSpeedMul;
		            mNode.deceleration *= accSpeedMul;
		            mNode.maxTurningSpeed *= accSpeedMul;
		            mNode.turningAcceleration *= accSpeedMul;
		            mNode.turningDeceleration *= accSpeedMul;
		            
		            mNode.acceleration *= ratio;
		            mNode.deceleration *= ratio;
		            mNode.maxTurningSpeed *= ratio;
		            mNode.turningAcceleration *= ratio;
		            mNode.turningDeceleration *= ratio;
	            }

	            break;
        }
    }

    /// <summary>
    /// UnMech3 reads its turn rate from NewMechDFN, and every other chassis reads mechDfn.
    /// </summary>
    private float DFN_MaxTurnRate(Chassis chassis) {
	    switch (ChassisFromGame(chassis)) {
		    case ChassisGame.UnMech3:
			    return reader.GetNewMechDFN(chassis).maxTurnRate;
		    default:
			    return mechDfn.max_turn_rate;
	    }
    }

    /// <summary>
    /// Looks up subfolder/key in the static cache. On a miss it scans the first sound definition
    /// set under that subfolder, takes the first pair whose name matches, loads the file by its
    /// name without extension, and caches it. An unknown key returns null and is not cached, so
    /// each later call scans again.
    /// </summary>
    public static ZSound QuickSoundLoad(string key, string subfolder = "SETS/mech") {
        ZSound ret = null;
        if (!Mech.cachedSounds.TryGetValue(subfolder + "/" + key, out ret)) {
            string filename = null;
            SimpleJSON.JSONNode set = ZMechDFN.ZRDnode(Main.reader.mainReaderSoundDefs[0], subfolder);
            foreach (SimpleJSON.JSONNode pair in set) {
                if (pair[0] == key) {
                    filename = Path.GetFileNameWithoutExtension(pair[1]);
                    break;
                }
            }

            if (filename != null) {
                ret = ZSound.FromFile(filename);
                Mech.cachedSounds.Add(subfolder + "/" + key, ret);
            }
        }

        return ret;
    }
}
