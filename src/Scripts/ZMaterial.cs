/*
 * Describes a material as either textured or colored and lazily builds one Unity Material for it
 * by cloning a template from Main, then caches it. Skin variants are cloned from that base
 * material on the first request for a nonzero skin, with the texture swapped, and cached per skin
 * index. ZTextured and ZColored carry the per-kind data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ZMaterial
{
    public int realIndex { get; set; }

    public ZTextured textured;

    public ZColored colored;

    private Material _finalMaterial;

    public Material finalMaterial
    {
        get
        {
            // Unity's overloaded == treats a destroyed Material as null, so a destroyed cache is
            // rebuilt. If nothing could be built, gen stays null and the build is retried on every
            // access.
            if (_finalMaterial == null)
            {
                Material gen = null;
                // Textured takes precedence. Colored is only consulted when textured is null, not
                // when textured exists but has no zTex.
                if (textured != null)
                {
                    if (textured.zTex != null)
                    {

                        // Only AlphaMode.Full selects the alpha template; every other mode gets
                        // the opaque default.
                        if (textured.zTex.alpha == ZTexture.AlphaMode.Full)
                        {
                           gen = UnityEngine.Object.Instantiate(Main.defaultMaterialAlpha);

                        } else
                        {
                           gen = UnityEngine.Object.Instantiate(Main.defaultMaterial);
                        }

                        gen.SetTexture("_MainTex", textured.zTex.texture);
                        // The same texture is bound to both the main and occlusion slots.
                        gen.SetTexture("_OcclusionMap", textured.zTex.texture);

                        gen.name = textured.zTex.name;
                    }

                }
                else if (colored != null)
                {
                    //Just don't bother and load a dedicated material and a separate shader
                    gen = UnityEngine.Object.Instantiate(Main.defaultColored);
                    gen.name = "Colored";
                }
 

                _finalMaterial = gen;

            }

            return _finalMaterial;
        }
    }

    /// <summary>
    /// Returns the base material for skin 0, for non-textured materials and for skins with no
    /// variant. For example, with variants {1, 2}, skin 3 returns finalMaterial.
    /// </summary>
    internal Material SpecificMaterial(int skin)
    {
        if (skin != 0)
        {
            if (textured != null)
            {
                if (textured.zTex != null)
                {
                    if (textured.zTex.variantTextures != null)
                    {
                        // The variant dictionary is filled once, from variantTextures as they are
                        // at the first nonzero-skin call; later changes to variantTextures are not
                        // reflected.
                        if (extraMaterials == null)
                        {
                            extraMaterials = new Dictionary<int, Material>();
                            foreach (var tex in textured.zTex.variantTextures)
                            {
                                // Cloning finalMaterial keeps its template choice (alpha or
                                // opaque) and name, then swaps in the variant texture.
                                var extraMat = UnityEngine.Object.Instantiate(finalMaterial);
                                extraMat.SetTexture("_MainTex", tex.Value.texture);
                                extraMat.SetTexture("_OcclusionMap", tex.Value.texture);
                                extraMaterials.Add(tex.Key, extraMat);
                            }
                        }

                        if (extraMaterials.ContainsKey(skin))
                        {
                            return extraMaterials[skin];
                        }
                    }
                }
            }
        }

        return finalMaterial;
    }

    public float specular;


    private Dictionary<int, Material> extraMaterials;
}


[Serializable]
public class ZTextured
{
    public ZTexture zTex { get; set; }

    internal Mech3DotNet.Types.Gamez.Materials.CycleData cycle;

    public bool flag;

    public uint pointer;

    internal uint terrainType;
}

[Serializable]
public class ZColored
{
    public Color32 color;

    public float alpha;
}
