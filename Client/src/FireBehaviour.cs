/*
 * Applies one colour to every listed sprite renderer.
 */
using UnityEngine;

public class FireBehaviour : MonoBehaviour
{
	public SpriteRenderer[] spritesRenderers;

	public void SetColor(Color color)
	{
		foreach(SpriteRenderer sr in spritesRenderers)
		{
			sr.color = color;
		}
	}
}
