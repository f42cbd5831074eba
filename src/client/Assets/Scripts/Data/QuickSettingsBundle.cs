/*
 * Serializable bundle of user settings with defaults: game and data locations, the chosen map,
 * mission and chassis, torso-twist and per-axis input tuning, volumes, UI scale and last-used
 * connection details.
 */
using Mech3DotNet;
using System;

[Serializable]
public class QuickSettings
{
    public string mech3GameLocation;
    public string map;
    public string mission;
    public Mech.Chassis chassis;
    public float appliedTorsoTwist = 10;
    public float torsoTwistMouseSens = 0.7f;
    public bool torsoAutoReturn;
    public bool bettyWeapons;
    public int team = 0;
    public string playerName = "Sinclair";
    public string lastServer = "play.gameserver.example";
    public string lastPort = "2400";
    public float axisXsens = 1;
    public float axisYsens = 1;
    public float axisZsens = 1;
    /// <summary>
    /// Each axis has its own sensitivity and dead zone field, one each for X, Y and Z.
    /// </summary>
    public float axisXdeadZone = 0.01f;
    public float axisYdeadZone = 0.01f;
    public float axisZdeadZone = 0.01f;
    public float masterVolume = 0.1f;
    public float soundVolume = 0.1f;
    public float musicVolume = 0.1f;
    public int uiScale = 1;
    public string pmLocation;
    public bool usePMData = false;
    public bool trapMouse = false;

}
