/*
 * Builds and hands out the game's hit, explosion, spark, fire and trail effects, along with the
 * shared materials, meshes and sounds they use, all kept in lazily filled static fields. Most
 * effect properties follow one pattern: on first read they instantiate a prefab from Resources and
 * give its particle renderer a new material textured from the world's zTextures. They then
 * deactivate that instance as a hidden template, and on every read return a fresh active clone of
 * it. The mesh-based effects first pull a mesh and texture from a loaded world root node, and
 * return an empty GameObject when that node is absent. The Quick methods at the end combine these
 * clones, add detail according to quality level and schedule their destruction, so the world in
 * Main.reader must be loaded before any builder that indexes its textures is read.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Utility class with methods for generating particle effects
/// </summary>
public class ParticleMachine
{     
    #region Shaders
    /// <summary>
    /// Shader names passed to Shader.Find. The additive and billboard entries hold the same name,
    /// so mat_bullet and every effect material built from m3shader_Add end up on one shader.
    /// </summary>
    public static string m3shader_StdParticle = "Particles/Standard Surface";
    public static string m3shader_Add = "UnMech3/Particles/Additive";
    public static string m3shader_AddBillboard = "UnMech3/Particles/Additive";
    #endregion

    static List<GameObject> _bulletPool;
    /// <summary>
    /// Read by NewBullet from the front. The getter creates the list on first use, so callers
    /// always get a list and never null.
    /// </summary>
    public static List<GameObject> bulletPool
    {
        get
        {
            if (_bulletPool == null)
            {
                _bulletPool = new List<GameObject>();
            }
            return _bulletPool;
        }
    }

    #region Materials
    static Material _mat_particlesAlpha;
    public static Material mat_particlesAlpha
    {
        get
        {
            if (_mat_particlesAlpha == null)
            {
                // Instantiating the loaded asset gives a runtime copy, so renaming or retexturing
                // it leaves the project asset unchanged. mtrailsmoke clones this copy again
                // instead of editing it.
                _mat_particlesAlpha = GameObject.Instantiate(Resources.Load("Materials/ParticlesAlpha") as Material);
                _mat_particlesAlpha.name = "ParticlesAlpha";
            }
            return _mat_particlesAlpha;
        }
    }

    static Material _mat_gaussTrail;
    public static Material mat_gaussTrail
    {
        get
        {
            if (_mat_gaussTrail == null)
            {
                _mat_gaussTrail = GameObject.Instantiate(Resources.Load("Prefabs/Particles/GaussTrail") as Material);
            }
            return _mat_gaussTrail;
        }
    }

    static Material _mat_particleAdditive;
    /// <summary>
    /// Base for the missile-fire and flamer materials. Each of those clones it before setting its
    /// own texture, so this cached copy keeps whatever texture the asset had.
    /// </summary>
    public static Material mat_particleAdditive
    {
        get
        {
            if (_mat_particleAdditive == null)
            {
                _mat_particleAdditive = GameObject.Instantiate(Resources.Load("Materials/ParticlesAdditive") as Material);
            }
            return _mat_particleAdditive;
        }
    }

    static Material _mat_bullet;
    public static Material mat_bullet
    {
        get
        {
            if (_mat_bullet == null)
            {
                // Used by the bullet template's core sphere. If the world has no spark_part
                // texture, the material keeps the shader defaults and no tint is set. Lookup uses
                // TryGetValue, so a missing key does not stop the build here, unlike the effect
                // builders below that use the indexer.
                _mat_bullet = new Material(Shader.Find(m3shader_AddBillboard));

                ZTexture texture = null;
                Main.reader.world.zTextures.TryGetValue("spark_part", out texture);
                if (texture != null)
                {
                    _mat_bullet.SetTexture("_MainTex", texture.texture);
                    _mat_bullet.SetColor("_TintColor", Color.white);
                }
            }
            return _mat_bullet;
        }
    }
    #endregion

    #region Bullet
    static GameObject _bullet;
    public static GameObject bullet
    {
        get
        {
            if (_bullet == null)
            {
                // Built once as a collider-less sphere core with two stretched child spheres
                // forming a streak. Unlike the effect templates, it is not deactivated here, so it
                // stays in the scene where CreatePrimitive put it. NewBullet clones it.
                _bullet = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                // DestroyImmediate removes the collider at once, not at frame end, so the template
                // and every clone later made from it carry no physics shape.
                GameObject.DestroyImmediate(_bullet.GetComponent<SphereCollider>());
                _bullet.GetComponent<MeshRenderer>().material = mat_bullet;

                Material bt_mat = new Material(Shader.Find(m3shader_Add));

                ZTexture separationTexture = null;
                Main.reader.world.zTextures.TryGetValue("red_starburst", out separationTexture);
                if (separationTexture != null)
                {
                    // This changes the texture object held in zTextures itself, so every other
                    // material sampling red_starburst also tiles from now on.
                    separationTexture.texture.wrapMode = TextureWrapMode.Repeat;
                    bt_mat.SetTexture("_MainTex", separationTexture.texture);
                    bt_mat.SetColor("_TintColor", Color.white);
                }

                GameObject beam = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                GameObject.DestroyImmediate(beam.GetComponent<SphereCollider>());
                beam.GetComponent<MeshRenderer>().material = bt_mat;
                beam.transform.SetParent(_bullet.transform);
                // Worked placement: a unit sphere scaled 12 on x becomes a streak 12 long.
                // Translating 6 along local z, while the rotation is still identity under the
                // freshly made core, puts its centre at z = 6. Turning -90° about y swings the
                // long x axis onto +z, so the streak runs from the core at z = 0 back to z = 12.
                beam.transform.localScale = new Vector3(12, 0.75f, 0.75f);
                beam.transform.Translate(0, 0, 6);
                beam.transform.Rotate(0, -90f, 0);


                GameObject beam2 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                GameObject.DestroyImmediate(beam2.GetComponent<SphereCollider>());
                beam2.GetComponent<MeshRenderer>().material = bt_mat;
                beam2.transform.SetParent(_bullet.transform);
                beam2.transform.localScale = new Vector3(12, 0.75f, 0.75f);
                beam2.transform.Translate(0, 0, 6);
                beam2.transform.Rotate(0, -90f, 0);
                // beam2 repeats the same scale and placement, then rolls 90° about its own long
                // axis. Both beams share bt_mat.
                beam2.transform.Rotate(90, 0, 0, Space.Self);
            }
            return _bullet;
        }
    }

    /// <summary>
    /// Create a new bullet instance using bulletPool and bullet
    /// </summary>
    /// <returns>The new bullet instance.</returns>
    public static GameObject NewBullet()
    {
        // Pool entries are tried first. An entry that was destroyed reads as null under Unity's
        // equality, so it is still removed and the call falls through to a fresh clone. Example:
        // with pool [destroyed, b], the first call drops the dead entry and clones the template,
        // and the second call returns b.
        GameObject obj = null;
        if (bulletPool.Count > 0)
        {
            obj = bulletPool[0];
            bulletPool.RemoveAt(0);
        }
        if (obj == null)
        {
            return GameObject.Instantiate(bullet);
        }
        else
        {
            // A pooled bullet comes back only switched on. Its position, rotation and parent are
            // whatever it had, so the caller must set them.
            obj.SetActive(true);
            return obj;
        }
    }
    #endregion Bullet

    #region ZSounds
    /// <summary>
    /// Every sound cache here loads on first read and keeps the result. If a load yields null, the
    /// null check repeats and the load is retried on the next read.
    /// </summary>
    static ZSound _snd_limbLoss;
    public static ZSound snd_limbLoss
    {
        get
        {
            if (_snd_limbLoss == null)
            {
                _snd_limbLoss = ZSound.FromFile("mech_losslimb");
            }
            return _snd_limbLoss;
        }
    }

    static ZSound _snd_wep_ricochet1;
    public static ZSound snd_wep_ricochet1
    {
        get
        {
            if (_snd_wep_ricochet1 == null)
            {
                // The eight ricochet properties differ only in the number inside the file name,
                // and all of them load from the common sound set.
                _snd_wep_ricochet1 = Mech.QuickSoundLoad("wep_ricochet1", "SETS/common");
            }
            return _snd_wep_ricochet1;
        }
    }

    static ZSound _snd_wep_ricochet2;
    public static ZSound snd_wep_ricochet2
    {
        get
        {
            if (_snd_wep_ricochet2 == null)
            {
                _snd_wep_ricochet2 = Mech.QuickSoundLoad("wep_ricochet2", "SETS/common");
            }
            return _snd_wep_ricochet2;
        }
    }

    static ZSound _snd_wep_ricochet3;
    public static ZSound snd_wep_ricochet3
    {
        get
        {
            if (_snd_wep_ricochet3 == null)
            {
                _snd_wep_ricochet3 = Mech.QuickSoundLoad("wep_ricochet3", "SETS/common");
            }
            return _snd_wep_ricochet3;
        }
    }

    static ZSound _snd_wep_ricochet4;
    public static ZSound snd_wep_ricochet4
    {
        get
        {
            if (_snd_wep_ricochet4 == null)
            {
                _snd_wep_ricochet4 = Mech.QuickSoundLoad("wep_ricochet4", "SETS/common");
            }
            return _snd_wep_ricochet4;
        }
    }

    static ZSound _snd_wep_ricochet5;
    public static ZSound snd_wep_ricochet5
    {
        get
        {
            if (_snd_wep_ricochet5 == null)
            {
                _snd_wep_ricochet5 = Mech.QuickSoundLoad("wep_ricochet5", "SETS/common");
            }
            return _snd_wep_ricochet5;
        }
    }

    static ZSound _snd_wep_ricochet6;
    public static ZSound snd_wep_ricochet6
    {
        get
        {
            if (_snd_wep_ricochet6 == null)
            {
                _snd_wep_ricochet6 = Mech.QuickSoundLoad("wep_ricochet6", "SETS/common");
            }
            return _snd_wep_ricochet6;
        }
    }

    static ZSound _snd_wep_ricochet7;
    public static ZSound snd_wep_ricochet7
    {
        get
        {
            if (_snd_wep_ricochet7 == null)
            {
                _snd_wep_ricochet7 = Mech.QuickSoundLoad("wep_ricochet7", "SETS/common");
            }
            return _snd_wep_ricochet7;
        }
    }

    static ZSound _snd_wep_ricochet8;
    public static ZSound snd_wep_ricochet8
    {
        get
        {
            if (_snd_wep_ricochet8 == null)
            {
                _snd_wep_ricochet8 = Mech.QuickSoundLoad("wep_ricochet8", "SETS/common");
            }
            return _snd_wep_ricochet8;
        }
    }

    
    static ZSound _snd_ac2_hit;
    public static ZSound snd_ac2_hit
    {
        get
        {
            if (_snd_ac2_hit == null)
            {
                _snd_ac2_hit = Mech.QuickSoundLoad("snd_ac2_hit", "SETS/common");
            }
            return _snd_ac2_hit;
        }
    }

    static ZSound _snd_ac5_hit;
    public static ZSound snd_ac5_hit
    {
        get
        {
            if (_snd_ac5_hit == null)
            {
                _snd_ac5_hit = Mech.QuickSoundLoad("snd_ac5_hit", "SETS/common");
            }
            return _snd_ac5_hit;
        }
    }

    static ZSound _snd_ac10_hit;
    public static ZSound snd_ac10_hit
    {
        get
        {
            if (_snd_ac10_hit == null)
            {
                _snd_ac10_hit = Mech.QuickSoundLoad("snd_ac10_hit", "SETS/common");
            }
            return _snd_ac10_hit;
        }
    }

    static ZSound _snd_ac20_hit;
    public static ZSound snd_ac20_hit
    {
        get
        {
            if (_snd_ac20_hit == null)
            {
                _snd_ac20_hit = Mech.QuickSoundLoad("snd_ac20_hit", "SETS/common");
            }
            return _snd_ac20_hit;
        }
    }

    static ZSound _snd_ppcHit;
    public static ZSound snd_ppcHit
    {
        get
        {
            if (_snd_ppcHit == null)
            {
                _snd_ppcHit = Mech.QuickSoundLoad("snd_ppc_hit", "SETS/common");
            }
            return _snd_ppcHit;
        }
    }

    static ZSound _snd_gaussHit;
    public static ZSound snd_gaussHit
    {
        get
        {
            if (_snd_gaussHit == null)
            {
                // The gauss hit loads the snd_exp_hit2 file rather than a file named after the
                // gauss weapon.
                _snd_gaussHit = Mech.QuickSoundLoad("snd_exp_hit2", "SETS/common");
            }
            return _snd_gaussHit;
        }
    }

    static ZSound _snd_lrmHit;
    public static ZSound snd_lrmHit
    {
        get
        {
            if (_snd_lrmHit == null)
            {
                // Like snd_limbLoss, this loads through ZSound.FromFile with no set name, unlike
                // the QuickSoundLoad entries around it.
                _snd_lrmHit = ZSound.FromFile("wep_lrm_hit");
            }
            return _snd_lrmHit;
        }
    }
    #endregion

    #region Waynet
    static Texture2D _waypointTexture;
    /// <summary>
    /// Set only as a side effect of the first successful waypointMesh read, so it stays null until
    /// that property has been read once.
    /// </summary>
    public static Material waypointMat;
    static Mesh _waypointMesh;
    public static Mesh waypointMesh
    {
        get
        {
            // Each guard that fails leaves the cache null and returns null. The whole lookup is
            // then retried on the next read, for instance once the world has loaded.
            if (_waypointMesh == null)
            {
                if (reader != null)
                {
                    if (reader.world != null)
                    {
                        ZNode waypointNode = null;
                        reader.world.rootNodes.TryGetValue("waypoint", out waypointNode);
                        if (waypointNode != null)
                        {

                            if (waypointNode.unityOb != null)
                            {
                                // GetChild throws for an index past the child count, so this
                                // relies on the loaded waypoint node having a child that carries
                                // the MeshFilter and MeshRenderer.
                                Transform waynetNode = waypointNode.unityOb.transform.GetChild(0);//There is only 1 child
                                if (waynetNode != null)
                                {
                                    _waypointMesh = waynetNode.gameObject.GetComponent<MeshFilter>().sharedMesh;
                                    waypointMat = waynetNode.gameObject.GetComponent<MeshRenderer>().sharedMaterial;
                                    // Changing the shader on sharedMaterial changes that material
                                    // for every renderer that uses it, including the waypoint
                                    // model in the loaded world, not just a copy.
                                    waypointMat.shader = Shader.Find("UnMech3/Effects/Waynet");
                                    _waypointTexture = waypointMat.mainTexture as Texture2D;
                                }
                            }
                            else
                            {
                                // Reached only when the waypoint root node exists but has no Unity
                                // object. A missing node or world returns null without logging.
                                Debug.LogError("Could not find waypoint node in root.");
                            }
                        }
                    }
                }
            }
            return _waypointMesh;
        }
    }
    #endregion Waynet

    #region Shockwaves
    static Texture2D _shockwave1Texture;
    static Mesh _shockwave1Mesh;
    /// <summary>
    /// Same lookup as waypointMesh but for shockwave01.flt, and it also caches the node's texture
    /// in _shockwave1Texture. That texture is filled only here, so shockwave1 reads this property
    /// before binding the texture.
    /// </summary>
    public static Mesh shockwave1Mesh
    {
        get
        {
            if (_shockwave1Mesh == null)
            {
                if (reader != null)
                {
                    if (reader.world != null)
                    {
                        ZNode shockwaveMeshNode = null;
                        reader.world.rootNodes.TryGetValue("shockwave01.flt", out shockwaveMeshNode);
                        if (shockwaveMeshNode != null)
                        {

                            if (shockwaveMeshNode.unityOb != null)
                            {
                                Transform shockwaveNode = shockwaveMeshNode.unityOb.transform.GetChild(0);//There is only 1 child
                                if (shockwaveNode != null)
                                {
                                    _shockwave1Mesh = shockwaveNode.gameObject.GetComponent<MeshFilter>().sharedMesh;
                                    _shockwave1Texture = shockwaveNode.gameObject.GetComponent<MeshRenderer>().sharedMaterial.mainTexture as Texture2D;
                                }
                            }
                        }
                    }
                }
            }
            return _shockwave1Mesh;
        }
    }

    static Texture2D _shockwave2Texture;
    static Mesh _shockwave2Mesh;
    /// <summary>
    /// Mirrors shockwave1Mesh for shockwave02.flt, filling _shockwave2Texture as a side effect.
    /// </summary>
    public static Mesh shockwave2Mesh
    {
        get
        {
            if (_shockwave2Mesh == null)
            {
                if (reader != null)
                {
                    if (reader.world != null)
                    {
                        ZNode shockwaveMeshNode = null;
                        reader.world.rootNodes.TryGetValue("shockwave02.flt", out shockwaveMeshNode);
                        if (shockwaveMeshNode != null)
                        {

                            if (shockwaveMeshNode.unityOb != null)
                            {
                                Transform shockwaveNode = shockwaveMeshNode.unityOb.transform.GetChild(0);//There is only 1 child
                                if (shockwaveNode != null)
                                {
                                    _shockwave2Mesh = shockwaveNode.gameObject.GetComponent<MeshFilter>().sharedMesh;
                                    _shockwave2Texture = shockwaveNode.gameObject.GetComponent<MeshRenderer>().sharedMaterial.mainTexture as Texture2D;
                                }
                            }
                        }
                    }
                }
            }
            return _shockwave2Mesh;
        }
    }
    #endregion Shockwaves

    #region Chunks
    static Texture2D _chunk1Texture;
    static Mesh _chunk1Mesh;
    public static Mesh chunk1Mesh
    {
        get
        {
            if (_chunk1Mesh == null)
            {
                if (reader != null)
                {
                    if (reader.world != null)
                    {
                        ZNode chunky1MeshNode = null;
                        reader.world.rootNodes.TryGetValue("expstn01st.flt", out chunky1MeshNode);
                        if (chunky1MeshNode != null)
                        {
                            if (chunky1MeshNode.unityOb != null)
                            {
                                // The debris mesh is taken from the fifth child of the node's
                                // first child. That exact hierarchy must exist in the loaded
                                // model, since GetChild throws on a missing index.
                                Transform chunky1Node = chunky1MeshNode.unityOb.transform.GetChild(0).GetChild(4);
                                if (chunky1Node != null)
                                {
                                    _chunk1Mesh = chunky1Node.gameObject.GetComponent<MeshFilter>().sharedMesh;
                                    _chunk1Texture = chunky1Node.gameObject.GetComponent<MeshRenderer>().sharedMaterial.mainTexture as Texture2D;
                                }
                            }
                        }
                    }
                }
            }
            return _chunk1Mesh;
        }
    }
    #endregion

    #region Missile Trail
    static GameObject _mtrailsmoke;
    public static GameObject mtrailsmoke
    {
        get
        {
            if (_mtrailsmoke == null)
            {
                // Every read of this property creates a new scene object. The first read also
                // builds the hidden template, and later reads only clone it, so reading it twice
                // gives two trails.
                _mtrailsmoke = GameObject.Instantiate(Resources.Load("Prefabs/Particles/mtrailsmoke") as GameObject);
                ParticleSystemRenderer csr = _mtrailsmoke.GetComponent<ParticleSystemRenderer>();
                Material mat_smoke1 = GameObject.Instantiate(mat_particlesAlpha);
                mat_smoke1.name = "wsmok1";
                // The texture is fetched with the indexer rather than TryGetValue, so wsmok1 must
                // already be in the world's texture table when the template is first built.
                mat_smoke1.SetTexture("_MainTex", Main.reader.world.zTextures["wsmok1"].texture);
                csr.material = mat_smoke1;
                FullTint(mat_smoke1);
                // Deactivating the template keeps it from rendering or emitting. The clone copies
                // that inactive state and is switched on just below.
                _mtrailsmoke.SetActive(false);
            }
            GameObject copy = GameObject.Instantiate(_mtrailsmoke);
            copy.name = "mtrailsmoke";
            copy.SetActive(true);
            return copy;
        }
    }

    static GameObject _mtrailfire;
    public static GameObject mtrailfire
    {
        get
        {
            if (_mtrailfire == null)
            {

                _mtrailfire = GameObject.Instantiate(Resources.Load("Prefabs/Particles/mtrailfire") as GameObject);
                ParticleSystemRenderer csr = _mtrailfire.GetComponent<ParticleSystemRenderer>();
                // Gets its own clone of the additive base material, textured with the same wsmok1
                // image the smoke trail uses.
                Material mat_fire1 = GameObject.Instantiate(mat_particleAdditive);
                mat_fire1.SetTexture("_MainTex", Main.reader.world.zTextures["wsmok1"].texture);
                csr.material = mat_fire1;
                FullTint(mat_fire1);
                _mtrailfire.SetActive(false);

            }
            GameObject copy = GameObject.Instantiate(_mtrailfire);
            copy.name = "mtrailfire";
            copy.SetActive(true);
            return copy;
        }
    }
    #endregion

    #region Shockwave
    static GameObject _shockwave1;
    public static GameObject shockwave1
    {
        get
        {
            // Reading shockwave1Mesh also fills _shockwave1Texture, which is why the mesh check
            // comes before the template build. Without the mesh, a new empty GameObject is
            // returned so Quick callers can still parent or destroy the result.
            if (shockwave1Mesh != null)
            {
                if (_shockwave1 == null)
                {
                    _shockwave1 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/shockwave1") as GameObject);
                    ParticleSystemRenderer csr = _shockwave1.GetComponent<ParticleSystemRenderer>();
                    Material mat = new Material(Shader.Find(m3shader_Add));
                    // Mesh render mode makes every particle draw the shockwave mesh instead of a
                    // camera-facing quad.
                    csr.renderMode = ParticleSystemRenderMode.Mesh;
                    csr.mesh = shockwave1Mesh;
                    csr.material = mat;
                    mat.SetTexture("_MainTex", _shockwave1Texture);
                    FullTint(mat);
                    _shockwave1.SetActive(false);
                }
                GameObject copy = GameObject.Instantiate(_shockwave1);
                copy.name = "sWave1";
                copy.SetActive(true);
                return copy;
            }
            else
            {
                return new GameObject();
            }
        }
    }

    static GameObject _shockwave2;
    public static GameObject shockwave2
    {
        get
        {
            // Mirrors shockwave1 using the shockwave02.flt mesh and texture, with the same
            // empty-object fallback.
            if (shockwave2Mesh != null)
            {
                if (_shockwave2 == null)
                {
                    _shockwave2 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/shockwave2") as GameObject);
                    ParticleSystemRenderer csr = _shockwave2.GetComponent<ParticleSystemRenderer>();
                    Material mat = new Material(Shader.Find(m3shader_Add));
                    csr.renderMode = ParticleSystemRenderMode.Mesh;
                    csr.mesh = shockwave2Mesh;
                    csr.material = mat;
                    mat.SetTexture("_MainTex", _shockwave2Texture);
                    FullTint(mat);
                    _shockwave2.SetActive(false);
                }
                GameObject copy = GameObject.Instantiate(_shockwave2);
                copy.name = "sWave2";
                copy.SetActive(true);
                return copy;
            }
            else
            {
                return new GameObject();
            }
        }
    }
    #endregion

    #region Sparks
    static GameObject _sparks1;
    public static GameObject sparks1
    {
        get
        {
            if (_sparks1 == null)
            {
                // All five spark properties clone the same sparks1 prefab. They differ only in the
                // texture and the name given to the clone.
                _sparks1 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/sparks1") as GameObject);
                ParticleSystemRenderer csr = _sparks1.GetComponent<ParticleSystemRenderer>();
                Material mat = new Material(Shader.Find(m3shader_Add));
                mat.SetTexture("_MainTex", Main.reader.world.zTextures["spark_part"].texture);
                csr.material = mat;
                FullTint(mat);
                _sparks1.SetActive(false);
            }
            GameObject copy = GameObject.Instantiate(_sparks1);
            copy.name = "sparks1";
            copy.SetActive(true);
            return copy;
        }
    }

    static GameObject _sparks2;
    public static GameObject sparks2
    {
        get
        {
            if (_sparks2 == null)
            {
                _sparks2 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/sparks1") as GameObject);
                ParticleSystemRenderer csr = _sparks2.GetComponent<ParticleSystemRenderer>();
                Material mat = new Material(Shader.Find(m3shader_Add));
                mat.SetTexture("_MainTex", Main.reader.world.zTextures["spark_part2"].texture);
                csr.material = mat;
                FullTint(mat);
                _sparks2.SetActive(false);
            }
            GameObject copy = GameObject.Instantiate(_sparks2);
            copy.name = "sparks2";
            copy.SetActive(true);
            return copy;
        }
    }

    static GameObject _sparks3;
    public static GameObject sparks3
    {
        get
        {
            if (_sparks3 == null)
            {
                _sparks3 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/sparks1") as GameObject);
                ParticleSystemRenderer csr = _sparks3.GetComponent<ParticleSystemRenderer>();
                Material mat = new Material(Shader.Find(m3shader_Add));
                mat.SetTexture("_MainTex", Main.reader.world.zTextures["spark_part3"].texture);
                csr.material = mat;
                FullTint(mat);
                _sparks3.SetActive(false);
            }
            GameObject copy = GameObject.Instantiate(_sparks3);
            copy.name = "sparks2";
            copy.SetActive(true);
            return copy;
        }
    }

    static GameObject _sparks4;
    public static GameObject sparks4
    {
        get
        {
            if (_sparks4 == null)
            {
                _sparks4 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/sparks1") as GameObject);
                ParticleSystemRenderer csr = _sparks4.GetComponent<ParticleSystemRenderer>();
                Material mat = new Material(Shader.Find(m3shader_Add));
                mat.SetTexture("_MainTex", Main.reader.world.zTextures["spark_part4"].texture);
                csr.material = mat;
                FullTint(mat);
                _sparks4.SetActive(false);
            }
            GameObject copy = GameObject.Instantiate(_sparks4);
            copy.name = "sparks4";
            copy.SetActive(true);
            return copy;
        }
    }

    static GameObject _sparks5;
    public static GameObject sparks5
    {
        get
        {
            if (_sparks5 == null)
            {
                _sparks5 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/sparks1") as GameObject);
                ParticleSystemRenderer csr = _sparks5.GetComponent<ParticleSystemRenderer>();
                Material mat = new Material(Shader.Find(m3shader_Add));
                mat.SetTexture("_MainTex", Main.reader.world.zTextures["spark_part5"].texture);
                csr.material = mat;
                FullTint(mat);
                _sparks5.SetActive(false);
            }
            GameObject copy = GameObject.Instantiate(_sparks5);
            copy.name = "sparks5";
            copy.SetActive(true);
            return copy;
        }
    }
    #endregion

    #region chunky
    static GameObject _chunky1;
    public static GameObject chunky1
    {
        get
        {
            if (chunk1Mesh != null)
            {
                if (_chunky1 == null)
                {
                    _chunky1 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/ChunkyExpl1") as GameObject);
                    // The particle renderer sits on the prefab's first child, not its root, so the
                    // mesh and material are set there.
                    ParticleSystemRenderer csr = _chunky1.transform.GetChild(0).GetComponent<ParticleSystemRenderer>();
                    // Uses the standard particle surface shader rather than the additive one, so
                    // the debris chunks draw as opaque textured meshes.
                    Material mat = new Material(Shader.Find(m3shader_StdParticle));
                    csr.renderMode = ParticleSystemRenderMode.Mesh;
                    csr.mesh = chunk1Mesh;
                    csr.material = mat;
                    mat.SetTexture("_MainTex", _chunk1Texture);
                    FullTint(mat);
                    _chunky1.SetActive(false);
                }
                GameObject copy = GameObject.Instantiate(_chunky1);
                copy.name = "chunk1";
                copy.SetActive(true);
                return copy;
            }
            else
            {
                return new GameObject();
            }
        }
    }
    #endregion

    #region Explosion
    static GameObject _explosion1;
    public static GameObject explosion1
    {
        get
        {
            if (_explosion1 == null)
            {
                _explosion1 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/explosion1") as GameObject);
                ParticleSystemRenderer csr = _explosion1.GetComponent<ParticleSystemRenderer>();
                // Instantiates its own copy of the ParticlesAlpha asset instead of cloning
                // mat_particlesAlpha, so that cached copy is neither read nor created by this
                // builder.
                Material mat = GameObject.Instantiate(Resources.Load("Materials/ParticlesAlpha") as Material);
                mat.SetTexture("_MainTex", Main.reader.world.zTextures["wsmok1"].texture);
                csr.material = mat;
                FullTint(mat);
                _explosion1.SetActive(false);
            }
            GameObject copy = GameObject.Instantiate(_explosion1);
            copy.name = "expl1";
            copy.SetActive(true);
            return copy;
        }
    }

    static GameObject _explosion2;
    public static GameObject explosion2
    {
        get
        {
            if (_explosion2 == null)
            {
                _explosion2 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/explosion2") as GameObject);
                ParticleSystemRenderer csr = _explosion2.GetComponent<ParticleSystemRenderer>();
                Material mat = new Material(Shader.Find(m3shader_Add));
                mat.SetTexture("_MainTex", Main.reader.world.zTextures["fire_f09"].texture);
                csr.material = mat;
                FullTint(mat);
                _explosion2.SetActive(false);
            }
            GameObject copy = GameObject.Instantiate(_explosion2);
            copy.name = "expl2";
            copy.SetActive(true);
            return copy;
        }
    }

    static GameObject _gaussExplosion;
    public static GameObject gaussExplosion
    {
        get
        {
            if (_gaussExplosion == null)
            {
                _gaussExplosion = GameObject.Instantiate(Resources.Load("Prefabs/Particles/gaussHit") as GameObject);
                ParticleSystemRenderer csr = _gaussExplosion.GetComponent<ParticleSystemRenderer>();
                Material mat = new Material(Shader.Find(m3shader_Add));
                mat.SetTexture("_MainTex", Main.reader.world.zTextures["green_exp01"].texture);
                csr.material = mat;
                FullTint(mat);
                _gaussExplosion.SetActive(false);
            }
            GameObject copy = GameObject.Instantiate(_gaussExplosion);
            copy.name = "gaussExp01";
            copy.SetActive(true);
            return copy;
        }
    }

    static GameObject _missileBurst;
    public static GameObject missileBurst
    {
        get
        {
            if (_missileBurst == null)
            {
                _missileBurst = GameObject.Instantiate(Resources.Load("Prefabs/Particles/missileburst") as GameObject);
                ParticleSystemRenderer csr = _missileBurst.GetComponent<ParticleSystemRenderer>();
                Material mat = new Material(Shader.Find(m3shader_Add));
                mat.SetTexture("_MainTex", Main.reader.world.zTextures["point_flare"].texture);
                csr.material = mat;
                // The same material also draws the particle trails, so burst heads and their
                // trails share the point_flare texture and tint.
                csr.trailMaterial = mat;
                FullTint(mat);
                _missileBurst.SetActive(false);
            }
            GameObject copy = GameObject.Instantiate(_missileBurst);
            copy.name = "mBurst";
            copy.SetActive(true);
            return copy;
        }
    }

    static GameObject _bulletRicochet;
    public static GameObject bulletRicochet
    {
        get
        {
            if (_bulletRicochet == null)
            {
                _bulletRicochet = GameObject.Instantiate(Resources.Load("Prefabs/Particles/bulletricochet") as GameObject);
                ParticleSystemRenderer csr = _bulletRicochet.GetComponent<ParticleSystemRenderer>();
                Material mat = new Material(Shader.Find(m3shader_Add));
                mat.SetTexture("_MainTex", Main.reader.world.zTextures["point_flare"].texture);
                csr.material = mat;
                csr.trailMaterial = mat;
                FullTint(mat);
                _bulletRicochet.SetActive(false);
            }
            GameObject copy = GameObject.Instantiate(_bulletRicochet);
            copy.name = "mRChet";
            copy.SetActive(true);
            return copy;
        }
    }
    #endregion

    #region Utility
    /// <summary>
    /// Sets _TintColor to white so the texture shows at its own colours through the tinted shaders.
    /// Every effect material built in this class passes through here except the smoke child of the
    /// fire and the laser-spark material.
    /// </summary>
    static void FullTint(Material m)
    {
        m.SetColor("_TintColor", Color.white);
    }
    #endregion Utility

    #region Ochs
    static GameObject _largeRicochet;
    public static GameObject largeRicochet
    {
        get
        {
            if (_largeRicochet == null)
            {
                _largeRicochet = GameObject.Instantiate(Resources.Load("Prefabs/Particles/largericochet") as GameObject);
                ParticleSystemRenderer csr = _largeRicochet.GetComponent<ParticleSystemRenderer>();
                Material mat = new Material(Shader.Find(m3shader_Add));
                mat.SetTexture("_MainTex", Main.reader.world.zTextures["point_flare"].texture);
                csr.material = mat;
                csr.trailMaterial = mat;
                FullTint(mat);
                _largeRicochet.SetActive(false);
            }
            GameObject copy = GameObject.Instantiate(_largeRicochet);
            copy.name = "mRChet";
            copy.SetActive(true);
            return copy;
        }
    }

    static GameObject _sizzle1;
    public static GameObject sizzle1
    {
        get
        {
            if (_sizzle1 == null)
            {
                _sizzle1 = GameObject.Instantiate(Resources.Load("Prefabs/Particles/sizzle1") as GameObject);
                ParticleSystemRenderer csr = _sizzle1.GetComponent<ParticleSystemRenderer>();
                Material mat = new Material(Shader.Find(m3shader_Add));
                mat.SetTexture("_MainTex", Main.reader.world.zTextures["spark_part3"].texture);
                csr.material = mat;
                csr.trailMaterial = mat;
                FullTint(mat);
                _sizzle1.SetActive(false);
            }
            GameObject copy = GameObject.Instantiate(_sizzle1);
            copy.name = "sizzle1";
            copy.SetActive(true);
            return copy;
        }
    }

    static GameObject _fireTemplate;
    /// <summary>
    /// Unlike most effect properties here, this returns the hidden template itself, not a clone.
    /// FireTemplateCopy is the path that hands out usable fires.
    /// </summary>
    public static GameObject fireTemplate
    {
        get
        {
            if (_fireTemplate == null)
            {
                _fireTemplate = GameObject.Instantiate(Resources.Load("Prefabs/Particles/Fire1") as GameObject);
                ParticleSystemRenderer csr = _fireTemplate.GetComponent<ParticleSystemRenderer>();
                Material mat_fire = new Material(Shader.Find(m3shader_Add));
                mat_fire.SetTexture("_MainTex", Main.reader.world.zTextures["fire_f09"].texture);
                csr.material = mat_fire;
                FullTint(mat_fire);
                _fireTemplate.SetActive(false);

                // The prefab's first child holds the smoke emitter. It gets its own ParticlesAlpha
                // copy with the wsmok1 texture and no FullTint call.
                GameObject smokeChild = _fireTemplate.transform.GetChild(0).gameObject;

                csr = smokeChild.GetComponent<ParticleSystemRenderer>();
                Material mat_smoke1 = GameObject.Instantiate(Resources.Load("Materials/ParticlesAlpha") as Material);
                mat_smoke1.name = "wsmok1";
                mat_smoke1.SetTexture("_MainTex", Main.reader.world.zTextures["wsmok1"].texture);
                csr.material = mat_smoke1;
            }
            return _fireTemplate;
        }
    }

    /// <summary>
    /// Clones the inactive template and activates only the clone, leaving the template hidden for
    /// later copies.
    /// </summary>
    public static GameObject FireTemplateCopy()
    {
        GameObject copy = GameObject.Instantiate(fireTemplate);
        copy.name = "fire1";
        copy.SetActive(true);
        return copy;
    }
    #endregion Fire

    #region Flamer
    static GameObject _flamerTemplate;
    public static GameObject flamerTemplate
    {
        get
        {
            if (_flamerTemplate == null)
            {
                _flamerTemplate = GameObject.Instantiate(Resources.Load("Prefabs/Particles/flamerFire") as GameObject);
                ParticleSystemRenderer csr = _flamerTemplate.GetComponent<ParticleSystemRenderer>();
                Material mat_fire = GameObject.Instantiate(mat_particleAdditive);
                mat_fire.SetTexture("_MainTex", Main.reader.world.zTextures["wtsmoke1"].texture);
                csr.material = mat_fire;
                FullTint(mat_fire);
                _flamerTemplate.SetActive(false);
            }
            GameObject copy = GameObject.Instantiate(_flamerTemplate);
            copy.name = "fire1";
            copy.SetActive(true);
            return copy;
        }
    }
    #endregion Flamer

    #region PPCSparkTrail
    static GameObject _ppcSparkTrailTemplate;
    /// <summary>
    /// With a parent, the clone is placed under it using the template's transform as local
    /// coordinates, because instantiateInWorldSpace is false. With null, the clone goes to the
    /// scene root.
    /// </summary>
    public static GameObject NewPPCSparkTrailTemplate(Transform parent=null)
    {
        if (_ppcSparkTrailTemplate == null)
        {
            _ppcSparkTrailTemplate = GameObject.Instantiate(Resources.Load("Prefabs/Particles/ppcsparks") as GameObject);
            ParticleSystemRenderer csr = _ppcSparkTrailTemplate.GetComponent<ParticleSystemRenderer>();
            Material mat_spark = new Material(Shader.Find(m3shader_Add));
            mat_spark.SetTexture("_MainTex", Main.reader.world.zTextures["spark_part3"].texture);
            csr.material = mat_spark;
            FullTint(mat_spark);
            _ppcSparkTrailTemplate.SetActive(false);
        }
        GameObject copy = GameObject.Instantiate(_ppcSparkTrailTemplate, parent, false);
        copy.name = "PPCTrailSparks";
        copy.SetActive(true);
        return copy;
    }
    #endregion PPCSparkTrail

    #region LaserSparks
    static GameObject _laserSparkTemplate;
    public static GameObject NewLaserSparkTemplate()
    {
        if (_laserSparkTemplate == null)
        {
            _laserSparkTemplate = GameObject.Instantiate(Resources.Load("Prefabs/Particles/lasersparks") as GameObject);
            ParticleSystemRenderer csr = _laserSparkTemplate.GetComponent<ParticleSystemRenderer>();
            // Reading csr.material gives the renderer its own instance of the prefab's material.
            // Setting the texture here therefore changes the template and its clones, not the
            // material asset.
            csr.material.mainTexture = Main.reader.world.zTextures["spark_part5"].texture;
            _laserSparkTemplate.SetActive(false);
        }
        GameObject copy = GameObject.Instantiate(_laserSparkTemplate);
        copy.name = "fire1";
        copy.SetActive(true);
        return copy;
    }
    #endregion LaserSparks

    #region Quick
    /// <summary>
    /// Reads the quality level setting; Quick functions add full graphic details only at quality level 1.
    /// </summary>
    public static bool fullGraphics
    {
        get
        {
            // Example: at quality index 1 this is true, and at 0 or 2 it is false. A higher index
            // does not count as full graphics.
            return QualitySettings.GetQualityLevel() == 1;
        }
    }

    /// <summary>
    /// Utility function. same as Main.reader
    /// </summary>
    public static Main reader
    {
        get
        {
            return Main.reader;
        }
    }

    /// <summary>
    /// Load copy of _fireTemplate instance
    /// </summary>
    /// <param name="life">Life.</param>
    public static GameObject QuickFire(float life = Mathf.Infinity)
    {
        // Stopping before Play restarts the system from its beginning even if the clone began
        // playing when it was activated. With a finite life the object is destroyed life + 10
        // seconds later, e.g. life 5 removes it after 15 s; the default infinite life schedules no
        // destruction.
        GameObject fire1 = FireTemplateCopy();

        ParticleSystem particleSystem = fire1.GetComponent<ParticleSystem>();
        if (particleSystem.isPlaying)
        {
            particleSystem.Stop();
        }
        ParticleSystem.MainModule pm = particleSystem.main;
        if (life < Mathf.Infinity)
        {
            GameObject.Destroy(fire1, life + 10);
        }

        particleSystem.Play();

        return fire1;
    }

    /// <summary>
    /// Counts down between missile trails that get a light; see QuickMissileTrail. It is shared by
    /// all callers and only changes at full graphics.
    /// </summary>
    public static int missileLightLimiter = 0;

    public static GameObject QuickFLamer(Color fcolor, float life = Mathf.Infinity)
    {
        // flamerTemplate already returns a new active clone, so fl1 is a fresh flamer on every
        // call and the hidden template is never played.
        GameObject fl1 = flamerTemplate;
        ParticleSystem particleSystem = fl1.GetComponent<ParticleSystem>();
        if (particleSystem.isPlaying)
        {
            particleSystem.Stop();
            ParticleSystem.MainModule pm1 = particleSystem.main;
            pm1.startColor = fcolor;
        }

        ParticleSystem.MainModule pm = particleSystem.main;
        // A finite life becomes the emission duration, turns looping off and schedules removal ten
        // seconds after it, e.g. life 2 stops emitting at 2 s and destroys the object at 12 s.
        pm.duration = life;
        if (life < Mathf.Infinity)
        {
            pm.loop = false;
            GameObject.Destroy(fl1, life + 10);
        }

        particleSystem.Play();

        return fl1;
    }

    public static GameObject QuickPPCTrailSparks(Transform parent = null)
    {
        // Forwards the parent, so the sparks can be attached and positioned in one step.
        GameObject spark = NewPPCSparkTrailTemplate(parent);
        return spark;
    }

    public static GameObject QuickMissileBurst()
    {
        // No destroy timer is set, so the caller owns the burst's lifetime; the same holds for
        // QuickSizzle.
        GameObject burst = missileBurst;
        return burst;
    }

    public static GameObject QuickRicochet()
    {
        // Each call makes a new ricochet clone and schedules it for removal after one second.
        GameObject burst = bulletRicochet;
        GameObject.Destroy(burst, 1f);
        return burst;
    }

    public static GameObject QuickLarcochet()
    {
        GameObject burst = largeRicochet;
        GameObject.Destroy(burst, 1f);
        return burst;
    }

    public static GameObject QuickSizzle()
    {
        GameObject sizzle = sizzle1;
        return sizzle;
    }

    public static GameObject QuickExplosion(bool autoDel = true)
    {
        // The fire burst is always made. The smoke explosion is made only at full graphics, as a
        // child of the fire, so the single two-second Destroy on expl2 removes both. With autoDel
        // false, the caller owns both.
        GameObject expl2 = explosion2;
        GameObject expl1 = fullGraphics ? explosion1 : null;

        if (fullGraphics)
            expl1.transform.SetParent(expl2.transform);

        if (autoDel)
        {
            GameObject.Destroy(expl2, 2.0f);
        }

        return expl2;
    }

    public static GameObject QuickGaussHit()
    {
        // A new gauss-hit clone that removes itself after three seconds.
        GameObject expl1 = gaussExplosion;
        GameObject.Destroy(expl1, 3.0f);

        return expl1;
    }

    public static GameObject QuickPPCHit()
    {
        // The root sparks die after four seconds. At full graphics the two extra spark clones have
        // no timer of their own, but as its children they are removed with it. All three use the
        // spark_part3 texture.
        GameObject sparks = QuickSparks(3, true);

        if (fullGraphics)
        {
            GameObject sparks2 = QuickSparks(3, false);
            GameObject sparks3 = QuickSparks(3, false);
            sparks2.transform.SetParent(sparks.transform);
            sparks3.transform.SetParent(sparks.transform);
        }

        return sparks;
    }

    public static GameObject QuickSparks(int choose = 1, bool autoDel=true)
    {
        GameObject spark = null;
        // Any value outside 2 to 5, including 0 or a negative number, falls to the default and
        // gives sparks1.
        switch (choose)
        {
            default:
                spark = sparks1;
                break;
            case 2:
                spark = sparks2;
                break;
            case 3:
                spark = sparks3;
                break;
            case 4:
                spark = sparks4;
                break;
            case 5:
                spark = sparks5;
                break;
        }
        // With autoDel, every spark clone is destroyed four seconds after it is made.
        if (autoDel)
        {
            GameObject.Destroy(spark, 4.0f);
        }

        return spark;
    }

    public static GameObject QuickFireExplosion(bool autoDel = true)
    {
        // The fire-burst half of QuickExplosion, without the full-graphics smoke child.
        GameObject expl2 = explosion2;

        if (autoDel)
        {
            GameObject.Destroy(expl2, 2.0f);
        }

        return expl2;
    }

    public static GameObject QuickChunky1(bool autoDel = true)
    {
        GameObject chunk = chunky1;
        // The sparks follow the same autoDel flag, so with it on they carry their own four-second
        // timer and die before the ten-second chunk.
        GameObject spark = QuickSparks(1,autoDel);

        // worldPositionStays false puts the sparks at the chunk's local origin, so they emit from
        // the debris centre. When the chunk mesh is missing, they still attach to the empty
        // fallback object.
        spark.transform.SetParent(chunk.transform,false);

        if (autoDel)
            GameObject.Destroy(chunk, 10.0f);

        return chunk;
    }

    public static GameObject QuickShockwave1(bool autoDel = true)
    {
        GameObject chunk = shockwave1;

        // Three quarters of a second is the whole life of an auto-deleted shockwave. Without
        // autoDel, the caller must destroy it.
        if (autoDel)
            GameObject.Destroy(chunk, 0.7500f);

        return chunk;
    }

    public static GameObject QuickShockwave2(bool autoDel = true)
    {
        GameObject chunk = shockwave2;

        if (autoDel)
            GameObject.Destroy(chunk, 0.7500f);

        return chunk;
    }

    public static GameObject QuickMissileTrail()
    {
        // Always returns the fire trail. At full graphics, a smoke trail is attached as a child
        // and centred on it.
        GameObject fire = mtrailfire;
        if (fullGraphics)
        {
            GameObject smoke = mtrailsmoke;

            smoke.transform.SetParent(fire.transform);
            smoke.transform.localPosition = Vector3.zero;

            // Trace from 0: trail 1 gets a light and sets 3, trails 2 to 4 count 3→2→1→0, and
            // trail 5 gets the next light. So at full graphics, one trail in four carries a light.
            if (missileLightLimiter == 0)
            {
                // AddComponent puts the light on this clone only, so the hidden template and other
                // trails stay lightless. Range 30 is in world units.
                Light lit = fire.AddComponent<Light>();
                lit.type = LightType.Point;
                lit.range = 30;
                lit.color = Color.white;
                missileLightLimiter = 3;
            }
            else
            {
                missileLightLimiter--;
            }
        }


        return fire;
    }
    #endregion
}
