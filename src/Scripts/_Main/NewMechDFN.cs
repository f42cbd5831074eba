using UnityEngine;

// The definition of a chassis that is not from MW3 or Pirate's Moon (ChassisGame.UnMech3): its rig, motions, icons and handling,
// in place of the reader's dfn_<chassis>. One per chassis in Main.newMechs; Main.GetNewMechDFN finds it by chassis.
public class NewMechDFN : MonoBehaviour
{
	public Mech.Chassis chassis;
	public GameObject rig;
	public Sprite[] icons;
	public AnimationClip stand, step, walk, trot, run, limp, fallenF, fallenB, getUpF, getUpB, collapser;
	public Bounds torsoBox;
	public Vector3 torsoLimits;
	public float maxTurnRate;
	public bool chickenWalker;
	// Ground covered by one loop of each gait (m) and the gait's playback speed.
	public float stepOffset, walkOffset, trotOffset, runOffset, limpOffset, limpbOffset;
	public float stepSpeed, walkSpeed, trotSpeed, runSpeed, limpSpeed, limpbSpeed;

	// Gives the mech the gait measures of this chassis, as GenerateMechAnimation does for MW3 motions.
	public void AnimSpeeds(Mech m)
	{
		m.animation_Translation_Step = stepOffset;
		m.animation_Translation_Walk = walkOffset;
		m.animation_Translation_Trot = trotOffset;
		m.animation_Translation_Run = runOffset;
		m.animation_Translation_Limp = limpOffset;
		m.animation_Translation_Limpb = limpbOffset;
		m.animation_Speed_Step = stepSpeed;
		m.animation_Speed_Walk = walkSpeed;
		m.animation_Speed_Trot = trotSpeed;
		m.animation_Speed_Run = runSpeed;
		m.animation_Speed_Limp = limpSpeed;
		m.animation_Speed_Limpb = limpbSpeed;
	}
}
