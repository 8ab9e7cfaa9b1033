/*
 * Moves this object's particle renderer onto the "Particles" sorting layer when it wakes.
 */
using UnityEngine;

public class ParticlesBehaviour : MonoBehaviour {

    public void Awake()
    {
        particleSystem.renderer.sortingLayerName = "Particles";
    }
}
