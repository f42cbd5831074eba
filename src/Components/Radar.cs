/*
 * Keeps a sphere trigger around its object that tracks which units are inside it, found through
 * their MovementNode and skipping any unit in the exclusion list. Entry and exit delegates fire
 * with that unit exposed through the entity field for the duration of the call. The static
 * radarFeed returns the networked custom area's feed when one exists and the ComStar default
 * otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class Radar : MonoBehaviour
{
    public static CustomAreaData.RadarFeed radarFeed
    {
        get
        {
            // Falls back to the stored default when not networked, or when the networked reader
            // has no custom area.
            if (MainUI.mainUI.reader.networked)
            {
                if (MainUI.mainUI.reader.cCustomArea != null)
                {
                    return MainUI.mainUI.reader.cCustomArea.radarFeed;
                }
            }

            return _radarFeed;
        }
    }
    private static CustomAreaData.RadarFeed _radarFeed = CustomAreaData.RadarFeed.ComStar;

    public delegate void EnterMultiDelegate();
    public delegate void ExitMultiDelegate();

    public EnterMultiDelegate EntryCommands;
    public ExitMultiDelegate ExitCommands;

    public bool initialized { get { return _began; } }

    private bool _began = false;
    private List<UnitEntity> _exclusionList;
    /// <summary>
    /// Created on first access, so callers can add exclusions before Start runs.
    /// </summary>
    public List<UnitEntity> exclusionList { get { if (_exclusionList == null) _exclusionList = new List<UnitEntity>(); return _exclusionList; } }
    private List<UnitEntity> _inside;
    public List<UnitEntity> inside { get { if (_inside == null) _inside = new List<UnitEntity>(); return _inside; } }

    public UnitEntity entity;
    public SphereCollider col;

    public float defaultRadius = 1000;

    void Start()
    {
        col = gameObject.AddComponent<SphereCollider>();
        col.radius = defaultRadius;
        col.isTrigger = true;
        gameObject.layer = 2;
        // initialized reports this flag, which becomes true only after the collider has been
        // created and configured.
        _began = true;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other != null)
        {

            MovementNode mn = other.gameObject.GetComponent<MovementNode>();

            if (mn != null)
            {
                // Excluded units neither join the inside list nor trigger EntryCommands.
                if (!exclusionList.Contains(mn.unit))
                {
                    if (!inside.Contains(mn.unit))
                    {
                        inside.Add(mn.unit);
                    }

                    entity = mn.unit;
                    if (EntryCommands != null)
                        EntryCommands();
                    entity = null;

                }

            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other != null)
        {

            MovementNode mn = other.gameObject.GetComponent<MovementNode>();

            if (mn != null)
            {
                // Exit does not check the exclusion list, so ExitCommands also fires for excluded
                // units.
                if (inside.Contains(mn.unit))
                {
                    inside.Remove(mn.unit);
                }

                entity = mn.unit;
                if (ExitCommands != null)
                    ExitCommands();
                entity = null;
            }
        }
    }
}
