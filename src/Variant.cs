/*
 * Holds one mech's build together with its battle state: the installed criticals and weapons,
 * armour points per location, and internal structure damage per part. The armour tonnage sets a
 * point total; what is not on a location sits in the None slot as a shared pool. The stock
 * constructor fills a standard build from Main.vault. Damage enters through AddArmor_Damage,
 * spills into the internals, rolls critical hits, and blows off parts, passing inward from limbs
 * to torsos. The implicit conversion copies this state into a VariantMini.
 */
using System.Collections.Generic;
using UnityEngine;

// A mech loadout: the chassis, its criticals, armour and damage (BattleTech rules).
public class Variant {
	/// <summary>
	/// Points assigned to one armour location and how many of them are damaged; in the None entry,
	/// total is the unassigned pool.
	/// </summary>
	public class ArmorSlider {
		public float total;
		public float damage;
	}

	// The eight locations, in the order the network and VariantMini use for internals.
	public static readonly Critical.MechPart[] parts = { Critical.MechPart.Head, Critical.MechPart.TorsoC, Critical.MechPart.TorsoL, Critical.MechPart.TorsoR,
														 Critical.MechPart.ArmL, Critical.MechPart.ArmR, Critical.MechPart.LegL, Critical.MechPart.LegR };

	// BattleTech internal structure points by tonnage (10 to 100 t in 5 t steps): head, center torso, side torso, arm, leg.
	static readonly int[,] internalStructure = {
		{3,4,3,1,2}, {3,5,4,2,3}, {3,6,5,3,4}, {3,8,6,4,6}, {3,10,7,5,7}, {3,11,8,6,8}, {3,12,10,6,10}, {3,14,11,7,11}, {3,16,12,8,12}, {3,18,13,9,13},
		{3,20,14,10,14}, {3,21,15,10,15}, {3,22,15,11,15}, {3,23,16,12,16}, {3,25,17,13,17}, {3,27,18,14,18}, {3,29,19,15,19}, {3,30,20,16,20}, {3,31,21,17,21} };

	public string name;
	public string filename;
	public string description;
	public Mech.Chassis chassis;
	public int skin;
	public bool readOnly;
	/// <summary>
	/// Set by CheckModifiedML while the mechlab has this variant open.
	/// </summary>
	public bool modified;
	/// <summary>
	/// The Mech using this variant; C3 nodes are made, and limb losses sent, only when it is set.
	/// </summary>
	public Mech mechUser;

	public List<Critical> criticals = new List<Critical>();
	public Dictionary<int,Weapon> weapons = new Dictionary<int,Weapon>();
	// The selected weapon: the first mounted one until NextWeapon or the network chooses another.
	public Weapon currentWeapon {
		get {
			// Dictionary order decides which weapon counts as first; with no weapons the field
			// stays null, and the search runs again on the next read.
			if ( this._currentWeapon == null ) foreach ( Weapon w in this.weapons.Values ) { this._currentWeapon = w; break; }
			return this._currentWeapon;
		}
		set { this._currentWeapon = value; }
	}
	private Weapon _currentWeapon;
	/// <summary>
	/// Holds all twelve entries from the constructor on, so indexing by any ArmorPointLocation
	/// never misses; the loops from 1 to 11 cover the locations and leave out the pool entry.
	/// </summary>
	public Dictionary<Critical.ArmorPointLocation,ArmorSlider> armor = new Dictionary<Critical.ArmorPointLocation,ArmorSlider>();

	private float _armorTons;
	/// <summary>
	/// These fields are written by whoever installs the item; the getters return them only while
	/// they are still in criticals, so a removed engine reads as null without the field being
	/// cleared.
	/// </summary>
	private Critical _engine, _gyro, _masc, _tc;
	private C3Coms _c3MasterComs, _c3SlaveComs;
	/// <summary>
	/// MechPart values are combined here as bit flags, one bit for each lost part.
	/// </summary>
	private Critical.MechPart blownOffParts = Critical.MechPart.None;
	/// <summary>
	/// An entry is created on first use through Internals; GetInternals_Damage reports 0 for parts
	/// that never had one.
	/// </summary>
	private Dictionary<Critical.MechPart,IntergerPair> internals = new Dictionary<Critical.MechPart,IntergerPair>();
	/// <summary>
	/// Actuator criticals grouped by limb (ArmL, ArmR, LegL, LegR), kept by AddActuatorToLists and
	/// ActuatorsReset.
	/// </summary>
	private Dictionary<Critical.MechPart,List<Critical>> actuators = new Dictionary<Critical.MechPart,List<Critical>>();

	// stock: the chassis' standard build (structure, engine, gyro, cockpit, actuators, full armour) - no weapons; otherwise empty.
	public Variant(Mech.Chassis chassis, bool stock) {
		this.chassis = chassis;
		for ( int i = 0; i < 12; i++ ) this.armor.Add((Critical.ArmorPointLocation)i, new ArmorSlider());
		if ( stock ) this.StockLoadout();
	}

	void StockLoadout() {
		CriticalBlueprint cockpitBP = Main.vault.FirstOf(CriticalBlueprint.SpecificType.Cockpit);
		// The cockpit goes in first because the life support below is chosen by matching its id.
		Critical.Add(this, cockpitBP, Critical.MechPart.None);
		foreach ( CriticalBlueprint bp in Main.vault.stockpile.Values ) {
			// Installs every actuator blueprint in the vault, plus only the life support whose
			// customInt1 equals the chosen cockpit's id.
			if ( bp.specificType == CriticalBlueprint.SpecificType.Actuator || (bp.specificType == CriticalBlueprint.SpecificType.LifeSupport && bp.customInt1 == cockpitBP.id) ) {
				Critical.Add(this, bp, Critical.MechPart.None);
			}
		}
		Critical.Add(this, Main.vault.FirstOf(CriticalBlueprint.SpecificType.Sensor), Critical.MechPart.None);
		Critical.Add(this, Main.vault.FirstOf(CriticalBlueprint.SpecificType.Gyro), Critical.MechPart.None);
		Critical.Add(this, Main.vault.FirstOf(CriticalBlueprint.SpecificType.Engine), Critical.MechPart.None);
		Critical.Add(this, Main.vault.FirstOf(CriticalBlueprint.SpecificType.ModularInternal), Critical.MechPart.TorsoC, false);
		Critical.Add(this, Main.vault.FirstOf(CriticalBlueprint.SpecificType.ModularArmor), Critical.MechPart.TorsoC, false);
		// Engine heat sinks that do not fit in the engine go where there is room, as the mechlab moves them.
		foreach ( Critical c in this.criticals ) {
			if ( c.foulEngineHeatSink && Critical.AvailableCriticalSpaceOnPart(this, c.mechPart) < 0 ) {
				foreach ( Critical.MechPart p in parts ) {
					// The first of the eight parts, in parts order, with enough free slots takes
					// the sink; if none has room, it stays where it was.
					if ( Critical.AvailableCriticalSpaceOnPart(this, p) >= c.criticals ) { c.mechPart = p; break; }
				}
			}
		}
		int maxPoints = 0;
		foreach ( Critical.MechPart p in parts ) maxPoints += this.MaxAllowedArmorPoints(PartToArmorPoint(p));
		// Armour tons for full points, rounded up to half tons; for example, with a multiplier of
		// 16, 307 points give Ceil(19.19) = 20, so 10 tons, which the setter turns back into 320
		// points. Front and rear torso share one maximum, so each of the eight parts is counted
		// once.
		this.armorTons = Mathf.Ceil(maxPoints / this.CurrentArmorType().armorTonMultiplier) / 2f;
		this.AutoDistributeArmorPoints();
	}

	public ZMechDFN mechDefinition { get { return Mech.GetMechDFN(this.chassis); } }
	public float tonnage { get { return Mech.TonnageFromDFN(this.chassis, this.mechDefinition); } }
	/// <summary>
	/// The tonnage rounded to whole tons.
	/// </summary>
	public int mechWeight { get { return Mathf.RoundToInt(this.tonnage); } }

	public float usedWeight {
		get {
			float w = this.armorTons;
			bool internalsCounted = false;
			foreach ( Critical c in this.criticals ) {
				switch ( c.blueprint.specificType ) {
					case CriticalBlueprint.SpecificType.ModularArmor: continue;
					// All ModularInternal criticals together weigh as one, and ModularArmor
					// criticals count nothing, because armour weight comes from armorTons.
					case CriticalBlueprint.SpecificType.ModularInternal: if ( internalsCounted ) continue; internalsCounted = true; break;
					case CriticalBlueprint.SpecificType.HeatSink: if ( c.engineHeatsink ) continue; break; // the engine's own heat sinks weigh nothing
				}
				w += c.weight;
			}
			return w;
		}
	}
	/// <summary>
	/// Goes negative when the build is over its tonnage.
	/// </summary>
	public float availWeight { get { return this.tonnage - this.usedWeight; } }

	#region Criticals
	/// <summary>
	/// A new dictionary on every read, keyed by position in criticals.
	/// </summary>
	public Dictionary<int,Critical> orderedCriticals {
		get {
			Dictionary<int,Critical> d = new Dictionary<int,Critical>();
			for ( int i = 0; i < this.criticals.Count; i++ ) d.Add(i, this.criticals[i]);
			return d;
		}
	}
	public int freeCriticalSpace {
		get {
			int free = 0;
			// An over-full part adds its negative space, which lowers the total.
			foreach ( Critical.MechPart p in parts ) free += Critical.AvailableCriticalSpaceOnPart(this, p);
			return free;
		}
	}
	public bool irregularCriticals {
		get {
			foreach ( Critical.MechPart p in parts ) if ( Critical.AvailableCriticalSpaceOnPart(this, p) < 0 ) return true;
			return false;
		}
	}
	public int internalCriticalCount { get { return this.CriticalCount(CriticalBlueprint.SpecificType.ModularInternal); } }
	public int armorCriticalCount { get { return this.CriticalCount(CriticalBlueprint.SpecificType.ModularArmor); } }
	/// <summary>
	/// Counts slots taken (c.criticals), not the number of items.
	/// </summary>
	int CriticalCount(CriticalBlueprint.SpecificType type) {
		int n = 0;
		foreach ( Critical c in this.criticals ) if ( c.blueprint.specificType == type ) n += c.criticals;
		return n;
	}
	// Heat sinks that may still go into the engine beyond the ones it comes with (one each 25 of rating).
	public int extraEngineHeatSinkSpaceAvailable {
		get {
			if ( this.engine == null ) return 0;
			int n = Critical.EngineHeatsinksMax(this.engine.engineRate, this.engine.blueprint.engineHeatsinkCount) - this.engine.blueprint.engineHeatsinkCount;
			foreach ( Critical c in this.criticals ) if ( c.extraEngineHeatsink ) n--;
			// Clamped at 0 when more extra sinks are installed than the engine allows.
			return Mathf.Max(0, n);
		}
	}
	// Jumping MP may not exceed walking MP (engine rating / tonnage).
	public int maxAllowedJumpJets { get { return this.engine != null && this.tonnage > 0f ? Mathf.FloorToInt(this.engine.engineRate / this.tonnage) : 0; } }
	#endregion

	#region Special slots
	public Critical engine { get { return this.Installed(this._engine); } set { this._engine = value; } }
	public Critical gyro { get { return this.Installed(this._gyro); } set { this._gyro = value; } }
	public Critical masc { get { return this.Installed(this._masc); } set { this._masc = value; } }
	public Critical tc { get { return this.Installed(this._tc); } set { this._tc = value; } }
	/// <summary>
	/// Checks membership in criticals, so the special slots follow removals without being cleared.
	/// </summary>
	Critical Installed(Critical c) { return this.criticals.Contains(c) ? c : null; }

	public Critical cockpit { get { return this.FirstOf(CriticalBlueprint.SpecificType.Cockpit); } }
	public Critical lifeSupport { get { return this.FirstOf(CriticalBlueprint.SpecificType.LifeSupport); } }
	public Critical sensors { get { return this.FirstOf(CriticalBlueprint.SpecificType.Sensor); } }
	public Critical activeProbe { get { return this.FirstOf(CriticalBlueprint.SpecificType.BAP); } }
	public Critical c3Master { get { return this.FirstOf(CriticalBlueprint.SpecificType.C3Master); } }
	public Critical c3Slave { get { return this.FirstOf(CriticalBlueprint.SpecificType.C3Slave); } }
	public Critical armorType { get { return this.FirstOf(CriticalBlueprint.SpecificType.ModularArmor); } }
	/// <summary>
	/// Returns the first match in list order, or null when nothing of that type is installed.
	/// </summary>
	Critical FirstOf(CriticalBlueprint.SpecificType type) {
		foreach ( Critical c in this.criticals ) if ( c.blueprint.specificType == type ) return c;
		return null;
	}
	public CriticalBlueprint CurrentArmorType() {
		// Falls back to the vault's lowest-id armour when no armour critical is installed, so
		// armour maths always has a multiplier.
		return this.armorType != null ? this.armorType.blueprint : Main.vault.FirstOf(CriticalBlueprint.SpecificType.ModularArmor);
	}

	// The C3 network node of the mech using this variant, made once it has a C3 computer.
	public C3Coms c3MasterComs { get { return this.Coms(ref this._c3MasterComs, this.c3Master, C3Coms.C3Type.Master); } }
	public C3Coms c3SlaveComs { get { return this.Coms(ref this._c3SlaveComs, this.c3Slave, C3Coms.C3Type.Slave); } }
	C3Coms Coms(ref C3Coms coms, Critical c3, C3Coms.C3Type type) {
		// The node is made only once, and only when the C3 critical is installed and mechUser is
		// set; after that the same node is returned even if the critical is later removed.
		if ( coms == null && c3 != null && this.mechUser != null ) {
			coms = new GameObject("C3 " + type.ToString()).AddComponent<C3Coms>();
			coms.owner = c3;
			coms.c3Type = type;
		}
		return coms;
	}
	#endregion

	#region Armor
	// Armour points come from the armour tonnage: 2 x tons x the armour type's multiplier; what is not on a location is the pool (key None).
	public float armorTons {
		get { return this._armorTons; }
		set {
			this._armorTons = Mathf.Max(0f, value);
			// Points are floor(2 x tons x multiplier); the totals assigned to locations 1 to 11
			// are then subtracted, leaving the pool.
			float pool = Mathf.FloorToInt(2f * this._armorTons * this.CurrentArmorType().armorTonMultiplier);
			for ( int i = 1; i < 12; i++ ) pool -= this.armor[(Critical.ArmorPointLocation)i].total;
			// When the tonnage no longer covers what is assigned, points are taken back from the
			// highest location downward until the pool is no longer negative; for example, a pool
			// of -5 with location 11 holding 3 empties 11 and takes 2 from 10.
			for ( int i = 11; i > 0 && pool < 0f; i-- ) {
				ArmorSlider s = this.armor[(Critical.ArmorPointLocation)i];
				float take = Mathf.Min(-pool, s.total);
				s.total -= take;
				pool += take;
			}
			this.armor[Critical.ArmorPointLocation.None].total = pool;
		}
	}
	public int totalArmorPoints {
		get {
			float sum = 0f;
			foreach ( ArmorSlider s in this.armor.Values ) sum += s.total;
			// The pool is included, and any fractions are floored after summing.
			return Mathf.FloorToInt(sum);
		}
	}
	// BattleTech: the head takes 9 points, every other location twice its internal structure (front and rear torso share theirs).
	public int MaxAllowedArmorPoints(Critical.ArmorPointLocation apl) {
		if ( apl == Critical.ArmorPointLocation.Head ) return 9;
		return 2 * this.GetInternals_Total(ArmorPointToMechpart(apl));
	}
	public float GetArmor_Total(Critical.ArmorPointLocation apl) { return this.armor[apl].total; }
	public void SetArmor_Total(Critical.ArmorPointLocation apl, float points) {
		// The difference moves to or from the pool, so the sum of assigned and pool points is
		// unchanged; for example, raising a location from 10 to 14 takes 4 from the pool.
		this.armor[Critical.ArmorPointLocation.None].total += this.armor[apl].total - points;
		this.armor[apl].total = points;
	}
	public float GetDamage_Total(Critical.ArmorPointLocation apl) { return this.armor[apl].damage; }
	public void SetArmor_Damage(Critical.ArmorPointLocation apl, float damage) { this.armor[apl].damage = damage; }

	// Damage goes to the armour first; what it cannot hold goes into the internal structure.
	public void AddArmor_Damage(Critical.ArmorPointLocation apl, float dmg, bool overflowToInternals) {
		ArmorSlider s = this.armor[apl];
		// left is the armour still standing before this hit, and damage is capped at the total;
		// for example, total 20, damage 15 and dmg 8 give left 5 and damage 20, so 3 goes to the
		// internals.
		float left = Mathf.Max(0f, s.total - s.damage);
		s.damage = Mathf.Min(s.total, s.damage + dmg);
		if ( overflowToInternals && dmg > left ) this.AddInternals_Damage(ArmorPointToMechpart(apl), dmg - left);
	}

	// Splits every assignable point over the locations by their limits (torso 3/4 front, 1/4 rear).
	public void AutoDistributeArmorPoints() {
		float points = 0f;
		// Gathers every point, the pool included, and zeroes all entries before spreading them
		// again.
		foreach ( ArmorSlider s in this.armor.Values ) { points += s.total; s.total = 0f; }
		int max = 0;
		for ( int i = 1; i < 12; i++ ) max += this.ArmorLimit((Critical.ArmorPointLocation)i);
		// One ratio scales every location's limit; capping it at 1 keeps locations within their
		// limits, and flooring leaves a remainder for the passes below.
		float ratio = max > 0 ? Mathf.Min(1f, points / max) : 0f;
		for ( int i = 1; i < 12; i++ ) {
			float share = Mathf.Floor(this.ArmorLimit((Critical.ArmorPointLocation)i) * ratio);
			this.armor[(Critical.ArmorPointLocation)i].total = share;
			points -= share;
		}
		// The remaining whole points go out one per location per pass, in location order, until
		// they run out or every location is at its limit; fractions and any excess end up in the
		// pool.
		for ( bool more = true; more && points >= 1f; ) {
			more = false;
			for ( int i = 1; i < 12 && points >= 1f; i++ ) {
				if ( this.armor[(Critical.ArmorPointLocation)i].total < this.ArmorLimit((Critical.ArmorPointLocation)i) ) {
					this.armor[(Critical.ArmorPointLocation)i].total++;
					points--;
					more = true;
				}
			}
		}
		this.armor[Critical.ArmorPointLocation.None].total = points;
	}
	int ArmorLimit(Critical.ArmorPointLocation apl) {
		int max = this.MaxAllowedArmorPoints(apl);
		switch ( apl ) {
			// The front torso gets three quarters rounded up, and the rear gets the rest, so the
			// two add up to the shared maximum; for example, a maximum of 21 gives front 16 and
			// rear 5.
			case Critical.ArmorPointLocation.TorsoL: case Critical.ArmorPointLocation.TorsoC: case Critical.ArmorPointLocation.TorsoR: return Mathf.CeilToInt(max * 0.75f);
			case Critical.ArmorPointLocation.TorsoL_B: case Critical.ArmorPointLocation.TorsoC_B: case Critical.ArmorPointLocation.TorsoR_B: return max - Mathf.CeilToInt(max * 0.75f);
			default: return max;
		}
	}

	/// <summary>
	/// Maps the front and rear of the same torso to each other; any other location gives None.
	/// </summary>
	public static Critical.ArmorPointLocation WhichRearFrontTorso(Critical.ArmorPointLocation apl) {
		switch ( apl ) {
			case Critical.ArmorPointLocation.TorsoL: return Critical.ArmorPointLocation.TorsoL_B;
			case Critical.ArmorPointLocation.TorsoL_B: return Critical.ArmorPointLocation.TorsoL;
			case Critical.ArmorPointLocation.TorsoC: return Critical.ArmorPointLocation.TorsoC_B;
			case Critical.ArmorPointLocation.TorsoC_B: return Critical.ArmorPointLocation.TorsoC;
			case Critical.ArmorPointLocation.TorsoR: return Critical.ArmorPointLocation.TorsoR_B;
			case Critical.ArmorPointLocation.TorsoR_B: return Critical.ArmorPointLocation.TorsoR;
			default: return Critical.ArmorPointLocation.None;
		}
	}
	public static Critical.MechPart ArmorPointToMechpart(Critical.ArmorPointLocation apl) {
		switch ( apl ) {
			case Critical.ArmorPointLocation.Head: return Critical.MechPart.Head;
			case Critical.ArmorPointLocation.TorsoL: case Critical.ArmorPointLocation.TorsoL_B: return Critical.MechPart.TorsoL;
			case Critical.ArmorPointLocation.TorsoC: case Critical.ArmorPointLocation.TorsoC_B: return Critical.MechPart.TorsoC;
			case Critical.ArmorPointLocation.TorsoR: case Critical.ArmorPointLocation.TorsoR_B: return Critical.MechPart.TorsoR;
			case Critical.ArmorPointLocation.ArmL: return Critical.MechPart.ArmL;
			case Critical.ArmorPointLocation.ArmR: return Critical.MechPart.ArmR;
			case Critical.ArmorPointLocation.LegL: return Critical.MechPart.LegL;
			case Critical.ArmorPointLocation.LegR: return Critical.MechPart.LegR;
			default: return Critical.MechPart.None;
		}
	}
	static Critical.ArmorPointLocation PartToArmorPoint(Critical.MechPart part) {
		// Returns the first location in enum order that maps to the part; for a torso, front or
		// rear share one maximum, so either serves for limits.
		for ( int i = 1; i < 12; i++ ) if ( ArmorPointToMechpart((Critical.ArmorPointLocation)i) == part ) return (Critical.ArmorPointLocation)i;
		return Critical.ArmorPointLocation.None;
	}
	#endregion

	#region Internals
	public int GetInternals_Total(Critical.MechPart part) {
		int column;
		switch ( part ) {
			case Critical.MechPart.Head: column = 0; break;
			case Critical.MechPart.TorsoC: column = 1; break;
			case Critical.MechPart.TorsoL: case Critical.MechPart.TorsoR: column = 2; break;
			case Critical.MechPart.ArmL: case Critical.MechPart.ArmR: column = 3; break;
			case Critical.MechPart.LegL: case Critical.MechPart.LegR: column = 4; break;
			default: return 0;
		}
		// Picks the row by tonnage rounded to a 5 t step and clamped to the table (10 t is row 0,
		// 100 t is row 18); for example, 57 t gives RoundToInt(11.4) - 2 = 9. Parts outside the
		// five columns have 0.
		return internalStructure[Mathf.Clamp(Mathf.RoundToInt(this.tonnage / 5f) - 2, 0, 18), column];
	}
	public int GetInternals_Damage(Critical.MechPart part) {
		IntergerPair p;
		return this.internals.TryGetValue(part, out p) ? p.damage : 0;
	}
	public void SetInternals_Damage(Critical.MechPart part, int damage) {
		IntergerPair p = this.Internals(part);
		p.damage = damage;
		// Sets the damage outright, with no critical roll or inward spill, and blows the part off
		// once the damage reaches a non-zero total.
		if ( p.total > 0 && damage >= p.total ) this.PartBlowOff(part);
	}
	IntergerPair Internals(Critical.MechPart part) {
		IntergerPair p;
		if ( !this.internals.TryGetValue(part, out p) ) {
			// The total is fixed when the entry is created; a later tonnage change does not update
			// it.
			p = new IntergerPair(this.GetInternals_Total(part));
			this.internals.Add(part, p);
		}
		return p;
	}
	// Structure takes whole points (fractions wait in the small dosage); every hit may strike a critical slot of the part.
	// A destroyed part passes further damage inward: arm or leg to its side torso, side torso to the center.
	void AddInternals_Damage(Critical.MechPart part, float dmg) {
		if ( part == Critical.MechPart.None || dmg <= 0f ) return;
		IntergerPair p = this.Internals(part);
		// room is the structure not yet used, counting the fraction still waiting in the small
		// dosage.
		float room = p.total - p.damage - p.internalDamage_smallDosage;
		float taken = Mathf.Clamp(dmg, 0f, room);
		if ( taken > 0f ) {
			p.internalDamage_smallDosage += taken;
			// Whole points move from the dosage into damage, and the small epsilon lets a sum that
			// lands just under a whole number count as that number; for example, a dosage of 0.4
			// plus 1.8 gives 2.2, so damage rises by 2 and 0.2 waits.
			int whole = (int)(p.internalDamage_smallDosage + 0.0001f);
			p.internalDamage_smallDosage = Mathf.Max(0f, p.internalDamage_smallDosage - whole);
			p.damage += whole;
			// Any amount taken rolls one critical slot of the part with that amount.
			this.CriticalHit(part, taken);
			if ( p.damage >= p.total ) this.PartBlowOff(part);
		}
		// The part of dmg beyond the room goes inward; at the center torso or head, Inward gives
		// None, the call returns at once, and the excess is dropped.
		this.AddInternals_Damage(Inward(part), dmg - taken);
	}
	static Critical.MechPart Inward(Critical.MechPart part) {
		switch ( part ) {
			case Critical.MechPart.ArmL: case Critical.MechPart.LegL: return Critical.MechPart.TorsoL;
			case Critical.MechPart.ArmR: case Critical.MechPart.LegR: return Critical.MechPart.TorsoR;
			case Critical.MechPart.TorsoL: case Critical.MechPart.TorsoR: return Critical.MechPart.TorsoC;
			default: return Critical.MechPart.None;
		}
	}
	// One slot of the part is struck; the critical that fills it (if any) takes the damage as hits.
	void CriticalHit(Critical.MechPart part, float dmg) {
		// Walking criticals in list order and subtracting the slots each uses on this part finds
		// the critical that covers the rolled slot; for example, slot 4 with criticals using 3 and
		// then 2 slots lands in the second one. A non-functional critical takes no hits.
		int slot = Random.Range(0, Critical.DefaultCriticalSpace(part, this));
		foreach ( Critical c in this.criticals ) {
			// mechPart is a flag set, so a critical that spans several parts counts on each of
			// them.
			if ( (c.mechPart & part) == 0 ) continue;
			slot -= c.CriticalsUsedOnPart(part);
			if ( slot < 0 ) {
				if ( c.functional ) c.hits += dmg;
				return;
			}
		}
	}
	#endregion

	#region Limbs
	public bool legLblownOff { get { return (this.blownOffParts & Critical.MechPart.LegL) != 0; } }
	public bool legRblownOff { get { return (this.blownOffParts & Critical.MechPart.LegR) != 0; } }
	// The part is lost with everything in it (a side torso takes its arm along); the owner tells the other players.
	public void PartBlowOff(Critical.MechPart part) {
		// Returning when the part is already lost keeps the loss message from being sent twice,
		// and stops the torso-to-arm call from repeating.
		if ( (this.blownOffParts & part) != 0 ) return;
		this.blownOffParts |= part;
		// Every critical that touches the part is marked, including ones that span into other
		// parts.
		foreach ( Critical c in this.criticals ) if ( (c.mechPart & part) != 0 ) c.blownOff = true;
		if ( this.mechUser != null && this.mechUser.networkedLocalPlayer ) {
			// Only the mech of the networked local player sends the LimbLoss packet.
			Main.reader.network.SendReliableFile(this.mechUser.unit.Network_IntPacket(NetWrapper.DataType.LimbLoss, (int)part, -2));
		}
		if ( part == Critical.MechPart.TorsoL ) this.PartBlowOff(Critical.MechPart.ArmL);
		if ( part == Critical.MechPart.TorsoR ) this.PartBlowOff(Critical.MechPart.ArmR);
	}

	// Actuators by limb.
	public void AddActuatorToLists(Critical c) {
		// A critical that spans several limbs is listed under each of them; Contains keeps it from
		// being listed twice.
		foreach ( Critical.MechPart limb in new[] { Critical.MechPart.ArmL, Critical.MechPart.ArmR, Critical.MechPart.LegL, Critical.MechPart.LegR } ) {
			if ( (c.mechPart & limb) == 0 ) continue;
			List<Critical> list;
			if ( !this.actuators.TryGetValue(limb, out list) ) this.actuators.Add(limb, list = new List<Critical>());
			if ( !list.Contains(c) ) list.Add(c);
		}
	}
	public void RemoveActuatorFromLists(Critical c) {
		foreach ( List<Critical> list in this.actuators.Values ) list.Remove(c);
	}
	// The limb list that already holds an actuator of this blueprint, or null.
	public List<Critical> GetActuatorListFromBP(CriticalBlueprint bp) {
		// Lists are searched in dictionary order, and the first match is returned.
		foreach ( List<Critical> list in this.actuators.Values ) foreach ( Critical c in list ) if ( c.blueprint == bp ) return list;
		return null;
	}
	public void ActuatorsReset() {
		this.actuators.Clear();
		// Rebuilds the limb lists from scratch out of the actuators currently installed.
		foreach ( Critical c in this.criticals ) if ( c.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator ) this.AddActuatorToLists(c);
	}
	public int WorkingLegActuators(Critical.MechPart leg) {
		int n = 0;
		List<Critical> list;
		// Counts only functional actuators; a limb without a list gives 0.
		if ( this.actuators.TryGetValue(leg, out list) ) foreach ( Critical c in list ) if ( c.functional ) n++;
		return n;
	}
	#endregion

	// Marks the variant edited when it is the one open in the mechlab.
	public void CheckModifiedML() {
		if ( !Main.minimal && MainUI.mainUI != null && MainUI.mainUI.mechLab != null && MainUI.mainUI.mechLab.diagram != null && MainUI.mainUI.mechLab.diagram.variant == this ) {
			this.modified = true;
		}
	}

	public static implicit operator VariantMini(Variant v) {
		// A null variant converts to null.
		if ( v == null ) return null;
		VariantMini vm = new VariantMini();
		vm.name = v.name;
		vm.description = v.description;
		vm.chassis = v.chassis;
		vm.skin = v.skin;
		vm.armorTons = v.armorTons;
		vm.armor = new float[12];
		vm.armorDamage = new float[12];
		// All twelve armour entries are copied by index, and internal damage is copied in the
		// order of parts.
		for ( int i = 0; i < 12; i++ ) {
			vm.armor[i] = v.armor[(Critical.ArmorPointLocation)i].total;
			vm.armorDamage[i] = v.armor[(Critical.ArmorPointLocation)i].damage;
		}
		vm.internalDamage = new int[parts.Length];
		for ( int i = 0; i < parts.Length; i++ ) vm.internalDamage[i] = v.GetInternals_Damage(parts[i]);
		foreach ( Critical c in v.criticals ) vm.criticals.Add(c);
		return vm;
	}
}
