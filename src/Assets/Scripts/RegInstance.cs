/*
 * Keeps a static registry of live ZRegInstance components. For region nets, it also adds a 2D
 * trigger polygon built from the net's node positions, so regions can be hit-tested on a 2D layer.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZRegInstance : MonoBehaviour
{
    /// <summary>
    /// Created lazily on first access and shared by every instance; entries are added in Init and
    /// removed in OnDestroy.
    /// </summary>
    private static List<ZRegInstance> _worldRegs;
    public static List<ZRegInstance> worldRegs
    {
        get
        {
            if (_worldRegs == null)
            {
                _worldRegs = new List<ZRegInstance>();
            }

            return _worldRegs;
        }
    }

    public AStar.Net myNet;

    void OnDestroy()
    {
        worldRegs.Remove(this);
    }

    private bool _began;

    public void Init()
    {
        // The flag lets Init be called early by other code and again from Start without adding the
        // instance twice.
        if (!_began)
        {
            worldRegs.Add(this);
            _began = true;
        }
    }

    // Use this for initialization
    void Start () {
        Init();

        if (myNet.netType == AStar.Net.NetType.Region)
        {
            var pol = gameObject.AddComponent<PolygonCollider2D>();
            pol.isTrigger = true;

            // Projects each node onto the x/z plane, keeping node order, so the polygon outline
            // follows the order of myNet.nodes.
            Vector2[] points = new Vector2[myNet.nodes.Count];

            int i = 0;
            foreach (var res in myNet.nodes)
            {
                points[i] = new Vector2(res.position.x, res.position.z);
                i++;
            }

            pol.points = points;

            gameObject.layer = 14; //Region is 14, 2Dpath is 15
        }
    }

}
