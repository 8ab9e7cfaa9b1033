/*
 * Any collider entering this trigger switches on fire mode: it sets both world flags and limits
 * the move controller to the lower-left quarter of the viewport.
 */
using UnityEngine;

public class FireActivator : MonoBehaviour
{
	public GameObject go;
	void OnTriggerEnter2D(Collider2D collider)
	{
		Main.behaviour.worldBehaviour.firstCrong = true;
		Main.behaviour.worldBehaviour.fireEnable = true;
		(Main.behaviour.worldBehaviour.moveController as TouchInputController).rect = new Rect(0f, 0f, .5f, .5f);
		Main.behaviour.worldBehaviour.fireController.gameObject.SetActive(true);
		Main.behaviour.worldBehaviour.worldUIBehaviour.energyBehaviour.gameObject.SetActive(true);
	}
}
