/*
 * Upgrade tile for one UpgradeType; Init routes its button clicks to the menu's Upgrade, passing
 * this tile.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeBehaviour : MonoBehaviour {
    public Button button;
    public UpgradeType type;

    public Sprite active;

    public UpgradeLevelBehaviour[] levels;

    public void Init(UpgradesMenuBehaviour manager)
    {
        button.onClick.AddListener(() =>
        {
            manager.Upgrade(this);
        });
    }
}
