/*
 * Holds a loaded texture with its alpha mode and optional skin variants. It looks textures up by
 * name in a dictionary keyed by lower-case names and returns MainUI.bogus when the lookup fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

#region Specifics
//Types

[Serializable]
public class ZTexture
{
    public string name;

    public AlphaMode alpha;

    public Texture2D texture;

    /// <summary>
    /// Keyed by skin index; ZMaterial.SpecificMaterial clones a material per entry.
    /// </summary>
    internal Dictionary<int, ZTexture> variantTextures;

    public enum AlphaMode
    {
        None = 0,
        Full = 1,
    }

    public static Texture2D GetTexture(Dictionary<string, ZTexture> textures, string name)
    {

        if (textures == null)
        {
            Debug.LogError("textures is null");
            return MainUI.bogus;
        }
        else
        {
            ZTexture res;
            // The name is lower-cased with the invariant culture, so "Wall01" looks up "wall01";
            // keys must be stored in lower case, and a null name throws here.
            if (textures.TryGetValue(name.ToLowerInvariant(), out res))
            {
                return res.texture;
            }
            else
            {
                Debug.LogFormat("Texture '{0}' not found", name);
                return MainUI.bogus;
            }
        }
    }
}
#endregion
