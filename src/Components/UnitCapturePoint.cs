/*
 * Shows one op point on the capture panel. Its label is set once at start, and its icon turns red
 * when the point's team is hostile to the player mech and green otherwise. The icon fill tracks
 * deploy progress while the point is contested. When destroyed, it removes its entry from the
 * panel's dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CapturePanelPoint : MonoBehaviour
{
    public CapturePanel capturePanel;
    public OpPointNode opPoint;

    public Image icon;
    public Text label;
    // Start is called before the first frame update
    void Start()
    {
        label.text = MPScreen.OpPointGenericName(opPoint.localAsset);
    }

    // Update is called once per frame
    void Update()
    {
        IFF f;
        // The color stays unchanged when the point's iff is not a known team or there is no player
        // mech.
        if (IFF.teams.TryGetValue(opPoint.localAsset.iff, out f))
        {
            if (reader.playerMech != null)
            {
                IFF ownIFF = reader.playerMech.iff;
                if ((ownIFF.IsEnemy(f)))
                {
                    icon.color = Color.red;
                }
                else
                {
                    icon.color = Color.green;
                }
            }
        }

        if (opPoint.localAsset.contested)
        {
            // A contested point at deployProgress 0.4 shows 40 percent of the icon filled, while
            // an uncontested point shows the full icon.
            icon.fillAmount = opPoint.localAsset.deployProgress;
        }
        else
        {
            icon.fillAmount = 1;
        }
    }

    public MainUI ui
    {
        get
        {
            return MainUI.mainUI;
        }
    }

    public Main reader
    {
        get
        {
            return Main.reader;
        }
    }

    void OnDestroy()
    {
        if (capturePanel.points.ContainsKey(opPoint))
        {
            capturePanel.points.Remove(opPoint);
        }
    }
}
