/*
 * Holds the static chassis lookups and the per-unit property logic of a mech. The static part maps
 * each chassis to a tech level and an introduction year, decides whether a team can identify a
 * chassis, and loads or caches a chassis's definition and 3D model from the reader's data. On each
 * instance, the property setters act only when a value actually changes. The state setter toggles
 * the torso collider, gates getting up, plays voice lines, shows the HUD death messages, updates
 * the network scores and sends trigger packets. Other setters handle foot landings, camera views,
 * torso lock and weapon selection, and Start hands off to SetUp.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Mech3DotNet.Types.Gamez;
using Mech3DotNet.Types.Gamez.Mechlib;
using Mech3AxInterop;

using Input = UnityEngine.Input;
using Object = UnityEngine.Object;

public partial class Mech : MonoBehaviour {
	
	/// <summary>
	/// Any chassis without a case falls to the default and counts as Sphere tech, so BlackHawkSd,
	/// BlackHawkKU and ClintIS are Sphere here even though Blackhawk and Clint are Clan.
	/// </summary>
	public static CriticalBlueprint.Tech ChasTech(Mech.Chassis id){
		switch(id){
			case Mech.Chassis.Annihilator: return CriticalBlueprint.Tech.Sphere;
			case Mech.Chassis.Avatar: return CriticalBlueprint.Tech.Sphere; //FW-MBT-08 Avatar
			case Mech.Chassis.Bushwacker: return CriticalBlueprint.Tech.Sphere;
			case Mech.Chassis.Champion: return CriticalBlueprint.Tech.Sphere;
			case Mech.Chassis.Atlas: return CriticalBlueprint.Tech.Sphere;
			case Mech.Chassis.Firefly: return CriticalBlueprint.Tech.Sphere;
			case Mech.Chassis.Orion: return CriticalBlueprint.Tech.Sphere;
			case Mech.Chassis.Owens: return CriticalBlueprint.Tech.Sphere;
			case Mech.Chassis.Strider: return CriticalBlueprint.Tech.Sphere;
			case Mech.Chassis.Sunder: return CriticalBlueprint.Tech.Sphere;
			case Mech.Chassis.Awesome: return CriticalBlueprint.Tech.Sphere;
			case Mech.Chassis.Centurion: return CriticalBlueprint.Tech.Sphere;
			case Mech.Chassis.Catapult: return CriticalBlueprint.Tech.Sphere;
			case Mech.Chassis.Raven: return CriticalBlueprint.Tech.Sphere;
			case Mech.Chassis.Hollander: return CriticalBlueprint.Tech.Sphere;
			case Mech.Chassis.Blackhawk: return CriticalBlueprint.Tech.Clan;
			case Mech.Chassis.Cauldron: return CriticalBlueprint.Tech.Clan;
			case Mech.Chassis.Daishi: return CriticalBlueprint.Tech.Clan;
			case Mech.Chassis.Madcat: return CriticalBlueprint.Tech.Clan;
			case Mech.Chassis.Puma: return CriticalBlueprint.Tech.Clan;
			case Mech.Chassis.Shadowcat: return CriticalBlueprint.Tech.Clan;
			case Mech.Chassis.Supernova: return CriticalBlueprint.Tech.Clan;
			case Mech.Chassis.Thor: return CriticalBlueprint.Tech.Clan;
			case Mech.Chassis.Vulture: return CriticalBlueprint.Tech.Clan;
			case Mech.Chassis.Clint: return CriticalBlueprint.Tech.Clan;
			case Mech.Chassis.Masakari: return CriticalBlueprint.Tech.Clan;
			case Mech.Chassis.Ryoken: return CriticalBlueprint.Tech.Clan;
			case Mech.Chassis.Loki: return CriticalBlueprint.Tech.Clan;
			default: return CriticalBlueprint.Tech.Sphere;
		}
	}
	
	/// <summary>
	/// Returns a fixed in-universe year for each chassis, and 3015 for any chassis not listed.
	/// </summary>
	public static int ChasYear(Mech.Chassis id){
		switch(id){
			case Mech.Chassis.Annihilator: return 3005;
			case Mech.Chassis.Bushwacker: return 3053;
			case Mech.Chassis.Champion: return 2602;
			case Mech.Chassis.Atlas: return 2755;
			case Mech.Chassis.Firefly: return 2790;
			case Mech.Chassis.Orion: return 2525;
			case Mech.Chassis.Owens: return 3056;
			case Mech.Chassis.Strider: return 3056;
			case Mech.Chassis.Sunder: return 3056;
			case Mech.Chassis.Avatar: return 3056;
			case Mech.Chassis.Awesome: return 2665;
			case Mech.Chassis.Centurion: return 2801;
			case Mech.Chassis.Catapult: return 2561;
			case Mech.Chassis.Raven: return 3024; //date from Mech2Ebl
			case Mech.Chassis.Hollander: return 3054; //date from Mech2Ebl
			case Mech.Chassis.BlackHawkSd: return 3073; //unknown date
			case Mech.Chassis.BlackHawkKU: return 3055; //unknown date
			case Mech.Chassis.ClintIS: return 2507; //unknown date
			case Mech.Chassis.Blackhawk: return 2870;
			case Mech.Chassis.Cauldron: return 3049;
			case Mech.Chassis.Daishi: return 3010;
			case Mech.Chassis.Madcat: return 2945;
			case Mech.Chassis.Shadowcat: return 3003;
			case Mech.Chassis.Supernova: return 2846;
			case Mech.Chassis.Thor: return 2872;
			case Mech.Chassis.Puma: return 3010; //in-name only
			case Mech.Chassis.Vulture: return 2963;
			case Mech.Chassis.Clint: return 2842;
			case Mech.Chassis.Masakari: return 2999;
			case Mech.Chassis.Ryoken: return 2930;
			case Mech.Chassis.Loki: return 2926;
			default: return 3015;
		}
	}
	
	/// <summary>
	/// Clan teams and the team whose short name is "comstar" recognise every chassis. Any other
	/// team recognises Sphere chassis at any year, and Clan chassis only after 3050. For example,
	/// an Inner Sphere team looking at a Madcat gets false in 3050 and true in 3051.
	/// </summary>
	public static bool CanIDMech(IFF team, Mech.Chassis mech, int year){
		CriticalBlueprint.Tech techMinimum = ChasTech(mech);
		switch(team.teamType){
			case IFF.TeamType.Clan: return true;
			default:
				switch(team.shortName){
					case "comstar":
						return true;
					default:
						// The comparison is strictly greater than, so the year 3050 itself still
						// hides Clan designs.
						if (techMinimum == CriticalBlueprint.Tech.Clan && year > 3050){
							//cool/helps with variants like Cataphract CTF-3XO-L prototype
							//the teams don't only upgrade, past ones might equip the advanced version
							return true;
						}
						return techMinimum == CriticalBlueprint.Tech.Sphere;
				}
		}
	}
	
	/// <summary>
	/// The year always comes from Main.year, not from the chassis.
	/// </summary>
	public static string ChassisDesignation(Mech.Chassis chassis, IFF team){
		int gameYear = Main.year;
		IFF.TeamType teamType = team.teamType;
		bool canUse = CanIDMech(team, chassis, gameYear);
		if (canUse){
			return ChassisLoreName(chassis, teamType);
		} else {
			// Unrecognised chassis show "???", except the Madcat, which shows one of two partial
			// names.
			switch(chassis){
				case Mech.Chassis.Madcat:
					// The integer overload of Random.Range excludes its maximum, so the result is
					// 0 or 1 and each name has an even chance.
					if (UnityEngine.Random.Range(0, 2) == 0){
						return "MAD";
					} else {
						return "CAT";
					}
			}
			return "???";
		}
	}
	
	// begin Unit
	
	public Mech.State state {
		get {
			return _state;
		}
		set {
			// The transition side effects run only on a real change; assigning the current state
			// just rewrites _state at the end.
			if (_state != value) {
				// The torso collider is enabled only while in Motion and disabled in every other
				// state.
				if (value != State.Motion){
					torsoCollider.enabled = false;
				} else {
					torsoCollider.enabled = true;
				}
				switch (value) {
					case Mech.State.Motion:
						if (controlMode == UnitEntity.ControlMode.Player) {
							// The gyro-OK line plays only when the player's mech goes from GetUp
							// back to Motion.
							if (_state == State.GetUp) {
								betty.Play(betty.snd_gyro_ok);
							}
						}
						break;
					case Mech.State.Fallen:
						if (controlMode == UnitEntity.ControlMode.Player) {
							betty.Play(betty.snd_gyro_overload);
						}
						break;
					case Mech.State.GetUp:
						bool execute = false;
						if (isLocalOrPlayer) {
							// This condition is true when at least one leg is OK, so the else
							// branch is reached only when both legs are not OK.
							if (leftLegOK ^ rightLegOK || leftLegOK && rightLegOK) {
								if (myAnimator.customTimer >= 1f) {
									execute = true;
								}
							} else {
								// If there's something wrong with either leg, but not the other, or both...
								// Disqualify the state transition, since it fills the purpose of legsWrecked
								if (controlMode == UnitEntity.ControlMode.Player) {
									HDock.AddEntry("Leg actuator malfunction.", 2f, float.PositiveInfinity);
								}
							}
						} else {
							// Units that are neither local nor player-controlled skip the leg and
							// timer checks and always get up.
							execute = true;
						}
						// The get-up handling applies only when leaving Fallen; from any other
						// state, GetUp is stored as given.
						if (_state == State.Fallen) {
							if (execute) {
								// The animator switches to a get-up pose only once customTimer
								// reaches 1. Below that, value stays GetUp, but no get-up
								// animation is started.
								if (myAnimator.customTimer >= 1f) {
									// well play the get up with corresponding direction
									if (myAnimator.state == CustomAnimator.State.FallenForward) {
										myAnimator.state = CustomAnimator.State.GetUpForward;
									} else if (myAnimator.state == CustomAnimator.State.FallenBackward) {
										myAnimator.state = CustomAnimator.State.GetUpBackward;
									} else {
										// 'accidental' state?
										value = _state; // disqualify change
									}
								}
								// A networked local player tells the other clients about the
								// get-up whenever execute is true, even if the timer check above
								// skipped the animation.
								if (networkedLocalPlayer){
									netBench.SendReliableFile(
										unit.Network_TriggerPacket(NetWrapper.DataType.GetUp)
									);
								}
							} else {
								value = _state; // disqualify change
							}
						}
						break;
					case Mech.State.Destroyed:
						// The player's own mech announces the kill when the destroyed unit is
						// hostile to the player's team.
						Mech bettyCheck = Main.reader.playerMech;
						if (bettyCheck != null) {
							if (iff.IsEnemy(bettyCheck.iff)) {
								bettyCheck.betty.Play(betty.snd_targetDestroyed);
							}
						}
						// HUD hint on who killed you
						if (networkedLocalPlayer && controlMode == UnitEntity.ControlMode.Player){
							UnitEntity lastHit_ = lastHit;
							//The lastHit condition here makes it suicide
							if ((lastHit_ != null) && (lastHit_.controlMode != UnitEntity.ControlMode.Player)){
								// The message depends first on the victim's team type and then on
								// the killer's; pairs without a case add no HUD entry.
								switch(iff.teamType){
									case IFF.TeamType.Clan:
										switch(lastHit_.iff.teamType){
											//Freeborn just killed someone of the home team
											case IFF.TeamType.InnerSphere:
											case IFF.TeamType.Mercenary:
											case IFF.TeamType.Pirate:
												HDock.AddEntry(lastHit_.iff.demonym +" freeborn trash "+ lastHit_.pilotName +" just defeated you.", 0f, float.PositiveInfinity);
												if (UnityEngine.Random.Range(0, 2) == 0) {
													HDock.AddEntry("You've disgraced your bloodline.", 0f, float.PositiveInfinity);
												} else {
													HDock.AddEntry("Dezgra protocol initiated.", 0f, float.PositiveInfinity);
												}
												break;
											//Clan killed you
											case IFF.TeamType.Clan:
												HDock.AddEntry("Clanner "+ lastHit_.pilotName +" defeated you.", 0f, float.PositiveInfinity);
												HDock.AddEntry("You fell in honorable combat.", 0f, float.PositiveInfinity);
											break;
										}
									break;
									case IFF.TeamType.InnerSphere:
										switch(lastHit_.iff.teamType){
											case IFF.TeamType.Mercenary:
												HDock.AddEntry("You've been wrecked by "+ lastHit_.iff.demonym +" "+ lastHit_.pilotName, 0f, float.PositiveInfinity);
											break;
											case IFF.TeamType.InnerSphere:
												HDock.AddEntry("You've been defeated by "+ lastHit_.pilotName, 0f, float.PositiveInfinity);
											break;
											case IFF.TeamType.Pirate:
												HDock.AddEntry("You've been defeated by some punk named "+ lastHit_.pilotName, 0f, float.PositiveInfinity);
											break;
											case IFF.TeamType.Clan:
												HDock.AddEntry("Comstar message: You should've paid your phone bill.", 0f, float.PositiveInfinity);
												HDock.AddEntry("Clanner "+ lastHit_.pilotName +" defeated you.", 0f, float.PositiveInfinity);
											break;
										}
										if (iff.teamType == IFF.TeamType.Mercenary)
											HDock.AddEntry("You will never retire like this...", 0f, float.PositiveInfinity);
									break;
									case IFF.TeamType.Pirate:
										switch(lastHit_.iff.teamType){
											case IFF.TeamType.Mercenary:
												HDock.AddEntry("Capitalist scum "+ lastHit_.pilotName +" just wrecked you.", 0f, float.PositiveInfinity);
											break;
											case IFF.TeamType.InnerSphere:
												HDock.AddEntry(lastHit_.iff.demonym +" spheroid snob "+ lastHit_.pilotName +" just owned you.", 0f, float.PositiveInfinity);
											break;
											case IFF.TeamType.Clan:
												HDock.AddEntry("Comstar message: You should've paid that commission in time.", 0f, float.PositiveInfinity);
												HDock.AddEntry("Some furry named "+ lastHit_.pilotName +" destroyed you.", 0f, float.PositiveInfinity);
											break;
											case IFF.TeamType.Pirate:
												HDock.AddEntry(lastHit_.pilotName +" just dumped a whole salvo of salt on you.", 0f, float.PositiveInfinity);
											break;
										}
									break;
								}
							} else {
								HDock.AddEntry("Your mech doesn't like you. Or the other way around.", 0f, float.PositiveInfinity);
							}
							// The respawn timer is set whichever message branch ran.
							respawnTimer = 5f;
						}
						// The explosion is first placed at the cockpit origin (local position
						// zero) and then moved under torsoPolygons while keeping its world
						// position. This keeps it visible after the camera change below, because
						// that change deactivates the cockpit object.
						GameObject explosion = ParticleMachine.QuickFire(30.0f);
						explosion.transform.SetParent(cockpit, false);
						explosion.transform.localPosition = Vector3.zero;
						explosion.transform.SetParent(torsoPolygons);
						// `state` still returns the previous value here, because _state is only
						// assigned at the end, so a mech destroyed while Fallen keeps its fallen
						// pose.
						if (state != State.Fallen){
							myAnimator.state = CustomAnimator.State.Collapsed;
						}
						// A first-person view is replaced on destruction: Clan pilots switch to
						// ThirdSide, and all others switch to Ejected, which starts the ejection
						// thrusters in the cameraMode setter.
						if (cameraMode == Mech.CameraMode.First) {
							if (iff.teamType == IFF.TeamType.Clan){
								cameraMode = Mech.CameraMode.ThirdSide;
							} else {
								cameraMode = Mech.CameraMode.Ejected;
							}
						}
						if (sound_destroyed != null) {
							AudioSource.PlayClipAtPoint(sound_destroyed.clip, torso.position, reader.soundVolume);
						}
						// The local player broadcasts its destruction and raises both of its own
						// defeat counters by one, reading their current values from customInt2 and
						// customInt6.
						if (networkedLocalPlayer){
							netBench.SendReliableFile(
								unit.Network_TriggerPacket(NetWrapper.DataType.Destroyed)
							);
							//Un-score if destroyed
							NetBenchClient me = null;
							reader.network.clients.TryGetValue(reader.network.myClientID, out me);
							if (me != null){
								//Local raises unless the game changes it, which it doesn't
								reader.netBenchWrapper.SetMyDefeats(me.customInt2 + 1);
								reader.netBenchWrapper.SetMyDefeatsLocal(me.customInt6 + 1);
							}
						} else if (remoteAIorOnlinePlayer){
							UnitEntity lastHit_ = lastHit;
							if (lastHit_ != null){
								if (lastHit_ != this){
									if (lastHit_.controlMode == UnitEntity.ControlMode.Player){
										NetBenchClient me = null;
										reader.network.clients.TryGetValue(reader.network.myClientID, out me);
										if (me != null){
											//Local raises unless the game changes it, which it doesn't
											reader.netBenchWrapper.SetMyScore(me.customInt1 + 1);
											reader.netBenchWrapper.SetMyScoreLocal(me.customInt5 + 1);
										}
									}
								}
							}
						}
						RemoveAllThreat();
						break;
				}
			}
			// _state is assigned last so every check in the switch above can still compare against
			// the previous state.
			_state = value;
		}
	}
	
	// - end Unit
	
	// begin BattleMech

	private float footR_stepDown {
		get {
			return _footR_stepDown;
		}
		set {
			if (value != _footR_stepDown) {
				// A foot lands when stepDown crosses from zero or above to below zero. The landing
				// sound plays once, and the planted rotation aligns the foot's forward with the
				// ground slope normal as up. For example, 0.1 then -0.02 plants the foot; a
				// further -0.05 does nothing; a later 0.01 lifts it.
				if (value < 0f && _footR_stepDown >= 0f) {
					// foot hit
					if (!footR_planted) {
						footR_planted = true;
						if (footTestSound != null) {
							AudioSource.PlayClipAtPoint(
								footTestSound.clip,
								rFoot.position,
								0.5f * reader.soundVolume);
						}
						footR_plantedRot = Quaternion.LookRotation(
							rFoot.forward,
							mNode.slopeNormal);
					}
				} else if (value >= 0f && _footR_stepDown < 0f) {
					if (footR_planted == true) {
						footR_planted = false;
					}
				}
			}
			_footR_stepDown = value;
		}
	}

	private float footL_stepDown {
		get {
			return _footL_stepDown;
		}
		set {
			// See footR_stepDown for explanation
			if (value != _footL_stepDown) {
				// Same crossing rules as the right foot, using the left foot's position and flags.
				if (value < 0f && _footL_stepDown >= 0f) {
					if (!footL_planted) {
						footL_planted = true;
						if (footTestSound != null) {
							AudioSource.PlayClipAtPoint(
								footTestSound.clip,
								lFoot.position,
								0.5f * reader.soundVolume);
						}
						footL_plantedRot = Quaternion.LookRotation(
							lFoot.forward,
							mNode.slopeNormal);
					}
				} else if (value >= 0f && _footL_stepDown < 0f) {
					if (footL_planted == true) {
						footL_planted = false;
					}
				}
			}
			_footL_stepDown = value;
		}
	}

	public UnitEntity.ControlMode controlMode {
		get {
			return unit.controlMode;
		}
		set {
			unit.controlMode = value;
		}
	}

	public Mech.CameraMode cameraMode {
		get {
			return _cameraMode;
		}
		set {
			// The cockpit object is active only in First view. For the player's mech, the torso
			// mesh is hidden while the cockpit is shown and shown again otherwise.
			if (value != _cameraMode) {
				if (cockpit != null) {
					if (value == CameraMode.First) {
						cockpit.gameObject.SetActive(true);
						if (controlMode == UnitEntity.ControlMode.Player) torsoMesh.enabled = false;
					} else {
						cockpit.gameObject.SetActive(false);
						if (controlMode == UnitEntity.ControlMode.Player) torsoMesh.enabled = true;
					}
					// Ejecting resets camEjectAccel to 1 and attaches a thruster trail one unit
					// below the main camera, which is removed after 10 seconds. This only happens
					// when the mech has a cockpit.
					if (value == Mech.CameraMode.Ejected) {
						camEjectAccel = 1f;
						var thrusters = ParticleMachine.QuickMissileTrail();
						thrusters.transform.SetParent(Camera.main.transform);
						thrusters.transform.localPosition = Vector3.down;
						Destroy(thrusters, 10f);
					}
				}
				// For mechs not controlled by the player, leaving First view clears the headlight
				// flare, and entering First view assigns the flare prefab from reader.prefabs[2].
				if (controlMode != UnitEntity.ControlMode.Player) {
					if (headLightComponent != null) {
						// we don't want the camera mode 'flare' to affect light we're not seeing anymore
						if (_cameraMode == CameraMode.First) {
							headLightComponent.flare = null;
						} else {
							// we do want the camera mode 'flare' to affect light we can see above the head now
							if (value == CameraMode.First) {
								headLightComponent.flare = reader.prefabs[2] as Flare;
							}
						}
					}
				}
			}
			_cameraMode = value;
		}
	}

	/// <summary>
	/// Toggle.
	/// </summary>
	/// <value><c>true</c> if torso twist lock; otherwise, <c>false</c>.</value>
	public bool torsoTwistLock {
		get {
			return _torsoTwistLock;
		}
		set {
			// Locking remembers the current mouse position. Unlocking moves the cursor and the
			// reticle's saved position back to it, so the aim returns to where it was before the
			// lock.
			if (value != _torsoTwistLock) {
				if (value) {
					_torsoLock_mousePosition = Main.mousePosition;
				} else {
					MouseWrapper.SetMouse(_torsoLock_mousePosition);
					ui.reticle.savedMousePosition = _torsoLock_mousePosition;
				}
				_torsoTwistLock = value;
			}
		}
	}
	
	public Transform torsoPolygons {
		get {
			return _torsoPolygons;
		}
	}
	public MeshRenderer torsoMesh {
		get {
			return _torsoMesh;
		}
	}
	
	/// <summary>
	/// The lowercase chassis name is computed once and cached, so a later change of chassis would
	/// not update it.
	/// </summary>
	private string chassisCodename {
		get {
			if (_chassisCodename == null) {
				_chassisCodename = chassis.ToString().ToLowerInvariant();
			}
			return _chassisCodename;
		}
	}
	
	public Transform aimPoint {
		get {
			return unit.aimPoint;
		}
	}

	public GameObject aimedObject {
		get {
			return _aimedObject;
		}
		set {
			// A new aimed object refreshes the cached ZAnimDefRefNode; setting null clears that
			// cache.
			if (_aimedObject != value) {
				aimedZAnimRef = null;
				if (value != null) {
					aimedZAnimRef = value.GetComponent<ZAnimDefRefNode>();
				}
				_aimedObject = value;
			}
		}
	}

	public UnitEntity.FireMode fireMode {
		get {
			return unit.fireMode;
		}
		set {
			unit.fireMode = value;
		}
	}
	
	public Weapon currentWeapon {
		get {
			return variant.currentWeapon;
		}
		set {
			// A networked local player sends the new weapon as its dictionary key. The search
			// compares by reference and the last matching key wins; a weapon not in the dictionary
			// sends nothing. The local selection is applied in every case.
			if (networkedLocalPlayer){
				if (value != variant.currentWeapon){
					// Convert to int using the dictionary
					int index = -1;
					foreach(KeyValuePair<int, Weapon> pair in weapons){
						if (pair.Value == value){
							index = pair.Key;
						}
					}
					if (index != -1){
						NetBenchPacket packet = unit.Network_IntPacket(NetWrapper.DataType.WeapSelect, index);
						netBench.SendReliableFile(packet);
					}
				}
			}
			variant.currentWeapon = value;
		}
	}
	
	/// <summary>
	/// Only a powered, undestroyed player mech reacts. It cuts any cockpit sound to play the
	/// selection click and cancels a pending announcement. If the bettyWeapons setting is on, it
	/// silences Betty and starts a new delayed announcement, so rapid switching only voices the
	/// last choice.
	/// </summary>
	private void NewWeaponSelect_Say(Weapon newG){
		if (controlMode == UnitEntity.ControlMode.Player){
			if (power && state != State.Destroyed){
				if (cockpitSounds.source.isPlaying) {
					cockpitSounds.Stop();
				}
				cockpitSounds.Play(cockpitSounds.mechlab_move);
				if (changeWeaponSay_rutine != null) {
					StopCoroutine(changeWeaponSay_rutine);
					changeWeaponSay_rutine = null;
				}
				if (reader.quickSettings.bettyWeapons) {
					betty.Stop();
					changeWeaponSay_rutine = StartCoroutine(ChangeWeapon_Say(newG));
				}
			}
		}
	}
	
	/// <summary>
	/// Selected weapon group.
	/// </summary>
	/// <value>The weapon group.</value>
	public Critical.Group weaponGroup {
		get {
			return unit.weaponGroup;
		}
		set {
			unit.weaponGroup = value;
		}
	}
	
	/// <summary>
	/// After a 0.25 s delay, this collects the distinct voice clips of the weapons whose group bits
	/// overlap newG. It skips a clip equal to the one just read, updating lastBettySound per
	/// weapon. The first clip plays at once and the rest are queued. For example, weapons with
	/// clips X, X, Y give X played, then Y queued.
	/// </summary>
	IEnumerator ChangeGroup_Say(Critical.Group newG) {
		yield return new WaitForSeconds(0.25f);
		int c = 0;
		List<ZSound> sounds = new List<ZSound>();
		foreach (Weapon w in weapons.Values) {
			if ((w.crit.group & newG) != 0) {
				if (w.crit.bettySound != null) {
					if (lastBettySound == w.crit.bettySound) {
						// already read
						continue;
					} else {
						lastBettySound = w.crit.bettySound;
						if (!sounds.Contains(w.crit.bettySound)){
							sounds.Add(w.crit.bettySound);
						}
					}
				}
			}
		}
		foreach (ZSound sound in sounds){
			betty.Play(sound, 0, toQue: c > 0);
			c += 1;
		}
		changeGroupSay_rutine = null;
		yield return null;
	}
	/// <summary>
	/// After the same 0.25 s delay, the clip is voiced only if it differs from the last one read,
	/// so re-selecting the same weapon type stays silent.
	/// </summary>
	IEnumerator ChangeWeapon_Say(Weapon w) {
		yield return new WaitForSeconds(0.25f);
		if (w.crit.bettySound != null) {
			if (lastBettySound == w.crit.bettySound) {
				// already read
			} else {
				lastBettySound = w.crit.bettySound;
				betty.Play(w.crit.bettySound);
			}
		}
		changeWeaponSay_rutine = null;
		yield return null;
	}

	public Dictionary<int, Weapon> weapons {
		get {
			return variant.weapons;
		}
	}
	
	/// <summary>
	/// A static cache shared by all mechs, created on first access.
	/// </summary>
	public static Dictionary<Mech.Chassis, ZMechDFN> mechDefinitions {
		get {
			if (_mechDefinitions == null) {
				_mechDefinitions = new Dictionary<Mech.Chassis, ZMechDFN>();
			}
			return _mechDefinitions;
		}
	}
	
	/// <summary>
	/// The lookup picks the PM table for PM chassis and takes the first block named "dfn_" plus the
	/// lowercase chassis name, for example "dfn_madcat". A miss is cached as null, so later calls
	/// return null without rescanning.
	/// </summary>
	public static ZMechDFN GetMechDFN(Mech.Chassis chassis) {
		ZMechDFN mechDFN = null;
		if (mechDefinitions.TryGetValue(chassis, out mechDFN) == false) {
			// Not cached, lets go sniffing around in the readers rawData
			string chassisCodename = chassis.ToString().ToLowerInvariant();
			Mech3AxInterop.Wrapper.RawDataBlock[] specificTable = Main.reader.rawMainReaderData;
			if (ChassisFromGame(chassis) == Mech.ChassisGame.PM){
				specificTable = Main.reader.PMMainReaderData;
			}
			foreach (Mech3AxInterop.Wrapper.RawDataBlock data in specificTable) {
				if (data.onlyFileName == "dfn_" + chassisCodename) {
					mechDFN = new ZMechDFN();
					mechDFN.chassis = chassis;
					mechDFN.data = SimpleJSON.JSON.Parse(data.dataAsText);
					break;
				}
			}
			mechDefinitions.Add(chassis, mechDFN);
		}
		return mechDFN;
	}
	
	public static GameObject MechModel(string chassisCodename, Mech.ChassisGame fromGame, int skin = 0){
		
		GameObject mechGO = null;
		
		// The mesh file name follows the pattern "mech_" plus the codename plus ".flt", for
		// example "mech_madcat.flt".
		string meshFile = "mech_" + chassisCodename + ".flt";
		
		// Mech3 and PM models load through the reader with their own material sets. For any other
		// game, only "catapult" is built, from the first new-mech rig, and everything else returns
		// null.
		switch(fromGame){
			case Mech.ChassisGame.Mech3:
				ModelMw dataMw = Main.reader.LoadData_MechnameAndPrefix(meshFile);
				mechGO = Main.LoadIndObject3D(dataMw, Main.reader.mechMaterialsMW, skin);
			break;
			case Mech.ChassisGame.PM:
				ModelPm dataPm = Main.reader.LoadData_MechnameAndPrefixPM(meshFile);
				mechGO = Main.LoadIndObject3D(dataPm, Main.reader.mechMaterialsPM, skin);
			break;
			default:
				switch(chassisCodename) {
					case "catapult":
						//Use Mech2 Catapult, not the default Catapult Prime
						mechGO = Instantiate(Main.reader.newMechs[0].rig);
						break;
					default:
						//We have to load new ones
						return null;
				}
			break;
		}
		
		if (mechGO != null){
			// A child named "head" is deactivated and left for the animations to handle.
			Transform headT = Main.FindByName(mechGO.transform, "head");
			if (headT != null) {
				//Animations will deal with this
				headT.gameObject.SetActive(false);
			}
		}
		
		return mechGO;
	}
	
	public static GameObject MechModel(Mech.Chassis chas, int skin = 0){
		// This overload derives the codename and the source game from the chassis enum.
		return MechModel(chas.ToString().ToLowerInvariant(), ChassisFromGame(chas), skin);
	}
	
	// - end BattleMech

	void Start() {
		// All per-unit initialisation runs through SetUp when Unity starts the component.
		SetUp();
	}
}
