/*
 * Moves the attached particle system into the Foreground sorting layer when the object wakes.
 */
using UnityEngine;

public class ForegroundBehaviour : MonoBehaviour
{
    public void Awake()
    {
        particleSystem.renderer.sortingLayerName = "Foreground";
    }
}
