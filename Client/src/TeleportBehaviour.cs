using UnityEngine;

public class TeleportBehaviour : MonoBehaviour
{
	public Transform target;

	/// <summary>
	/// Moves the entering player to the target.
	/// </summary>
	void OnTriggerEnter2D(Collider2D collider)
	{
		var player = collider.transform.parent.GetComponent<PlayerBehaviour>();
		if (player)
			player.Teleport(target.position);
	}
}
