/*
 * Turns this object into a horizon backdrop. Start disables its mesh colliders and gives every
 * material on "horscroll" and its siblings the sky-horizon shader at render queue 0. Each
 * LateUpdate then recentres it on the main camera.
 */
using UnityEngine;

public class Horizon : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
	{
		Transform horScroll = Main.FindByName(transform, "horscroll");

		Main.DisableAllMeshColliders(transform);

		if (horScroll != null)
		{
			foreach (Transform child in horScroll.parent)
			{
				MeshRenderer m = child.gameObject.GetComponent<MeshRenderer>();

				if (m != null)
				{
					// Unity's materials getter gives this renderer its own material instances, so
					// the edited array is assigned back below.
					Material[] mats = m.materials;
					if (mats != null)
					{
						int i = 0;
						foreach (Material mat in mats)
						{
							switch (child.gameObject.name)
							{
								case "horscroll":
									mat.shader = Shader.Find("UnMech3/Effects/Mech3_SkyHorizon");
									break;
								default:
									mat.shader = Shader.Find("UnMech3/Effects/Mech3_SkyHorizon");
									break;
							}
							// Queue 0 draws these materials before other geometry, keeping the
							// horizon behind the scene.
							mat.renderQueue = 0;
							i++;
						}
					}
					m.materials = mats;
				}
			}
		}
	}

	// Update is called once per frame
	void Update()
	{

	}

	/// <summary>
	/// Runs after Update so the camera has already moved this frame; only position is copied, so
	/// rotation is left unchanged.
	/// </summary>
	private void LateUpdate()
	{
		Camera main = Camera.main;

		if (main != null)
		{
			transform.position = main.transform.position;
			transform.localScale = Vector3.one * 2f;
		}
	}
}
