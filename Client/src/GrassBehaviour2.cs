/*
 * Reacts to contact with grass in two ways. On a player's entry it takes the player's color2,
 * spawning a flower at the first flower pivot on the first visit and regrowing and retinting it
 * later. While any collider stays inside, Update bends the parent toward the contact point. After
 * contact ends, it springs back toward the grandparent's up direction.
 */
using BelroRel;
using UnityEngine;

public class GrassBehaviour2 : MonoBehaviour
{
    public Transform pivot;
    public float angle;
    public float a;
    private bool collide;
    public Transform[] flowersPivots;
    private bool flowers;
    private Color color;
    private FlowerBehaviour flower;
    private float rotationSpeed = 3;
    private bool changeColor = true;
    private Vector3 contactPosition;

    void OnTriggerEnter2D(Collider2D collider)
    {
        // With changeColor false, grass that already has a flower ignores new visits.
        if (!changeColor && flowers)
            return;
        // Grass already holding the current color2 is skipped, so the same colour never regrows
        // the flower.
        if (color == Main.behaviour.worldBehaviour.playerBehaviour.color2)
            return;
        var player = collider.transform.parent.GetComponent<PlayerBehaviour>();
        if(!player)
            return;
        color = Main.behaviour.worldBehaviour.playerBehaviour.color2;
        if (flowers)
        {
            flower.Grow();
            flower.sr.color = color;


        }
        else
        {
            flowers = true;
            // The prefab comes from worldBehaviour.flowers at index Rnd.Next(Length).
            GameObject flowerPrefab = Main.behaviour.worldBehaviour.flowers[Rnd.Next(Main.behaviour.worldBehaviour.flowers.Length)];
            var go = (GameObject)Instantiate(flowerPrefab);
            flower = go.GetComponent<FlowerBehaviour>();
            flower.sr.sortingLayerName = "Foreground";
            flower.sr.color = color;
            // Parented to the grass so it bends along with it; localPosition is set after
            // parenting so it lands on the pivot.
            go.transform.SetParent(transform);
            go.transform.localPosition = flowersPivots[0].localPosition;
        }
    }

    void OnTriggerStay2D(Collider2D collider)
    {
        // Set by any staying collider, not only players; contactPosition holds the latest one.
        collide = true;
        contactPosition = collider.transform.position;
    }

    void Update()
    {
        if (collide)
        {
            var dir = contactPosition - pivot.parent.parent.position;
            Vector3 q = pivot.parent.parent.up * (dir.magnitude);
            // v is the contact offset minus a vector along up with the same length, and a is the
            // angle between up and the grandparent position minus v.
            var v = dir - q;
            a = Vector3.Angle(pivot.parent.parent.up, pivot.parent.parent.position - v);
            // RotateTowards turns at most rotationSpeed radians per second, about 0.05 radians per
            // frame at 60 fps.
            var newDirection = Vector3.RotateTowards(transform.parent.forward, -v, Time.deltaTime * rotationSpeed, 0.0f);
            transform.parent.rotation = Quaternion.LookRotation(newDirection);
        }
        else
        {
            // a is updated only during contact, so after a contact over 10 degrees the spring-back
            // runs every frame and settles on up.
            if (a > 10f)
            {
                var newDirection = Vector3.RotateTowards(transform.parent.forward, transform.parent.parent.up, Time.deltaTime * rotationSpeed, 0.0f);
                transform.parent.rotation = Quaternion.LookRotation(newDirection);
            }
        }
    }

    void OnDrawGizmos()
    {
    }
    void OnTriggerExit2D(Collider2D collider)
    {
        collide = false;
    }
}
