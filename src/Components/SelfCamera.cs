/*
 * Renders a portrait of the owning unit's mech into a 100 by 119 render texture, but only while
 * selected. The camera sits on a carrier placed above and behind a center object that is parented
 * to this transform. In LateUpdate the center is turned, the torso mesh is enabled for the shot,
 * and Render is called by hand with Canvas's static willRenderCanvases callback cleared, so this
 * extra render does not trigger canvas updates. Both the callback and the torso mesh are then
 * restored.
 */
using UnityEngine;
using System.Reflection;

public class SelfCamera : MonoBehaviour
{
    public UnitEntity owner;
    private Camera cam;
    private GameObject camCenter;
    private GameObject camCarrier;
    public RenderTexture selfie;
    public bool selected = false;

    void Start()
    {
        camCenter = new GameObject("Selfcamera center");
        camCarrier = new GameObject("Selfcamera carrier");
        camCarrier.transform.SetParent(camCenter.transform, false);

        cam = camCarrier.AddComponent<Camera>();
        camCenter.transform.SetParent(transform, false);
        camCarrier.transform.localPosition = new Vector3(0, 5, -15);

        int width = 100;
        int height = 119;

        cam.rect = new Rect { width = width, height = height };
        selfie = new RenderTexture(width, height, 16);
        cam.forceIntoRenderTexture = true;
        cam.targetTexture = selfie;
        cam.cullingMask = 1028;
        cam.farClipPlane = 30;
        
        // With the camera disabled, it renders only through the explicit Render call in
        // LateUpdate.
        cam.enabled = false; //We're gonna do some camera rotating n stuffs
    }

    void LateUpdate()
    {
        if (selected)
        {
            if (owner.mechOwner != null)
            {
                if (owner.mechOwner.controlMode == UnitEntity.ControlMode.Player)
                {
                    // A player-controlled mech keeps the parent's orientation; for any other mech,
                    // the center is turned to face away from the main camera, measured from a
                    // point 5 units up.
                    camCenter.transform.localRotation = Quaternion.identity;
                }
                else
                {
                    camCenter.transform.rotation = Quaternion.LookRotation((camCenter.transform.TransformPoint(Vector3.up * 5) - Camera.main.transform.position).normalized, Vector3.up);
                }
                

                // Saves the torso mesh state so it can be shown for the portrait and put back
                // afterwards.
                bool rendState = owner.mechOwner.torsoMesh.enabled;
                owner.mechOwner.torsoMesh.enabled = true;

                //Tricky prepare - this is how to avoid issues with existing UI while doing the Render call
                FieldInfo info = typeof(Canvas).GetField("willRenderCanvases", BindingFlags.Static | BindingFlags.NonPublic);
                object oldValue = info.GetValue(null);
                info.SetValue(null, null);

                cam.Render();


                info.SetValue(null, oldValue);


                owner.mechOwner.torsoMesh.enabled = rendState;
            }
        }
    }

    private Main reader
    {
        get
        {
            return Main.reader;
        }
    }
}
