/*
 * Gives a mech a trigger sphere of radius 1000 that follows its torso and tracks which mechs are
 * inside it. Enemies go in one list and allied masters in another, and allied slaves are tracked
 * only when this instance is a Master. Entering and leaving mechs update these lists, and for a
 * player-controlled owner each change plays a cockpit cue. The object destroys itself once it has
 * no owning mech.
 */
using System.Collections.Generic;

using UnityEngine;

public class C3Coms: MonoBehaviour
{
	public enum C3Type
	{
		Slave,
		Master
	}

	/// <summary>
	/// Only a Critical owner resolves to a mech through mechOwner; any other value makes mechOwner
	/// null.
	/// </summary>
	public object owner;
	public C3Type c3Type;

	public Mech mechOwner
	{
		get
		{
			if( owner != null )
			{
				if( owner is Critical ) return( owner as Critical ).ownerVariant.mechUser;
			}
			return null;
		}
	}

	/// <summary>
	/// Setup is skipped when there is no owning mech, and LateUpdate then destroys the object. The
	/// rigidbody is kinematic so trigger events still fire while the object is moved by setting its
	/// position.
	/// </summary>
	void Start()
	{
		if( mechOwner != null )
		{
			if( mechOwner.controlMode == UnitEntity.ControlMode.Player )
			{
				mechOwner.betty.Play( mechOwner.betty.snd_c3com, 0, true );
			}
			name = "C3 " + c3Type.ToString();
			gameObject.layer = 13;
			Rigidbody rb = gameObject.AddComponent<Rigidbody>();
			rb.isKinematic = true;
			SphereCollider sc = gameObject.AddComponent<SphereCollider>();
			sc.isTrigger = true;
			sc.radius = 1000;
		}
	}

	void LateUpdate()
	{
		Mech owner = mechOwner;

		if( owner != null ) transform.position = owner.torso.position;
		else Destroy( gameObject );
	}

	private List<Mech> _enemies;

	public List<Mech> enemies
	{
		get
		{
			if( _enemies == null ) _enemies = new List<Mech>();
			return _enemies;
		}
	}

	private List<Mech> _alliedMasters;
	private List<Mech> _alliedSlaves;

	public List<Mech> alliedMasters
	{
		get
		{
			if( _alliedMasters == null ) _alliedMasters = new List<Mech>();
			return _alliedMasters;
		}
	}
	
	public List<Mech> alliedSlaves
	{
		get
		{
			if( _alliedSlaves == null ) _alliedSlaves = new List<Mech>();
			return _alliedSlaves;
		}
	}

	void OnTriggerEnter( Collider other )
	{
		if( other != null )
		{
			// The Mech component is looked up three transform levels above the collider that
			// entered.
			Mech mech = other.gameObject.transform.parent.parent.parent.GetComponent<Mech>();

			if( mech != null )
			{
				bool refresh = false;
				if( mech.iff.IsEnemy( mechOwner.iff ) )
				{
					if( !enemies.Contains( mech ) )
					{
						enemies.Add( mech );
						refresh = true;
					}
				}
				else
				{
					// Allied masters are tracked by both types, but allied slaves only by a
					// Master, so a mech flagged as both can land in both lists.
					if( mech.c3Master )
					{
						if( !alliedMasters.Contains( mech ) )
						{
							alliedMasters.Add( mech );
							refresh = true;
						}
					}
					if( mech.c3Slave && c3Type == C3Type.Master )
					{
						if( !alliedSlaves.Contains( mech ) )
						{
							alliedSlaves.Add( mech );
							refresh = true;
						}
					}
				}

				// refresh is set only when a list changed, so a mech that is already tracked does
				// not beep again.
				if( refresh )
				{
					if( mechOwner.controlMode == UnitEntity.ControlMode.Player )
					{
						mechOwner.cockpitSounds.Play( mechOwner.cockpitSounds.snd_beep1, false, 0 );
					}
				}
			}
		}
	}

	void OnTriggerExit( Collider other )
	{
		if( other != null )
		{
			Mech mech = other.gameObject.transform.parent.parent.parent.GetComponent<Mech>();

			if( mech != null )
			{
				bool refresh = false;
				if( mech.iff.IsEnemy( mechOwner.iff ) )
				{
					if( enemies.Contains( mech ) )
					{
						enemies.Remove( mech );
						refresh = true;
					}
				}
				else
				{
					if( mech.c3Master )
					{
						if( alliedMasters.Contains( mech ) )
						{
							alliedMasters.Remove( mech );
							refresh = true;
						}
					}
					if( mech.c3Slave && c3Type == C3Type.Master )
					{
						if( alliedSlaves.Contains( mech ) )
						{
							alliedSlaves.Remove( mech );
							refresh = true;
						}
					}
				}

				// Leaving plays a different cockpit cue than entering.
				if( refresh )
				{
					if( mechOwner.controlMode == UnitEntity.ControlMode.Player )
					{
						mechOwner.cockpitSounds.Play( mechOwner.cockpitSounds.snd_heatWarning1, false, 0 );
					}
				}
			}
		}
	}
}
