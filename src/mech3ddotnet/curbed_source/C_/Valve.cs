/*
 * Valves are named commands that Init adds to the static worldValves list. Execute either plays a
 * preloaded UI sound through the player mech's Betty audio source or, for "delayupdate", schedules
 * every valve named unk1 to run after unk2 seconds. Each DelayedUpdate adds itself to its target
 * valve's delayedUpdates; that valve's Update counts it down, then fires and drops it at zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class DelayedUpdate
{
    public float duration = 0;
    public DelayedDelegate DelayedDelegates;
    /// <summary>
    /// Fires on every call once duration is zero, so Valve.Update must drop it in that same frame
    /// for it to fire only once.
    /// </summary>
    public void Update()
    {
        duration = Mathf.MoveTowards(duration, 0, Time.deltaTime);
        if (duration == 0)
        {
            if (DelayedDelegates != null)
            {
                DelayedDelegates();
            }
        }
    }

    public delegate void DelayedDelegate();
    /// <summary>
    /// The entry is added to the list before its delegate is set. This still works because the
    /// delegate is first called in a Valve.Update after Execute has returned.
    /// </summary>
    public DelayedUpdate(float maxLife, Valve v)
    {
        duration = maxLife;
        v.delayedUpdates.Add(this);
    }
}

public class Valve : MonoBehaviour
{
    bool _began = false;

    List<DelayedUpdate> _delayedUpdates;
    public List<DelayedUpdate> delayedUpdates
    {
        get
        {
            if (_delayedUpdates == null)
            {
                _delayedUpdates = new List<DelayedUpdate>();
            }
            return _delayedUpdates;
        }
    }

    static List<Valve> _worldValves;
    public static List<Valve> worldValves
    {
        get
        {
            if (_worldValves == null)
            {
                _worldValves = new List<Valve>();
            }
            return _worldValves;
        }
    }

    public string valveName;
    public string commandType;
    public string unk1;
    public int unk2;
    public ZSound UISound = null;  // If commandType == sound or == sound_once

    void Start()
    {
        Init();
    }

    void Update()
    {
        if (delayedUpdates.Count > 0)
        {
            List<DelayedUpdate> removals = null;
            // Walks a copy, because a fired delegate runs Execute, which can add new entries to
            // this same list.
            foreach (DelayedUpdate du in new List<DelayedUpdate>(delayedUpdates))
            {
                du.Update();
                if (du.duration == 0)
                {
                    if (removals == null)
                    {
                        removals = new List<DelayedUpdate>();
                    }
                    removals.Add(du);
                }
            }
            if (removals != null)
            {
                foreach (DelayedUpdate du in removals)
                {
                    delayedUpdates.Remove(du);
                }
            }
        }
    }

    void OnDestroy()
    {
        if (_began)
        {
            worldValves.Remove(this);
        }
    }

    public void Init()
    {
        // Sound commands load unk1 from "SETS/" plus cWorld and the mission's short name once;
        // every valve is then added to worldValves.
        if (!_began)
        {
            switch (commandType)
            {
                case ("sound"):
                case ("sound_once"):
                    {
                        
                        string missionFilename = Main.reader.cWorld + Main.reader.world.abbreviatedMissionName;
                        UISound = Mech.QuickSoundLoad(unk1, "SETS/" + missionFilename);
                    }
                    break;
            }
            worldValves.Add(this);
            _began = true;
        }
    }

    public void Execute(Mech player, ZRegInstance chosenReg)
    {
        switch (commandType)
        {
            // play UI sound
            case ("sound"):
            case ("sound_once"):
                {
                    if (UISound != null)
                    {
                        if (Main.reader.playerMech != null)
                        {
                            Main.reader.playerMech.betty.source.PlayOneShot(UISound.clip);
                        }
                    }
                }
                break;

            // attach delay timer to trigger things
            case ("delayupdate"):
                {
                    // Each valve whose name matches, this one included, gets its own timer, with
                    // the int unk2 used as seconds. Example: unk2 of 3 runs the target valve's
                    // Execute about 3 s later.
                    foreach (Valve v in worldValves)
                    {
                        if (v.valveName == unk1)
                        {
                            DelayedUpdate du = new DelayedUpdate(unk2, v);
                            du.DelayedDelegates = delegate ()
                            {
                                v.Execute(player, chosenReg);
                            };
                        }
                    }
                    break;
                }
        }
    }
}
