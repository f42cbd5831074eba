/*
 * Binds UI sliders to static tuning values on Main and shows them in a debug panel toggled with
 * F12. Start copies each slider's value from Main, attaches change listeners that update the text
 * labels (two of them also write back to Main), fills the labels once, then moves the panel
 * off-screen. Update moves the panel in or out every frame according to the toggle.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class AllebexStuff : MonoBehaviour
{
    /// <summary>
    /// Panel visibility, flipped by each F12 press and read every frame to place the panel.
    /// </summary>
    bool showHide = false;

    public Slider appliedTorsoTwist;
    public Slider torsoTwistMouseSens;
    public Slider inputTorsoTwist;
    public Text appliedTorsoTwistText;
    public Text torsoTwistMouseSensText;
    public Text inputTorsoTwistText;
    public Text InvertY;

    void Start()
    {
        if (appliedTorsoTwist != null)
        {
            appliedTorsoTwist.value = Main.appliedTorsoTwist;
            // The listener is attached after the initial value is set, so that assignment does not
            // refresh the label; the label sync near the end of Start covers it.
            appliedTorsoTwist.onValueChanged.AddListener(delegate (float a) 
            {
                Main.appliedTorsoTwist = appliedTorsoTwist.value;

                if (appliedTorsoTwistText != null)
                {
                    appliedTorsoTwistText.text = appliedTorsoTwist.value.ToString();
                }
            });
        }

        if (torsoTwistMouseSens != null)
        {
            torsoTwistMouseSens.value = Main.torsoTwistMouseSens;
            torsoTwistMouseSens.onValueChanged.AddListener(delegate (float a)
            {
                Main.torsoTwistMouseSens = torsoTwistMouseSens.value;

                if (torsoTwistMouseSensText != null)
                {
                    torsoTwistMouseSensText.text = torsoTwistMouseSens.value.ToString();
                }
            });
        }

        if (inputTorsoTwist != null)
        {
            // Starts from Main.throttleAcc, and its listener only refreshes the label without
            // writing anything back to Main.
            inputTorsoTwist.value = Main.throttleAcc;
            inputTorsoTwist.onValueChanged.AddListener(delegate (float a)
            {
                if (inputTorsoTwistText != null)
                {
                    inputTorsoTwistText.text = inputTorsoTwist.value.ToString();
                }
            });
        }

        // The labels are filled here because every listener above was attached after its slider's
        // starting value was assigned.
        if (appliedTorsoTwistText != null)
        {
            appliedTorsoTwistText.text = appliedTorsoTwist.value.ToString();
        }

        if (torsoTwistMouseSensText != null)
        {
            torsoTwistMouseSensText.text = torsoTwistMouseSens.value.ToString();
        }

        if (inputTorsoTwistText != null)
        {
            inputTorsoTwistText.text = inputTorsoTwist.value.ToString();
        }

        // Shifting left by the full screen width starts the panel hidden out of view.
        transform.localPosition = new Vector3(-Screen.width, 0, 0);
    }

    private void Update()
    {
        if (Keyboard.current[Key.F12].wasPressedThisFrame) showHide = !showHide;

        if (showHide)
        {
            transform.localPosition = new Vector3(0, 0, 0);
        }
        else
        {
            transform.localPosition = new Vector3(-Screen.width, 0, 0);
        }

        // Moving to the last sibling every frame keeps the panel drawn above the other UI under
        // the same parent.
        transform.SetAsLastSibling();
    }
}
