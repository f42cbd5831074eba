/*
 * Each frame, writes the current input axes into a text label with two decimals, showing the raw
 * value of each axis and, for all but up/down, the processed value after the arrow. The live
 * instance is published in the static main field.
 */
using UnityEngine;
using UnityEngine.UI;

// The live readout of the input axes shown beside the Controls section of the options (raw and as applied).
public class AxisDebugger : MonoBehaviour
{
    public static AxisDebugger main;

    public Toggle keepVisible;
    public Text label;

    void Awake()
    {
        main = this;
    }

    void Update()
    {
        InputAxes a = Main.inputAxes;
        // Before Main.inputAxes exists, the label keeps its last text.
        if (a == null)
        {
            return;
        }
        label.text =
            "Left/right: " + a.leftRight.ToString("0.00") + " -> " + a.leftRightP.ToString("0.00") +
            "\nUp/down: " + a.upDown.ToString("0.00") +
            "\nTwist: " + a.twist.ToString("0.00") + " -> " + a.twistP.ToString("0.00") +
            "\nPitch: " + a.pitch.ToString("0.00") + " -> " + a.pitchP.ToString("0.00") +
            "\nThrottle: " + a.throttleSlider.ToString("0.00") + " -> " + a.throttleSliderP.ToString("0.00") +
            "\nMouse: " + a.mouseAxis.x.ToString("0.00") + ", " + a.mouseAxis.y.ToString("0.00");
    }

    void OnDestroy()
    {
        // Clears main only while it still points here, so destroying an older instance cannot
        // unset a newer one that its own Awake registered.
        if (main == this)
        {
            main = null;
        }
    }
}
