using UnityEngine;

public class ExitBehaviour : MonoBehaviour
{
	/// <summary>
	/// The player reaching the exit wins the level.
	/// </summary>
	void OnTriggerEnter2D(Collider2D collider)
	{
		if (collider.transform.parent.GetComponent<PlayerBehaviour>())
			Main.behaviour.worldBehaviour.EndLevel();
	}
}
