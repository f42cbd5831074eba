/*
 * Waits out a short delay, runs the StartCommands delegates once, then destroys its own object.
 */
using UnityEngine;

public class RespawnGhost : MonoBehaviour
{

    public delegate void StartMultiDelegate();

    public StartMultiDelegate StartCommands;

    public float delay = 0.125f;

    // Update is called once per frame
    void Update()
    {
        // MoveTowards stops exactly at zero, so the equality test below is reached; the default
        // 0.125 fires after 0.125 seconds of accumulated frame time.
        delay = Mathf.MoveTowards(delay, 0, Time.deltaTime);

        if (delay == 0)
        {
            if (StartCommands != null)
            {
                StartCommands();
                StartCommands = null;
            }

            Destroy(gameObject);
        }
    }



}
