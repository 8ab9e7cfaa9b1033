/*
 * Pairs an image with the sprites that show an empty or filled result slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelClearResultItemBehaviour : MonoBehaviour
{
    public Image image;
    public Sprite[] sprites;
}
