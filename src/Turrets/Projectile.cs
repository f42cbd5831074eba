/*
 * Gives a projectile a small trigger sphere of radius 0.125 on layer 12 when it starts, and pdef
 * holds its definition.
 */
using UnityEngine;


public class Projectile : MonoBehaviour
{
    public Weapon.ProjectileDef pdef;

    void Start()
    {
        SphereCollider g = gameObject.AddComponent<SphereCollider>();
        g.radius = 0.125f;
        g.isTrigger = true;
        gameObject.layer = 12;
    }

    // Update is called once per frame
    void Update()
    {
        

        
    }
}
