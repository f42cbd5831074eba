/*
 * Shapes an AudioSource's volume each frame from its playback position, either fading it linearly
 * to silence over the clip or ramping it in and out at the edges. AddNew attaches the tool,
 * records the source's current volume as the target and mutes the source, so Update drives the
 * volume up from zero.
 */
using UnityEngine;

public class AudioTool : MonoBehaviour
{
    public AudioSource audToModify;

    public enum Feature
    {
        FadeOut,
        BeginningEndClickRemove,
    }

    public Feature feature;

    private float intendedVolume;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        switch(feature)
        {
            case Feature.FadeOut:
                if (audToModify != null)
                {
                    if (audToModify.isPlaying)
                    {
                        // Halfway through the clip the volume is half the recorded value, reaching
                        // zero at the end.
                        audToModify.volume = intendedVolume * (1 - (audToModify.time / audToModify.clip.length));
                    }
                }
                break;
            case Feature.BeginningEndClickRemove:

                if (audToModify != null)
                {
                    // Dividing by 99 percent of the length makes normalized time reach 1 slightly
                    // before the clip actually ends.
                    float time01 = Mathf.Clamp01(audToModify.time / (audToModify.clip.length * 0.99f));
                    float multiplier = 1 / 64f;

                    if (audToModify.isPlaying)
                    {
                        // The volume is the smaller of two Main.Remap values, one over the first
                        // 1/64 of normalized time and one over the last 1/64, scaled by the
                        // recorded volume.
                        audToModify.volume = intendedVolume * Mathf.Min(Main.Remap(time01, 0, multiplier, 0, 1), Main.Remap(time01, 1 - multiplier, 1, 1,0));
                    }
                }

                break;
        }
    }

    public static AudioTool AddNew(AudioSource aso, Feature feat)
    {
        AudioTool t = null;

        // Returns null and leaves the source untouched when the source or its clip is missing.
        if (aso != null)
        {
            if (aso.clip != null)
            {
                t = aso.gameObject.AddComponent<AudioTool>();
                t.audToModify = aso;
                t.feature = feat;
                t.intendedVolume = aso.volume;
                aso.volume = 0;
            }
        }


        return t;
    }
}
