/*
 * Holds serializable weapon parameters and converts heat between the value stored in heat.x and a
 * scale given by the ratio semiCBT_erPPCExpectedTotalHeat / erPPC_asFoundOnReader. ZSound pairs a
 * sound name with a clip that is looked up in Main.reader's sound table.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public  class ZBallistic
{
    public string codename;
    public string desc;

    public static double semiCBT_erPPCExpectedTotalHeat = 15;
    public static double erPPC_asFoundOnReader = 0.408f;

    public Vector2 heat;
    public Vector2 zaps_hud;
    public int ammo_limit;
    public Vector2 range_minimum;
    public float damage;
    public float gravity;
    public float impact_proximity;
    public float range;
    public float velocity;
    public float recoil;
    public float impact_force;
    public float recycleTime;
    public float u_recharge_time;
    public float u_fire_time;
    public string u_recharge_snd;
    public string namesound;
    public float lock_on;
    public int catches_fire;
    public int detonate_on_water;
    public int show_on_radar;
    public float acceleration;
    public float turn_rate;
    public float pitch_rate;
    public float turn_suspend_time;
    public Salvo salvo;

    [Serializable]
    public class Salvo
    {
        public int count;
        public int truecount;
        public int radius;
        public float delta;
        public float delay;
    }

    public ZSound namesoundCached;
    public ZSound u_recharge_sndCached;

    /// <summary>
    /// Scales heat.x up by 15 / 0.408, splits it across shells (at least 1) and applies
    /// Main.heatMultiplier. For example, heat.x = 0.408 gives 15, and with shells = 3 gives 5
    /// before the multiplier. heat.y is not used.
    /// </summary>
    public float vHeat(int shells = 1)
    {
        shells = Mathf.Max(shells,1);
        float res = 0;
        res = (float)(heat.x * semiCBT_erPPCExpectedTotalHeat / erPPC_asFoundOnReader);
        return res / shells * Main.heatMultiplier;
    }

    /// <summary>
    /// Write-only inverse of the scaling in vHeat: setting 15 stores heat.x = 15 * 0.408 / 15 =
    /// 0.408.
    /// </summary>
    public float heat_cbtToReader
    {
        set
        {
            heat.x = (float)(value * erPPC_asFoundOnReader / semiCBT_erPPCExpectedTotalHeat);
        }
    }

}

[Serializable]
public class ZSound
{
    public string name;
    public AudioClip clip;
    public bool looped;

    /// <summary>
    /// A missing key returns null without logging. Only an exception thrown by the lookup itself,
    /// such as one from a null name or a null reader, reaches the catch, which logs and returns
    /// null.
    /// </summary>
    public static ZSound FromFile(string name) //May error
    {
        ZSound res = null;

        try
        {
            Main.reader.sounds.TryGetValue(name, out res);
            return res;
        } catch
        {
            Debug.LogFormat("Sound '{0}' not found", name);
            return null;
        }
    }
}
