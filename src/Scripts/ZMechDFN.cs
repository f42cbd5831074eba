/*
 * Turns a mech's reader entry into typed fields. Assigning data reads the one list the entry wraps
 * and pulls each setting out by a key path. It also builds a fresh camera description and groups
 * the firepoints by mech part. ZRDnode walks lists of alternating keys and values, and First takes
 * the first item of the value list it reaches.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

//MechDFN: the MW3 mech definition, reader entry dfn_<chassis>. A reader entry is [ list ], a list holding key, value-list pairs:
//max_mass, accel_rate, decel_rate, max_turn_rate, chicken, torso_limits (x y z), anim_stand .. anim_collapser (motion names),
//camera (dist, desired_pos, look_limits (up down left right)), firepoints (node name, (part <Critical.MechPart> radius share) ...).
public class ZMechDFN
{
    public Mech.Chassis chassis;
    public float max_mass;
    public float accel_rate;
    public float decel_rate;
    public float max_turn_rate;
    public bool chicken;
    public Vector3 torso_limits;
    public string anim_stand, anim_step, anim_walk, anim_trot, anim_run, anim_limp, anim_fallf, anim_fallb, anim_getupf, anim_getupb, anim_collapser;
    public ZMechDFNCamera attachCamera;
    public Dictionary<Critical.MechPart, List<ZMechDFNFirepoint>> firePoints = new Dictionary<Critical.MechPart, List<ZMechDFNFirepoint>>();

    private JSONNode _data;
    public JSONNode data
    {
        get { return _data; }
        set
        {
            _data = value;
            // Every key is looked up inside value[0], the list the entry wraps.
            JSONNode dfn = value[0];
            max_mass = First(dfn, "max_mass");
            accel_rate = First(dfn, "accel_rate");
            decel_rate = First(dfn, "decel_rate");
            max_turn_rate = First(dfn, "max_turn_rate");
            chicken = First(dfn, "chicken");
            torso_limits = ZRDnode(dfn, "torso_limits");
            anim_stand = First(dfn, "anim_stand");
            anim_step = First(dfn, "anim_step");
            anim_walk = First(dfn, "anim_walk");
            anim_trot = First(dfn, "anim_trot");
            anim_run = First(dfn, "anim_run");
            anim_limp = First(dfn, "anim_limp");
            anim_fallf = First(dfn, "anim_fallf");
            anim_fallb = First(dfn, "anim_fallb");
            anim_getupf = First(dfn, "anim_getupf");
            anim_getupb = First(dfn, "anim_getupb");
            anim_collapser = First(dfn, "anim_collapser");

            // A new camera object is made on each assignment, so references taken earlier keep the
            // old values.
            attachCamera = new ZMechDFNCamera();
            attachCamera.dist = First(dfn, "camera/dist");
            attachCamera.desired_pos = ZRDnode(dfn, "camera/desired_pos");
            attachCamera.look_limits = new ZMechDFNCamLookLimits();
            attachCamera.look_limits.up = First(dfn, "camera/look_limits/up");
            attachCamera.look_limits.down = First(dfn, "camera/look_limits/down");
            attachCamera.look_limits.left = First(dfn, "camera/look_limits/left");
            attachCamera.look_limits.right = First(dfn, "camera/look_limits/right");

            // Clearing first makes a reassignment replace the previous firepoints rather than add
            // to them.
            firePoints.Clear();
            JSONNode fps = ZRDnode(dfn, "firepoints");
            // Firepoints are read as pairs of node name and settings list; a missing firepoints
            // key leaves the dictionary empty, and an odd trailing item is skipped.
            for (int i = 0; fps != null && i + 1 < fps.Count; i += 2)
            {
                ZMechDFNFirepoint fp = new ZMechDFNFirepoint();
                fp.actualName = fps[i];
                // The part is matched by its enum name, so a name that is not a Critical.MechPart
                // makes Enum.Parse throw.
                fp.part = (Critical.MechPart)Enum.Parse(typeof(Critical.MechPart), (string)First(fps[i + 1], "part"));
                fp.radius = First(fps[i + 1], "radius");
                fp.share = First(fps[i + 1], "share");
                // Several firepoints of one part share a list, in the order the entry gives them.
                if (!firePoints.ContainsKey(fp.part))
                {
                    firePoints.Add(fp.part, new List<ZMechDFNFirepoint>());
                }
                firePoints[fp.part].Add(fp);
            }
        }
    }

    /// <summary>
    /// Follows a path of keys ("a/b/c") through reader lists: each key is a string item, its value the item after it. Null when a key is missing.
    /// </summary>
    public static JSONNode ZRDnode(JSONNode root, string path)
    {
        JSONNode node = root;
        foreach (string key in path.Split('/'))
        {
            JSONNode next = null;
            // Every item is tested as a key, not only even positions, and the first match wins; a
            // key that is the last item has no value after it and is not matched.
            for (int i = 0; i + 1 < node.Count; i++)
            {
                if (node[i].Value == key)
                {
                    next = node[i + 1];
                    break;
                }
            }
            // A missing key at any depth ends the walk; for example, camera/look_limits/up gives
            // null as soon as camera is absent.
            if (next == null)
            {
                return null;
            }
            node = next;
        }
        return node;
    }

    static JSONNode First(JSONNode root, string path)
    {
        JSONNode n = ZRDnode(root, path);
        // Returns the first item of the value list; for example, (max_mass (55)) gives 55.
        return n != null ? n[0] : null;
    }
}
