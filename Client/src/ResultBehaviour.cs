/*
 * Holds two prefab references and an Init that accepts an integer result.
 */
using UnityEngine;

public class ResultBehaviour : MonoBehaviour {
    public GameObject itemPrefab;
    public GameObject itemBackgroundPrefab;

    // Use this for initialization
    public void Init (int result) {
	    
	}
}
