/*
 * Makes a flower pop in: Grow resets the scale to zero, applies a starting turn of Rnd.NextFloat()
 * * 360 degrees, then a coroutine adds maxGrow / steps to the scale on each fixed update while
 * turning angle degrees.
 */
using System.Collections;
using BelroRel;
using UnityEngine;

public class FlowerBehaviour : MonoBehaviour
{
    public SpriteRenderer sr;
    private float scale;
    private float angle = 15;
    private float step;
    private float maxGrow = 1f;
    private int steps = 20;

	void Awake ()
	{
		Grow();
	}
	
	public void Grow()
	{
	    scale = 0;
		transform.localScale = Vector3.one*scale;
		transform.Rotate(Vector3.forward, Rnd.NextFloat()*360);
        // 1 / 20 = 0.05 per step, so about 20 steps and 300 degrees of spin; float rounding can
        // leave the last scale slightly off maxGrow.
        step = maxGrow/steps;
        StartCoroutine(StartGrow());
	}

    public IEnumerator StartGrow()
    {
        while (scale < maxGrow)
        {
            transform.Rotate(Vector3.forward, angle);
            scale += step;
            transform.localScale = Vector3.one * scale;
            yield return new WaitForFixedUpdate();
        }
    }
}
