/*
 * Builds one CapturePanelPoint per op point node from a template and registers itself as the UI's
 * only capture panel, destroying any earlier one. ReRegisterNodes can be called again later to add
 * points for new nodes. The points dictionary is keyed by node, so no node gets two points.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CapturePanel : MonoBehaviour
{
    public CapturePanelPoint pointTemplate;

    void Start()
    {
        ReRegisterNodes();
        if (ui.capturePanel != null)
        {
            Destroy(ui.capturePanel.gameObject);
        }
        ui.capturePanel = this;
    }

    internal void ReRegisterNodes()
    {
        foreach (OpPointNode node in reader.opPointNodes)
        {
            if (!points.ContainsKey(node))
            {
                // Each point is a clone of the template under this panel and is activated
                // explicitly after cloning.
                CapturePanelPoint p = Instantiate(pointTemplate.gameObject, transform, false).GetComponent<CapturePanelPoint>();
                p.gameObject.SetActive(true);
                p.opPoint = node;
                points.Add(node, p);
            }
        }

    }

    // Update is called once per frame
    void Update()
    {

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
    public Dictionary<OpPointNode, CapturePanelPoint> points = new Dictionary<OpPointNode, CapturePanelPoint>();
    internal static void Create()
    {
        Instantiate(MainUI.mainUI.prefabs[27], MainUI.mainUI.transform, false);
    }
}
