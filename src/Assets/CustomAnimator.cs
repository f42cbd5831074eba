using UnityEngine;

// Drives a mech's legacy Animation by hand: the Mech partials pick the states and blend weights each frame
// (AnimUpdate) at a shared cycle position, and Update advances that position and writes the pose.
public class CustomAnimator
{
    public enum State
    {
        Motion,
        FallenForward,
        FallenBackward,
        GetUpForward,
        GetUpBackward,
        Collapsed
    }

    public Mech owner;
    public Animation animComp;

    // position in the locomotion cycle (0..1) and its rate in cycles per second; negative walks the cycle backwards
    public float normalizedTime;
    public float speed;
    // progress (0..1) of the one-shot fall, get-up and collapse animations, restarted on every state change
    public float customTimer;
    // 0 while on its feet, 1 while down: how much the torso twist and arm aim give way to the animation
    public float fallenBlend;

    public bool turnInPlace;
    public bool isMoving;
    public AnimationState lastStateBeforeFullStop;

    State _state = State.Motion;
    public State state
    {
        get
        {
            return _state;
        }
        set
        {
            if (value != _state)
            {
                _state = value;
                customTimer = 0f;
                // the mech falls with its animation, and stands again when the get-up has played out
                if (owner != null)
                {
                    switch (value)
                    {
                        case State.FallenForward:
                        case State.FallenBackward:
                            if (owner.state == Mech.State.Motion)
                            {
                                owner.state = Mech.State.Fallen;
                            }
                            break;
                        case State.Motion:
                            if (owner.state == Mech.State.GetUp)
                            {
                                owner.state = Mech.State.Motion;
                            }
                            break;
                    }
                }
            }
        }
    }

    public void Simple(AnimationState a, float time)
    {
        Only(a, a);
        Pose(a, 1f, time);
    }

    public void StraightBlend(AnimationState a, AnimationState b, float blend, float time)
    {
        Only(a, b);
        Pose(a, 1f - blend, time);
        Pose(b, blend, time);
    }

    public void PlaySimple(AnimationState a, float time)
    {
        animComp.Play(a.name);
        Simple(a, time);
        animComp.Sample();
    }

    void Only(AnimationState a, AnimationState b)
    {
        foreach (AnimationState s in animComp)
        {
            if (s != a && s != b)
            {
                s.enabled = false;
            }
        }
    }

    // the animator sets the time itself, so the component must not advance the state on its own
    static void Pose(AnimationState s, float weight, float time)
    {
        s.enabled = true;
        s.speed = 0f;
        s.weight = weight;
        s.normalizedTime = time;
    }

    public void Update()
    {
        normalizedTime = Mathf.Repeat(normalizedTime + Time.deltaTime * speed, 1f);
        switch (_state)
        {
            case State.Motion:
                fallenBlend = Mathf.MoveTowards(fallenBlend, 0f, Time.deltaTime);
                break;
            case State.GetUpForward:
            case State.GetUpBackward:
                fallenBlend = 1f - customTimer;
                break;
            default:
                fallenBlend = Mathf.Max(fallenBlend, customTimer);
                break;
        }
        animComp.Sample();
    }
}
