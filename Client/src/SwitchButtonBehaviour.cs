/*
 * Toggle visual with two states: Switch(true) shows the on image and hides the off one, and
 * Switch(false) does the reverse.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwitchButtonBehaviour : MonoBehaviour {
    public Image on;
    public Image off;

    public Button button;

    
    public void Switch(bool value)
    {
        if(value)
        {
            off.gameObject.SetActive(false);
            on.gameObject.SetActive(true);
        }
        else
        {
            off.gameObject.SetActive(true);
            on.gameObject.SetActive(false);
        }
    }
}
