/*
 * Builds a turret from a TurretProfile and a GameObject's named children; the profile must be
 * assigned before Start runs. SetUp finds child transforms by name and creates the backing
 * UnitEntity on first access to unit. It mounts each weapon listed in the profile onto a
 * Firepoint, sets health, and adds a collider manager to the "turret" child. It also merges the
 * profile's destroy animation into the world's animation table. When health reaches zero, the
 * health setter removes the unit and this component and starts the initial animation sequences.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class Turret : MonoBehaviour
{
    /// <summary>
    /// Static, so one table keyed by string is shared by every Turret.
    /// </summary>
    public static Dictionary<string, TurretProfile> Turrets = new Dictionary<string, TurretProfile>();

    private UnitEntity _unit;
    public UnitEntity unit
    {
        get
        {
            // Once _unitSet is true, the creation check is skipped, so the UnitEntity is made at
            // most once, owned by this turret and set up before it is returned.
            if (!_unitSet)
            {
                if (_unit == null)
                {
                    _unit = gameObject.AddComponent<UnitEntity>();
                    _unit.unitType = UnitEntity.UnitType.Turret;
                    _unit.controlMode = UnitEntity.ControlMode.AI;
                    _unit.owner = this;
                    _unit.SetUp();
                }

                _unitSet = true;
            }
            return _unit;
        }
    }

    private float _health;
    public float health
    {
        get
        {
            return _health;
        }
        set
        {
            // Assigning the current value does nothing, so setting 0 twice does not repeat the
            // teardown.
            if (value == _health ) return;
            _health = value;

            if (_health <= 0)
            {
                // Unity defers Destroy until after the current update, so the lines after it still
                // run on this frame.
                Destroy(unit);
                Destroy(this);

                ZAnimDefInstance zaDef = gameObject.GetComponent<ZAnimDefInstance>();
                if (zaDef != null)
                {
                    zaDef.def.StartSequences(AnimDef.SeqActivation.Initial);
                }

            }
        }
    }

    public Transform destroyedVersion;

    public Transform turret;
    public Transform gun;
    public Transform firepoint;
    public Transform firepoint1;
    public Transform firepoint2;

    private UnitColliderManager unitColliderManager;

    internal TurretProfile profile;

    private bool _unitSet = false;

    private bool _began = false;

    public IFF iff
    {
        get
        {
            return unit.iff;
        }
        set
        {
            unit.iff = value;
        }
    }

    Dictionary<int, Weapon> _weapons;

    // Start is called before the first frame update
    void Start()
    {
        SetUp();
    }

    void SetUp()
    {
        // Guards against a second setup when SetUp is reached more than once.
        if (_began) { return; }

        Vehicle.StripMeshColliders(transform);

        // Falls back to a child named "destroy" when "destroyed" is absent.
        destroyedVersion = Main.FindByName(transform, "destroyed");

        if (destroyedVersion == null)
        {
            destroyedVersion = Main.FindByName(transform, "destroy");
        }

        turret = Main.FindByName(transform, "turret");
        gun = Main.FindByName(transform, "gun");
        firepoint = Main.FindByName(transform, "firepoint");



        // Weapons are mounted only when a "firepoint" child exists.
        if (firepoint != null)
        {
            Firepoint f = firepoint.gameObject.AddComponent<Firepoint>();
            f.owner = unit;

            foreach (int s in profile.weaponIds)
            {
                // IDs that the vault does not resolve are skipped.
                CriticalBlueprint crt = Main.vault.GetFromID(s);
                if (crt != null)
                {
                    Critical c = new Critical();
                    c.blueprint = crt;
                    c.owner = unit;
                    unit.criticals.Add(c);

                    if (c.blueprint.criticalType == CriticalBlueprint.CriticalType.Weapon)
                    {
                        if (c.blueprint.ammoTypesUsed != null)
                        {
                            if (c.blueprint.ammoTypesUsed.Count > 0)
                            {
                                // A weapon that lists ammo types also gets a critical for the
                                // first one.
                                Critical amunition = new Critical();
                                amunition.blueprint = Main.vault.GetFromID(c.blueprint.ammoTypesUsed[0].id);
                                amunition.owner = unit;
                                unit.criticals.Add(amunition);
                            }
                        }

                        // Keys start at 1 and follow mount order: the first weapon gets key 1, the
                        // second gets key 2.
                        weapons.Add(weapons.Count + 1, Weapon.Mount(c, f));

                    }
                } 
            }
        }

        // Routed through the setter: with a profile health of 100, _health goes from 0 to 100 and
        // nothing is destroyed.
        health = profile.health;

        unitColliderManager = turret.gameObject.AddComponent<UnitColliderManager>();
        unitColliderManager.owner = unit;


        //Animations

        if (profile.destroyAnimation != null)
        {

            // The destroy animation is built only when a ZNodeInstance is present.
            ZNodeInstance threeDP = gameObject.GetComponent<ZNodeInstance>();
            if (threeDP != null)
            {
                AnimDef destroyed = AnimDef.FromLib(profile.destroyAnimation.rawData, threeDP.zNode);

                object entry;
                // The animation is added only when its name already exists in the table; a list is
                // appended to, and a single entry becomes a two-item list.
                if (reader.world.worldAnimation.TryGetValue(destroyed.anim_name, out entry))
                {
                    if (entry is List<AnimDef>)
                    {
                        (entry as List<AnimDef>).Add(destroyed);
                    }
                    else if (entry is AnimDef)
                    {
                        List<AnimDef> l = new List<AnimDef>();

                        l.Add(entry as AnimDef);
                        l.Add(destroyed);

                        // Remove then Add swaps the stored value under the same key.
                        reader.world.worldAnimation.Remove(destroyed.anim_name);
                        reader.world.worldAnimation.Add(destroyed.anim_name, l);
                    }
                }
            }
        }

        _began = true;
    }

    public Dictionary<int, Weapon> weapons
    {
        get
        {
            // Created on first read, so weapons can be filled before SetUp finishes.
            if (_weapons == null)
            {
                _weapons = new Dictionary<int, Weapon>();
            }

            return _weapons;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
    

    /// <summary>
    /// Forwards to the static Main.reader.
    /// </summary>
    public Main reader
    {
        get
        {
            return Main.reader;
        }
    }



}

public class TurretProfile
{
    public string name;

    public YawLimit yawLimit;

    public class YawLimit
    {
        public float l;
        public float r;

        /// <summary>
        /// Smaller magnitude of the two limits: l = -30 and r = 45 give 30.
        /// </summary>
        internal float absoluteMin
        {
            get
            {
                return Mathf.Min(Mathf.Abs(l), Mathf.Abs(r));
            }
        }
    }

    public float health;

    internal AnimDef destroyAnimation;

    /// <summary>
    /// Starts empty, so a profile with no IDs mounts no weapons.
    /// </summary>
    public List<int> weaponIds = new List<int>();
}
