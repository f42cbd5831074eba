/*
 * Drives one mounted gun from trigger to impact. It checks recharge, ammo and beam state, then
 * starts a BurstFireTask or shoots a ProjectileDef directly, and plays the matching firing,
 * stream, recycle and impact audio. Weapon.Update advances recharge and missile lock, then updates
 * every live projectile and burst task. It removes finished ones only afterwards, through the two
 * deletion lists, because List throws if changed while a foreach walks it. ProjectileDef.Update
 * raycasts each frame and hands hits to Collide. Collide damages units through
 * DamageOnPossibleUnit or drains health from animated scene objects, walking up the hierarchy. The
 * derived properties near the end choose between the weapon definition and the loaded ammo, so one
 * Weapon's range, spread, speed and force change whenever currentAmmo changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class Weapon
{
    /// <summary>
    /// The critical parent that governs this Weapon
    /// </summary>
    public Critical crit;

	Critical _ammoUsed; //leave _ammoUsed null to use integrated ammo as default.
	/// <summary>
	/// The way the weapon projects damage.
	/// </summary>
	public Critical ammoUsed
    {
        get
		{
			// Yields the loaded ammo critical only for ammo-fed weapons. Any critical flagged
			// unlimitedAmmo gives null. An ammo-fed weapon with nothing loaded also gives null,
			// because currentAmmo itself is null then. Most properties below treat null as "use
			// the weapon definition's own numbers".
			if (!crit.unlimitedAmmo)
			{
				return crit.currentAmmo;
			}
			return null;
		}
    }

    /// <summary>
    /// WeaponSlotBase: This is the representation of the weapon on the mech.
    /// </summary>
    public Firepoint firePoint;

    /// <summary>
    /// Last target seen by the missile lock logic in Update. When unit.targetMainBody differs from
    /// it, lockOn is zeroed and this is replaced, so any target switch, including losing the
    /// target, restarts the lock from nothing.
    /// </summary>
    Transform target;

    float burstDelta;

    Light _muzzleLight;
	/// <summary>
	/// This is where Weapons hold their muzzle flash.
	/// </summary>
    public Light muzzleLight { get {
            // Builds a point light lazily at the firepoint's origin. Intensity starts at 0, so the
            // light is dark until Shoot or a burst task raises it, and Update fades it back.
            // Without a firepoint nothing is built and null is returned, which is why every caller
            // null-checks it. Unity's overloaded null test also makes a destroyed light count as
            // missing, so it would be rebuilt.
            if (_muzzleLight == null)
            {
                if (firePoint != null)
                {
                    GameObject n = new GameObject("Muzzle Light");
                    _muzzleLight = n.AddComponent<Light>();
                    _muzzleLight.type = LightType.Point;
                    _muzzleLight.range = 240;
                    _muzzleLight.color = new Color(1, 0.82f, 0.25f, 1);
                    _muzzleLight.intensity = 0;
                    n.transform.SetParent(firePoint.transform);
                    n.transform.localPosition = Vector3.zero;
                }
            }
            return _muzzleLight;
        } }

	/// <summary>
	/// Trail materials shared by every Weapon. ProjectileDef.Shoot creates each one on the first
	/// gauss or PPC shot and reuses it after that, so editing either material changes all live
	/// trails of that kind.
	/// </summary>
	public static Material material_gaussTrail;
	public static Material material_ppcTrail;
	public static Material material_plasmaTrail;
	static Gradient _gradient_ppcTrail;

	public static Gradient gradient_ppcTrail
    {
		get {
			// Built once and shared by gauss and PPC trails. The four alpha keys fade in from 0 to
			// 1 over the first 1% of the gradient, hold full opacity until 75%, and fade back to 0
			// at the end, so both ends of a trail are soft.
			if (_gradient_ppcTrail == null)
			{
				_gradient_ppcTrail = new Gradient();
				GradientColorKey[] gcks = new GradientColorKey[2];
				GradientAlphaKey[] gaks = new GradientAlphaKey[4];
				gcks[0].color = Color.white;
				gcks[0].time = 0;
				gcks[1].color = Color.white;
				gcks[0].time = 1;
				gaks[0].alpha = 0;
				gaks[0].time = 0f;
				gaks[1].alpha = 1;
				gaks[1].time = .01f;
				gaks[2].alpha = 1;
				gaks[2].time = .75f;
				gaks[3].alpha = 0;
				gaks[3].time = 1;
				_gradient_ppcTrail.SetKeys(gcks, gaks);

			}
			return _gradient_ppcTrail;
		}
    }

    /// <summary>
    /// Def: contains Constructor and Ammo Forms.
    /// </summary>
    public ZBallistic def {
        get
        {
            // Gives null when no critical is attached; otherwise it reads crit.blueprint.weaponDfn
            // on every access. Range, velocity, acceleration, recycleSpeed and laserFireTime
            // therefore always follow the blueprint currently on the critical.
            if (crit != null)
            {
                return crit.blueprint.weaponDfn;
            }
            return null;
        }
    }
	
	/// <summary>
	/// From 0 to 1. Shows whether the weapon has finished reloading.
	/// </summary>
	public float recharge;

	/// <summary>
	/// Granular lock-on variable specifically for ugmmo
	/// </summary>
	public float lockOn;
	/// <summary>
	/// For the sake of missile launchers - do not fire while unlocking
	/// </summary>
	public bool waitForFullRecharge;

	/// <summary>
	/// The beam currently being fired by a laser.
	/// </summary>
	public ProjectileDef soloBeam;

	List<ProjectileDef> _projectiles;
	public List<ProjectileDef> projectiles
    {
        get
        {
            // Created on first access, so a Weapon from Mount needs no setup. Shoot adds non-laser
            // projectiles here; entries leave only through projectileDeletionPool in Update.
            if (_projectiles == null)
            {
                _projectiles = new List<ProjectileDef>();
            }
            return _projectiles;
        }
    }

	List<ProjectileDef> _projectileDeletionPool;
	public List<ProjectileDef> projectileDeletionPool
    {
        get
        {
            // Projectiles that end during ProjectileDef.Update queue here. Weapon.Update drains
            // the pool after its foreach over projectiles, so the list is never modified while it
            // is being enumerated.
            if (_projectileDeletionPool == null)
            {
                _projectileDeletionPool = new List<ProjectileDef>();
            }
            return _projectileDeletionPool;
        }
    }

	List<BurstFireTask> _burstFireTasks;
	public List<BurstFireTask> burstFireTasks
    {
        get
        {
            // BurstFire appends tasks here and Weapon.Update ticks each one every frame. Fire also
            // walks this list to re-flag laser tasks while a beam is live.
            if (_burstFireTasks == null)
            {
                _burstFireTasks = new List<BurstFireTask>();
            }
            return _burstFireTasks;
        }
    }

	List<BurstFireTask> _burstFireTaskDel;
	public List<BurstFireTask> burstFireTasksDel
    {
        get
        {
            // Tasks that finish during their own Update queue here. Weapon.Update removes them
            // after its task loop for the same enumeration reason as projectileDeletionPool.
            if (_burstFireTaskDel == null)
            {
                _burstFireTaskDel = new List<BurstFireTask>();
            }
            return _burstFireTaskDel;
        }
    }

    /// <summary>
    /// Creates a weapon for the given critical, mounted on the given firepoint.
    /// </summary>
    public static Weapon Mount(Critical wcrit, Firepoint nfirePoint)
    {
        Weapon w = null;
        // A null critical returns null, so callers can mount empty slots without a check. recharge
        // starts at 1 so the weapon can fire at once. nfirePoint may be null; Fire then ignores
        // the trigger and Shoot returns null.
        if (wcrit != null)
        {
            w = new Weapon();
            w.crit = wcrit;
            w.firePoint = nfirePoint;
            w.recharge = 1;
        }
        return w;
    }

    /// <summary>
    /// Pulls the trigger: consumes ammo and starts a burst or a single shot.
    /// </summary>
    public void Fire()
    {
        // The trigger is ignored unless the critical is functional, recharge is full and a
        // firepoint exists. Nothing is queued or remembered for later.
        if (crit.functional)
        {
            if (recharge >= 1 && firePoint != null)
            {
                // The four listed types fire through a BurstFireTask, which spreads shells or
                // keeps a beam alive over time. Every other type, gauss and PPC included, reaches
                // the default branch and shoots once immediately.
                switch (crit.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.Laser:
                    case CriticalBlueprint.SpecificType.PlasmaCannon:
                    case CriticalBlueprint.SpecificType.BulletCannon:
                    case CriticalBlueprint.SpecificType.MissileLauncher:
                        // A non-null soloBeam means a laser beam already exists. Pulling the
                        // trigger then only marks the running tasks as firing again, instead of
                        // starting a second burst.
                        if (soloBeam == null)
                        {
                            // Set when a laser beam ends and cleared by Update once recharge is
                            // full. While it is set, no new burst starts.
                            if (!waitForFullRecharge)
                            {
                                bool canFire = false;
                                if (crit.unlimitedAmmo)
                                {
                                    canFire = true;
                                }
                                else if (crit.currentAmmo != null && !OSdepleted)
                                {
                                    // Ammo is spent here, before the burst exists. Ammo whose own
                                    // type is MissileLauncher flips OSdepleted, which blocks every
                                    // later shot through this branch. Missile ammo loses
                                    // shellCount rounds per trigger, and anything else loses one.
                                    // Example: 12 rounds feeding a launcher whose
                                    // projectilesPerShot is 6 allows two trigger pulls.
                                    if (crit.currentAmmo.ammoRounds > 0)
                                    {
                                        canFire = true;
                                        switch (crit.currentAmmo.blueprint.specificType)
                                        {
                                            case CriticalBlueprint.SpecificType.MissileLauncher:
                                                OSdepleted = true;
                                                break;
                                            case CriticalBlueprint.SpecificType.MissileAmmo:
                                                crit.currentAmmo.ammoRounds -= shellCount;
                                                break;
                                            default:
                                                crit.currentAmmo.ammoRounds -= 1;
                                                break;
                                        }
                                    }
                                }
                                // The burst task is only registered here; its shells or beam
                                // appear on its later Update calls. This sound plays at the
                                // trigger pull itself.
                                if (canFire)
                                {
                                    BurstFireTask.BurstFire(this);
                                    MainSound();
                                }
                            }
                        }
                        else
                        {
                            // Flags every running task as firing again. BurstFireTask.Update hides
                            // the beam and stops its sparks whenever a task's laserFiring is
                            // false.
                            foreach (BurstFireTask t in burstFireTasks)
                            {
                                t.laserFiring = true;
                                StreamSound();
                            }
                        }
                        break;
                    default:
                        // A weapon without ammo (ammoUsed null) always fires. An ammo-fed one
                        // spends one round, or skips the shot when none is left. In both cases
                        // recharge resets to 0, so an empty trigger still costs a full recycle.
                        bool hasAmmo = true;
                        if (ammoUsed != null)
                        {
                            if (crit.currentAmmo != null && crit.currentAmmo.ammoRounds > 0)
                            {
                                crit.currentAmmo.ammoRounds -= 1;
                            }
                            else
                            {
                                hasAmmo = false;
                            }
                        }
                        if (hasAmmo)
                        {
                            ProjectileDef.Shoot(this, true);
                            MainSound();
                        }
                        recharge = 0;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Plays the firing sound that suits the weapon type.
    /// </summary>
    void MainSound()
    {
        // Sound choice splits on whether ammo is in use, because ammo-fed types and energy types
        // read their clip from different places. A type missing from the chosen switch plays
        // nothing.
        if (ammoUsed != null)
        {
            switch (crit.blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.GaussCannon:
                    PlayAudioFinal(snd_gauss);
                    break;
                case CriticalBlueprint.SpecificType.MissileLauncher:
                    // The thresholds are tested in order. Count 3 or 4 gets the four-tube clip, 7
                    // to 10 the ten-tube clip, and anything above 15 the largest. A count of 0 or
                    // below also lands in the <= 4 branch.
                    int count = crit.blueprint.projectilesPerShot;
                    ZSound missileSound = null;
                    if (count == 1) { missileSound = snd_miss1; }
                    else if (count == 2) { missileSound = snd_miss2; }
                    else if (count <= 4) { missileSound = snd_miss4; }
                    else if (count <= 5) { missileSound = snd_miss5; }
                    else if (count <= 6) { missileSound = snd_miss6; }
                    else if (count <= 10) { missileSound = snd_miss10; }
                    else if (count <= 15) { missileSound = snd_miss15; }
                    else { missileSound = snd_miss20; }
                    if (missileSound != null)
                    {
                        PlayAudioFinal(missileSound);
                    }
                    break;
                case CriticalBlueprint.SpecificType.BulletCannon:
                    // The cannon clip is picked by bulletSize, which grows with the per-shell
                    // damage of ballistic ammo. A size of 0.6 passes 0.5 and gets the ac5 clip.
                    // Non-ballistic ammo gives a size of 1 and the ac10 clip.
                    float size = bulletSize;
                    ZSound cannonSound = null;
                    if (size <= 0.25f) { cannonSound = snd_mgun; }
                    else if (size <= 0.5f) { cannonSound = snd_ac2; }
                    else if (size <= 0.75f) { cannonSound = snd_ac5; }
                    else if (size <= 1f) { cannonSound = snd_ac10; }
                    else { cannonSound = snd_ac20; }
                    if (cannonSound != null)
                    {
                        PlayAudioFinal(cannonSound);
                    }
                    break;
                case CriticalBlueprint.SpecificType.PlasmaCannon:
                    FlamerSoundSetup();
                    break;
            }
        }
        else
        {
            switch (crit.blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.PlasmaCannon:
                    FlamerSoundSetup();
                    break;
                case CriticalBlueprint.SpecificType.ParticleCannon:
                    PlayAudioFinal(snd_ppc);
                    break;
                case CriticalBlueprint.SpecificType.Laser:
                    // Fire times up to 0.25 s pick a clip by definition range. Longer fire times
                    // always use the pulse-named clip. Every laser clip plays at 75% through the
                    // mult argument.
                    float range = def.range;
                    ZSound laserSound = null;
                    if (laserFireTime <= 0.25f)
                    {
                        if (range <= 120) { laserSound = snd_laser1; }
                        else if (range <= 240) { laserSound = snd_laser2; }
                        else if (range <= 480) { laserSound = snd_laser2; }
                        else { laserSound = snd_laser4; }
                    }
                    else
                    {
                        laserSound = snd_laserP;
                    }
                    if (laserSound != null)
                    {
                        PlayAudioFinal(laserSound, 0.75f);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Plays a one-shot sound at the gun, sharing the volume with the firepoint's other sources.
    /// </summary>
    void PlayAudioFinal(ZSound s, float mult = 1)
    {
        // Every source already on the firepoint's audio manager, and the new one-shot, gets
        // soundVolume * mult / (count + 1). Existing sources are lowered too. Example: with three
        // sources, all four play at a quarter of soundVolume * mult.
        float sourceCount = firePoint.audioManager.aSources.Count;
        foreach (AudioSource src in firePoint.audioManager.aSources)
        {
            src.volume = Main.reader.soundVolume * mult / (sourceCount + 1);
        }
        // A temporary object parented to the gun carries the clip, so the sound moves with the
        // weapon. It is destroyed after 3 seconds whatever the clip length, and its pitch is
        // rolled between 0.8 and 1.2 on each call.
        GameObject go = new GameObject("oneshotAudio");
        AudioSource source = go.AddComponent<AudioSource>();
        source.rolloffMode = AudioRolloffMode.Logarithmic;
        source.dopplerLevel = 0;
        source.spatialBlend = 1;
        source.pitch = Random.Range(0.8f, 1.2f);
        source.clip = s.clip;
        go.transform.position = firePoint.transform.position;
        go.transform.SetParent(firePoint.gun);
        source.volume = Main.reader.soundVolume * mult / (sourceCount + 1);
        Object.Destroy(go, 3);
        source.Play();
        // Remembers the clip just played. For bullet cannons, Shoot replays this clip at the
        // shell's position when its firingSound argument is true.
        audStreamSingle = s;
    }

    /// <summary>
    /// Plays the flamer sound at the gun.
    /// </summary>
    void FlamerSoundSetup()
    {
        // Unlike PlayAudioFinal, this does not share volume with the manager's sources and plays
        // at pitch 1. Its object lives for the clip length plus half a second, so the whole clip
        // finishes before destruction. AudioTool.AddNew attaches the click-removal feature before
        // playback starts.
        GameObject go = new GameObject("oneshotAudio");
        AudioSource source = go.AddComponent<AudioSource>();
        source.rolloffMode = AudioRolloffMode.Logarithmic;
        source.dopplerLevel = 0;
        source.spatialBlend = 1;
        source.clip = snd_flamer.clip;
        go.transform.position = firePoint.transform.position;
        go.transform.SetParent(firePoint.gun);
        source.volume = Main.reader.soundVolume;
        AudioTool.AddNew(source, AudioTool.Feature.BeginningEndClickRemove);
        source.Play();
        Object.Destroy(go, source.clip.length + 0.5f);
        audStreamSingle = snd_flamer;
    }

	//SOUNDS
	/// <summary>
	/// The audio channel on the weapon.
	/// </summary>
	AudioSource audStream;
	/// <summary>
	/// One-shot audio file, when the weapon is being used.
	/// </summary>
	public ZSound audStreamSingle;
  /// <summary>
  /// Each clip below is loaded by Mech.QuickSoundLoad on first access and cached in a static field.
  /// Every weapon shares one ZSound per name, and only the first access pays the load.
  /// </summary>
  static ZSound _snd_ppc;
	/// <summary>
	/// The default sound for the PPC Weapon Form [still used]
	/// </summary>
	public static ZSound snd_ppc { get {if (_snd_ppc == null) { _snd_ppc = Mech.QuickSoundLoad("wep_erppc_fire", "SETS/common"); } return _snd_ppc; } }
  static ZSound _snd_gauss;
	/// <summary>
	/// The default sound for the Gauss ammo [but generally not the Gauss Weapon Form]
	/// </summary>
	public static ZSound snd_gauss { get {if (_snd_gauss == null) { _snd_gauss = Mech.QuickSoundLoad("wep_gauss_fire", "SETS/common"); } return _snd_gauss; } }
  static ZSound _snd_laser1;
  public static ZSound snd_laser1 { get {if (_snd_laser1 == null) { _snd_laser1 = Mech.QuickSoundLoad("wep_slaser_small_fire", "SETS/common"); } return _snd_laser1; } }
  static ZSound _snd_laser2;
  public static ZSound snd_laser2 { get {if (_snd_laser2 == null) { _snd_laser2 = Mech.QuickSoundLoad("wep_slaser_medium_fire", "SETS/common"); } return _snd_laser2; } }
  static ZSound _snd_laserP;
  public static ZSound snd_laserP { get {if (_snd_laserP == null) { _snd_laserP = Mech.QuickSoundLoad("wep_pulse_fire", "SETS/common"); } return _snd_laserP; } }
  static ZSound _snd_laser4;
  public static ZSound snd_laser4 { get {if (_snd_laser4 == null) { _snd_laser4 = Mech.QuickSoundLoad("wep_slaser_fire", "SETS/common"); } return _snd_laser4; } }
  static ZSound _snd_miss1;
  public static ZSound snd_miss1 { get {if (_snd_miss1 == null) { _snd_miss1 = Mech.QuickSoundLoad("wep_lrm_fire", "SETS/common"); } return _snd_miss1; } }
  static ZSound _snd_miss2;
  public static ZSound snd_miss2 { get {if (_snd_miss2 == null) { _snd_miss2 = Mech.QuickSoundLoad("wep_srm2_fire", "SETS/common"); } return _snd_miss2; } }
  static ZSound _snd_miss4;
  public static ZSound snd_miss4 { get {if (_snd_miss4 == null) { _snd_miss4 = Mech.QuickSoundLoad("wep_srm4_fire", "SETS/common"); } return _snd_miss4; } }
  static ZSound _snd_miss5;
  public static ZSound snd_miss5 { get {if (_snd_miss5 == null) { _snd_miss5 = Mech.QuickSoundLoad("wep_lrm05_fire", "SETS/common"); } return _snd_miss5; } }
  static ZSound _snd_miss6;
  public static ZSound snd_miss6 { get {if (_snd_miss6 == null) { _snd_miss6 = Mech.QuickSoundLoad("wep_srm6_fire", "SETS/common"); } return _snd_miss6; } }
  static ZSound _snd_miss10;
  public static ZSound snd_miss10 { get {if (_snd_miss10 == null) { _snd_miss10 = Mech.QuickSoundLoad("wep_lrm10_fire", "SETS/common"); } return _snd_miss10; } }
  static ZSound _snd_miss15;
  public static ZSound snd_miss15 { get {if (_snd_miss15 == null) { _snd_miss15 = Mech.QuickSoundLoad("wep_lrm15_fire", "SETS/common"); } return _snd_miss15; } }
  static ZSound _snd_miss20;
  public static ZSound snd_miss20 { get {if (_snd_miss20 == null) { _snd_miss20 = Mech.QuickSoundLoad("wep_lrm20_fire", "SETS/common"); } return _snd_miss20; } }
  static ZSound _snd_flamer;
  public static ZSound snd_flamer { get {if (_snd_flamer == null) { _snd_flamer = Mech.QuickSoundLoad("wep_flame_fire_beg", "SETS/common"); } return _snd_flamer; } }

  static ZSound _snd_mgun;
  public static ZSound snd_mgun { get {if (_snd_mgun == null) { _snd_mgun = Mech.QuickSoundLoad("wep_mgun_fire", "SETS/common"); } return _snd_mgun; } }
  static ZSound _snd_ac2;
  public static ZSound snd_ac2 { get {if (_snd_ac2 == null) { _snd_ac2 = Mech.QuickSoundLoad("wep_ac2_fire", "SETS/common"); } return _snd_ac2; } }
  static ZSound _snd_ac5;
  public static ZSound snd_ac5 { get {if (_snd_ac5 == null) { _snd_ac5 = Mech.QuickSoundLoad("wep_ac5_fire", "SETS/common"); } return _snd_ac5; } }
  static ZSound _snd_ac10;
  public static ZSound snd_ac10 { get {if (_snd_ac10 == null) { _snd_ac10 = Mech.QuickSoundLoad("wep_ac10_fire", "SETS/common"); } return _snd_ac10; } }
  static ZSound _snd_ac20;
  public static ZSound snd_ac20 { get {if (_snd_ac20 == null) { _snd_ac20 = Mech.QuickSoundLoad("wep_ac20_fire", "SETS/common"); } return _snd_ac20; } }
  static ZSound _snd_mortar;
  public static ZSound snd_mortar { get {if (_snd_mortar == null) { _snd_mortar = Mech.QuickSoundLoad("wep_mort_fire", "SETS/common"); } return _snd_mortar; } }

  /// <summary>
  /// This is for continuous sounds.
  /// </summary>
  void StreamSound()
    {
        // The stream source is added to the firepoint object once. Only lasers get a clip; for any
        // other type the added source has none. Play runs only when the source is silent, so
        // calling this every frame keeps one continuous sound.
        if (audStream == null)
        {
            audStream = firePoint.gameObject.AddComponent<AudioSource>();
            switch (crit.blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.Laser:
                    audStream.clip = Mech.QuickSoundLoad("wep_slaser_on", "SETS/common").clip;
                    break;
            }
            audStream.dopplerLevel = 0;
            audStream.spatialBlend = 1;
            audStream.volume = Main.reader.soundVolume;
        }
        if (!audStream.isPlaying) { audStream.Play(); }
    }

  /// <summary>
  /// This is for weapon recycle sounds.
  /// </summary>
	private AudioSource _recycleSound;
	private AudioSource recycleSound
    {
        get {
            // Created on first access on the firepoint object and set to loop. The clip depends on
            // type, and types outside the switch get a source without a clip. The quarter volume
            // set here is overridden by Update, which sets half of soundVolume each time the loop
            // starts.
            if (_recycleSound == null)
            {
                _recycleSound = firePoint.gameObject.AddComponent<AudioSource>();
                switch (crit.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.Laser:
                    case CriticalBlueprint.SpecificType.ParticleCannon:
                        _recycleSound.clip = Mech.QuickSoundLoad("energy_recharge", "SETS/common").clip;
                        break;
                    case CriticalBlueprint.SpecificType.GaussCannon:
                    case CriticalBlueprint.SpecificType.BulletCannon:
                    case CriticalBlueprint.SpecificType.MissileLauncher:
                        _recycleSound.clip = Mech.QuickSoundLoad("ammo_reload", "SETS/common").clip;
                        break;
                    case CriticalBlueprint.SpecificType.PlasmaCannon:
                        _recycleSound.clip = Mech.QuickSoundLoad("wep_flame_fire_loop", "SETS/common").clip;
                        break;
                }
                _recycleSound.loop = true;
                _recycleSound.volume = Main.reader.soundVolume * 0.25f;
            }
            return _recycleSound;
        }
    }

    /// <summary>
    /// Digested primarily in this function at the moment.
    /// Beam direction and refire boost determination are done here, though some would debate that it be in Firepoint.cs
    /// </summary>
    public void Update()
    {
        // recharge climbs toward 1 by deltaTime * recycleSpeed, so recycleSpeed is a rate per
        // second, not a duration. A recycleTime of 0.25 takes 4 seconds to go from 0 to full.
        recharge = Mathf.MoveTowards(recharge, 1, Time.deltaTime * recycleSpeed);

        // Recycle audio and missile lock both need an owning unit. A weapon without a mech,
        // vehicle or turret owner skips them but still updates its projectiles, tasks and muzzle
        // light below.
        if (unit != null)
        {
            // The recycle loop plays only on the player's own weapons. It starts while recharging
            // and stops once recharge reaches 1.
            if (unit.controlMode == UnitEntity.ControlMode.Player)
            {
                if (recycleSound != null)
                {
                    if (recharge < 1)
                    {
                        if (!recycleSound.isPlaying)
                        {
                            recycleSound.volume = Main.reader.soundVolume * 0.5f;
                            recycleSound.Play();
                        }
                    }
                    else
                    {
                        if (recycleSound.isPlaying)
                        {
                            recycleSound.Stop();
                        }
                    }
                }
            }

            if (crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher)
            {
                // The launcher blueprint's customFloat9 is the lock threshold. lockOn moves by
                // deltaTime, so the threshold is measured in seconds of steady aim. Shoot compares
                // against the same value to decide whether a missile homes.
                float lmax = crit.blueprint.customFloat9;

                float prev = lockOn;
                bool nowLockedOn = false;
                // The lock state from before this frame is kept so that each branch below, rising
                // edge, falling edge or still building, runs once per change rather than every
                // frame.
                bool prevLockedOn = (prev >= lmax);

                if (target != unit.targetMainBody)
                {
                    lockOn = 0;
                    target = unit.targetMainBody;
                }

                if (unit.targetMainBody != null)
                {
                    if (firePoint != null)
                    {
                        if (unit.isLocalOrPlayer)
                        {
                            if (firePoint.gun != null)
                            {
                                // Both points are taken into gun space, and the aim point is
                                // scaled along its own ray to the target's depth, so the 8-unit
                                // test compares them on one plane. Example: an aim point at z 100
                                // and a target at z 200 gives mult 2, which doubles the aim point
                                // before the distances are measured.
                                Vector3 pos1 = firePoint.gun.InverseTransformPoint(unit.aimPoint.position);
                                Vector3 pos2 = firePoint.gun.InverseTransformPoint(unit.targetMainBody.position);
                                float mult = pos2.z / pos1.z;
                                pos1 = pos1 * mult;

                                // The lock only builds while the scaled aim point lies within 8
                                // units of the target and the target is inside actualRange.
                                // Otherwise it decays at the same rate of one unit per second.
                                if (Vector3.Distance(pos1, pos2) < 8f && Vector3.Distance(unit.transform.position, unit.targetMainBody.position) <= actualRange)
                                {
                                    lockOn = Mathf.MoveTowards(lockOn, lmax, Time.deltaTime);

                                    // Reaching the threshold jumps lockOn to four times its value,
                                    // so a lock survives a stretch of poor aim. Example: a 2 s
                                    // threshold locks at 8, and decaying from 8 back below 2 takes
                                    // 6 seconds.
                                    if (lockOn >= lmax) { lockOn = lmax * 4; }
                                }
                                else
                                {
                                    lockOn = Mathf.MoveTowards(lockOn, 0, Time.deltaTime);
                                }
                            }
                        }
                    }
                }

                nowLockedOn = lockOn >= lmax;

                // On the rising edge, a player mech hears the lock alarm. A local or player unit
                // in a networked game sends WeapLock, keyed by this weapon's index in
                // unit.weapons. ShareLockOn then copies the value to sibling weapons.
                if (!prevLockedOn && nowLockedOn)
                {
                    if (unit.isLocalOrPlayer)
                    {
                        if (unit.unitType == UnitEntity.UnitType.Mech)
                        {
                            if (target != null)
                            {
                                if (mechOwner.controlMode == UnitEntity.ControlMode.Player) { mechOwner.LockMissileAlarm(); }
                            }
                        }
                        if (Main.reader.networked)
                        {
                            int id = -1;
                            // A linear scan finds this weapon's key in the unit's dictionary. If
                            // the weapon is absent, id stays -1 and no packet is sent.
                            foreach (KeyValuePair<int, Weapon> pair in unit.weapons)
                            {
                                if (pair.Value == this) { id = pair.Key; }
                            }
                            if (id != -1)
                            {
                                Main.reader.network.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.WeapLock, id, -2), 1);
                            }
                        }
                    }
                    ShareLockOn();
                }
                else
                if (prevLockedOn && !nowLockedOn)
                {
                    // On the falling edge, the cockpit source is stopped only when its current
                    // clip is one of the two lock sounds, so an unrelated cockpit sound keeps
                    // playing.
                    if (unit.unitType == UnitEntity.UnitType.Mech)
                    {
                        if (mechOwner.controlMode == UnitEntity.ControlMode.Player)
                        {
                            if (mechOwner.cockpitSounds.source.clip == mechOwner.cockpitSounds.snd_weaponLocked.clip || mechOwner.cockpitSounds.source.clip == mechOwner.cockpitSounds.snd_weaponLocking.clip)
                                mechOwner.cockpitSounds.Stop();
                        }
                    }
                    
                    if (Main.reader.networked)
                    {
                        int id = -1;
                        foreach (KeyValuePair<int, Weapon> pair in unit.weapons)
                        {
                            if (pair.Value == this) { id = pair.Key; }
                        }
                        if (id != -1)
                        {
                            Main.reader.network.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.WeapUnlock, id, -2), 1);
                        }
                    }
                    ShareLockOn();
                }
                else
                if (!nowLockedOn && !prevLockedOn)
                {
                    if (unit.unitType == UnitEntity.UnitType.Mech)
                    {
                        // While the lock is still building, the locking alarm is requested on
                        // every frame in which lockOn rose.
                        if (lockOn > prev)
                        {
                            if (mechOwner.controlMode == UnitEntity.ControlMode.Player)
                            {
                                if (target != null) { mechOwner.LockingMissileAlarm(); }
                            }
                        }
                    }
                }
            }
        }
        
        // Releases the hold set when a laser beam ended, once recharge is full again.
        if (waitForFullRecharge) { waitForFullRecharge = !(recharge >= 1); }

        // Projectiles and burst tasks update before any deletion is applied. Either kind may queue
        // itself for removal during these loops.
        foreach (ProjectileDef d in projectiles)
        {
            d.Update();
        }

        foreach (BurstFireTask t in burstFireTasks)
        {
            t.Update();
        }

        if (projectileDeletionPool.Count > 0)
        {
            // Disposal depends on the firing weapon's type. PPC and gauss bullets are destroyed
            // after 5 seconds. Cannon bullets are deactivated and returned to the ParticleMachine
            // pool for reuse. All others are destroyed at once, together with their hit visual.
            foreach (ProjectileDef d in projectileDeletionPool)
            {
                projectiles.Remove(d);
                // Attached effects are detached first, so pooling or destroying the bullet does
                // not take them along.
                d.ClearAttachments();
                switch (d.weapon.crit.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.ParticleCannon:
                    case CriticalBlueprint.SpecificType.GaussCannon:
                        GameObject.Destroy(d.bullet.gameObject, 5);
                        break;
                    case CriticalBlueprint.SpecificType.BulletCannon:
                        ParticleMachine.bulletPool.Add(d.bullet.gameObject);
                        d.bullet.gameObject.SetActive(false);
                        break;
                    default:
                        GameObject.Destroy(d.bullet.gameObject);
                        d.CollVisualRemove();
                        break;
                }
            }
            projectileDeletionPool.Clear();
        }
        if (burstFireTasksDel.Count > 0)
        {
            foreach (BurstFireTask d in burstFireTasksDel) { burstFireTasks.Remove(d); }
            burstFireTasksDel.Clear();
        }

        // muzzleCooling is the fade rate in intensity per second; -1 leaves the light alone for
        // other types. Example: a laser flash at intensity 2 fades out in 0.25 s at rate 8, and a
        // missile flash at 1 takes 1 s at rate 1.
        float muzzleCooling = -1;
        switch (crit.blueprint.specificType)
        {
            case CriticalBlueprint.SpecificType.Laser:
            case CriticalBlueprint.SpecificType.BulletCannon:
                muzzleCooling = 8;
                break;
            case CriticalBlueprint.SpecificType.MissileLauncher:
                muzzleCooling = 1;
                break;
        }

        if (muzzleCooling > 0)
        {
            // Reading muzzleLight here also creates the light for these types before any shot, as
            // long as a firepoint exists.
            if (muzzleLight != null)
            {
                muzzleLight.intensity = Mathf.MoveTowards(muzzleLight.intensity, 0, Time.deltaTime * muzzleCooling);
            }
        }
    }

    public void ShareLockOn()
    {
        // Copies this weapon's lockOn to every other weapon on the same unit whose critical has an
        // equal blueprint, so identical launchers lock and unlock together. It runs on both edges
        // of the lock in Update.
        foreach (Weapon w in unit.weapons.Values)
        {
            if (w != this)
            {
                if (w.crit.blueprint == crit.blueprint)
                {
                    w.lockOn = lockOn;
                }
            }
        }
    }

    /// <summary>
    /// ProjectileDef subclass. It describes how a projectile and what it does when complete.
    /// </summary>
    public class ProjectileDef
    {
        /// <summary>
        /// Life: in the event of anything with TTL.
        /// </summary>
        public float life = 1f;
        /// <summary>
        /// Set when the projectile queues itself in projectileDeletionPool, after its hit or
        /// range-out handling has run.
        /// </summary>
        public bool deleted = false;
        /// <summary>
        /// The visible ammunition.
        /// </summary>
        public Transform bullet;
        [HideInInspector]
        internal List<GameObject> attachedEffects = new List<GameObject>();
        /// <summary>
        /// The homing target. Shoot sets it only when the launcher's lock has reached the threshold
        /// at launch; otherwise it stays null and the missile never steers.
        /// </summary>
        public Transform trackedTarget;

        /// <summary>
        /// When the direction is changed midflight, this is the amount of seconds to consider, from 0 to 1.
        /// </summary>
        public float turnSuspendTime;

        /// <summary>
        /// A random cone-of-fire rotation rolled once per beam in Shoot. Update scales it with
        /// Slerp by coneOfFire_SpeedMult: a factor of 0 keeps the beam on the clamped aim line, and
        /// 1 applies the full offset.
        /// </summary>
        Quaternion cofInitial;

        /// <summary>
        /// Shader property IDs resolved once, so the per-frame SetFloat and SetColor calls in
        /// Update avoid string lookups.
        /// </summary>
        public static int shaderParameter_LaserThickness = Shader.PropertyToID("_Thickness");
        public static int shaderParameter_LaserExtinction = Shader.PropertyToID("_Extinct");
        public static int shaderParameter_LaserColor = Shader.PropertyToID("_TintColor");
        public static Material[] _defaultlaserMaterials;
        public static Material[] defaultLaserMaterials
        {
            get
            {
                // A template pair: index 0 is the beam and index 1 the spark, on the same shader
                // with different textures. Beams never render these directly;
                // DefaultLaserMaterials_InstantCopy hands out instances, so per-beam colour and
                // thickness changes leave the template alone.
                if (_defaultlaserMaterials == null)
                {
                    _defaultlaserMaterials = new Material[2];
                    _defaultlaserMaterials[0] = new Material(Shader.Find("UnMech3/Effects/Lasers"));
                    _defaultlaserMaterials[1] = Object.Instantiate(_defaultlaserMaterials[0]);
                    _defaultlaserMaterials[0].name = "Beam";
                    _defaultlaserMaterials[1].name = "Spark";
                    _defaultlaserMaterials[0].SetFloat(shaderParameter_LaserThickness, 1);
                    _defaultlaserMaterials[0].SetFloat(shaderParameter_LaserExtinction, 1);
                    _defaultlaserMaterials[1].SetFloat(shaderParameter_LaserThickness, 1);
                    _defaultlaserMaterials[1].SetFloat(shaderParameter_LaserExtinction, 1);
                    _defaultlaserMaterials[0].SetTexture("_MainTex", ZTexture.GetTexture(Main.reader.world.zTextures, "BEAMRED"));
                    _defaultlaserMaterials[1].SetTexture("_MainTex", ZTexture.GetTexture(Main.reader.world.zTextures, "laser_impact_red"));
                }
                return _defaultlaserMaterials;
            }
        }

        static LinkedList<Material[]> _cachedLaserMaterials;
        public static LinkedList<Material[]> cachedLaserMaterials
        {
            get
            {
                // Holds material pairs returned by finished beams in BurstFireTask.Update. They
                // are reused first-in, first-out before any new instances are made.
                if (_cachedLaserMaterials == null)
                {
                    _cachedLaserMaterials = new LinkedList<Material[]>();
                }
                return _cachedLaserMaterials;
            }
        }

        public Material[] myLaserMaterials;

        /// <summary>
        /// Gets from cache or copies from defaults.
        /// </summary>
        public static Material[] DefaultLaserMaterials_InstantCopy()
        {
            Material[] m = null;
            // The oldest cached pair is taken from the front while finished beams return theirs to
            // the back. A fresh pair costs two Instantiate calls and is built only when the cache
            // is empty.
            if (cachedLaserMaterials.Count > 0)
            {
                m = cachedLaserMaterials.First.Value;
                cachedLaserMaterials.RemoveFirst();
                return m;
            }
            m = new Material[defaultLaserMaterials.Length];
            m[0] = Object.Instantiate(defaultLaserMaterials[0]);
            m[1] = Object.Instantiate(defaultLaserMaterials[1]);
            return m;
        }

        MeshRenderer _laserBeamMesh;
        public MeshRenderer laserBeamMesh { get { return _laserBeamMesh; } set { _laserBeamMesh = value; } }
        /// <summary>
        /// Sway amounts.
        /// </summary>
        public Vector2 sway;
        /// <summary>
        /// The offset applied to a missile each frame. Update undoes it at the start of the next
        /// frame, so the wobble never builds up into the flight path.
        /// </summary>
        public Vector2 swayVec;
        /// <summary>
        /// The maximum movement speed of the sway.
        /// </summary>
        public float maxSway = 1;
        /// <summary>
        /// Multiplies the 180° per second phase speed of both sway angles in Update.
        /// </summary>
        public float swaySpeed = 1;
        /// <summary>
        /// The Weapon that fired this Projectile.
        /// </summary>
        public Weapon weapon;
        /// <summary>
        /// Current projectile speed.
        /// </summary>
        Vector3 speed;
        /// <summary>
        /// Meters traveled, for use in calculating falloff.
        /// </summary>
        float traveled;
        /// <summary>
        /// Primarily beams - a visual effect that shows the hit point.
        /// </summary>
        internal GameObject collVisual;
        /// <summary>
        /// Beam's particle system.
        /// </summary>
        internal ParticleSystem collVisualParticles;
        /// <summary>
        /// Prefabs assigned outside this class. When laserMesh is null, Shoot builds the beam from
        /// a cube primitive instead. Shoot gives missileMesh only to launchers; other non-laser
        /// types get no prefab.
        /// </summary>
        public static GameObject laserMesh;
        public static GameObject missileMesh;

        public UnitEntity unit
        {
            get
            {
                // Every owner accessor forwards to the firing Weapon, so they require weapon to be
                // set. Shoot sets it right after construction.
                return weapon.unit;
            }
        }
        public Mech mechOwner
        {
            get
            {
                return weapon.mechOwner;
            }
        }
        public Vehicle vehicleOwner
        {
            get
            {
                return weapon.vehicleOwner;
            }
        }
        public Turret turretOwner
        {
            get
            {
                return weapon.turretOwner;
            }
        }

        /// <summary>
        /// The main section of the projectile, providing initial data. Shoot should generally be used instead.
        /// </summary>
        /// <returns>The instance of the projectile in the form of ProjectileDef</returns>
        /// <param name="own">Own: The Weapon this is being shot from.</param>
        /// <param name="firingSound">Whether the missile launcher should play its firing sound or not.</param>
        public static ProjectileDef Shoot(Weapon own, bool firingSound = true)
        {
            ProjectileDef newDef = null;
            // Returns null when own is null or has no firepoint. In that case nothing is spawned
            // and no heat is added.
            if (own != null)
            {
                UnitEntity ownerUnit = own.unit;
                if (own.firePoint == null) { return null; }
                newDef = new ProjectileDef();
                newDef.weapon = own;

                GameObject objMesh = null;

                // Launchers get the missile prefab, and lasers plus any other unlisted type get
                // the laser prefab. The four cannon types build their own objects further down.
                switch (newDef.weapon.crit.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.ParticleCannon:
                    case CriticalBlueprint.SpecificType.GaussCannon:
                    case CriticalBlueprint.SpecificType.PlasmaCannon:
                    case CriticalBlueprint.SpecificType.BulletCannon:
                        break;
                    case CriticalBlueprint.SpecificType.MissileLauncher:
                        objMesh = missileMesh;
                        break;
                    default:
                        objMesh = laserMesh;
                        break;
                }

                // The lock is sampled once at launch. A launcher at or above its threshold homes
                // on the current target for the whole flight; one below it never homes.
                if (newDef.weapon.crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher)
                {
                    if (newDef.unit != null)
                    {
                        if (newDef.weapon.lockOn >= newDef.weapon.crit.blueprint.customFloat9)
                        {
                            newDef.trackedTarget = newDef.unit.targetMainBody;
                        }
                        else
                        {
                            newDef.trackedTarget = null;
                        }
                    }
                }

                // Lasers are never added to projectiles. The returned beam is kept as soloBeam,
                // and BurstFireTask.Update drives it every frame.
                if (newDef.weapon.crit.blueprint.specificType == CriticalBlueprint.SpecificType.Laser)
                {
                    if (objMesh == null)
                    {
                        newDef.bullet = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
                        // The primitive's BoxCollider is removed, leaving only the visible mesh.
                        GameObject.Destroy(newDef.bullet.gameObject.GetComponent<BoxCollider>());
                    }
                    else
                    {

                        newDef.bullet = Object.Instantiate(objMesh).transform;


                        // The prefab's first child must carry the MeshRenderer. The beam's own
                        // material pair is assigned there so its shader values stay separate from
                        // other beams.
                        newDef.laserBeamMesh = newDef.bullet.GetChild(0).GetComponent<MeshRenderer>();

                        newDef.myLaserMaterials = DefaultLaserMaterials_InstantCopy();

                        newDef.laserBeamMesh.materials = newDef.myLaserMaterials;
                    }
                    newDef.weapon.MainSound();
                    newDef.CollVisualSetup();
                    newDef.bullet.position = newDef.weapon.firePoint.gun.position;
                    newDef.bullet.rotation = newDef.weapon.firePoint.gun.rotation;
                    float f = newDef.weapon.coneOfFire;
                    // The offset is a random roll about the barrel axis, followed by a tilt of up
                    // to ±coneOfFire degrees. Together they point somewhere random inside a cone.
                    newDef.cofInitial = Quaternion.Euler(0, 0, Random.Range(0f, 360f));
                    newDef.cofInitial *= Quaternion.Euler(Random.Range(-f, f), 0, 0);
                    Main.SetLayerRecursively(newDef.bullet.gameObject, 2);
                    if (ownerUnit != null)
                    {
                        // The beam is aimed at the owner's aim point, limited to 90° off the
                        // barrel by ClampFinalPoint.
                        newDef.bullet.LookAt(own.ClampFinalPoint(ownerUnit.aimPoint.position, 90));
                    }

                    //turn on muzzle flash
                    if (own.muzzleLight != null)
                    {
                        own.muzzleLight.color = own.crit.blueprint.weaponColor;
                        own.muzzleLight.intensity = 2f;
                    }
                }
                else
                {
                    // Gauss, PPC and plasma shots start as an empty object that only carries
                    // attached effects. Bullet cannons take a pooled bullet scaled by 1.5 ×
                    // bulletSize; a size of 1 gives scale 1.5.
                    if (objMesh == null)
                    {
                        switch (newDef.weapon.crit.blueprint.specificType)
                        {
                            case CriticalBlueprint.SpecificType.ParticleCannon:
                            case CriticalBlueprint.SpecificType.GaussCannon:
                            case CriticalBlueprint.SpecificType.PlasmaCannon:
                                newDef.bullet = new GameObject("ShinyProjectile").transform;
                                break;
                            default:
                                newDef.bullet = ParticleMachine.NewBullet().transform;
                                newDef.bullet.localScale = Vector3.one * (own.bulletSize * 1.5f);
                                break;
                        }
                    }
                    else
                    {
                        newDef.bullet = Object.Instantiate(objMesh).transform;
                    }
                    newDef.bullet.position = newDef.weapon.firePoint.gun.position;
                    newDef.bullet.rotation = newDef.weapon.firePoint.gun.rotation;
                    float f = newDef.weapon.coneOfFire;
                    // The same roll-then-tilt cone spread as the beam, here applied to the
                    // bullet's own transform.
                    newDef.bullet.Rotate(0, 0, Random.Range(0f, 360f), Space.Self);
                    newDef.bullet.Rotate(Random.Range(-f, f), 0, 0, Space.Self);

                    switch (newDef.weapon.crit.blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.PlasmaCannon:
                            // Particle System Attachment
                            Color c = own.crit.blueprint.weaponColor;
                        // The flame takes the ammo's colour when ammo is loaded, otherwise the
                        // weapon's. The effect is created with an infinite value and removed
                        // through attachedEffects when the projectile is deleted.
                        if (own.ammoUsed != null) { c = own.ammoUsed.blueprint.weaponColor; }
                            GameObject fb = ParticleMachine.QuickFLamer(c, float.PositiveInfinity);
                            fb.transform.SetParent(newDef.bullet);
                            fb.transform.localRotation = Quaternion.identity;
                            fb.transform.localPosition = Vector3.zero;
                            newDef.attachedEffects.Add(fb);

                            break;
                        case CriticalBlueprint.SpecificType.GaussCannon:
                            // Particle System Attachment
                            GameObject gaussTrail = new GameObject();
                            gaussTrail.transform.SetParent(newDef.bullet);
                            gaussTrail.transform.localRotation = Quaternion.identity;
                            gaussTrail.transform.localPosition = Vector3.zero;
                            TrailRenderer gaussTR = gaussTrail.AddComponent<TrailRenderer>();
                            gaussTR.startWidth = 2;
                            gaussTR.endWidth = 0.5f;
                            gaussTR.time = 0.5f;
                            gaussTR.textureMode = LineTextureMode.Static;
                            gaussTR.alignment = LineAlignment.View;

                            // Built on the first gauss shot only. If the named texture is missing,
                            // the copied material keeps its original texture.
                            if (material_gaussTrail == null)
                            {
                                material_gaussTrail = Object.Instantiate(ParticleMachine.mat_gaussTrail);
                                ZTexture zt = null;
                                Main.reader.world.zTextures.TryGetValue("gaustrail", out zt);
                                if (zt != null) { material_gaussTrail.SetTexture("_MainTex", zt.texture); }
                                material_gaussTrail.SetTextureScale("_MainTex", new Vector2(0.03125f, 1));
                                material_gaussTrail.SetColor("_TintColor", Color.white);
                            }

                            gaussTR.material = material_gaussTrail;
                            gaussTR.colorGradient = gradient_ppcTrail;

                            newDef.attachedEffects.Add(gaussTrail);

                            break;
                        case CriticalBlueprint.SpecificType.ParticleCannon:
                            // Particle System Attachment
                            GameObject psmuzzle = ParticleMachine.QuickPPCTrailSparks(newDef.bullet);

                            // The PPC gets two crossed trails. The second is a copy turned a
                            // further 90° about its local X, and it is copied before the light is
                            // added, so only the first trail carries the blue point light. Only
                            // the first trail is tracked in attachedEffects; the copy stays
                            // parented to the bullet.
                            GameObject trail = new GameObject();
                            trail.transform.SetParent(newDef.bullet);
                            trail.transform.localRotation = Quaternion.identity;
                            trail.transform.localPosition = Vector3.zero;
                            trail.transform.localScale = Vector3.one;
                            trail.transform.Rotate(0, 90, 0, Space.Self);

                            TrailRenderer tr = trail.AddComponent<TrailRenderer>();
                            tr.startWidth = 2;
                            tr.endWidth = 0.5f;
                            tr.time = 0.25f;
                            tr.textureMode = LineTextureMode.Tile;
                            tr.alignment = LineAlignment.TransformZ;

                            if (material_ppcTrail == null)
                            {
                                material_ppcTrail = new Material(Shader.Find(ParticleMachine.m3shader_Add));
                                ZTexture zt = null;
                                Main.reader.world.zTextures.TryGetValue("ppc_trail", out zt);
                                if (zt != null) { material_ppcTrail.SetTexture("_MainTex", zt.texture); }
                                material_ppcTrail.SetTextureScale("_MainTex", new Vector2(0.03125f, 1));
                                material_ppcTrail.SetColor("_TintColor", Color.white);
                            }

                            tr.material = material_ppcTrail;
                            tr.colorGradient = gradient_ppcTrail;

                            GameObject trail2 = Object.Instantiate(trail);
                            trail2.transform.SetParent(newDef.bullet);
                            trail2.transform.localRotation = Quaternion.identity;
                            trail2.transform.localPosition = Vector3.zero;
                            trail2.transform.localScale = Vector3.one;
                            trail2.transform.Rotate(0, 90, 0, Space.Self);
                            trail2.transform.Rotate(90, 0, 0, Space.Self);
                            // Clear empties the copy's trail points so it starts with none.
                            trail2.GetComponent<TrailRenderer>().Clear();

                            Light ppcLight = trail.AddComponent<Light>();
                            ppcLight.color = Color.blue;
                            ppcLight.range = 120;
                            ppcLight.intensity = 5;

                            newDef.attachedEffects.Add(trail);
                            break;
                    }

                    Main.SetLayerRecursively(newDef.bullet.gameObject, 2);
                    // Projectiles travel along their local -Z, because Update moves them by
                    // -speed. That is why they turn 180° after LookAt toward the clamped aim
                    // point.
                    if (ownerUnit != null)
                    {
                        newDef.bullet.LookAt(own.ClampFinalPoint(ownerUnit.aimPoint.position, 90));
                        newDef.bullet.Rotate(0, 180, 0, Space.Self);
                        if (newDef.trackedTarget != null)
                        {
                            // For homing missiles, the missile keeps its forward direction and is
                            // rolled so its up axis becomes the cross product of the reversed gun
                            // forward and the direction to the target.
                            Vector3 v1 = -newDef.weapon.firePoint.gun.forward;
                            Vector3 v2 = Vector3.Cross(v1, newDef.trackedTarget.position - newDef.bullet.position);
                            newDef.bullet.rotation = Quaternion.LookRotation(newDef.bullet.forward, v2);
                        }
                        if (newDef.weapon.crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher)
                        {
                            // With no delay between shells (fireDelta 0, which includes no ammo),
                            // a whole salvo spawns in one frame. Each missile is shifted by up to
                            // 1 unit sideways and vertically so they do not start at the same
                            // spot.
                            if (newDef.weapon.fireDelta <= 0)
                            {
                                newDef.bullet.transform.Translate(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0, Space.Self);
                            }
                        }
                        if (ownerUnit.mechOwner != null)
                        {
                            // Only the gun's side of the torso matters: x is normalized to -1, 0
                            // or +1. Example: a gun on the +x side with recoil 40 gives 1 × -30 ×
                            // 4 × 0.125 = -15 of twist.
                            Vector3 vec = newDef.mechOwner.torso.InverseTransformPoint(newDef.weapon.firePoint.gun.position);
                            vec.z = 0; vec.y = 0;
                            vec = vec.normalized;
                            ownerUnit.mechOwner.TorsoTwistRecoil(vec.x * -30f * (newDef.weapon.recoil / 10) * 0.125f);
                        }

                        // Heat for the whole shot is added on every projectile spawned here, and
                        // only when an owning unit exists.
                        ownerUnit.heat += newDef.weapon.def.vHeat(newDef.weapon.shellCount);
                    }
                    switch (own.crit.blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.MissileLauncher:
                            // Missiles get a Projectile component pointing back at this
                            // definition, a life taken from the ammo's customFloat11, a trail, a
                            // random sway phase and a muzzle flash at intensity 1.
                            Projectile p = newDef.bullet.gameObject.AddComponent<Projectile>();
                            p.pdef = newDef;
                            if (own.crit.currentAmmo != null)
                            {
                                newDef.life = own.crit.currentAmmo.blueprint.customFloat11;
                            }
                            GameObject trail = ParticleMachine.QuickMissileTrail();
                            trail.transform.SetParent(newDef.bullet.transform);
                            trail.transform.localPosition = Vector3.zero;

                            if (own.muzzleLight != null)
                            {
                                own.muzzleLight.intensity = 1;
                            }

                            // Random starting phases make missiles from one salvo wobble out of
                            // step with each other.
                            newDef.sway = new Vector2(Random.Range(0f, 360f), Random.Range(0f, 360f));

                            newDef.attachedEffects.Add(trail);

                            break;
                        case CriticalBlueprint.SpecificType.BulletCannon:
                            //FIRING SOUND
                            if (own.audStreamSingle != null && firingSound)
                            {
                                AudioSource.PlayClipAtPoint(own.audStreamSingle.clip, newDef.bullet.transform.position, Main.reader.soundVolume);
                            }

                            if (own.muzzleLight != null)
                            {
                                own.muzzleLight.intensity = 1;
                            }
                            break;
                    }
                    own.projectiles.Add(newDef);
                }
            }
            return newDef;
        }

        void CollVisualSetup()
        {
            // The hit spark effect is created once per beam and kept stopped until Update finds a
            // hit.
            if (collVisual == null)
            {
                collVisual = ParticleMachine.NewLaserSparkTemplate();
                collVisualParticles = collVisual.gameObject.GetComponent<ParticleSystem>();
                collVisualParticles.Stop();
            }
        }

        internal void CollVisualRemove()
        {
            // The spark object is destroyed 2 seconds later, so its particles are not cut off at
            // once. Both references are cleared so CollVisualSetup can build a new effect.
            if (collVisual != null)
            {
                GameObject.Destroy(collVisual.gameObject, 2);
            }
            if (collVisualParticles != null)
            {
                if (collVisualParticles.isPlaying)
                {
                    collVisualParticles.Stop();
                }
            }
            collVisual = null;
            collVisualParticles = null;
        }

        internal void DisableParticles()
        {
            // Requires CollVisualSetup to have run. Unlike CollVisualRemove, it does not check for
            // null.
            if (collVisualParticles.isPlaying)
            {
                collVisualParticles.Stop();
            }
        }

        internal void ClearAttachments()
        {
            // Effects are unparented before the bullet goes, so they survive its destruction or
            // pooling and are destroyed 5 seconds later where they were left.
            foreach (GameObject g in attachedEffects)
            {
                g.transform.SetParent(null);
                GameObject.Destroy(g, 5);
            }
            attachedEffects.Clear();
        }

        Quaternion trackingRot;

        /// <summary>
        /// The per-frame update that governs a projectile's behavior.
        /// </summary>
        public void Update()
        {
            switch (weapon.crit.blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.Laser:
                    if (mechOwner != null)
                    {
                    if (bullet != null)
                    {
                        // The end point is recomputed every frame from the gun toward the owner's
                        // aim point. It is limited to the blueprint's customFloat4 in length and
                        // to 90° off the barrel, so the beam follows the aim while it fires.
                        Vector3 start = weapon.firePoint.gun.position;
                        float range = weapon.crit.blueprint.customFloat4;
                        Vector3 end = start + Vector3.ClampMagnitude(mechOwner.aimPoint.position - start, range);
                        end = weapon.ClampFinalPoint(end, 90);

                        bool cast;

                        Vector3 oldDirect = end - start;
                        // The stored cone offset is scaled by the speed factor and applied in the
                        // beam's own frame. This bends the direction but keeps the length.
                        Vector3 newDirect = Quaternion.LookRotation(oldDirect) * (Quaternion.Slerp(Quaternion.identity, cofInitial, weapon.coneOfFire_SpeedMult) * (Vector3.forward * oldDirect.magnitude));
                        end = start + newDirect;

                        RaycastHit t;
                        cast = Physics.Raycast(start, end - start, out t, weapon.actualRange, Main.layer_noWeaponCollidees);
                        if (cast)
                        {
                            bool ignore = false;
                            GameObject go = t.collider.gameObject;
                            if (go.layer == 10)//hard coded check for unit layer
                            {
                                UnitColliderPart ucp = go.GetComponent<UnitColliderPart>();
                                if (ucp != null)
                                {
                                    // A hit on a collider part owned by this unit is ignored: it
                                    // deals no damage and does not shorten the beam.
                                    if (ucp.owner.owner == unit)
                                    {
                                        ignore = true;
                                    }
                                }
                            }
                            if (!ignore)
                            {
                                end = t.point;
                                // Damage is spread over the fire time: each frame deals damage /
                                // laserFireTime × deltaTime. Example: 8 damage over 1 s at 60 fps
                                // deals about 0.133 per frame, 8 in total if the beam stays on
                                // target.
                                Collide(t.collider.gameObject, weapon.def.damage / weapon.laserFireTime * Time.deltaTime, weapon.crit.blueprint.heatInflict, Vector3.zero, t.point, weapon.unit, AnimDef.AnimActivation.Call, weapon);
                            }
                        }

                        // The beam is re-posed from the gun every frame and flipped 180° after
                        // LookAt, the same orientation used for projectiles.
                        bullet.position = weapon.firePoint.gun.position;
                        bullet.rotation = weapon.firePoint.gun.rotation;
                        bullet.LookAt(end);
                        bullet.Rotate(0, 180, 0, Space.Self);

                        if (cast)
                        {
                            collVisual.transform.position = end;
                            if (collVisualParticles.isStopped)
                            {
                                collVisualParticles.Play();
                            }
                            ParticleSystem.MainModule main = collVisualParticles.main;
                            main.startColor = weapon.crit.blueprint.weaponColor;
                        }
                        else
                        {
                            DisableParticles();
                        }

                        float width = 4f;

                        // While the first burst task runs, the width shrinks from 4 toward 0.5 as
                        // that task's timer counts down. Example: halfway through a 1 s fire time,
                        // Lerp(0.5, 4, 0.5) gives 2.25.
                        if (weapon.burstFireTasks.Count > 0)
                        {
                            width = Mathf.Lerp(0.5f, width, weapon.burstFireTasks[0].timer / weapon.laserFireTime);
                        }

                        if (cast)
                        {
                            // A hit stretches the beam to the hit distance; a miss stretches it to
                            // actualRange.
                            bullet.localScale = new Vector3(width, width, Vector3.Distance(bullet.position, end));
                        }
                        else
                        {
                            bullet.localScale = new Vector3(width, width, weapon.actualRange);
                        }


                        if (myLaserMaterials != null)
                        {

                            // Thickness comes from Main.Remap of definition damage, from 2..16
                            // onto 0.25..1.75. Extinction is re-rolled every frame, with a
                            // different range for the spark than for the beam.
                            float ws = Main.Remap(weapon.def.damage, 2, 16, 0.25f, 1.75f);
                            myLaserMaterials[0].SetFloat(shaderParameter_LaserThickness, ws);
                            myLaserMaterials[0].SetFloat(shaderParameter_LaserExtinction, Random.Range(0.5f, 1f));
                            myLaserMaterials[0].SetColor(shaderParameter_LaserColor, weapon.crit.blueprint.weaponColor);
                            myLaserMaterials[1].SetFloat(shaderParameter_LaserThickness, ws);
                            myLaserMaterials[1].SetFloat(shaderParameter_LaserExtinction, Random.Range(0.75f, 1.5f));
                            myLaserMaterials[1].SetColor(shaderParameter_LaserColor, weapon.crit.blueprint.weaponColor);
                        }

                    }
                    }
                    break;
                default:
                    //lockon -note, lockon is accessed server side so don't waste performance on it
                    bool hasLockBehaviors = false;
                    switch (weapon.crit.blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.MissileLauncher:
                            //no break
                        case CriticalBlueprint.SpecificType.MissileAmmo:
                            hasLockBehaviors = true;
                            break;
                    }

                    // Speed only has a forward component. With acceleration it ramps toward
                    // velocity; from 0 at an acceleration of 200, it reaches 100 after 0.5 s.
                    // Without acceleration it is full velocity at once.
                    if (weapon.acceleration != 0)
                    {
                        speed.z = Mathf.MoveTowards(speed.z, weapon.velocity, Time.deltaTime * weapon.acceleration);
                    }
                    else
                    {
                        speed.z = weapon.velocity;
                    }

                    if (hasLockBehaviors)
                    {
                        // Removes last frame's sway offset before steering, so homing works from
                        // the true flight path.
                        bullet.Translate(-swayVec, Space.Self);
                    }

                    if (trackedTarget != null)
                    {
                        // Homing strength is Main.Remap of distance traveled between 15 and 45,
                        // clamped to the range 0..1.
                        float dampening = Mathf.Clamp01(Main.Remap(traveled, 15, 45, 0, 1));

                    if (weapon.ammoUsed != null)
                    {
                        // Steering runs as two separate steps: yaw first, using the target
                        // projected onto the missile's local XZ plane, then pitch, using its YZ
                        // projection. Each step is limited to turn_rate × 60 × deltaTime ×
                        // dampening degrees. Example: turn_rate 2 at 60 fps with full dampening
                        // allows 2° per axis per frame.
                        if (weapon.ammoUsed.turn_rate > 0)
                        {
                            Quaternion istrotY = bullet.rotation;
                            Vector3 v = bullet.InverseTransformPoint(trackedTarget.position);
                            v.y = 0;
                            v = bullet.TransformPoint(v.normalized);
                            bullet.LookAt(v, bullet.up);
                            bullet.Rotate(0, 180, 0, Space.Self);
                            bullet.rotation = Quaternion.RotateTowards(istrotY, bullet.rotation, weapon.ammoUsed.turn_rate * 60 * Time.deltaTime * dampening);
                        }
                        if (weapon.ammoUsed.turn_rate > 0)
                        {
                            Quaternion istrotX = bullet.rotation;
                            Vector3 v = bullet.InverseTransformPoint(trackedTarget.position);
                            v.x = 0;
                            v = bullet.TransformPoint(v.normalized);
                            bullet.LookAt(v, bullet.up);
                            bullet.Rotate(0, -180, 0, Space.Self);
                            bullet.rotation = Quaternion.RotateTowards(istrotX, bullet.rotation, weapon.ammoUsed.turn_rate * 60 * Time.deltaTime * dampening);
                        }
                    }
                    }

                    if (hasLockBehaviors)
                    {
                        // Both phases advance 180° per second times swaySpeed and wrap at 360. The
                        // offset is the sine of one and the cosine of the other times maxSway.
                        // Because both phases advance equally, the missile traces a closed loop
                        // within ±maxSway, once every 2 seconds at swaySpeed 1.
                        float multiplier = Time.deltaTime * 180;

                        float x = sway.x;
                        x += multiplier * swaySpeed;
                        x = Mathf.Repeat(x, 360);

                        float y = sway.y;
                        y += multiplier * swaySpeed;
                        y = Mathf.Repeat(y, 360);

                        sway = new Vector2(x, y);
                        swayVec = new Vector2(Mathf.Sin(x * Mathf.Deg2Rad) * maxSway, Mathf.Cos(y * Mathf.Deg2Rad) * maxSway);

                        bullet.Translate(swayVec, Space.Self);
                    }

                    // traveled includes this frame's move before the hit test, so the damage
                    // gradients and the range check both see the distance after the move.
                    traveled += speed.magnitude * Time.deltaTime;
                    Vector3 expectMove = -speed * Time.deltaTime;
                    bool collisionPrevent = false;
                    bool impactPass = false;
                    GameObject impactGameObject = null;
                    Vector3 collisionPoint = bullet.position;
                    // Base damage is the definition's value, replaced by the blueprint's damage
                    // gradient evaluated at the distance traveled when a gradient exists.
                    float damage = weapon.def.damage;
                    if (weapon.crit.blueprint.damageGradient != null)
                    {
                        damage = weapon.crit.blueprint.damageGradient.Evaluate(traveled);
                    }
                    float heat = weapon.crit.blueprint.heatInflict;
                    if (unit != null)
                    {
                        RaycastHit raycastHit;
                        // The ray looks ahead along the flight direction by this frame's move plus
                        // 1, so a fast shell cannot skip through a thin collider between frames.
                        // It runs only when the weapon has an owning unit.
                        if (Physics.Raycast(bullet.position, -bullet.forward, out raycastHit, expectMove.magnitude + 1, Main.layer_noWeaponCollidees))
                        {
                            bool ignore = false;
                            GameObject go = raycastHit.collider.gameObject;
                            if (go.layer == 10)//hard coded check for unit layer
                            {
                                UnitColliderPart ucp = go.GetComponent<UnitColliderPart>();
                                if (ucp != null)
                                {
                                    if (ucp.owner.owner == unit)
                                    {
                                        ignore = true;
                                    }
                                }
                            }
                            if (!ignore)
                            {
                                collisionPrevent = true;
                                impactGameObject = raycastHit.collider.gameObject;
                                collisionPoint = raycastHit.point;
                                // On a hit, the bullet snaps to the hit point and the normal move
                                // below is skipped.
                                bullet.transform.position = raycastHit.point;

                                float knockMult = 1;
                                if (weapon.ammoUsed != null)
                                {
                                    // Loaded ammo replaces the weapon's damage and heat. For
                                    // cannons and plasma they are split across shellCount, because
                                    // one trigger fires that many shells; 30 ammo damage and 6
                                    // shells gives 5 per shell.
                                    float dmg = weapon.ammoUsed.blueprint.ammoDamage;
                                    if (weapon.ammoUsed.blueprint.damageGradient != null)
                                    {
                                        dmg = weapon.ammoUsed.blueprint.damageGradient.Evaluate(traveled);
                                    }
                                    switch (weapon.crit.blueprint.specificType)
                                    {
                                        case CriticalBlueprint.SpecificType.BulletCannon:
                                        case CriticalBlueprint.SpecificType.PlasmaCannon:
                                            damage = dmg / weapon.shellCount;
                                            heat = weapon.ammoUsed.blueprint.heatInflict / weapon.shellCount;
                                            break;
                                        default:
                                            damage = dmg;
                                            heat = weapon.ammoUsed.blueprint.heatInflict;
                                            break;
                                    }
                            }
                                // Knockback points along the flight direction with impactForce /
                                // shellCount. knockMult stays 1 here.
                                impactPass = Collide(raycastHit.collider.gameObject, damage, heat, (expectMove.normalized) * (weapon.impactForce / weapon.shellCount) * knockMult, raycastHit.point, weapon.unit, AnimDef.AnimActivation.Call, weapon);
                            }
                        }
                    }
                    if (!collisionPrevent)
                    {
                        bullet.Translate(expectMove, Space.Self);
                    }
                    if (traveled >= weapon.actualRange | collisionPrevent)
                    {
                        // Area of Effect damage
                        if (!impactPass)
                        {
                            // Splash runs when range ran out or when the direct hit returned
                            // false. Damage, heat and knockback are split evenly over every damage
                            // collider in the sphere; 20 damage over 4 colliders gives 5 each.
                            // Loaded ammo supplies the radius.
                            float rad = weapon.crit.blueprint.splashRad;

                            if (weapon.ammoUsed != null)
                            {
                                rad = weapon.ammoUsed.blueprint.splashRad;
                            }

                            Collider[] cs = Physics.OverlapSphere(collisionPoint, rad, Main.layer_damageCollider);
                            if (cs.Length != 0)
                            {
                                float dmg = damage / cs.Length;
                                float hh = heat / cs.Length;

                                foreach (Collider c in cs)
                                {
                                    DamageOnPossibleUnit(c.gameObject, dmg, hh, ((expectMove.normalized) * (weapon.impactForce / weapon.shellCount) * 1) / cs.Length, collisionPoint, weapon.unit, weapon);
                                }
                            }
                        }

                        #region deletionSpoofs

                        // Impact effects and sounds play only for real hits, not when a projectile
                        // simply runs out of range.
                        if (collisionPrevent)
                        {
                            GameObject hitVisual = null;
                            switch (weapon.crit.blueprint.specificType)
                            {
                                case CriticalBlueprint.SpecificType.MissileLauncher:
                                    hitVisual = ParticleMachine.QuickExplosion(true);
                                    AudioSource.PlayClipAtPoint(ParticleMachine.snd_lrmHit.clip, bullet.transform.position, Main.reader.soundVolume);
                                    break;
                                case CriticalBlueprint.SpecificType.BulletCannon:
                                    float f = weapon.bulletSize;
                                    AudioClip ac = null;
                                    // Small calibres pick a random ricochet clip from the integer
                                    // Random.Range(0, 9), which gives 0 to 8. Larger sizes use the
                                    // same thresholds as the firing sounds in MainSound.
                                    if (f <= 0.25f)
                                    {
                                        int rand = Random.Range(0, 9);
                                        switch (rand)
                                        {
                                            case 0: ac = ParticleMachine.snd_wep_ricochet1.clip; break;
                                            case 2: ac = ParticleMachine.snd_wep_ricochet2.clip; break;
                                            case 3: ac = ParticleMachine.snd_wep_ricochet3.clip; break;
                                            case 4: ac = ParticleMachine.snd_wep_ricochet4.clip; break;
                                            case 5: ac = ParticleMachine.snd_wep_ricochet5.clip; break;
                                            case 6: ac = ParticleMachine.snd_wep_ricochet6.clip; break;
                                            case 7: ac = ParticleMachine.snd_wep_ricochet7.clip; break;
                                            default: ac = ParticleMachine.snd_wep_ricochet8.clip; break;
                                        }
                                    }
                                    else if (f <= 0.5f) { ac = ParticleMachine.snd_ac2_hit.clip; }
                                    else if (f <= 0.75f) { ac = ParticleMachine.snd_ac5_hit.clip; }
                                    else if (f <= 1f) { ac = ParticleMachine.snd_ac10_hit.clip; }
                                    else { ac = ParticleMachine.snd_ac20_hit.clip; }

                                    ParticleMachine.QuickRicochet().transform.position = bullet.transform.position;
                                    ParticleMachine.QuickRicochet().transform.position = bullet.transform.position;
                                    ParticleMachine.QuickRicochet().transform.position = bullet.transform.position;
                                    AudioSource.PlayClipAtPoint(ac, bullet.transform.position, Main.reader.soundVolume);
                                    break;
                                case CriticalBlueprint.SpecificType.GaussCannon:
                                    AudioSource.PlayClipAtPoint(ParticleMachine.snd_gaussHit.clip, bullet.transform.position, Main.reader.soundVolume);
                                    ParticleMachine.QuickGaussHit().transform.position = bullet.transform.position;
                                    ParticleMachine.QuickLarcochet().transform.position = bullet.transform.position;
                                    ParticleMachine.QuickLarcochet().transform.position = bullet.transform.position;
                                    break;
                                case CriticalBlueprint.SpecificType.ParticleCannon:
                                    hitVisual = ParticleMachine.QuickPPCHit();
                                    AudioSource.PlayClipAtPoint(ParticleMachine.snd_ppcHit.clip, bullet.transform.position, Main.reader.soundVolume);
                                    if (impactGameObject != null)
                                    {
                                        if (ParticleMachine.fullGraphics)
                                        {
                                            //"shield" protect the camera for obvious reasons.
                                            if (Vector3.Distance(Camera.main.transform.position, collisionPoint) >= 5)
                                            {
                                                GameObject sizzle = ParticleMachine.QuickSizzle();
                                                sizzle.transform.position = collisionPoint;
                                                sizzle.transform.SetParent(impactGameObject.transform);
                                                Object.Destroy(sizzle, 20);
                                            }
                                        }
                                    }
                                    break;
                            }

                            if (hitVisual != null)
                            {
                                hitVisual.transform.position = bullet.transform.position;
                            }
                        }
                        #endregion

                        // Removal is deferred: the owning Weapon's Update handles the pool after
                        // all projectiles have updated this frame.
                        weapon.projectileDeletionPool.Add(this);
                        deleted = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks if the object you hit is a potential unit or not. It would be cleaner if not for damage-based collision.
        /// </summary>
        static bool DamageOnPossibleUnit(GameObject otherObject, float damage, float heat, Vector3 knockback, Vector3 collisionPoint, UnitEntity owner, Weapon fromWeapon = null)
        {
            // Returns true only for an object with a UnitColliderPart that has a unit. Damage is
            // applied on this machine only when offline, or when the owner is the networked local
            // player, but threat and the player's damage tally are recorded either way. The tally
            // adds up per weapon and resets its dump timer to 1 on each hit.
            UnitColliderPart ucp = otherObject.GetComponent<UnitColliderPart>();
            if (ucp != null)
            {
                if (ucp.unit != null) //UnitColliderPart found
				{
                    // Converts the world hit point into the collider part's local space before
                    // passing it to Damage.
                    Vector3 normilizedPoint = ucp.transform.InverseTransformPoint(collisionPoint);

                    if (owner.networkedLocalPlayer || !Main.reader.networked)
                    {
                        ucp.Damage(fromWeapon, damage, heat, knockback, ucp.part, normilizedPoint, true, true);
                    }
                    if (ucp.mechOwner != null)
                    {
                        ucp.mechOwner.Threat(fromWeapon.unit, damage);
                    }
                    if (owner.controlMode == UnitEntity.ControlMode.Player)
                    {
                        if (owner.accumulatedDamage.ContainsKey(fromWeapon))
                        {
                            owner.accumulatedDamage[fromWeapon] += damage;
                        }
                        else
                        {
                            owner.accumulatedDamage.Add(fromWeapon, damage);
                        }
                        owner.accumulatedDamageDumpTimer = 1;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies damage to a unit or to the animated objects that were hit.
        /// </summary>
		/// <returns> returns whether the specified animdef was found/would have been found in that
		/// </returns>
		public static bool Collide (GameObject otherObject, float damage, float heat, Vector3 knockback, Vector3 collisionPoint, UnitEntity owner, AnimDef.AnimActivation onType, Weapon fromWeapon = null)
		{
            bool Survivor = false;
            if (otherObject != null)
            {
                bool DoDamageTo = true;
                if (owner != null)
                {
                    if (owner.remoteAIorOnlinePlayer)
                    {
                        DoDamageTo = false; //remotes don't do any damage, so no prediction
                    }
                }
                if (DoDamageTo)
                {
                    // A unit hit ends the method and reports true. Otherwise animated scene
                    // objects on the hit object lose health.
                    if (DamageOnPossibleUnit(otherObject, damage, heat, knockback, collisionPoint, owner, fromWeapon))
                    {
                        return true;
                    }

                    // Every ZAnimDefInstance whose activation flags include onType loses up to
                    // damage health, stopping at zero through MoveTowards. These never set
                    // Survivor, so the search can still continue up to the parents.
                    ZAnimDefInstance[] zs = otherObject.GetComponents<ZAnimDefInstance>();

                    if (zs != null)
                    {
                        foreach (ZAnimDefInstance z in zs)
                        {
                            if (z.def != null)
                            {
                                if ((z.def.activation & onType) != 0)
                                {
                                    if (z.def.health > 0)
                                    {
                                        z.def.SetHealthProcess(Mathf.MoveTowards(z.def.health, 0, damage), true);
                                    }
                                }
                            }
                        }
                    }


                    ZAnimDefRefNode[] zrs = otherObject.GetComponents<ZAnimDefRefNode>();
                    bool zrsIsSet = false;
                    if (zrs != null) { if (zrs.Length != 0) { zrsIsSet = true; } }


                    // A referenced parent animation that still had health absorbs the hit and sets
                    // Survivor, which stops the upward pass below.
                    if (zrsIsSet)
                    {
                        foreach (ZAnimDefRefNode zr in zrs)
                        {
                            if (zr.parentAnimDef != null)
                            {
                                if ((zr.parentAnimDef.activation & onType) != 0)
                                {
                                    if (zr.parentAnimDef.health > 0)
                                    {
                                        zr.parentAnimDef.SetHealthProcess(Mathf.MoveTowards(zr.parentAnimDef.health, 0, damage), true);
                                        Survivor = true;
                                    }
                                }
                            }
                        }
                    }

                    // With no surviving reference, the same hit is passed to the nearest ancestor
                    // carrying a ZAnimDefRefNode, found by RecAnimUp. The recursion ends at the
                    // root, where RecAnimUp gives null and Collide skips it.
                    if (!Survivor)
                    {
                        Collide(RecAnimUp(otherObject.transform.parent), damage, heat, knockback, collisionPoint, owner, onType, fromWeapon);
                    }
                }
            }
            return Survivor;
        }

		public static void Collide (GameObject otherObject, float damage, out ZAnimDefInstance zDef, AnimDef.AnimActivation onType)
		{
			// Unlike the other overload, this one never looks for units or owners; it only drains
			// animated objects. zDef reports the last instance on this object whose health reads
			// zero or less after the hit. When no reference survives, the recursive call resets
			// and refills zDef, so the caller sees the result from the last level visited.
			zDef = null;
			if (otherObject != null)
			{
				ZAnimDefInstance[] zs = otherObject.GetComponents<ZAnimDefInstance>();

				if (zs != null)
				{
					foreach (ZAnimDefInstance z in zs)
					{
						if (z.def != null)
						{
							if ((z.def.activation & onType) != 0)
							{
								if (z.def.health > 0)
								{
									z.def.SetHealthProcess(Mathf.MoveTowards(z.def.health, 0, damage), true);
									if (z.def.health <= 0)
									{
										zDef = z;
									}
								}
							}
						}
					}
				}


				ZAnimDefRefNode[] zrs = otherObject.GetComponents<ZAnimDefRefNode>();
				bool zrsIsSet = false;
				if (zrs != null) { if (zrs.Length != 0) { zrsIsSet = true; } }


				bool Survivor = false;
				if (zrsIsSet)
				{
					foreach (ZAnimDefRefNode zr in zrs)
					{
						if (zr.parentAnimDef != null)
						{
							if ((zr.parentAnimDef.activation & onType) != 0)
							{
								if (zr.parentAnimDef.health > 0)
								{
									zr.parentAnimDef.SetHealthProcess(Mathf.MoveTowards(zr.parentAnimDef.health, 0, damage), true);
									Survivor = true;
								}
							}
						}
					}
				}

				if(!Survivor)
				{
					Collide(RecAnimUp(otherObject.transform.parent), damage, out zDef, onType);
				}
			}
		}

		public static GameObject RecAnimUp(Transform tr)
		{
            // Walks up from tr, tr included, to the first transform with any ZAnimDefRefNode and
            // returns its GameObject, or null past the root. Example: a hit on a child whose
            // parent carries a ref node returns that parent.
            GameObject go = null;
            if (tr != null)
            {
                ZAnimDefRefNode[] zrs = tr.gameObject.GetComponents<ZAnimDefRefNode>();
                if (zrs != null)
                {
                    if (zrs.Length != 0)
                    {
                        go = tr.gameObject;
                    }
                }
                if (go == null)
                {
                    go = RecAnimUp(tr.parent);
                }
            }
            return go;
        }
	}

    /// <summary>
    /// Used to spread out the shooting of missiles and beams.
    /// </summary>
    public class BurstFireTask
    {
        /// <summary>
        /// Read through the weapon's definition on every access, so a task follows any change to
        /// the definition's salvo.
        /// </summary>
        public ZBallistic.Salvo salvo { get { return weap.def.salvo; } }
        public bool laserFiring;
        public float timer;
        public float subtimer;
        public int shellsLeft;
        public Weapon weap;

        /// <summary>
        /// Starts a burst fire task.
        /// </summary>
        public static void BurstFire(Weapon w)
        {
            if (w != null)
            {
                // A laser task gets a timer equal to the fire time and starts firing at once.
                // Other types only get shells, and a recharge reset, when the definition has a
                // salvo. Without one, the task has no shells and its Update does nothing.
                BurstFireTask bft = new BurstFireTask();
                bft.weap = w;
                switch(w.crit.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.Laser:
                        bft.timer = w.laserFireTime;
                    bft.laserFiring = true;
                        break;
                    default:
                        if (bft.salvo != null)
                        {
                            bft.shellsLeft = w.shellCount;
                            w.recharge = 0;
                        }
                        break;
                }
                w.burstFireTasks.Add(bft);
            }
        }

        /// <summary>
        /// Per-frame update for BurstFireTask.
        /// </summary>
        public void Update()
        {
            switch(weap.crit.blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.Laser:
                    if (laserFiring)
                    {
                        // The timer counts down in real time. While it is above zero, the beam is
                        // created on demand and updated, heat is added at vHeat(1) spread over the
                        // fire time, and the mech skips cooling this cycle. Example: vHeat 6 over
                        // 1.5 s adds 4 per second.
                        timer = Mathf.MoveTowards(timer, 0, Time.deltaTime);

                        if (timer > 0)
                        {
                            if (weap.soloBeam == null)
                            {
                                weap.soloBeam = ProjectileDef.Shoot(weap);
                            }
                            if (weap.unit.unitType == UnitEntity.UnitType.Mech)
                            {
                                weap.mechOwner.heat += weap.def.vHeat(1) / weap.laserFireTime * Time.deltaTime;
                                weap.mechOwner.skipCoolingThisCycle = true;
                            }
                            weap.soloBeam.bullet.gameObject.SetActive(true);
                            weap.soloBeam.Update();
                        }

                        // MoveTowards lands exactly on zero, so this runs on the frame the beam
                        // ends. The material pair goes back to the shared cache, the visuals are
                        // destroyed, and the weapon must wait for a full recharge.
                        if (timer == 0)
                        {
                            if (weap.soloBeam != null)
                            {
                                if (weap.soloBeam.laserBeamMesh != null)
                                {
                                    if (weap.soloBeam.myLaserMaterials != null)
                                    {
                                        ProjectileDef.cachedLaserMaterials.AddLast(weap.soloBeam.myLaserMaterials);
                                    }
                                }
                                weap.soloBeam.DisableParticles();
                                weap.soloBeam.CollVisualRemove();
                                GameObject.Destroy(weap.soloBeam.bullet.gameObject);
                                weap.soloBeam.bullet = null;
                                weap.soloBeam = null;
                                weap.waitForFullRecharge = true;
                                weap.recharge = 0;
                            }
                            weap.burstFireTasksDel.Add(this);
                        }

                        if (weap.muzzleLight != null)
                        {
                            weap.muzzleLight.color = weap.crit.blueprint.weaponColor;
                            // Held at 1 every frame while the task fires, so the light only fades
                            // once the task stops updating it.
                            weap.muzzleLight.intensity = 1; //stays for laser.
                        }
                    }
                    else
                    {
                        // A paused beam is hidden and its sparks stop, but the beam object is kept
                        // for when firing resumes.
                        if (weap.soloBeam != null)
                        {
                            weap.soloBeam.bullet.gameObject.SetActive(false);
                            weap.soloBeam.DisableParticles();
                        }
                    }
                    break;
                default:
            // The timer falls at twice real time, so a fireDelta of 0.5 spaces shells 0.25 s
            // apart. A new task starts with the timer at 0, so its first shell fires on its first
            // Update.
            if (salvo != null)
            {
                // Depletes Own reload timer, gets reset during reload time on multi-round-launchers.
                timer = Mathf.MoveTowards(timer, 0, Time.deltaTime * 2f);
                // Depletes Integer-Type Reload delta time
                if (weap.fireDelta <= 0 && shellsLeft > 0) //overburst
                {
                    // The entry test guarantees at least one shell, and the loop fires until none
                    // are left, emptying the whole salvo in one frame.
                    while (true)
                    {
                        FireOne();
                        if (!(shellsLeft > 0)) { break; }
                    }
                }
                else
                {
                    if (timer <= 0 && shellsLeft > 0)
                    {
                        FireOne();
                    }
                }

                // Once the last shell is out, the task queues itself for removal by Weapon.Update.
                if (!(shellsLeft > 0))
                {
                    weap.burstFireTasksDel.Add(this);
                }
            }
                    break;
            }
        }

        private void FireOne()
        {
            // Decrementing first means the last shell sees shellsLeft at 0 and is the only one
            // that replays the firing clip. Bullet cannons then get a second cone spread on top of
            // the one Shoot already applied.
            shellsLeft--;

            // SECOND ARGUMENT IS FOR SINGLER
            ProjectileDef proj = ProjectileDef.Shoot(weap, shellsLeft == 0);
            timer = weap.fireDelta;

            if(weap.unit.unitType == UnitEntity.UnitType.Mech)
            {
                weap.mechOwner.skipCoolingThisCycle = true;
            }

            if(weap.crit.blueprint.specificType == CriticalBlueprint.SpecificType.BulletCannon)
            {
                float f = weap.coneOfFire;
                proj.bullet.Rotate(0, 0, Random.Range(0f, 360f), Space.Self);
                proj.bullet.Rotate(Random.Range(-f, f), 0, 0, Space.Self);
            }
        }
    }

    public Mech mechOwner
    {
        get
        {
            // Cached only after a non-null result, so the lookup repeats while no owner is set.
            // Only a Variant owner yields a mech.
            if (_mechOwner == null)
            {
                if (variant is Variant)
                {
                    _mechOwner = (variant as Variant).mechUser;
                }
            }
            return _mechOwner;
        }
    }
    public Vehicle vehicleOwner
    {
        get
        {
            if (_vehicleOwner == null)
            {
                // Only an owner that is itself a UnitEntity yields a vehicle, and the result is
                // cached once found.
                if (variant is UnitEntity)
                {
                    _vehicleOwner = (variant as UnitEntity).vehicleOwner;
                }
            }
            return _vehicleOwner;
        }
    }
    public Turret turretOwner
    {
        get
        {
            if (_turretOwner == null)
            {
                if (variant is UnitEntity)
                {
                    _turretOwner = (variant as UnitEntity).turretOwner;
                }
            }
            return _turretOwner;
        }
    }
    public UnitEntity unit
    {
        get
        {
            // Owners are checked in order: mech, then vehicle, then turret. Null means no owning
            // unit, which turns off lock-on and recycle audio in Update.
            if (mechOwner != null)
            {
                return mechOwner.unit;
            }
            else if (vehicleOwner != null)
            {
                return vehicleOwner.unit;
            }
            else if (turretOwner != null)
            {
                return turretOwner.unit;
            }
            return null;
        }
    }

    Mech _mechOwner;
    Vehicle _vehicleOwner;
    Turret _turretOwner;

    /// <summary>
    /// Used for missile launchers. Denotes whether the reload sound should play yet or not.
    /// </summary>
    public bool OSdepleted = false;

    /// <summary>
    /// Accessor for crit.
    /// </summary>
    public object variant
    {
        get
        {
            if (crit != null)
            {
                // Gives crit.owner as a plain object; the owner properties above test its runtime
                // type.
                return crit.owner;
            }
            return null;
        }
    }

    public float fireDelta
    {
        get
        {
            // Unlimited-ammo and empty weapons report 0, which makes BurstFireTask fire a whole
            // salvo in one frame.
            if (ammoUsed != null)
            {
                return ammoUsed.ammoFireDelta;
            }
            else
            {
                return 0;
            }
        }
    }

    public float coneOfFire_SpeedMult
    {
        get
        {
            // Non-mech owners get 1, the full cone offset. Mechs get Main.Remap of their absolute
            // speed, from 0..27 onto 0..1.
            Mech owner = mechOwner;
            if (owner != null)
            {
                return Main.Remap(owner.mNode.absoluteSpeed, 0, 27, 0, 1);
            }
            return 1;
        }
    }

    public float coneOfFire
    {
        get
        {
            // Spread is in degrees, used as a ±tilt by Shoot and FireOne. Both branches multiply
            // customFloat12 × customFloat11 by the mech speed factor, and by 0.1 when the mech's
            // tc flag is set. Lasers also scale by Main.Remap of fire time, from 0.125..2 onto
            // 1..0.2. Example: 2 × 3 × 0.5 × 0.1 = 0.3°. Unlisted types, launchers and gauss
            // included, get no spread.
            switch (crit.blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.Laser:
                    float t = 1;
                    float u = 1;
                    Mech m = mechOwner;
                    if (m != null)
                    {
                        if (m.tc) { t = 0.1f; }
                        u = Main.Remap(m.mNode.absoluteSpeed, 0, 27, 0, 1);
                    }
                    return crit.blueprint.customFloat12 * crit.blueprint.customFloat11 * u * Main.Remap(laserFireTime, 0.125f, 2, 1, 0.2f) * t;
                case CriticalBlueprint.SpecificType.ParticleCannon:
                case CriticalBlueprint.SpecificType.PlasmaCannon:
                case CriticalBlueprint.SpecificType.BulletCannon:
                    float tt = 1;
                    float uu = 1;
                    Mech mm = mechOwner;
                    if (mm != null)
                    {
                        if (mm.tc) { tt = 0.1f; }
                        uu = Main.Remap(mm.mNode.absoluteSpeed, 0, 27, 0, 1);
                    }
                    return crit.blueprint.customFloat12 * crit.blueprint.customFloat11 * uu * tt;
                default:
                    return 0;
            }
        }
    }

	/// <summary>
	/// Bullet size modifier - used on the gigantor ballistics.
	/// </summary>
	float bulletSize
    {
        get
        {
            // Only ballistic ammo changes the size. Per-shell ammo damage goes through Main.Remap
            // from 0.4..20 onto 0.25..1.5 and is floored at 0.01, so the scale never reaches zero
            // or goes negative. Any other ammo, or none, gives 1.
            float mult2 = 1;

            if (crit.currentAmmo != null)
            {
                if (crit.currentAmmo.blueprint.specificType == CriticalBlueprint.SpecificType.BallisticAmmo)
                {
                    float lwr = 0.4f;
                    float upr = 20;
                    mult2 = Main.Remap(ammoUsed.blueprint.ammoDamage / shellCount, lwr, upr, 0.25f, 1.5f);
                    mult2 = Mathf.Clamp(mult2, 0.01f, float.PositiveInfinity);
                }
            }
            return mult2;
        }
    }

    public float heatIfFired
    {
        get
        {
            // Predicts the owning mech's heat after one trigger pull. Ammo weapons count every
            // shell via shellCount; others count one. A mech owner is required.
            if (ammoUsed != null)
            {
                return mechOwner.heat + def.vHeat(shellCount);
            }
            else
            {
                return mechOwner.heat + def.vHeat(1);
            }
        }
    }

    public bool GunCentered(float threshold = 5f)
    {
        // True when the aim point lies within threshold degrees of the gun's local -Z, the
        // direction projectiles travel. A missing mech or firepoint gives false.
        if (mechOwner != null)
        {
            if (firePoint != null)
            {
                Vector3 v = firePoint.gun.InverseTransformPoint(mechOwner.aimPoint.position);
                if (Vector3.Angle(-Vector3.forward, v) <= threshold)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public Vector3 ClampFinalPoint(Vector3 inputCoordinate, float threshold = 5)
    {
        if (firePoint != null)
        {
            // Uses the gun transform itself as scratch space. It flips the gun to face the reverse
            // direction, finds the look rotation to the input point, limits the turn to threshold
            // degrees, and places the input's distance along that limited axis. The original
            // rotation is restored before returning. Example: a point 100 m away and 120° off,
            // with threshold 90, comes back 100 m along the axis 90° off.
            Quaternion istRot = firePoint.gun.rotation;
			firePoint.gun.forward = -firePoint.gun.forward;
            Quaternion fin = firePoint.gun.rotation;
            firePoint.gun.LookAt(inputCoordinate, firePoint.gun.up);
            Quaternion fin2 = firePoint.gun.rotation;
            firePoint.gun.rotation = Quaternion.RotateTowards(fin, fin2, threshold);
            Vector3 endPoint = firePoint.gun.InverseTransformPoint(inputCoordinate);

            float origMagnitude = endPoint.magnitude;
            endPoint.x = 0;
            endPoint.y = 0;
            endPoint = endPoint.normalized * origMagnitude;
            endPoint = firePoint.gun.TransformPoint(endPoint);
            firePoint.gun.rotation = istRot;

            return endPoint;
        }
        return inputCoordinate;
    }

	internal float actualRange
    {
        get
        {
            if (def != null)
            {
                // Missile ammo replaces the definition's range with its own ammoRange; any other
                // ammo leaves the weapon's range unchanged.
                float range = def.range;
				if(ammoUsed != null)
				{
					if (ammoUsed.blueprint.specificType == CriticalBlueprint.SpecificType.MissileAmmo)
					{
						range = ammoUsed.blueprint.ammoRange;
					}
                }
                return range;
            }
            return 0;
        }
    }

    public float velocity
    {
        get
        {
            if (def != null)
            {
				// Missile ammo supplies its own speed from customFloat6; otherwise the
				// definition's velocity applies.
				if (ammoUsed != null)
				{
					if (ammoUsed.blueprint.specificType == CriticalBlueprint.SpecificType.MissileAmmo)
					{
						return ammoUsed.blueprint.customFloat6;
					}
				}
                return def.velocity;
            }
            return 0;
        }
    }

    public float acceleration
    {
        get
        {
            if (def != null)
            {
				// Missile ammo supplies its own acceleration from customFloat7. A result of 0
				// makes ProjectileDef.Update jump straight to full velocity.
				if (ammoUsed != null)
				{
					if (ammoUsed.blueprint.specificType == CriticalBlueprint.SpecificType.MissileAmmo)
					{
						return ammoUsed.blueprint.customFloat7;
					}
				}
                return def.acceleration;
            }
            return 0;
        }
    }

    public int shellCount
    {
        get
        {
            // Cannons and plasma take the count from the loaded ammo and report 0 when none is
            // loaded. Launchers use their own projectilesPerShot. Every other type fires 1.
            switch (crit.blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.BulletCannon:
                case CriticalBlueprint.SpecificType.PlasmaCannon:
                    if(ammoUsed != null)
                    {
                        return ammoUsed.blueprint.projectilesPerShot;
                    }
                    return 0;
                case CriticalBlueprint.SpecificType.MissileLauncher:
                    return crit.blueprint.projectilesPerShot;
            }
            return 1;
        }
    }

    /// <summary>
    /// Recharge rate of the weapon.
    /// </summary>
    public float recycleSpeed
    {
        get
        {
            // Used as a rate per second by Update; a larger recycleTime recharges faster.
            return def.recycleTime;
        }
    }
    public float laserFireTime
    {
        get
        {
            // Seconds a beam stays on. The burst timer starts at this value, and per-frame beam
            // damage and heat are divided by it.
            return def.u_fire_time;
        }
    }

    /// <summary>
    /// Recoil applied to the owner when firing.
    /// </summary>
	public float recoil
    {
        get
        {
            // Ammo recoil is split per shell, with at least 1, then scaled by ammo kind: ×1 for
            // plasma, ×250 for missiles, ×20 for ballistic ammo in a gauss, ×100 for other
            // ballistic. Any other ammo kind gives 0. Example: ballistic recoil 6 over 3 shells in
            // a cannon gives 6 / 3 × 100 = 200.
            if (ammoUsed != null)
            {
                switch (ammoUsed.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.PlasmaAmmo:
                        return ammoUsed.blueprint.recoil / Mathf.Max(1, shellCount);
                    case CriticalBlueprint.SpecificType.MissileAmmo:
                        return ammoUsed.blueprint.recoil / Mathf.Max(1, shellCount) * 250;
                    case CriticalBlueprint.SpecificType.BallisticAmmo:
                        switch (crit.blueprint.specificType)
                        {
                            case CriticalBlueprint.SpecificType.GaussCannon:
                                return ammoUsed.blueprint.recoil / Mathf.Max(1, shellCount) * 20;
                        }
                        return ammoUsed.blueprint.recoil / Mathf.Max(1, shellCount) * 100;
                }
                return 0;
            }
            else
            {
                // Without ammo, PPC and gauss use 5× the blueprint's own recoil, and every other
                // type uses the definition's recoil.
                switch(crit.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.ParticleCannon:
                    case CriticalBlueprint.SpecificType.GaussCannon:
                        return crit.blueprint.recoil * 5;
                }
                return def.recoil;
            }
        }
    }

	/// <summary>
	/// ammoDefEffective - weapon-processed functional impact force
	/// </summary>
	public float impactForce
    {
        get
        {
            // Ballistic ammo gives force / shells × 200 in a gauss, or force × 400 / shells
            // otherwise. Missile ammo gives force × 500 / the ammo's projectilesPerShot, and other
            // ammo is divided by that count unscaled. Update divides the result again by
            // shellCount for knockback. Example: force 2 and 4 shells gives 200, and 50 per shell.
            if (ammoUsed != null)
            {
                switch (ammoUsed.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.BallisticAmmo:

                        switch (crit.blueprint.specificType)
                        {
                            case CriticalBlueprint.SpecificType.GaussCannon:
                                return ammoUsed.blueprint.impactForce / Mathf.Max(1, shellCount) * 200;
                        }
                        return ammoUsed.blueprint.impactForce * 400 / Mathf.Max(1, shellCount);
                    case CriticalBlueprint.SpecificType.MissileAmmo:
                        return ammoUsed.blueprint.impactForce * 500 / Mathf.Max(1, ammoUsed.blueprint.projectilesPerShot);
                }
                return ammoUsed.blueprint.impactForce / Mathf.Max(1, ammoUsed.blueprint.projectilesPerShot);
            }
            else
            {
                // Without ammo, the PPC uses 10× the blueprint's impact force; every other type
                // uses the definition's impact_force.
                switch (crit.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.ParticleCannon:
                        return crit.blueprint.impactForce * 10;
                }
                return def.impact_force;
            }
        }
    }
}
