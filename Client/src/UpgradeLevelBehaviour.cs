/*
 * Holds the image for one level slot of an upgrade tile.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeLevelBehaviour : MonoBehaviour {
    public Image image;
}
