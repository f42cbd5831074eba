/*
 * Keeps a 2D circle trigger on a tracked 3D transform and reports when that circle touches objects
 * carrying ZRegInstance. Handlers on EntryCommands or ExitCommands can read the touched region
 * from the entity field, which holds it only while the delegates run and is cleared afterwards.
 */
using UnityEngine;


public class RegionCollidee : MonoBehaviour
{

    public delegate void EnterMultiDelegate();
    public delegate void ExitMultiDelegate();

    public EnterMultiDelegate EntryCommands;
    public ExitMultiDelegate ExitCommands;

    public ZRegInstance entity;
    public Transform trackedTransform;

    void Start()
    {
        CircleCollider2D zrc = gameObject.AddComponent<CircleCollider2D>();

        gameObject.layer = 15;
        Rigidbody2D rb = gameObject.AddComponent<Rigidbody2D>();

        rb.isKinematic = true;
    }

    // Update is called once per frame
    void Update()
    {
        // Once the tracked transform is gone, this follower destroys itself so it does not outlive
        // what it mirrors.
        if (trackedTransform == null) { Destroy(gameObject); return; }
        // World X and Z map onto the 2D X and Y, so a point at (3, 7, 9) becomes (3, 9, 0).
        transform.position = new Vector3(trackedTransform.position.x, trackedTransform.position.z, 0);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        ZRegInstance region = other.gameObject.GetComponent<ZRegInstance>();

        if (region != null)
        {
            entity = region;
            if (EntryCommands != null)
                EntryCommands();
            entity = null;

        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        ZRegInstance region = other.gameObject.GetComponent<ZRegInstance>();

        if (region != null)
        {
            entity = region;
            if (ExitCommands != null)
                ExitCommands();
            entity = null;
        }
    }
}
