using UnityEngine;
using UnityEngine.UI;

// Puts on its Image the MW3 interface image (rimage) named by replaceWith, whenever that name changes.
public class ZImageReplacer : MonoBehaviour
{
    public string replaceWith;
    string _shown;

    void Update()
    {
        if (replaceWith != _shown && !string.IsNullOrEmpty(replaceWith))
        {
            _shown = replaceWith;
            GetComponent<Image>().sprite = MainUI.mainUI.cachedSprites.GetByName(replaceWith);
        }
    }
}
