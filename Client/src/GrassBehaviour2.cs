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
    private FlowerBehaviour fb;
    private float rotationSpeed = 3;
    private bool changeColor = true;
    private Vector3 c;

    /// <summary>
    /// Grows a flower on first player contact; later contacts only regrow and recolor it when the
    /// player's color has changed.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collider)
    {
        // changeColor is never cleared here, so this early return is never taken.
        if (!changeColor && flowers)
            return;
        // Color is checked before the collider is checked as the player, so any collider returns
        // early once the color already matches.
        if (color == Main.behaviour.worldBehaviour.playerBehaviour.color2)
            return;
        var b = collider.transform.parent.GetComponent<PlayerBehaviour>();
        if(!b)
            return;
        color = Main.behaviour.worldBehaviour.playerBehaviour.color2;
        if (flowers)
        {
            fb.Grow();
            fb.sr.color = color;


        }
        else
        {
            flowers = true;
            // Picks a random flower prefab; the flowers array must not be empty.
            GameObject flPref = Main.behaviour.worldBehaviour.flowers[Rnd.Next(Main.behaviour.worldBehaviour.flowers.Length)];
            var flp = flowersPivots[0];
            var go = (GameObject)Instantiate(flPref);
            fb = go.GetComponent<FlowerBehaviour>();
            fb.sr.sortingLayerName = "Foreground";
            fb.sr.color = color;
            go.transform.SetParent(transform);
            // Only the first flower pivot is used.
            go.transform.localPosition = flp.localPosition;
        }
    }

    void OnTriggerStay2D(Collider2D collider)
    {
        collide = true;
        c = collider.transform.position;
    }

    /// <summary>
    /// While touched, the parent turns away from the toucher at up to 3 radians per second; once
    /// released, it turns back toward the grandparent's up.
    /// </summary>
    void Update()
    {
        if (collide)
        {
            var dir = c - pivot.parent.parent.position;
            Vector3 q = pivot.parent.parent.up * (dir.magnitude);
            var v = dir - q;
            // a is recomputed only while touched, so after release it keeps its last value and
            // decides whether the return turn runs.
            a = Vector3.Angle(pivot.parent.parent.up, pivot.parent.parent.position - v);
            var newPos = Vector3.RotateTowards(transform.parent.forward, -v, Time.deltaTime * rotationSpeed, 0.0f);
            transform.parent.rotation = Quaternion.LookRotation(newPos);
        }
        else
        {
            if (a > 10f)
            {
                var newPos = Vector3.RotateTowards(transform.parent.forward, transform.parent.parent.up, Time.deltaTime * rotationSpeed, 0.0f);
                transform.parent.rotation = Quaternion.LookRotation(newPos);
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
