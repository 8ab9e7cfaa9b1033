/*
 * Drives the level HUD: Init sets every star to off and every heart to on, and later calls light a
 * star or dim a heart by array index.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreBehaviour : MonoBehaviour {
    public Image[] stars;
    public Image[] hearts;
    public Sprite off;
    public Sprite on;

    public Sprite h_off;
    public Sprite h_on;
	public void Init () {
        foreach (var star in stars)
            star.sprite = off;
        foreach (var heart in hearts)
            heart.sprite = h_on;
	}
	
    public void CollectStar(int index)
    {
        stars[index].sprite = on;
    }

    public void LoseHeart(int index)
    {
        hearts[index].sprite = h_off;
    }
}
