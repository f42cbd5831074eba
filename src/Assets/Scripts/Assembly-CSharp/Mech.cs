/*
 * Types nested in the Mech component: cockpit heat-alarm queries, a cache of per-chassis animation
 * data, and enums for chassis, source game, camera mode, mech state, network packet kind and
 * animation kind. The heat-alarm properties read the cockpit audio source's current clip and
 * playing flag. The animation cache pairs a chassis and animation kind with a clip and optional
 * per-gait offsets and speeds.
 */
using UnityEngine;

public partial class Mech : MonoBehaviour
{
	public partial class CockpitSounds
	{
		/// <summary>
		/// True only while the cockpit source is playing and its clip is one of the two heat
		/// warning clips; Unity's == compares the clips.
		/// </summary>
		public bool anyHeatAlarm
		{
			get
			{
				if (!(source.clip == snd_heatWarning.clip) && !(source.clip == snd_heatWarning1.clip))
				{
					return false;
				}
				return source.isPlaying;
			}
		}

		/// <summary>
		/// Like anyHeatAlarm, but true only for the second heat warning clip.
		/// </summary>
		public bool topHeatAlarm
		{
			get
			{
				if (!(source.clip == snd_heatWarning1.clip))
				{
					return false;
				}
				return source.isPlaying;
			}
		}
	}

	/// <summary>
	/// Animation data cached per chassis and animation kind; each offset or speed is a small
	/// reference wrapper, so an unset one stays null.
	/// </summary>
	public class CachedMechAnimation
	{
		public class CustomVectorOffset
		{
			public Vector3 position;

			public CustomVectorOffset(Vector3 pos)
			{
				position = pos;
			}
		}

		public class CustomFloat
		{
			public float distance;

			public CustomFloat(float pos)
			{
				distance = pos;
			}
		}

		public Chassis mechChassis;

		public MechAnimType mechAnimType;

		public string animationName;

		public AnimationClip finalClip;

		public CustomVectorOffset hipStandPosition;

		public CustomVectorOffset getupForwardOffset;

		public CustomFloat stepOffset;

		public CustomFloat walkOffset;

		public CustomFloat trotOffset;

		public CustomFloat runOffset;

		public CustomFloat limpOffset;

		public CustomFloat limpbOffset;

		public CustomFloat stepSpeed;

		public CustomFloat walkSpeed;

		public CustomFloat trotSpeed;

		public CustomFloat runSpeed;

		public CustomFloat limpSpeed;

		public CustomFloat limpbSpeed;
	}

	/// <summary>
	/// Last comes after every real chassis, so its integer value equals the number of chassis
	/// before it.
	/// </summary>
	public enum Chassis
	{
		Annihilator,
		Avatar,
		Blackhawk,
		Bushwacker,
		Cauldron,
		Champion,
		Daishi,
		Atlas,
		Firefly,
		Madcat,
		Orion,
		Owens,
		Puma,
		Shadowcat,
		Strider,
		Sunder,
		Supernova,
		Thor,
		Vulture,
		Awesome,
		Centurion,
		Clint,
		Masakari,
		Ryoken,
		Catapult,
		Raven,
		Loki,
		Hollander,
		BlackHawkKU,
		ClintIS,
		BlackHawkSd,
		CenturionOM,
		Last
	}

	/// <summary>
	/// PirateMoon is an alias with the same value as PM.
	/// </summary>
	public enum ChassisGame
	{
		Mech3,
		PM,
		UnMech3,
		PirateMoon = PM
	}

	public enum CameraMode
	{
		First,
		ThirdSide,
		ThirdHigh,
		Ejected,
		Chase,
		NORMAL
	}

	/// <summary>
	/// Walk shares Motion's value, so the two compare equal.
	/// </summary>
	public enum State
	{
		Motion,
		Fallen,
		GetUp,
		Destroyed,
		Walk = Motion
	}

	private enum LastPacketType
	{
		Movement,
		Rotation,
		Torso,
		VerticalSpeed,
		Heat,
		Coordinates,
		Aim,
		TurnSpeedStick
	}

	public enum MechAnimType
	{
		Generic,
		Stand,
		Step,
		Walk,
		Trot,
		Run,
		Limp,
		LimpB,
		FallenF,
		GetUpF,
		FallenB,
		GetUpB,
		Collapser
	}
}
