/*
 * Keeps an energy value clamped to 0..max and shows it by scaling the progress image's x to
 * current / max, e.g. 20 of 50 gives 0.4.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergyBehaviour : MonoBehaviour
{
    public Image progress;
    private float max;
    public float current;

    /// <summary>
    /// Must run before Decrease or Increase, since max starts at 0; it does not redraw the bar.
    /// </summary>
    public void Init(float Max)
    {
        max = Max;
        current = Max;
    }
    public void Decrease(float value)
    {
        current -= value;
        if (current < 0)
        {
            current = 0;
        }
        DrawBar();
    }

    public void Increase(float value)
    {
        current += value;
        if (current > max)
        {
            current = max;
        }
        DrawBar();
    }


    private void DrawBar()
    {
        progress.transform.localScale = new Vector3(current / max,1,1);
    }
}
