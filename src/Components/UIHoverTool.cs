/*
 * Forwards pointer enter and exit events from the event system to the HoverCommands and
 * ExitCommands delegates, and does nothing when no handler is attached.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIHoverTool : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public delegate void HoverMultiDelegate();
    public delegate void ExitMultiDelegate();

    public HoverMultiDelegate HoverCommands;
    public ExitMultiDelegate ExitCommands;

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        if (HoverCommands != null)
            HoverCommands();
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        if (ExitCommands != null)
            ExitCommands();
    }



}
