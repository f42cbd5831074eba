/*
 * Plays voice announcements for one mech. SetOwner creates a flat 2D AudioSource on the torso,
 * loads the fixed announcement clips and gives each weapon critical its own clip. Play either
 * interrupts at once or adds a clip to a queue. LateUpdate starts the next queued clip whenever
 * the source falls silent. Stop silences the source and drops anything still queued.
 */
using UnityEngine;

using System.Collections.Generic;

public class Betty: MonoBehaviour
{
	public Mech owner;

	public ZSound snd_firstPowerup;
	public ZSound snd_heatLevelCritical;
	public ZSound snd_coreMeltdown;
	public ZSound snd_shutdownSeq;
	public ZSound snd_shuttingDown;
	public ZSound snd_shutdownOverride;
	public ZSound snd_mascEngaged;
	public ZSound snd_criticalHit;
	public ZSound snd_gyro_overload;
	public ZSound snd_gyro_ok;
	public ZSound snd_sensorsHit;
	public ZSound snd_hsinkHit;
	public ZSound snd_amsHit;
	public ZSound snd_destroyed;
	public ZSound snd_jumpJetHit;
	public ZSound snd_ammoExpl;
	public ZSound snd_linkFire;
	public ZSound snd_groupFire;
	public ZSound snd_singleFire;

	public ZSound snd_c3com;

	public ZSound snd_ap;
	
	public ZSound snd_targetDestroyed;

	/// <summary>
	/// Pending announcements, oldest first, created on first use by soundQue and drained from the
	/// front by LateUpdate.
	/// </summary>
	private List<ZSound> _soundQue;

	public AudioSource source;

	/// <summary>
	/// Must run before Play or LateUpdate can do anything, since it creates the AudioSource they
	/// use; spatial blend 0 and doppler 0 make the source play as flat, unpositioned audio.
	/// </summary>
	public void SetOwner( Mech newOwner )
	{
		owner = newOwner;
		source = owner.torso.gameObject.AddComponent<AudioSource>();
		source.bypassEffects = true;
		source.dopplerLevel = 0f;
		source.spatialBlend = 0f;

		snd_firstPowerup = Mech.QuickSoundLoad( "mech_powerup", "SETS/mech" );
		snd_heatLevelCritical = Mech.QuickSoundLoad( "mech_heat_critical", "SETS/mech" );
		snd_coreMeltdown = Mech.QuickSoundLoad( "mech_shutdown_warning", "SETS/mech" );
		snd_shutdownSeq = Mech.QuickSoundLoad( "mech_shutdown_init", "SETS/mech" );
		snd_shuttingDown = Mech.QuickSoundLoad( "mech_shutdown", "SETS/mech" );
		snd_shutdownOverride = Mech.QuickSoundLoad( "mech_shutdown_off", "SETS/mech" );
		snd_mascEngaged = Mech.QuickSoundLoad( "masc_engaged", "SETS/mech" );

		snd_criticalHit = Mech.QuickSoundLoad( "mech_chit_main", "SETS/mech" );
		snd_gyro_overload = Mech.QuickSoundLoad( "snd_gyro_overload", "SETS/mech" );
		snd_gyro_ok = Mech.QuickSoundLoad( "snd_gyro_ok", "SETS/mech" );
		snd_sensorsHit = Mech.QuickSoundLoad( "snd_equip_sensor", "SETS/mech" );
		snd_hsinkHit = Mech.QuickSoundLoad( "snd_equip_sink", "SETS/mech" );
		snd_amsHit = Mech.QuickSoundLoad( "snd_equip_ams", "SETS/mech" );
		snd_destroyed = Mech.QuickSoundLoad( "destroyed", "SETS/mech" );
		snd_jumpJetHit = Mech.QuickSoundLoad( "snd_equip_jjets", "SETS/mech" );
		snd_ammoExpl = Mech.QuickSoundLoad( "ammo_explosion", "SETS/mech" );
		snd_singleFire = Mech.QuickSoundLoad( "single_fire_engaged", "SETS/mech" );
		snd_groupFire = Mech.QuickSoundLoad( "group_fire_engaged", "SETS/mech" );
		snd_linkFire = Mech.QuickSoundLoad( "linked_fire_engaged", "SETS/mech" );

		snd_c3com = Mech.QuickSoundLoad( "snd_equip_c3", "SETS/mech" );
		
		snd_ap = Mech.QuickSoundLoad( "snd_equip_bap", "SETS/mech" );
		
		snd_targetDestroyed = Mech.QuickSoundLoad( "target_destroyed", "SETS/mech" );

		// Weapon criticals are grouped by their betty clip name so each distinct name is loaded
		// once; three weapons sharing one name cause a single load whose clip is given to all
		// three.
		Dictionary<string, List<Critical>> nameList = new Dictionary<string, List<Critical>>();

		foreach( var cr in newOwner.criticals )
		{
			if( cr.blueprint.criticalType == CriticalBlueprint.CriticalType.Weapon )
			{
				if( !nameList.ContainsKey( cr.blueprint.betty ) )
				{
					nameList.Add( cr.blueprint.betty, new List<Critical>() );
				}

				nameList[cr.blueprint.betty].Add( cr );
			}
		}

		foreach( var kvp in nameList )
		{
			var sound = Mech.QuickSoundLoad( kvp.Key, "SETS/mech" );

			// When the load returns null, these criticals keep whatever bettySound they already
			// had.
			if( sound != null )
				foreach( var cr in kvp.Value ) cr.bettySound = sound;
		}
	}

	public List<ZSound> soundQue
	{
		get
		{
			if( _soundQue == null ) _soundQue = new List<ZSound>();
			return _soundQue;
		}
	}
	/// <summary>
	/// Does nothing unless the owner is player-controlled and not destroyed. With toQue false or
	/// flush true the queue is emptied and z interrupts the current clip at once; otherwise z waits
	/// in the queue for LateUpdate.
	/// </summary>
	public void Play( ZSound z, ulong delay = 0, bool toQue = true, bool forcedPriority = false, bool flush = false )
	{
		if( owner != null )
		{
			if( owner.controlMode == UnitEntity.ControlMode.Player && owner.state != Mech.State.Destroyed )
			{
				if( !toQue || flush )
				{
					if( soundQue.Count > 0 ) soundQue.Clear();
					if( source.isPlaying ) source.Stop();
					source.clip = z.clip;
					source.volume = Main.reader.soundVolume;
					source.Play( delay );
				}
				else
				{
					bool found = false;
					if( soundQue.Count > 0 )
					{
						// Only the last queued entry is compared, so with queue [A, B] a call with
						// A is still added, giving [A, B, A], while a call with B is dropped.
						if( soundQue[soundQue.Count - 1] == z ) found = true;
					}

					// forcedPriority puts z at the front so it plays next.
					if( !found ) soundQue.Insert( forcedPriority ? 0 : soundQue.Count, z );
				}
			}
		}
	}

	void LateUpdate()
	{
		if( source != null )
		{
			// A queued clip starts only once the source is idle, so a clip started directly by
			// Play finishes before the queue resumes.
			if( !source.isPlaying )
			{
				ZSound z = null;

				if( soundQue.Count > 0 ) z = soundQue[0];

				if( z != null )
				{
					soundQue.RemoveAt( 0 );
					source.clip = z.clip;
					source.volume = Main.reader.soundVolume;
					source.Play();
				}
			}
		}
	}

	internal void Stop()
	{
		if( source.isPlaying ) source.Stop();
		if( soundQue != null ) soundQue.Clear();
	}
}
