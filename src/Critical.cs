/*
 * Represents one piece of equipment installed in a mech variant's critical slots: its blueprint,
 * the body location bits it occupies, the damage it has taken, and type-specific state kept in
 * generic custom fields. Setting hits drives the live side: when an item passes from working to
 * broken it syncs over the network, detonates ammo, spawns debris, posts a HUD line and plays
 * voice callouts. The static Add factory checks uniqueness, slot space and type rules, then
 * assigns owner. The owner setter registers the item in the variant's lists, fills the engine,
 * gyro, MASC or targeting-computer reference, reruns engine heat sink and gyro derivations, mounts
 * weapons and redraws the mech lab diagram. Weapons lazily collect ammo bins from sibling items,
 * and engine and gyro weights come from rows of the engine table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Critical {
	/// <summary>
	/// Damage unit for functional: most items break at 15 hits, gyro and life support at 30,
	/// engines at 45.
	/// </summary>
	public static int criticalHitMultiplier = 15;

	/// <summary>
	/// Each body location is a single bit so a Fixed item spanning several locations can hold them
	/// OR-ed together in one mask, which space checks test with &amp;. AutoFixed tells Add to work
	/// out the placement itself.
	/// </summary>
	[Flags] public enum MechPart						{ None=0, Head=1, TorsoL=2, TorsoC=4, TorsoR=8, ArmL=16, ArmR=32, LegL=64, LegR=128,
														  AutoFixed=256, Turret4=512, Front1=1024, Front2=2048, Front3=4096, Left1=0x2000, Left2=0x4000, Right1=0x8000, Right2=0x10000 }
	public enum ArmorPointLocation						{ None, Head, TorsoL, TorsoL_B, TorsoC, TorsoC_B, TorsoR, TorsoR_B, ArmL, ArmR, LegL, LegR }
	/// <summary>
	/// Groups are bit values, while NumerizedGroup converts between a single group and its ordinal
	/// 1 to 6.
	/// </summary>
	public enum Group									{ None=0, Group1=1, Group2=2, Group3=4, Group4=8, Group5=16, Group6=32 }

	/// <summary>
	/// Only the six single-group values map to 1 to 6; None or any OR-ed combination falls through
	/// to 0.
	/// </summary>
	public static int NumerizedGroup(Group group) {
		switch ( group ) {
			case Group.Group1: return 1;
			case Group.Group2: return 2;
			case Group.Group3: return 3;
			case Group.Group4: return 4;
			case Group.Group5: return 5;
			case Group.Group6: return 6;
		}
		return 0;
	}
	/// <summary>
	/// Any number outside 1 to 6 yields Group.None.
	/// </summary>
	public static Group NumerizedGroup(int group) {
		switch ( group ) {
			case 1: return Group.Group1;
			case 2: return Group.Group2;
			case 3: return Group.Group3;
			case 4: return Group.Group4;
			case 5: return Group.Group5;
			case 6: return Group.Group6;
		}
		return Group.None;
	}

	/// <summary>
	/// Steps through the eight body locations in a fixed cycle Head, TorsoC, TorsoL, ArmL, LegL,
	/// TorsoR, ArmR, LegR and back to Head, so eight calls from any of them visit each once. Masks,
	/// AutoFixed and None give None.
	/// </summary>
	public static MechPart AdjacentPart_Outward(MechPart fromPart) {
		switch ( fromPart ) {
			case MechPart.Head   : return MechPart.TorsoC;
			case MechPart.TorsoC : return MechPart.TorsoL;
			case MechPart.TorsoL : return MechPart.ArmL;
			case MechPart.ArmL   : return MechPart.LegL;
			case MechPart.LegL   : return MechPart.TorsoR;
			case MechPart.TorsoR : return MechPart.ArmR;
			case MechPart.ArmR   : return MechPart.LegR;
			case MechPart.LegR   : return MechPart.Head;
			default              : return MechPart.None;
		}
	}

	/// <summary>
	/// The custom fields hold per-type state and are the fields copied into CriticalMini. For heat
	/// sinks customFlag1, customFlag2 and customFlag3 back engineHeatsink, engineStoredHeatsink and
	/// extraEngineHeatsink; for engines customInt1 is the engine rate.
	/// </summary>
	public bool customFlag1;
	public bool customFlag2;
	public bool customFlag3;
	public int customInt1;

	public float customFloat1;
	/// <summary>
	/// Stored weight for engines and gyros, written by the engineRate setter and UpdateGyroWeight
	/// and returned by weight.
	/// </summary>
	public float customFloat2;

	private float _hits;
	/// <summary>
	/// Damage taken. The setter runs all of its reactions only on the transition from functional to
	/// non-functional, so further hits on an already broken item only change the number and resend
	/// it over the network.
	/// </summary>
	public float hits {
		get {
			return this._hits;
		}
		set {
			// An unchanged value returns here, so reassigning the same hits neither resends nor
			// replays anything.
			if ( value == this._hits ) return;
			// Read before the assignment because functional depends on hits; comparing it with
			// functional afterwards detects the exact moment the item breaks.
			bool wasWorking = this.functional;
			this._hits = value;

			// Only a mech flagged as the networked local player broadcasts. The item is identified
			// by its key in the variant's orderedCriticals, and one message is sent for each key
			// that maps to this item.
			if ( this.ownerMech != null && this.ownerMech.networkedLocalPlayer ) {
				foreach ( KeyValuePair<int,Critical> orderedPair in this.ownerVariant.orderedCriticals ) {
					if ( orderedPair.Value == this ) {
						this.ownerMech.Network_CriticalHitInfo(orderedPair.Key, value, -2);
					}
				}
			}
			// Leg actuators add 3 instability. Ammo bins deal ammoDamage times their remaining
			// rounds to the first collider part on the same location, with side-torso ammo also
			// matching a TorsoC collider; for example 2 damage per round with 10 rounds left gives
			// 20. The break stops after one part, so the blast is applied once.
			if ( wasWorking && !this.functional ) {
				switch ( this.blueprint.specificType ) {
					case CriticalBlueprint.SpecificType.Actuator:
						switch ( this.mechPart ) {
							case Critical.MechPart.LegL: case Critical.MechPart.LegR:
								if ( this.ownerMech != null ) {this.ownerMech.instability+=3f;}
								break;
						}
						break;
					case CriticalBlueprint.SpecificType.BallisticAmmo: case CriticalBlueprint.SpecificType.MissileAmmo:
						if ( this.ownerMech != null ) {
							foreach ( UnitColliderPart p in this.ownerMech.unitColliderManager.parts ) {
								if ( p.part == this.mechPart || (p.part==Critical.MechPart.TorsoC&&(this.mechPart==Critical.MechPart.TorsoL||this.mechPart==Critical.MechPart.TorsoR)) ) {
									p.Damage(null,this.blueprint.ammoDamage*this.ammoRounds,0f,Vector3.zero,this.mechPart,Vector3.zero,false,false);
									{
										GameObject go = ParticleMachine.QuickShockwave1();
										go.transform.position = this.ownerMech.torsoPolygons.position;
									}{
										GameObject go = ParticleMachine.QuickExplosion();
										go.transform.position = this.ownerMech.torsoPolygons.position;
									}
									break;
								}
							}
						}
						break;
				}
			}
			// Second pass for debris and sound; weapons place the debris at the arm or calf
			// transform of their location and use the torso for every other location.
			if ( wasWorking && !this.functional ) {
				switch ( this.blueprint.specificType ) {
					case CriticalBlueprint.SpecificType.Engine: case CriticalBlueprint.SpecificType.Gyro: {
							GameObject go = ParticleMachine.QuickChunky1();
							go.transform.position = this.ownerMech.torsoPolygons.position;
							AudioSource.PlayClipAtPoint(ParticleMachine.snd_limbLoss.clip,go.transform.position,Main.reader.soundVolume);
						} break;
					case CriticalBlueprint.SpecificType.ParticleCannon: case CriticalBlueprint.SpecificType.BulletCannon: case CriticalBlueprint.SpecificType.MissileLauncher: {
						GameObject go = ParticleMachine.QuickChunky1();
						Vector3 pos;
						switch ( this.mechPart ) {
							case MechPart.ArmL : pos = ownerMech.larm.position; break;
							case MechPart.ArmR : pos = ownerMech.rarm.position; break;
							case MechPart.LegL : pos = ownerMech.lCalf.position; break;
							case MechPart.LegR : pos = ownerMech.rCalf.position; break;
							default: pos = ownerMech.torsoPolygons.position; break;
						}
						go.transform.position = pos;
						break;
					}
					case CriticalBlueprint.SpecificType.Actuator: {
							if ( this.ownerMech != null ) {
								GameObject go = ParticleMachine.QuickChunky1();
								go.transform.position = this.ownerMech.torsoPolygons.position;
								switch ( this.mechPart ) {
									case MechPart.LegL: go.transform.position = this.ownerMech.lCalf.position; break;
									case MechPart.LegR: go.transform.position = this.ownerMech.rCalf.position; break;
									case MechPart.ArmL: go.transform.position = this.ownerMech.larm.position; break;
									case MechPart.ArmR: go.transform.position = this.ownerMech.rarm.position; break;
								}
								AudioSource.PlayClipAtPoint(ParticleMachine.snd_limbLoss.clip,go.transform.position,Main.reader.soundVolume);
							}
						} break;
				}
				// The HUD line goes only to the player-controlled mech.
				if ( this.ownerMech != null ) {
					if ( this.ownerMech.controlMode == UnitEntity.ControlMode.Player ) {
						HDock.AddEntry(this.blueprint.name+" destroyed.",2f,float.PositiveInfinity);
					}
				}
			}
			// Voice callouts for the player's mech. Each broken type plays its own clip, and B
			// marks the types (sensors, AMS and AMS ammo, jump jets) that also play the generic
			// destroyed clip afterwards.
			if ( this.ownerMech != null ) {
				if ( this.ownerMech.controlMode == UnitEntity.ControlMode.Player ) {
					if ( this.ownerMech.betty != null ) {
						if ( wasWorking && !this.functional ) {
							bool B;
							{
								CriticalBlueprint.SpecificType rawType = blueprint.specificType;
								switch ( rawType ) {
									case CriticalBlueprint.SpecificType.Sensor: {
											this.ownerMech.betty.Play(this.ownerMech.betty.snd_criticalHit);
											this.ownerMech.betty.Play(this.ownerMech.betty.snd_sensorsHit);
											B = true;
										} break;
									case CriticalBlueprint.SpecificType.HeatSink: {
											 this.ownerMech.betty.Play( this.ownerMech.betty.snd_hsinkHit );
											 B = false;
										} break;
									case CriticalBlueprint.SpecificType.AMS: case CriticalBlueprint.SpecificType.AMSAmmo: {
											 this.ownerMech.betty.Play( this.ownerMech.betty.snd_amsHit );
											 B = true;
										} break;
									case CriticalBlueprint.SpecificType.JumpJet: {
											 this.ownerMech.betty.Play( this.ownerMech.betty.snd_criticalHit );
											 this.ownerMech.betty.Play( this.ownerMech.betty.snd_jumpJetHit );
											 B = true;
										} break;
									case CriticalBlueprint.SpecificType.BallisticAmmo: case CriticalBlueprint.SpecificType.MissileAmmo: {
											 this.ownerMech.betty.Play( this.ownerMech.betty.snd_ammoExpl );
											 B = false;
										} break;
									case CriticalBlueprint.SpecificType.Engine: 
									case CriticalBlueprint.SpecificType.Gyro:
									case CriticalBlueprint.SpecificType.LifeSupport:
									case CriticalBlueprint.SpecificType.Actuator: {
											this.ownerMech.betty.Play(this.ownerMech.betty.snd_criticalHit);
											B = false;
										} break;
									default: {
											B = false;
										} break;
								}
							}
							if ( B ) {
								this.ownerMech.betty.Play(this.ownerMech.betty.snd_destroyed);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// An item whose blueprint date is later than Main.year is treated as absent: functional
	/// reports false for it.
	/// </summary>
	public bool dateValid {
		get {
			return Main.year >= blueprint.date;
		}
	}

	/// <summary>
	/// Blown-off and not-yet-dated items are never functional whatever their hits. Otherwise the
	/// threshold is strict: an engine with 44 hits works and with 45 does not.
	/// </summary>
	public bool functional {
		get {
			if ( blownOff ) return false;
			if ( !dateValid ) return false;
			switch ( blueprint.specificType ) {
				case CriticalBlueprint.SpecificType.Gyro: case CriticalBlueprint.SpecificType.LifeSupport: return hits < criticalHitMultiplier*2;
				case CriticalBlueprint.SpecificType.Engine:                                                 return hits < criticalHitMultiplier*3;
				default: 																					return hits < criticalHitMultiplier;
			}
		}
	}

	/// <summary>
	/// MASC only. Reading needs a Variant owner and a functional item, so a MASC that breaks reads
	/// as disengaged while runtimeBoolean1 may still be true.
	/// </summary>
	public bool mascEngaged {
		get {
			if ( this.blueprint.specificType == CriticalBlueprint.SpecificType.MASC ) {
				if ( this.ownerVariant != null ) {
					return this.runtimeBoolean1 && this.functional;
				}
			}
			return false;
		}
		// Equal values return early. Engaging a broken or unowned MASC stores false instead, and
		// non-MASC items ignore the setter.
		set {
			if ( value == this.runtimeBoolean1 ) return;
			if ( this.blueprint.specificType == CriticalBlueprint.SpecificType.MASC ) {
				if ( this.ownerVariant != null && this.functional ) {
					this.runtimeBoolean1 = value;
				} else {
					this.runtimeBoolean1 = false;
				}
			}
		}
	}

	/// <summary>
	/// When true, functional is false regardless of hits.
	/// </summary>
	public bool blownOff;

	/// <summary>
	/// Either a Variant or a UnitEntity; siblingCriticals handles both, while ownerVariant only
	/// recognises a Variant.
	/// </summary>
	private object _owner;

	private CriticalBlueprint _blueprint;
	/// <summary>
	/// On change, refreshes every mech lab diagram entry whose blueprint equals the new one, not
	/// only this item's entry: the label gets an "Engine " prefix for engine heat sinks, plus slot
	/// count and tonnage. CriticalAllowed relies on this when it swaps heat sink types.
	/// </summary>
	public CriticalBlueprint blueprint {
		get {
			return this._blueprint;
		}
		set {
			if ( this._blueprint == value ) return;
			this._blueprint = value;
			if ( MainUI.mainUI != null ) {
				MainUI.MechLab lab = MainUI.mainUI.mechLab;
				if ( lab != null ) {
					if ( lab.diagram != null ) {
						foreach ( MainUI.CriticalLabItem item in lab.diagram.items ) {
							if ( item.blueprint == this._blueprint ) {
								string label = "";
								if ( item.critical.engineHeatsink ) {
									label = "Engine ";
								}
								item.label.text = label+item.blueprint.name;
								item.crt.text = item.crits.ToString();
								item.ton.text = item.weight.ToString();
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Backing flag for mascEngaged; NonSerialized, so the engaged state lives only at runtime.
	/// </summary>
	[NonSerialized] public bool runtimeBoolean1;

	/// <summary>
	/// Fire group; MountIfWeapon moves weapons still on None to Group1.
	/// </summary>
	public Group group = Group.None;

	private MechPart _mechPart = MechPart.None;
	/// <summary>
	/// For Fixed placements this can be a mask of several locations, which is why callers test it
	/// with &amp; rather than ==.
	/// </summary>
	public MechPart mechPart {
		get {
			return this._mechPart;
		}
		set {
			if ( value == this._mechPart ) return;
			this._mechPart = value;
		}
	}
	/// <summary>
	/// ModularInternal weight is variant tonnage times the blueprint factor, rounded up to a half
	/// ton: tonnage 55 with factor 0.05 gives 2.75, doubled 5.5, ceiled 6, halved 3.0. Targeting
	/// computers and MASC weigh one ton per slot needed, engines and gyros use the stored
	/// customFloat2, and everything else uses the blueprint weight.
	/// </summary>
	public float weight {
		get {
			switch ( this.blueprint.specificType ) {
				case CriticalBlueprint.SpecificType.ModularInternal: {
						return Mathf.CeilToInt(this.ownerVariant.tonnage*this.blueprint.customFloat1*2f)*1f/2f;
					}
				case CriticalBlueprint.SpecificType.TargetingComputer: case CriticalBlueprint.SpecificType.MASC: {
						return this.blueprint.CriticalsNeeded(this.mechPart,this.ownerVariant);
					}
				case CriticalBlueprint.SpecificType.Engine: case CriticalBlueprint.SpecificType.Gyro: {
						return this.customFloat2;
					}
				default: {
					return this.blueprint.weight;}
			}
		}
		// Only gyros accept a written weight; engine weight changes only through the engineRate
		// setter, and other types ignore the value.
		set {
			switch ( this.blueprint.specificType ) {
				case CriticalBlueprint.SpecificType.Gyro: {
						this.customFloat2 = value;
						break;
					}
			}
		}
	}

	/// <summary>
	/// Slots this item occupies. Heat sinks inside the engine, or counted as extra engine heat
	/// sinks, take none. A split modular piece is one slot at most, since each such Critical stands
	/// for one piece of a spread-out item.
	/// </summary>
	public int criticals {
		get {
			switch ( this.blueprint.specificType ) {
				case CriticalBlueprint.SpecificType.HeatSink: {
						if ( this.engineStoredHeatsink || this.extraEngineHeatsink ) {
							return 0;
						} else {
							return this.blueprint.CriticalsNeeded(this.mechPart,this.ownerVariant);
						}
					}
				case CriticalBlueprint.SpecificType.ModularArmor: case CriticalBlueprint.SpecificType.ModularInternal: {
						if ( this.blueprint.isSplitModularCustomizable ) {
							return Mathf.Min(1,this.blueprint.critsAny);
						} else {
							return this.blueprint.CriticalsNeeded(this.mechPart,this.ownerVariant);
						}
					}
				default: {
						return this.blueprint.CriticalsNeeded(this.mechPart,this.ownerVariant);
					}
			}
		}
	}

	/// <summary>
	/// Per-location form of criticals used by the space accounting, with the same rules:
	/// engine-housed heat sinks cost 0 and split modular pieces at most 1, but the blueprint is
	/// asked about the given location.
	/// </summary>
	public int CriticalsUsedOnPart(Critical.MechPart part) {
		int used = 0;
		if ( !this.engineStoredHeatsink && !this.extraEngineHeatsink ) {
			if ( this.blueprint.isSplitModularCustomizable ) {
				used = Mathf.Min(1,this.blueprint.CriticalsNeeded(part,this.ownerVariant));
			} else {
				used = this.blueprint.CriticalsNeeded(part,this.ownerVariant);
			}
		}
		return used;
	}

	/// <summary>
	/// Symmetric adjacency: TorsoC links Head, both side torsos and both legs; each side torso
	/// links TorsoC and its own arm; arms, legs and head link only to their one neighbour. A
	/// location always matches itself; any other mask or marker gives false.
	/// </summary>
	public static bool SameOrAdjacentPart(MechPart thisPart, MechPart otherPart) {
		if ( thisPart == otherPart ) return true;
		switch ( thisPart ) {
			case MechPart.Head: case MechPart.LegL: case MechPart.LegR: {
					if ( otherPart != MechPart.TorsoC ) return false;
					break;
				}
			case MechPart.TorsoC: {
					if ( otherPart != MechPart.Head && otherPart != MechPart.TorsoL && otherPart != MechPart.TorsoR && otherPart != MechPart.LegL && otherPart != MechPart.LegR ) return false;
					break;
				}
			case MechPart.TorsoR: {
					switch ( otherPart ) {
						case MechPart.TorsoC: case MechPart.ArmR: {
								break;
							}
						default: {
								return false;
							}
					}
					break;
				}
			case MechPart.TorsoL: {
					switch ( otherPart ) {
						case MechPart.TorsoC: case MechPart.ArmL: {
								break;
							}
						default: {
								return false;
							}
					}
					break;
				}
			case MechPart.ArmL: {
					if ( otherPart != MechPart.TorsoL ) return false;
					break;
				}
			case MechPart.ArmR: {
					if ( otherPart != MechPart.TorsoR ) return false;
					break;
				}
			default: {
					return false;
				}
		}
		return true;
	}

	/// <summary>
	/// Installs a modular armor or internal-structure type, whose slots may be taken from the old
	/// type's pieces because Add removes them. Armor tonnage is zeroed during the install and
	/// written back once an item has been created.
	/// </summary>
	public static Critical ArmorInternalCriticalInstall(CriticalBlueprint bp, Variant ownerVariant) {
		if ( bp == null ) return null;
		switch ( bp.specificType ) {
			case CriticalBlueprint.SpecificType.ModularArmor: case CriticalBlueprint.SpecificType.ModularInternal: {
					Critical outputCritical = null;
					// Capacity counts free space plus the slots the current internal or armor
					// pieces hold, since installing the new type frees them.
					int critsNeeded = bp.CriticalsNeeded(Critical.MechPart.AutoFixed, ownerVariant);
					int critsHad = ownerVariant.freeCriticalSpace;
					if ( bp.specificType == CriticalBlueprint.SpecificType.ModularInternal ) {
						critsHad += ownerVariant.internalCriticalCount;
					} else {
						critsHad += ownerVariant.armorCriticalCount;
					}
					if ( critsHad >= critsNeeded ) {
						float amt = ownerVariant.armorTons;
						if ( bp.specificType == CriticalBlueprint.SpecificType.ModularArmor ) {
							ownerVariant.armorTons = 0f;
						}
						// Split types are spread one piece per slot: the bundle holds critsNeeded
						// copies, and passes outward from TorsoC are repeated until it is empty.
						// The pass limit of 100 ends the loop when pieces cannot be placed and the
						// bundle never empties. With a need of 0 a single piece goes into TorsoC
						// without a space check.
						if ( bp.isSplitModularCustomizable ) {
							LinkedList<CriticalBlueprint> criticalBundle = new LinkedList<CriticalBlueprint>();
							for ( int a = 0; a < critsNeeded; a++ ) {
								criticalBundle.AddLast(bp);
							}
							if ( criticalBundle.Count > 0 ) {
								int stackOverflow = 0;
								while ( criticalBundle.Count > 0 ) {
									stackOverflow++;
									Critical c2 = CriticalDistribute(criticalBundle,ownerVariant,Critical.MechPart.TorsoC);
									if ( outputCritical == null ) {
										if ( c2 != null ) {
											outputCritical = c2;
										}
									}
									if ( stackOverflow > 100 ) {
										Debug.LogError("Stack overflow!");
										break;
									}
								}
							} else {
								outputCritical = Add(ownerVariant,bp,Critical.MechPart.TorsoC,false);
							}
						} else {
							// Non-split types go through Add with AutoFixed, which lets Fixed
							// placement choose the locations from the blueprint's per-location
							// counts.
							outputCritical = Add(ownerVariant,bp,Critical.MechPart.AutoFixed);
						}
						if ( bp.specificType == CriticalBlueprint.SpecificType.ModularArmor ) {
							if ( outputCritical != null ) {
								ownerVariant.armorTons = amt;
								if ( MainUI.mainUI.mechLab != null ) {
									if ( MainUI.mainUI.mechLab.diagram != null ) {
										// armorChangeWarning limits the notice to one showing, and
										// only while the diagram shows this variant with the Armor
										// filter active.
										if ( !MainUI.mainUI.mechLab.armorChangeWarning ) {
											if ( MainUI.mainUI.mechLab.diagram.variant == ownerVariant ) {
												if ( MainUI.mainUI.mechLab.stockpileUI.filters == CriticalBlueprint.Filter.Armor ) {
													MainUI.mainUI.mechLab.armorChangeWarning = true;
													MessageBox.QuickMessageBox("Armor points have been reset\nafter type change.");
												}
											}
										}
									}
								}
							}
						}
					}
					return outputCritical;
				}
			default: {
					return null;
				}
		}
	}

	#region Weapon
	public float turn_rate {
		get {
			return this.blueprint.customFloat8;
		}
	}
	public float ammoFireDelta {
		get {
			return this.blueprint.customFloat12;
		}
	}
	/// <summary>
	/// Rounds are filled on the first read: ammo bins start from the blueprint's customInt4 and
	/// missile launchers from 1. Other types stay at 0 and keep checking on later reads.
	/// </summary>
	private int _ammoRounds = 0;
	private bool _ammoFetched;
	public int ammoRounds {
		get {
			if ( !this._ammoFetched ) {
				if ( this.blueprint.criticalType == CriticalBlueprint.CriticalType.Ammo ) {
					this._ammoRounds = this.blueprint.customInt4;
					this._ammoFetched = true;
				} else if ( this.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher ) {
					this._ammoRounds = 1;
					this._ammoFetched = true;
				}
			}
			return this._ammoRounds;
		}
		set {
			this._ammoRounds = value;
		}
	}
	/// <summary>
	/// Null until currentAmmo first builds it; the bins are sibling ammo items, not copies.
	/// </summary>
	private List<Critical> _ammoBins = null;
	public List<Critical> ammoBins {
		get {
			return this._ammoBins;
		}
	}
	/// <summary>
	/// Clears the cached bins and selection so the next currentAmmo read scans the siblings again.
	/// This is needed after ammo items are added or removed, because currentAmmo does not rebuild
	/// its list once it has run dry.
	/// </summary>
	public void RefetchAmmo() {
		this._ammoBins = null;
		this._ammoAlreadyFetched = false;
		this._currentAmmo = null;
	}
	private bool _unlimitedAmmo = false;
	/// <summary>
	/// Set once by currentAmmo when the weapon's blueprint lists no ammo types at all.
	/// </summary>
	public bool unlimitedAmmo { get { return this._unlimitedAmmo; } }
	/// <summary>
	/// Sums only functional bins; 0 before the first fetch.
	/// </summary>
	public int totalAmmo {
		get {
			if ( this._ammoBins != null ) {
				int sum = 0;
				foreach ( Critical c in this._ammoBins ) {
					if ( c.functional ) {
						sum += c.ammoRounds;
					}
				}
				return sum;
			} else {
				return 0;
			}
		}
	}

	/// <summary>
	/// The item list of the owning Variant or UnitEntity, or null when unowned.
	/// </summary>
	internal List<Critical> siblingCriticals {
		get {
			if ( this.owner is Variant ) {
				return this.ownerVariant.criticals;
			} else if ( this.owner is UnitEntity ) {
				return (this.owner as UnitEntity).criticals;
			}
			return null;
		}
	}


	/// <summary>
	/// Maps legacy string names to blueprint ids; unlisted names fall back to 0, the same value
	/// returned for "mine_turr".
	/// </summary>
	public static int OldNameToID(string oldName) {
		switch ( oldName ) {
			case "SRM2": return 254;
			case "GaussRifle": return 150;
			case "StreakSRM2": return 257;
			case "LRM5": return 250;
			case "LB2XAC": return 151;
			case "UltraAC2": return 155;
			case "ERLaser_Large": return 56;
			case "ERLaser_Medium": return 55;
			case "ERLaser_Small": return 54;
			case "ERPPC": return 60;
			case "SRM4": return 255;
			case "mine_turr": return 0;
			case "LRM_BG": return 204;
		}
		return 0;
	}

	private Critical _currentAmmo = null;
	/// <summary>
	/// The selected bin is dropped from the bins once it breaks or empties. While none is selected
	/// and the list has not been marked fetched, the bins are rebuilt from functional siblings with
	/// rounds, in ammoTypesUsed order and then sibling order, and the first is taken. Example:
	/// siblings A1 with 0 rounds, A2 with 10 and A3 with 5 give bins A2, A3, and A2 is selected.
	/// Once a rebuild finds nothing, the list is marked fetched and the getter returns null until
	/// RefetchAmmo.
	/// </summary>
	public Critical currentAmmo {
		get {
			if ( this._currentAmmo != null ) {
				if ( !this._currentAmmo.functional ) {
					this._ammoBins.Remove(this._currentAmmo);
					this._currentAmmo = null;
				}
			}
			if ( this._currentAmmo != null ) {
				if ( this._currentAmmo.ammoRounds <= 0 ) {
					this._ammoBins.Remove(this._currentAmmo);
					this._currentAmmo = null;
				}
			}
			// Weapons that cannot use ammo, or that have no type list, never keep a selection.
			if ( this.blueprint.canSometimesUseAmmo ) {
				if ( this.blueprint.ammoTypesUsed != null ) {
					if ( this._currentAmmo == null ) {
						if ( !this._ammoAlreadyFetched ) {
							this._ammoBins = new List<Critical>();
							foreach ( CriticalBlueprint bp in this.blueprint.ammoTypesUsed ) {
								foreach ( Critical c in this.siblingCriticals ) {
									if ( c != this ) {
										if ( c.functional ) {
											if ( c.blueprint == bp ) {
												if ( c.ammoRounds > 0 ) {
													this._ammoBins.Add(c);
												}
											}
										}
									}
								}
							}
						}
						if ( this._ammoBins.Count > 0 ) {
							this._currentAmmo = this._ammoBins[0];
						}
					}
				} else {
					if ( this._currentAmmo != null ) {
						this._currentAmmo = null;
					}
				}
			} else {
				if ( this._currentAmmo != null ) {
					this._currentAmmo = null;
				}
			}
			// Reached only when nothing was selected, so a weapon with bins keeps rebuilding on
			// each depletion until a scan comes back empty.
			if ( this._currentAmmo == null && !this._ammoAlreadyFetched ) {
				this._ammoAlreadyFetched = true;
				if ( this.blueprint.ammoTypesUsed == null && !this._unlimitedAmmo ) {
					this._unlimitedAmmo = true;
				}
			}
			return this._currentAmmo;
		}
		set {
			this._currentAmmo = value;
		}
	}
	private bool _ammoAlreadyFetched = false;
	/// <summary>
	/// Switches to the next bin holding a different ammo blueprint, walking the bins circularly
	/// from the current one and skipping bins of the same type. Bins A1, A2, B1 with A1 current: A2
	/// is skipped and B1 is chosen. If the walk returns to the current bin, every bin shares one
	/// type and nothing changes.
	/// </summary>
	public void NextAmmo() {
		if ( this.currentAmmo != null ) {
			CriticalBlueprint bp = this.currentAmmo.blueprint;
			Critical currentAmmoTry = null;
			if ( this.ammoBins.Count > 1 ) {
				int id = this.ammoBins.IndexOf(this.currentAmmo);
				while ( true ) {
					if ( this.ammoBins.Count-1 != id ) {
						currentAmmoTry = this.ammoBins[id+1];
					} else {
						currentAmmoTry = this.ammoBins[0];
					}
					if ( currentAmmoTry == this.currentAmmo ) {
						break;
					}
					if ( currentAmmoTry.blueprint != bp ) {
						this._currentAmmo = currentAmmoTry;
						break;
					} else {
						id = this.ammoBins.IndexOf(currentAmmoTry);
					}
				}
			}
		}
	}
	#endregion

	#region Engine/Gyro
	/// <summary>
	/// Takes the gyro weight from the engine table row matching the variant's engine rate, using
	/// the column for the gyro family. It then has the mech recompute engine speed, which happens
	/// even for non-gyro items.
	/// </summary>
	public void UpdateGyroWeight() {
		if ( this.ownerVariant != null ) {
			switch ( this.blueprint.specificType ) {
				case CriticalBlueprint.SpecificType.Gyro: {
						if ( this.ownerVariant.engine != null ) {
							EnginesReader.Row engine = Main.engines.Find_Rate(this.ownerVariant.engine.engineRate);
							if ( engine != null ) {
								switch ( this.blueprint.gyroFamily ) {
									case CriticalBlueprint.GyroFamily.Std: {
											this.weight = engine.Gyro;
											break;
										}
									case CriticalBlueprint.GyroFamily.Comp: {
											this.weight = engine.CompactGyro;
											break;
										}
									case CriticalBlueprint.GyroFamily.XL: {
											this.weight = engine.XLGyro;
											break;
										}
									case CriticalBlueprint.GyroFamily.HDuty: {
											this.weight = engine.HDGyro;
											break;
										}
								}
							}
						}
						break;
					}
			}
			if ( this.ownerVariant.mechUser != null ) {
				this.ownerVariant.mechUser.UpdateEngineSpeed();
			}
		}
	}
	/// <summary>
	/// Engine rating stored in customInt1; other types read 0 and ignore writes.
	/// </summary>
	public int engineRate {
		get {
			if ( this.blueprint.specificType == CriticalBlueprint.SpecificType.Engine ) {
				return this.customInt1;
			} else {
				return 0;
			}
		}
		set {
			switch ( this.blueprint.specificType ) {
				case CriticalBlueprint.SpecificType.Engine: {
						bool setFloat = false;
						// Weight is updated only when the rate changes and has an engine table
						// row, and only then (setFloat) do the gyro, heat sink and jump jet
						// follow-ups run; the rate itself is stored in every case.
						if ( value != this.customInt1 ) {
							EnginesReader.Row engine = Main.engines.Find_Rate(value);
							if ( engine != null ) {
								switch ( this.blueprint.engineFamily ) {
									case CriticalBlueprint.EngineFamily.Std: {
											this.customFloat2 = engine.Std;
											setFloat = true;
											break;
										}
									case CriticalBlueprint.EngineFamily.XL: {
											this.customFloat2 = engine.XL;
											setFloat = true;
											break;
										}
									case CriticalBlueprint.EngineFamily.Cell: {
											this.customFloat2 = engine.Cell;
											setFloat = true;
											break;
										}
									case CriticalBlueprint.EngineFamily.Light: {
											this.customFloat2 = engine.Light;
											setFloat = true;
											break;
										}
									case CriticalBlueprint.EngineFamily.Comp: {
											this.customFloat2 = engine.Compact;
											setFloat = true;
											break;
										}
									case CriticalBlueprint.EngineFamily.ICE: {
											this.customFloat2 = engine.ICE;
											setFloat = true;
											break;
										}
									case CriticalBlueprint.EngineFamily.Fis: {
											this.customFloat2 = engine.Fission;
											setFloat = true;
											break;
										}
									case CriticalBlueprint.EngineFamily.XXL: {
											this.customFloat2 = engine.XXL;
											setFloat = true;
											break;
										}
								}
							}
						}
						this.customInt1 = value;
						if ( setFloat ) {
							if ( this.ownerVariant != null ) {
								if ( this.ownerVariant.gyro != null ) {
									this.ownerVariant.gyro.UpdateGyroWeight();
								}
								EngineHeatsinks_Setup(this.ownerVariant);
								List<Critical> newJumpJets = null;
								List<Critical> excessJumpJets = null;
								// Jump jets beyond maxAllowedJumpJets are removed in list order:
								// the first ones found are kept. They are collected first because
								// clearing owner removes items from the criticals list being
								// enumerated, which a foreach over a List does not allow.
								int ijumpJetsDone = 0;
								int jumpJetMax = this.ownerVariant.maxAllowedJumpJets;
								foreach ( Critical c in this.ownerVariant.criticals ) {
									if ( c.blueprint.specificType == CriticalBlueprint.SpecificType.JumpJet ) {
										ijumpJetsDone++;
										if ( ijumpJetsDone <= jumpJetMax ) {
											if ( newJumpJets == null ) newJumpJets = new List<Critical>();
											newJumpJets.Add(c);
										} else {
											if ( excessJumpJets == null ) excessJumpJets = new List<Critical>();
											excessJumpJets.Add(c);
										}
									}
								}
								if ( excessJumpJets != null ) {
									foreach ( Critical c in excessJumpJets ) {
										c.owner = null;
									}
									if ( this.mechLab != null ) {
										if ( this.mechLab.diagram != null ) {
											if ( this.mechLab.diagram.variant == this.ownerVariant ) {
												MessageBox.QuickMessageBox("Some jumpjets were removed from "+System.IO.Path.GetFileNameWithoutExtension(this.ownerVariant.name));
											}
										}
									}
								}
							}
						}
						break;
					}
			}
		}
	}
	/// <summary>
	/// Marks a heat sink as one of the engine's own heat sinks. Clearing it also clears
	/// engineStoredHeatsink, keeping the rule that a stored heat sink is always an engine heat
	/// sink.
	/// </summary>
	public bool engineHeatsink {
		get {
			if ( this.blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink ) {
				return this.customFlag1;
			} else {
				return false;
			}
		}
		set {
			if ( this.blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink ) {
				if ( !value ) {
					this.engineStoredHeatsink = false;
				}
				this.customFlag1 = value;
			}
		}
	}
	/// <summary>
	/// A heat sink housed inside the engine, which takes no slots. Setting it forces engineHeatsink
	/// on and moves the item to TorsoC, replacing its diagram entries with removal-animated ones
	/// and re-arranging the centre torso.
	/// </summary>
	public bool engineStoredHeatsink {
		get {
			if ( this.blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink ) {
				return this.customFlag2;
			} else {
				return false;
			}
		}
		set {
			if ( this.blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink ) {
				if ( value ) {
					this.engineHeatsink = true;
					if ( this.mechPart != Critical.MechPart.TorsoC ) {
						this.mechPart = Critical.MechPart.TorsoC;
						if ( this.mechLab != null ) {
							if ( this.mechLab.diagram != null ) {
								if ( this.mechLab.diagram.variant == this.ownerVariant && this.ownerVariant != null ) {
									LinkedList<MainUI.CriticalLabItem> purgeList = null;
									foreach ( MainUI.CriticalLabItem item in this.mechLab.diagram.items ) {
										if ( item.critical == this ) {
											if ( purgeList == null ) {
												purgeList = new LinkedList<MainUI.CriticalLabItem>();
											}
											purgeList.AddLast(item);
										}
									}
									if ( purgeList != null ) {
										foreach ( MainUI.CriticalLabItem item in purgeList ) {
											this.mechLab.diagram.items.Remove(item);
											item.main.gameObject.AddComponent<MechlabItemRemoval>();
										}
									}
									this.mechLab.diagram.ArrangeCriticals(this.mechPart,this);
								}
							}
						}
					}
				}
				this.customFlag2 = value;
			}
		}
	}
	/// <summary>
	/// An engine heat sink that is not housed inside the engine, so it still occupies slots.
	/// </summary>
	public bool foulEngineHeatSink {
		get {
			return this.engineHeatsink && !this.engineStoredHeatsink;
		}
	}
	/// <summary>
	/// Exclusive with engineHeatsink: reading clears the flag when engineHeatsink is on, and writes
	/// are ignored while it is on.
	/// </summary>
	public bool extraEngineHeatsink {
		get {
			if ( this.engineHeatsink ) {
				if ( this.customFlag3 ) {
					this.customFlag3 = false;
				}
			}
			return this.customFlag3;
		}
		set {
			if ( !this.engineHeatsink ) {
				if ( value != this.customFlag3 ) {
					this.customFlag3 = value;
				}
			}
		}
	}
	/// <summary>
	/// Both branches reduce to floor(rate / 25), so comesWithEngine cancels out: rate 200 gives 8
	/// and rate 300 gives 12.
	/// </summary>
	public static int EngineHeatsinksMax(int rate,int comesWithEngine=10) {
		int ret = 0;
		if ( rate < 250 ) {
			ret = -(comesWithEngine - Mathf.FloorToInt(rate/25f));
		} else {
			ret = Mathf.FloorToInt(rate/25f) - comesWithEngine;
		}
		return comesWithEngine+ret;
	}
	/// <summary>
	/// Rebuilds the engine heat sink set of a variant that has an engine. Extra engine heat sinks
	/// are removed, and existing engine heat sinks are reused before new ones are added to TorsoC
	/// without a space check.
	/// </summary>
	public static void EngineHeatsinks_SetupInternal(Variant v) {
		if ( v == null ) return;
		if ( v.engine == null ) return;
		LinkedList<Critical> purgeList = null;
		foreach ( Critical c in v.criticals ) {
			if ( c.extraEngineHeatsink ) {
				if ( purgeList == null ) {
					purgeList = new LinkedList<Critical>();
				}
				purgeList.AddLast(c);
				c.extraEngineHeatsink = false;
			}
		}
		// Removal happens after the scan because clearing owner edits v.criticals.
		if ( purgeList != null ) {
			foreach ( Critical c in purgeList ) {
				c.owner = null;
			}
		}
		LinkedList<Critical> heatSinks = null;
		foreach ( Critical c in v.criticals ) {
			if ( c.engineHeatsink ) {
				if ( heatSinks == null ) {
					heatSinks = new LinkedList<Critical>();
				}
				heatSinks.AddLast(c);
			}
		}
		int baseCount = v.engine.blueprint.engineHeatsinkCount;
		int needed = EngineHeatsinksMax(v.engine.engineRate,baseCount);
		// New heat sinks use the type already on the variant; with none, the listed chassis get
		// blueprint 502 and all others 500.
		CriticalBlueprint heatSinkType = CurrentHeatsinkType(v);
		if ( heatSinkType == null ) {
			switch ( v.chassis ) {
				case Mech.Chassis.Madcat: case Mech.Chassis.Puma:
				case Mech.Chassis.Shadowcat: case Mech.Chassis.Supernova:
				case Mech.Chassis.Thor: case Mech.Chassis.Vulture:
					heatSinkType = Main.vault.GetFromID(502);
					break;
				default:
					heatSinkType = Main.vault.GetFromID(500);
					break;
			}
		}
		if ( heatSinkType != null ) {
			int a;
			// When the rating supports fewer than the engine's base count, the shortfall becomes
			// engine heat sinks outside the engine and the rest are stored. With a base of 10 and
			// rate 200, needed is 8: 2 unstored and 8 stored. At rate 300 needed is 12, which is
			// not below 10, so 10 are stored. Engine heat sinks beyond these counts are left as
			// they are.
			if ( needed < baseCount ) {
				a = Mathf.Abs(needed);
				for ( int i = 0; i < baseCount-a; i++ ) {
					Critical c = null;
					if ( heatSinks != null ) {
						if ( heatSinks.Count > 0 ) {
							c = heatSinks.First.Value;
						}
						if ( c != null ) {
							heatSinks.Remove(c);
						}
					}
					if ( c == null ) {
						c = Critical.Add(v,heatSinkType,Critical.MechPart.TorsoC,false);
					}
					c.engineHeatsink = true;
					c.engineStoredHeatsink = false;
				}
			} else {
				a = baseCount;
			}
			for ( int i = 0; i < a; i++ ) {
				Critical c = null;
				if ( heatSinks != null ) {
					if ( heatSinks.Count > 0 ) {
						c = heatSinks.First.Value;
					}
					if ( c != null ) {
						heatSinks.Remove(c);
					}
				}
				if ( c == null ) {
					c = Critical.Add(v,heatSinkType,Critical.MechPart.TorsoC,false);
				}
				c.engineStoredHeatsink = true;
			}
		}
	}
	/// <summary>
	/// Null guard around the internal setup.
	/// </summary>
	public static void EngineHeatsinks_Setup(Variant m) {
		if ( m != null ) {
			EngineHeatsinks_SetupInternal(m);
		}
	}
	/// <summary>
	/// The blueprint of the first heat sink in list order, or null; callers treat a variant as
	/// carrying a single heat sink type.
	/// </summary>
	public static CriticalBlueprint CurrentHeatsinkType(Variant m) {
		CriticalBlueprint bp = null;
		if ( m != null ) {
			foreach ( Critical c in m.criticals ) {
				if ( c.blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink ) {
					bp = c.blueprint;
					break;
				}
			}
		}
		return bp;
	}
	#endregion

	/// <summary>
	/// Extra placement rules on top of Add's checks; a null variant is always refused. Heat sinks
	/// must match the variant's current type, unless every existing heat sink is an engine heat
	/// sink, in which case those are converted to the new blueprint and the new one is allowed.
	/// Only one gyro is allowed, and no two actuators with the same blueprint on one location.
	/// </summary>
	public static bool CriticalAllowed(Variant m, CriticalBlueprint bp, Critical.MechPart part=Critical.MechPart.None) {
		bool ret = true;
		if ( m != null ) {
			switch ( bp.specificType ) {
				case CriticalBlueprint.SpecificType.HeatSink: {
						CriticalBlueprint heatSinkType = CurrentHeatsinkType(m);
						if ( heatSinkType != null ) {
							bool forced = false;
							bool allExternal = true;
							LinkedList<Critical> purgeLL = null;
							foreach ( Critical c3 in m.criticals ) {
								if ( c3.blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink ) {
									if ( !c3.engineHeatsink ) {
										allExternal = false;
									} else {
										if ( purgeLL == null ) {
											purgeLL = new LinkedList<Critical>();
										}
										purgeLL.AddLast(c3);
									}
								}
							}
							// This branch changes the existing heat sinks' blueprints even when
							// the check runs only as a test.
							if ( allExternal ) {
								if ( purgeLL != null ) {
									foreach ( Critical c3 in purgeLL ) {
										c3.blueprint = bp;
										if ( !forced ) forced = true;
									}
									forced = true;
								}
							}
							if ( bp != heatSinkType ) { if ( !forced ) {
								ret = false;
							}}
						}
						break;
					}
				case CriticalBlueprint.SpecificType.Gyro: {
						if ( m != null ) {
							if ( m.gyro != null ) {
								ret = false;
							}
						}
						break;
					}
				case CriticalBlueprint.SpecificType.Actuator: {
						bool dupe = false;
						foreach ( Critical c in m.criticals ) {
							if ( c.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator && c.mechPart == part ) {
								if ( c.blueprint == bp ) {
									dupe = true;
									break;
								}
							}
						}
						ret = !dupe;
						break;
					}
			}
		} else {
			ret = false;
		}
		return ret;
	}

	/// <summary>
	/// Recursive spread of a bundle of pieces. Each call tries to add the first piece at its own
	/// location with a space check and removes it from the bundle only on success. It then fans out
	/// while pieces remain, from TorsoC to Head, both side torsos and legs, and from each side
	/// torso to its arm. One pass from TorsoC tries TorsoC, Head, TorsoL, ArmL, TorsoR, ArmR, LegL,
	/// LegR in that order, at most one piece each. Only the item made at the starting location is
	/// returned.
	/// </summary>
	public static Critical CriticalDistribute(LinkedList<CriticalBlueprint> criticalBundle, Variant v, Critical.MechPart startPart) {
		Critical ret = null;
		if ( criticalBundle != null && v != null ) {
			if ( criticalBundle.Count > 0 ) {
				CriticalBlueprint n = criticalBundle.First.Value;
				Critical c = Critical.Add(v,n,startPart);
				if ( c != null ) {
					ret = c;
					criticalBundle.RemoveFirst();
				}
				if ( criticalBundle.Count > 0 ) {
					switch ( startPart ) {
						case Critical.MechPart.TorsoC: {
								CriticalDistribute(criticalBundle,v,Critical.MechPart.Head);
								CriticalDistribute(criticalBundle,v,Critical.MechPart.TorsoL);
								CriticalDistribute(criticalBundle,v,Critical.MechPart.TorsoR);
								CriticalDistribute(criticalBundle,v,Critical.MechPart.LegL);
								CriticalDistribute(criticalBundle,v,Critical.MechPart.LegR);
								break;
							}
						case Critical.MechPart.TorsoL: {
								CriticalDistribute(criticalBundle,v,Critical.MechPart.ArmL);
								break;
							}
						case Critical.MechPart.TorsoR: {
								CriticalDistribute(criticalBundle,v,Critical.MechPart.ArmR);
								break;
							}
					}
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Adds one uniformly chosen missile, particle, bullet, streak or flaming weapon from the
	/// stockpile at the given location without a space check, plus three bins of its first ammo
	/// type. Results of Add are not checked, so refused items are skipped.
	/// </summary>
	public static void QuickRandomWeapon(Variant v, Critical.MechPart part) {
		if ( v == null ) return;
		// The stockpile entries are re-keyed 0 to n-1 so Random.Range, whose integer upper bound
		// is exclusive, can index them directly.
		Dictionary<int,KeyValuePair<int,CriticalBlueprint> > list = new Dictionary<int,KeyValuePair<int,CriticalBlueprint>>();
		{
			int i = 0;
			foreach ( KeyValuePair<int,CriticalBlueprint> pair in Main.vault.stockpile ) {
				switch ( pair.Value.specificType ) {
					case CriticalBlueprint.SpecificType.MissileLauncher: case CriticalBlueprint.SpecificType.ParticleCannon: case CriticalBlueprint.SpecificType.BulletCannon: case CriticalBlueprint.SpecificType.StreakLauncher:
					case CriticalBlueprint.SpecificType.FlamingWeapon:
						break;
					default: {
						continue;
					}
				}
				list.Add(i,pair);
				i++;
			}
		}
		KeyValuePair<int,CriticalBlueprint> random;
		{
			int i = UnityEngine.Random.Range(0,list.Count);
			random = list[i];
		}
		{
			Critical.Add(v,Main.vault.stockpile[random.Key],part,false);
			if ( random.Value.canSometimesUseAmmo ) {
				if ( random.Value.ammoTypesUsed != null ) {
					if ( random.Value.ammoTypesUsed.Count > 0 ) {
						Critical.Add(v,random.Value.ammoTypesUsed[0],part,false);
						Critical.Add(v,random.Value.ammoTypesUsed[0],part,false);
						Critical.Add(v,random.Value.ammoTypesUsed[0],part,false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds and installs a new item, returning null when any rule refuses it. On success the item
	/// is already registered, because assigning owner at the end adds it to v.criticals and runs
	/// all of the owner setter's bookkeeping.
	/// </summary>
	public static Critical Add(Variant v, CriticalBlueprint bp, Critical.MechPart part=Critical.MechPart.AutoFixed, bool spaceCheck=true) {
		Critical ret = null;
		if ( v != null && bp != null ) {
			switch ( bp.placementType ) {
				// Split placements always resolve their own locations.
				case CriticalBlueprint.PlacementType.SplitModularCustomizable: case CriticalBlueprint.PlacementType.SplitStatic: {
						part = Critical.MechPart.AutoFixed;
						break;
					}
			}
			// Single-instance types (engine, gyro, cockpit, sensors, MASC and so on) are refused
			// if the variant has any of that type; Artemis and CASE allow one per location.
			switch ( bp.specificType ) {
				case CriticalBlueprint.SpecificType.Engine: case CriticalBlueprint.SpecificType.Gyro: case CriticalBlueprint.SpecificType.Cockpit: case CriticalBlueprint.SpecificType.LifeSupport:
				case CriticalBlueprint.SpecificType.Sensor: case CriticalBlueprint.SpecificType.TargetingComputer: case CriticalBlueprint.SpecificType.BAP: case CriticalBlueprint.SpecificType.ECM:
				case CriticalBlueprint.SpecificType.C3Master: case CriticalBlueprint.SpecificType.C3Slave:
				case CriticalBlueprint.SpecificType.MASC: {
						foreach ( Critical c2 in v.criticals ) {
							if ( c2.blueprint.specificType == bp.specificType ) {
								return null;
							}
						}
						break;
					}
				case CriticalBlueprint.SpecificType.ArtemisFCS: case CriticalBlueprint.SpecificType.CASE: {
						foreach ( Critical c2 in v.criticals ) {
							if ( c2.mechPart == part && c2.blueprint.specificType == bp.specificType ) {
								return null;
							}
						}
						break;
					}
			}
			switch ( bp.specificType ) {
				// Torso heat sinks skip the space check while the variant reports spare extra
				// engine heat sink room, since such a sink need not use a slot.
				case CriticalBlueprint.SpecificType.HeatSink: {
						switch ( part ) {
							case Critical.MechPart.TorsoL: case Critical.MechPart.TorsoC: case Critical.MechPart.TorsoR: {
									if ( bp.placementType == CriticalBlueprint.PlacementType.Free ) {
										if ( v.extraEngineHeatSinkSpaceAvailable > 0 ) {
											spaceCheck = false;
										}
									}
									break;
								}
						}
						break;
					}
				// Installing a different armor or internal type removes every piece of the old
				// type. With nothing removed, a split type already having pieces is refused once
				// their count reaches critsAny: for example 7 pieces with critsAny 7.
				case CriticalBlueprint.SpecificType.ModularArmor: case CriticalBlueprint.SpecificType.ModularInternal:
					LinkedList<Critical> purgeLL = null;
					int splitCriticals = 0;
					foreach ( Critical c in v.criticals ) {
						if ( c.blueprint.specificType == bp.specificType ) {
							if ( c.blueprint == bp ) {
								if ( bp.isSplitModularCustomizable ) {
									splitCriticals++;
								}
							} else {
								if ( purgeLL == null ) {
									purgeLL = new LinkedList<Critical>();
								}
								purgeLL.AddLast(c);
							}
						}
					}
					if ( purgeLL != null ) {
						foreach ( Critical c in purgeLL ) {
							c.owner = null;
						}
					} else {
						if ( splitCriticals != 0 ) {
							if ( !(splitCriticals < bp.critsAny) ) {
								return null;
							}
						}
					}
					break;
			}
			switch ( bp.placementType ) {
				// Free items need an explicit location. The slot need is capped at 10, or at 1 for
				// a split piece, and compared with free space on that location unless spaceCheck
				// is off.
				case CriticalBlueprint.PlacementType.Free: {
						if ( part != Critical.MechPart.AutoFixed ) {
							int crNeeded = Mathf.Min(10,bp.CriticalsNeeded(part,v));
							if ( bp.isSplitModularCustomizable ) {
								crNeeded = Mathf.Min(1,bp.critsAny);
							}
							int crAvail = 12;
							if ( spaceCheck ) {
								crAvail = Critical.AvailableCriticalSpaceOnPart(v,part);
							}
							if ( (spaceCheck && crNeeded <= crAvail) || !spaceCheck ) {
								bool ok = true;
								if ( ok ) {
									switch ( bp.criticalType ) {
										case CriticalBlueprint.CriticalType.Weapon: {
												// Weapons cannot be placed in either leg.
												if ( (((int)(MechPart.LegL)&(int)part)!=0) ) {
													ok = false;
												} else if ( (((int)(MechPart.LegR)&(int)part)!=0) ) {
													ok = false;
												}
												break;
											}
									}
								}
								if ( Critical.CriticalAllowed(v,bp,part) && ok ) {
									ret = new Critical();
									ret.blueprint = bp;
									ret.mechPart = part;
									ret.owner = (object)v;
								}
							}
						}
						break;
					}
				// Fixed items start from the given location bits, so an AutoFixed request keeps
				// that bit in the mask. Each body location with a per-location count is then
				// checked in turn for space and OR-ed in; the first location without room stops
				// the remaining checks and refuses the item.
				case CriticalBlueprint.PlacementType.Fixed: {
						bool ok = true;
						Critical.MechPart setPart = part;
						if ( bp.critsCT > 0 ) {
							ok = Critical.CanStoreCriticals(v,bp,Critical.MechPart.TorsoC);
							if ( ok ) {
								setPart |= Critical.MechPart.TorsoC;
							}
						}
						if ( bp.critsLT > 0 ) {
							if ( ok ) {
								ok = Critical.CanStoreCriticals(v,bp,Critical.MechPart.TorsoL);
								if ( ok ) {
									setPart |= Critical.MechPart.TorsoL;
								}
							}
						}
						if ( bp.critsRT > 0 ) {
							if ( ok ) {
								ok = Critical.CanStoreCriticals(v,bp,Critical.MechPart.TorsoR);
								if ( ok ) {
									setPart |= Critical.MechPart.TorsoR;
								}
							}
						}
						if ( bp.critsLA > 0 ) {
							if ( ok ) {
								ok = Critical.CanStoreCriticals(v,bp,Critical.MechPart.ArmL);
								if ( ok ) {
									setPart |= Critical.MechPart.ArmL;
								}
							}
						}
						if ( bp.critsRA > 0 ) {
							if ( ok ) {
								ok = Critical.CanStoreCriticals(v,bp,Critical.MechPart.ArmR);
								if ( ok ) {
									setPart |= Critical.MechPart.ArmR;
								}
							}
						}
						if ( bp.critsHd > 0 ) {
							if ( ok ) {
								ok = Critical.CanStoreCriticals(v,bp,Critical.MechPart.Head);
								if ( ok ) {
									setPart |= Critical.MechPart.Head;
								}
							}
						}
						if ( bp.critsLL > 0 ) {
							if ( ok ) {
								ok = Critical.CanStoreCriticals(v,bp,Critical.MechPart.LegL);
								if ( ok ) {
									setPart |= Critical.MechPart.LegL;
								}
							}
						}
						if ( bp.critsRL > 0 ) {
							if ( ok ) {
								ok = Critical.CanStoreCriticals(v,bp,Critical.MechPart.LegR);
								if ( ok ) {
									setPart |= Critical.MechPart.LegR;
								}
							}
						}
						if ( ok ) {
							switch ( bp.criticalType ) {
								case CriticalBlueprint.CriticalType.Weapon: {
										// A Fixed weapon whose blueprint spans a leg is refused.
										if ( (((int)(MechPart.LegL)&(int)setPart)!=0) || (((int)(MechPart.LegR)&(int)setPart)!=0) ) {
											ok = false;
										}
										break;
									}
							}
						}
						if ( ok && Critical.CriticalAllowed(v,bp,setPart) ) {
							ret = new Critical();
							ret.blueprint = bp;
							ret.mechPart = setPart;
							ret.owner = (object)v;
						}
						break;
					}
			}
		}
		return ret;
	}

	/// <summary>
	/// Compares the blueprint's need on that location with the free space there; a null variant or
	/// blueprint gives false.
	/// </summary>
	public static bool CanStoreCriticals(Variant m, CriticalBlueprint bp, Critical.MechPart part) {
		bool found = false;
		int space = AvailableCriticalSpaceOnPart(m,part);
		if ( m != null  && bp != null ) {
			found = bp.CriticalsNeeded(part,m) <= space;
		}
		return found;
	}

	/// <summary>
	/// Default capacity minus the slots used there by every item whose mask includes the location,
	/// so a multi-location item subtracts only its share on this one. For example, TorsoC 12 with
	/// an engine using 6 and a gyro using 4 leaves 2. AutoFixed or a null variant gives 0.
	/// </summary>
	public static int AvailableCriticalSpaceOnPart(Variant m, Critical.MechPart part) {
		int found = 0;
		if ( m != null && part != Critical.MechPart.AutoFixed ) {
			found = Critical.DefaultCriticalSpace(part,m);
			foreach ( Critical c in m.criticals ) {
				if ( ((c.mechPart&part)!=0) ) {
					found -= c.CriticalsUsedOnPart(part);
				}
			}
		}
		return found;
	}

	/// <summary>
	/// TorsoC holds 12 and head, legs and anything else 6. Side torsos and arms hold 12 but share
	/// with their pair: when the paired location is over-full and exactly one item there uses more
	/// than 10 slots, the overflow comes off this location. An arm holding items of 11 and 2 slots
	/// is at -1, so its torso holds 11.
	/// </summary>
	public static int DefaultCriticalSpace(Critical.MechPart p, Variant fromVariant=null) {
		switch ( p ) {
			case Critical.MechPart.TorsoC: return 12;
			case Critical.MechPart.TorsoL: case Critical.MechPart.TorsoR: case Critical.MechPart.ArmL: case Critical.MechPart.ArmR: {
					int base2 = 12;
					if ( fromVariant != null ) {
						Critical.MechPart other = Critical.MechPart.None;
						switch ( p ) {
							case Critical.MechPart.TorsoL: other = Critical.MechPart.ArmL; break;
							case Critical.MechPart.TorsoR: other = Critical.MechPart.ArmR; break;
							case Critical.MechPart.ArmL: other = Critical.MechPart.TorsoL; break;
							case Critical.MechPart.ArmR: other = Critical.MechPart.TorsoR; break;
						}
						// Called without a variant, so the paired location's base is the plain 12
						// and the recursion stops there.
						int otherBase = Critical.DefaultCriticalSpace(other);
						Critical major = null;
						int mutualExclusivity = 0;
						foreach ( Critical c in fromVariant.criticals ) {
							if ( ((c.mechPart&other)!=0) ) {
								int used = c.CriticalsUsedOnPart(other);
								otherBase -= used;
								if ( used > 10 ) {
									major = c;
									mutualExclusivity++;
								}
							}
						}
						if ( otherBase < 0 ) {
							if ( major != null ) {
								if ( mutualExclusivity == 1 ) {
									base2 += otherBase;
								}
							}
						}
					}
					return base2;
				}
		}
		return 6;
	}

	/// <summary>
	/// Compact snapshot for storage or transfer: blueprint id, location mask as an int, the custom
	/// fields and the group. Hits, blownOff, rounds and the MASC flag are not carried.
	/// </summary>
	public static implicit operator CriticalMini(Critical c) {
		if ( c != null ) {
			CriticalMini cm = new CriticalMini();
			cm.id = c.blueprint.id;
			cm.mechPart = (int)c.mechPart;
			cm.customFlag1 = c.customFlag1;
			cm.customFlag2 = c.customFlag2;
			cm.customFlag3 = c.customFlag3;
			cm.customInt1 = c.customInt1;
			cm.customFloat1 = c.customFloat1;
			cm.customFloat2 = c.customFloat2;
			cm.group = c.group;
			return cm;
		} else {
			return null;
		}
	}

	#region Owner
	/// <summary>
	/// Reads and writes _owner directly, bypassing every list, reference and UI update the owner
	/// setter performs.
	/// </summary>
	public object ownerForced {
		get {
			return this._owner;
		}
		set {
			this._owner = value;
		}
	}
	/// <summary>
	/// Weapons with a definition on a spawned mech take the next free firepoint on their location
	/// and are added under a key equal to the current weapon count; the player's weapons rack UI
	/// for this mech is then destroyed. The default group is applied even without a mech.
	/// </summary>
	public void MountIfWeapon() {
		switch ( this.blueprint.criticalType ) {
			case CriticalBlueprint.CriticalType.Weapon: {
					if ( this.blueprint.weaponDfn != null && this.ownerMech != null ) {
						Firepoint fp = this.ownerMech.NextAvailFirepoint(this.mechPart);
						if ( fp != null ) {
							this.ownerMech.weapons.Add(this.ownerMech.weapons.Count, Weapon.Mount(this,fp));
							if ( this.ownerMech.controlMode == UnitEntity.ControlMode.Player ) {
								if ( MainUI.mainUI != null ) {
									if ( MainUI.mainUI.weaponsRack != null ) {
										if ( MainUI.mainUI.weaponsRack.owner == this.ownerMech ) {
											MainUI.mainUI.weaponsRack.Destroy();
										}
									}
								}
							}
						}
					}
					if ( this.group == Group.None ) {
						this.group = Group.Group1;
					}
					break;
				}
		}
	}
	public MainUI.MechLab mechLab {
		get {
			if ( MainUI.mainUI != null ) {
				return MainUI.mainUI.mechLab;
			} else {
				return null;
			}
		}
	}
	/// <summary>
	/// Null when unowned or owned by a UnitEntity.
	/// </summary>
	public Variant ownerVariant {
		get {
			if ( this.owner != null ) {
				if ( this.owner is Variant ) {
					return this.owner as Variant;
				} else {
					return null;
				}
			} else {
				return null;
			}
		}
	}
	/// <summary>
	/// The Mech using the owning variant, via the variant's mechUser.
	/// </summary>
	public Mech ownerMech {
		get {
			if ( this.ownerVariant != null ) {
				return this.ownerVariant.mechUser;
			} else {
				return null;
			}
		}
	}
	/// <summary>
	/// Moving an item: on a change it first detaches from the old variant, clearing its list entry,
	/// any engine, gyro, MASC or targeting computer reference to it, and its Weapon entries. Then
	/// it registers with a new Variant. _owner itself is assigned only near the end, so
	/// ownerVariant reads the previous owner until then.
	/// </summary>
	public object owner {
		get {
			return this._owner;
		}
		set {
			bool arrange = false;
			bool modified = false;
			if ( this._owner != value ) {
				modified = true;
				if ( this.ownerVariant != null ) {
					this.ownerVariant.criticals.Remove(this);
					if ( this.ownerVariant.engine == this ) {
						this.ownerVariant.engine = null;
					} else if ( this.ownerVariant.gyro == this ) {
						this.ownerVariant.gyro = null;
					} else if ( this.ownerVariant.masc == this ) {
						this.ownerVariant.masc = null;
					} else if ( this.ownerVariant.tc == this ) {
						this.ownerVariant.tc = null;
					}
					switch ( this.blueprint.criticalType ) {
						case CriticalBlueprint.CriticalType.Weapon: {
								LinkedList<int> weaponNumToPurge = null;
								// Weapon keys are collected first and removed afterwards, since
								// the dictionary is being enumerated.
								foreach ( KeyValuePair<int,Weapon> pair in this.ownerVariant.weapons ) {
									if ( pair.Value.crit == this ) {
										if ( weaponNumToPurge == null ) weaponNumToPurge = new LinkedList<int>();
										weaponNumToPurge.AddLast(pair.Key);
										if ( this.ownerVariant.currentWeapon == pair.Value ) {
											this.ownerVariant.currentWeapon = null;
										}
									}
								}
								if ( weaponNumToPurge != null ) {
									foreach ( int n in weaponNumToPurge ) {
										this.ownerVariant.weapons.Remove(n);
									}
								}
								if ( MainUI.mainUI != null ) {
									if ( MainUI.mainUI.weaponsRack != null ) {
										if ( MainUI.mainUI.weaponsRack.owner.variant == this.ownerVariant ) {
											MainUI.mainUI.weaponsRack.Destroy();
										}
									}
								}
								break;
							}
					}
				}
				if ( value != null ) {
					if ( value is Variant ) {
						Variant v2 = value as Variant;
						this.SpecificItemSetup_OnAddToVariant(v2);
						if ( this.mechLab != null ) {
							if ( this.mechLab.diagram != null ) {
								if ( this.mechLab.diagram.variant == v2 ) {
									arrange = true;
								}
							}
						}
					}
				} else {
					// Full removal only, not moving to another owner: actuator lists, the gyro
					// reference, the engine's heat sinks and diagram entries are cleared here.
					// Removing an engine also removes every engine and extra engine heat sink
					// through this same setter.
					if ( this.ownerVariant != null ) {
						switch ( this.blueprint.specificType ) {
							case CriticalBlueprint.SpecificType.Actuator: {
									this.ownerVariant.RemoveActuatorFromLists(this);
									break;
								}
							case CriticalBlueprint.SpecificType.Gyro: {
									this.ownerVariant.gyro = null;
									break;
								}
							case CriticalBlueprint.SpecificType.Engine: {
									this.ownerVariant.engine = null;
									LinkedList<Critical> heatCriticals = null;
									foreach ( Critical c in this.ownerVariant.criticals ) {
										if ( c.engineHeatsink || c.extraEngineHeatsink ) {
											if ( heatCriticals == null ) {
												heatCriticals = new LinkedList<Critical>();
											}
											heatCriticals.AddLast(c);
										}
									}
									if ( heatCriticals != null ) {
										foreach ( Critical c in heatCriticals ) {
											c.owner = null;
										}
									}
									break;
								}
						}
						if ( this.mechLab != null ) {
							if ( this.mechLab.diagram != null ) {
								if ( this.mechLab.diagram.variant == this.ownerVariant ) {
									LinkedList<MainUI.CriticalLabItem> removalItems = null;
									foreach ( MainUI.CriticalLabItem item in this.mechLab.diagram.items ) {
										if ( item.critical == this ) {
											if ( removalItems == null ) {
												removalItems = new LinkedList<MainUI.CriticalLabItem>();
											}
											removalItems.AddLast(item);
										}
									}
									if ( removalItems != null ) {
										foreach ( MainUI.CriticalLabItem item in removalItems ) {
											this.mechLab.diagram.items.Remove(item);
											item.main.gameObject.AddComponent<MechlabItemRemoval>();
										}
									}
								}
							}
						}
					}
				}
			}
			// ownerVariant still reads the previous owner here, so the modified flag lands on the
			// variant being left, and only when it is the one shown in the mech lab.
			if ( modified ) {
				if ( this.ownerVariant != null ) {
					if ( !Main.minimal ) {
						if ( MainUI.mainUI != null ) {
							if ( MainUI.mainUI.mechLab != null ) {
								if ( MainUI.mainUI.mechLab.diagram != null && MainUI.mainUI.mechLab.diagram.variant == this.ownerVariant ) {
									this.ownerVariant.modified = true;
								}
							}
						}
					}
				}
			}
			this._owner = value;
			if ( modified ) {
				if ( this.ownerVariant != null ) {
					this.ownerVariant.CheckModifiedML();
					if ( this.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator ) {
						this.ownerVariant.AddActuatorToLists(this);
					}
					// A newly installed engine is rated at twice the tonnage, for example 50 tons
					// gives 100. The setter chain then derives engine weight, heat sinks and gyro
					// weight, with the heat sink setup and gyro update repeated afterwards.
					if ( this.ownerVariant.engine == this ) {
						this.ownerVariant.engine.engineRate = Mathf.RoundToInt(this.ownerVariant.tonnage*2f);
						EngineHeatsinks_Setup(this.ownerVariant);
						if ( this.ownerVariant.gyro != null ) {
							this.ownerVariant.gyro.UpdateGyroWeight();
						}
					}
					this.MountIfWeapon();
				}
				// All eight locations are re-arranged because the item may span several of them.
				if ( arrange ) {
					this.mechLab.diagram.ArrangeCriticals(Critical.MechPart.Head,this);
					this.mechLab.diagram.ArrangeCriticals(Critical.MechPart.TorsoC,this);
					this.mechLab.diagram.ArrangeCriticals(Critical.MechPart.TorsoL,this);
					this.mechLab.diagram.ArrangeCriticals(Critical.MechPart.TorsoR,this);
					this.mechLab.diagram.ArrangeCriticals(Critical.MechPart.ArmL,this);
					this.mechLab.diagram.ArrangeCriticals(Critical.MechPart.ArmR,this);
					this.mechLab.diagram.ArrangeCriticals(Critical.MechPart.LegL,this);
					this.mechLab.diagram.ArrangeCriticals(Critical.MechPart.LegR,this);
				}
			}
		}
	}
	/// <summary>
	/// Adds the item to the variant's list if it is absent, so repeated calls add no duplicates. It
	/// claims the variant's gyro, engine, MASC or targeting computer reference, replacing any item
	/// held there.
	/// </summary>
	public void SpecificItemSetup_OnAddToVariant(Variant v) {
		if ( v != null ) {
			if ( !v.criticals.Contains(this) ) {
				v.criticals.Add(this);
			}
			if ( this.blueprint != null ) {
				switch ( this.blueprint.specificType ) {
					case CriticalBlueprint.SpecificType.Gyro: {
							v.gyro = this;
							break;
						}
					case CriticalBlueprint.SpecificType.Engine: {
							v.engine = this;
							break;
						}
					case CriticalBlueprint.SpecificType.MASC: {
							v.masc = this;
							break;
						}
					case CriticalBlueprint.SpecificType.TargetingComputer: {
							v.tc = this;
							break;
						}
				}
			}
		}
	}
	#endregion

	[NonSerialized] internal ZSound bettySound;
}
