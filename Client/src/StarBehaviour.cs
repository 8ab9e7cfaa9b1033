using UnityEngine;

public class StarBehaviour : MonoBehaviour
{
	/// <summary>
	/// The player collects the star and the next HUD star lights.
	/// </summary>
	void OnTriggerEnter2D(Collider2D collider)
	{
		if (!collider.transform.parent.GetComponent<PlayerBehaviour>())
			return;
		var world = Main.behaviour.worldBehaviour;
		world.scoreBehaviour.CollectStar(world.collectedStars);
		world.collectedStars++;
		Main.behaviour.soundManager.p_star.Play();
		Destroy(gameObject);
	}
}
