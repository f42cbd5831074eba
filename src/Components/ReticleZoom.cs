/*
 * Runs a narrow-field camera from the main camera's position toward the player mech's aim point
 * and shows its render texture in a lens image placed over the reticle. The mode setter allows
 * opening only when userCanZoom holds, which needs a powered player mech that is not destroyed.
 * LateUpdate forces the mode closed when that stops holding. Each frame the lens grows or shrinks
 * toward full or zero scale, and the component destroys itself when the reticle exists but there
 * is no player mech.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReticleZoom : MonoBehaviour
{

    public enum Mode
    {
        Closed, Open
    }

    private Mode _mode;
    public Mode mode
    {
        get
        {
            return _mode;
        }
        set
        {
            // A request to open is ignored when the mech cannot zoom, leaving the mode Closed,
            // while a request to close is always accepted.
            if (value == _mode) return;

            if (value == Mode.Open)
            {
                if (userCanZoom)
                {
                    _mode = value;
                }
            }
            else
            {
                _mode = value;
            }
        }
    }

    public bool lockedMode = false;

    public Camera zoomCamera;

    RenderTexture rTexture;

    public RawImage lens;



    void Start()
    {
        zoomCamera = gameObject.AddComponent<Camera>();
        zoomCamera.fieldOfView = 5;
        zoomCamera.farClipPlane = 3600;
        // The render target is a quarter of the UI size on each side, so a 1920 by 1080 UI gives a
        // 480 by 270 texture, and the lens is sized to match in pixels.
        rTexture = new RenderTexture(Mathf.RoundToInt(MainUI.uiWidth / 4), Mathf.RoundToInt(MainUI.uiHeight / 4), 24);
        zoomCamera.targetTexture = rTexture;
        lens = MainUI.CreateRawImageRect(ui.transform);
        lens.texture = rTexture;
        MainUI.SetRectSize(lens.rectTransform, rTexture.width, rTexture.height);
        lens.raycastTarget = false;
        gameObject.name = "Zoom Lens";
    }

    public bool userCanZoom
    {
        get
        {
            if (playerMech != null)
            {
                return playerMech.power && playerMech.state != Mech.State.Destroyed;
            }
            else
            {
                return false;
            }
        }
    }

    void LateUpdate()
    {

        transform.position = Camera.main.transform.position;

        if (ui != null)
        {
            if (ui.reticle != null)
            {

                if (playerMech != null)
                {
                    if (!userCanZoom)
                    {
                        if (mode == Mode.Open)
                        {
                            mode = Mode.Closed;
                        }
                    }

                    if (mode == Mode.Open)
                    {
                        zoomCamera.enabled = true;
                        transform.LookAt(playerMech.aimPoint.position, Vector3.up);
                        lens.rectTransform.position = ui.reticle.main.rectTransform.position;
                        // Scale changes by up to 8 per second, so opening from zero takes about an
                        // eighth of a second.
                        lens.rectTransform.localScale = Vector3.MoveTowards(lens.rectTransform.localScale, Vector3.one, Time.deltaTime * 8);
                        // Moving the lens to the first sibling makes other UI under the same
                        // parent draw over it.
                        lens.rectTransform.SetAsFirstSibling();
                    }
                    else
                    {
                        lens.rectTransform.localScale = Vector3.MoveTowards(lens.rectTransform.localScale, Vector3.zero, Time.deltaTime * 8);
                        lens.rectTransform.position = ui.reticle.main.rectTransform.position;
                        // The camera stops rendering at once while the lens is still shrinking, so
                        // the image keeps showing the last rendered frame.
                        zoomCamera.enabled = false;
                    }
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }
        

    }

    public Mech playerMech
    {
        get
        {
            return reader.playerMech;
        }
    }

    public Main reader
    {
        get
        {
            return Main.reader;
        }
    }

    public MainUI ui
    {
        get
        {
            return MainUI.mainUI;
        }
    }
}
