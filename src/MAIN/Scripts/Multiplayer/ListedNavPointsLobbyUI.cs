using UnityEngine;
using UnityEngine.UI;

// The lobby's list of the drop points (op points) of the chosen area that the player's team may launch from;
// clicking one makes it MPScreen's selected drop point, which the launch button requires when the area has any.
public class ListedNavPointsLobbyUI : MonoBehaviour
{
    public RectTransform content;

    public void Refresh()
    {
        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }
        MPScreen screen = MPScreen.main;
        Main reader = Main.reader;

        MainUI.ZFont font = MainUI.ZFont.GetByName(MainUI.mainUI.fonts, "main_darkgreen");
        float y = 0f;
        foreach (AreaAsset aa in reader.netBenchWrapper.customAreaAssets.Values)
        {
            if (aa.type == AreaAsset.AssetType.OpPoint && aa.pdu.shardChannel == screen.area.ID && aa.selectable && aa.iff == reader.quickSettings.team)
            {
                Text entry = MainUI.CreateTextRect(font, content);
                entry.text = MPScreen.OpPointGenericName(aa);
                entry.alignment = TextAnchor.MiddleLeft;
                if (screen.selectedOpPoint == aa)
                {
                    entry.color = Color.yellow;
                }
                entry.rectTransform.pivot = new Vector2(0f, 1f);
                entry.rectTransform.anchoredPosition = new Vector2(0f, y);
                y -= entry.rectTransform.rect.height;

                AreaAsset thisAsset = aa;
                entry.gameObject.AddComponent<Button>().onClick.AddListener(delegate ()
                {
                    screen.selectedOpPoint = thisAsset;
                    Refresh();
                });
            }
        }
    }
}
