using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An entry of the mechlab's chassis or variant list: its frame is lit while it is the lab's current choice.
/// </summary>
public class MechLabLitItem : MonoBehaviour
{
    public enum LitItemType { Chassis, Variant }

    public LitItemType litItemType;
    public object myRef;

    void Update()
    {
        MainUI.MechLab lab = MainUI.mainUI != null ? MainUI.mainUI.mechLab : null;
        if (lab == null) return;
        bool lit = litItemType == LitItemType.Chassis ? myRef.Equals(lab.workingChassis) : lab.diagram != null && myRef == lab.diagram.variant;
        GetComponent<Image>().color = lit ? Color.white : Color.clear;
    }
}
