/*
 * Plays the grass's collide animation while something moving stays in its trigger, and clears it
 * when that thing stops or leaves.
 */
using UnityEngine;

public class GrassBehaviour : MonoBehaviour
{
    private bool alive;
    private bool needContinue;
    private Time endTime;
    public Animator animator;
    private bool run;

    public float time = 1.0f;
    public int steps = 10;
    public float distance = 1.0f;

    void OnTriggerStay2D(Collider2D collider)
    {
        // Needs a Rigidbody2D on the parent of the touching collider; any nonzero speed counts as
        // moving.
        if (collider.transform.parent.rigidbody2D.velocity.magnitude > 0)
        {
            animator.SetBool("Collide", true);
        }
        else
        {
            animator.SetBool("Collide", false);
        }
    }

    void OnTriggerExit2D(Collider2D collider)
    {
        animator.SetBool("Collide", false);
    }
}
