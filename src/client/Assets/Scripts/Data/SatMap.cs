/*
 * Reads the satellite map entries from reader.zbd in the configured game data folder and turns
 * each one into a sprite. When the main UI exists, each sprite is placed as an image on a shared
 * map screen, under one parent per area index taken from the map name. The static dictionaries
 * keep their contents between loads until ClearAll empties them.
 */
using Mech3DotNet.Reader.Structs;
using Mech3DotNet.Zbd;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SatMap
{
    public int areaIndex;
    public SatMapType sizeType;
    public string name;
    public string bitmap;
    public Vector3 offset;
    public float mpp;
    public Sprite mapSprite;
    public enum SatMapType { Large, Small }

    /// <summary>
    /// Area index to parent rect, and map name to map; both dictionaries are created on first
    /// access through the properties below.
    /// </summary>
    static Dictionary<int, RectTransform> _satmapParents;
    static Dictionary<string, SatMap> _satMaps;

    public static void ClearAll()
    {
        if (_satmapParents != null) _satmapParents.Clear();
        if (_satMaps != null) _satMaps.Clear();
    }


    public static void LoadSatmaps()
    {
        ReaderArchiveMw reader = ReaderArchiveMw.Read(Main.reader.mech3ZbdLocation + "/reader.zbd");
        List<Mech3DotNet.Reader.Structs.SatMap> all = reader.GetSatMaps();
        foreach(Mech3DotNet.Reader.Structs.SatMap m in all)
        {
            Mech3DotNet.Reader.Structs.SatMap defaultMap = m;
            SatMap newMap = new SatMap();
            newMap.bitmap = defaultMap.bitmap;
            newMap.name = defaultMap.name;
            newMap.offset = new Vector3(defaultMap.offset.x, defaultMap.offset.y, defaultMap.offset.z);
            newMap.mpp = defaultMap.mpp;           

            // Add throws on a repeated name, and the catch then logs and returns from the whole
            // method, so no sprites or images are built in that call.
            try { satMaps.Add(newMap.name, newMap); }
            catch { Debug.Log("Satmap " + newMap.name + " already added"); return; }
        }
        
        foreach(SatMap s in satMaps.Values)
        {
            Texture2D satmapTexture = ZTexture.GetTexture(ui.rimageTextures, s.bitmap);
            satmapTexture.wrapMode = TextureWrapMode.Clamp;
            // The pivot is the top-left corner, and pixels per unit is 1/|mpp|. For mpp 2 that
            // gives 0.5, and a negative mpp gives the same value.
            s.mapSprite = Sprite.Create(satmapTexture, new Rect(0, 0, satmapTexture.width, satmapTexture.height), new Vector2(0, 1), (1/Mathf.Abs(s.mpp)), 0, SpriteMeshType.FullRect);

            // Names containing "_small" are marked Small; all other maps keep the default Large.
            if (s.name.Contains("_small")) { s.sizeType = SatMapType.Small; }

            // The first two characters pick the area: c1 to c3 give 1 to 3, c4 gives 4 or 5
            // depending on its first four characters, t1 gives 6, and anything else gives 0. Names
            // shorter than three characters keep 0. For example, "c4m5_small" gives c4, then c4m5,
            // so area 5.
            if (s.name.Length >= 3)
            {
                string start2 = s.name.Substring(0, 2);
                switch(start2)
                {
                    case ("c1"): s.areaIndex = 1; break;
                    case ("c2"): s.areaIndex = 2; break;
                    case ("c3"): s.areaIndex = 3; break;
                    case ("c4"):
                        string start4 = s.name.Substring(0, 4);
                        switch(start4)
                        {
                            case "c4m4":
                            case "c4m5":
                            case "c4m6":
                                s.areaIndex = 5;
                                break;
                            default:
                                s.areaIndex = 4;
                                break;
                        }
                        break;
                    case ("t1"): s.areaIndex = 6; break;
                    default: s.areaIndex = 0; break;
                }        
            }


            if (ui != null)
            {
                // The screen is built once at full UI size and is reused as the root for every
                // area parent.
                if (ui.satMapScreen == null)
                {
                    ui.satMapScreen = MainUI.CreateImageRect(ui.transform);
                    ui.satMapScreen.sprite = ui.sprite_scoreScreen;
                    ui.satMapScreen.type = Image.Type.Sliced;
                    MainUI.SetRectSize(ui.satMapScreen.rectTransform, MainUI.uiWidth, MainUI.uiHeight);
                }

                Image satmapIMG = MainUI.CreateImageRect(ui.transform);
                satmapIMG.rectTransform.pivot = new Vector2(0f, 1f);
                satmapIMG.sprite = s.mapSprite;
                MainUI.SetRectSizeToSprite(satmapIMG);
                // The image is placed at the negated x offset and the z offset, then scaled by
                // mpp.
                satmapIMG.rectTransform.localPosition = new Vector3(-s.offset.x, s.offset.z, 0f);
                satmapIMG.rectTransform.localScale = Vector3.one * s.mpp;

                RectTransform areaSatmap;
                // A missing key leaves areaSatmap null, so each area's parent is created and
                // registered only once.
                satmapParents.TryGetValue(s.areaIndex, out areaSatmap);

                if (areaSatmap == null)
                {
                    areaSatmap = MainUI.CreateEmptyRect(ui.satMapScreen.transform);
                    areaSatmap.localPosition = Vector3.zero;
                    satmapParents.Add(s.areaIndex, areaSatmap);
                    areaSatmap.gameObject.name = "Area " + s.areaIndex;
                }

                satmapIMG.rectTransform.SetParent(areaSatmap);

                // Small maps are parented like the others but start hidden.
                if (s.sizeType == SatMapType.Small)
                {
                    satmapIMG.rectTransform.gameObject.SetActive(false);
                }
            }
        }

        // After loading, every area parent and the screen itself are inactive.
        foreach (RectTransform r in satmapParents.Values)
        {
            r.gameObject.SetActive(false);
        }
        ui.satMapScreen.gameObject.SetActive(false);
    }

    public static Dictionary<int, RectTransform> satmapParents
    {
        get
        {
            if (_satmapParents == null)
            {
                _satmapParents = new Dictionary<int, RectTransform>();
            }
            return _satmapParents;
        }
    }

    public static Dictionary<string, SatMap> satMaps
    {
        get
        {
            if (_satMaps == null)
            {
                _satMaps = new Dictionary<string, SatMap>();
            }
            return _satMaps;
        }
    }

    /// <summary>
    /// Reads the MainUI.mainUI static, which may be null; the placement step checks for that.
    /// </summary>
    public static MainUI ui
    {
        get
        {
            return MainUI.mainUI;
        }
    }
}
