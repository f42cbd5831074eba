/*
 * Holds five input axis values and derives shaped versions of them from the dead-zone and
 * sensitivity settings in Main.reader.quickSettings. Each setter records the previous value only
 * when the new one differs, so writing the same value again keeps the older recorded value. The P
 * properties multiply by the sensitivity, while the Raw properties use only its sign. RestoreAxes
 * writes the recorded values back into four of the axes and leaves throttleSlider and mouseAxis as
 * they are.
 */
using UnityEngine;

public class InputAxes
{
    public Vector2 mouseAxis = new Vector2();

    public float leftRight
    {
        get { return _leftRight; }
        set
        {
            if (value != _leftRight)
            {
                // only preserve old value if we aren't replacing it with an overwritten value that we have already preserved once before
                _leftRightOld = _leftRight;
                _leftRight = value;
            }
        }
    }
    public float upDown
    {
        get { return _upDown; }
        set
        {
            if (value != _upDown) { _upDownOld = _upDown; _upDown = value; }
        }
    }
    public float twist
    {
        get { return _twist; }
        set
        {
            if (value != _twist) { _twistOld = _twist; _twist = value; }
        }
    }
    public float throttleSlider
    {
        get { return _throttleSlider; }
        set
        {
            if (value != _throttleSlider) { _throttleSliderOld = _throttleSlider; _throttleSlider = value; }
        }
    }
    public float pitch
    {
        get { return _pitch; }
        set
        {
            if (value != _pitch) { _pitchOld = _pitch; _pitch = value; }
        }
    }

    public float leftRightP
    {
        get {
            float val = _leftRight;
            // A value strictly inside (-axisXdeadZone, axisXdeadZone) becomes 0, and anything else
            // passes through unchanged. With a dead zone of 0.1, an input of 0.05 gives 0, while
            // 0.3 gives 0.3 times axisXsens.
            if (val > -Main.reader.quickSettings.axisXdeadZone && val < Main.reader.quickSettings.axisXdeadZone)
                val = 0;
            return val * Main.reader.quickSettings.axisXsens; 
        }
    }
    public float twistP
    {
        get 
        { 
            // The magnitude is remapped from the dead-zone-to-1 range onto 0 to 1 and clamped, and
            // then the sign of the stored value is applied again.
            float val = Mathf.Clamp01(Main.Remap(Mathf.Abs(_twist), Main.reader.quickSettings.axisZdeadZone, 1, 0, 1));
            if (_twist < 0)
                val *= -1;
            return val * Main.reader.quickSettings.axisZsens;
        }
    }
    public float throttleSliderP
    {
        get 
        { 
            // Uses a fixed threshold of 0.125 instead of a setting, and no sensitivity is applied.
            float val = Mathf.Clamp01(Main.Remap(Mathf.Abs(_throttleSlider), 0.125f, 1, 0, 1));
            if (_throttleSlider < 0)
                val *= -1;
            return val;
        }
    }
    public float pitchP
    {
        get
        {
            float val = Mathf.Clamp01(Main.Remap(Mathf.Abs(_pitch), Main.reader.quickSettings.axisYdeadZone, 1, 0, 1));
            if (_pitch < 0)
                val *= -1;
            return val * Main.reader.quickSettings.axisYsens;
        }
    }

    public float twistRaw
    {
        get
        {
            float val = Mathf.Clamp01(Main.Remap(Mathf.Abs(_twist), Main.reader.quickSettings.axisZdeadZone, 1, 0, 1));
            if (_twist < 0)
                val *= -1;
            // Only the sign of axisZsens is used here, so a negative setting flips the direction
            // without scaling the magnitude.
            if (Main.reader.quickSettings.axisZsens < 0)
                val *= -1;
            return val;
        }
    }
    public float pitchRaw
    {
        get
        {
            float val = Mathf.Clamp01(Main.Remap(Mathf.Abs(_pitch), Main.reader.quickSettings.axisYdeadZone, 1, 0, 1));
            if (_pitch < 0)
                val *= -1;
            if (Main.reader.quickSettings.axisYsens < 0)
                val *= -1;
            return val;
        }
    }


    public void RestoreAxes()
    {
        _leftRight = _leftRightOld;
        _upDown = _upDownOld;
        _twist = _twistOld;
        _pitch = _pitchOld;
    }


    private float _leftRight = 0.0f;
    private float _upDown = 0.0f;
    private float _twist = 0.0f;
    private float _pitch = 0.0f;
    private float _throttleSlider = 0.0f;

    /// <summary>
    /// These hold the value each axis had before its most recent change, which RestoreAxes copies
    /// back.
    /// </summary>
    private float _leftRightOld = 0.0f;
    private float _upDownOld = 0.0f;
    private float _twistOld = 0.0f;
    private float _pitchOld = 0.0f;
    private float _throttleSliderOld = 0.0f;

}
