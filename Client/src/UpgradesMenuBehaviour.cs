/*
 * Runs the upgrades screen, where points are spent one at a time to raise an upgrade's value up to
 * its size. Each purchase updates the character's upgrade, its results tree and the points label,
 * re-evaluates every button and saves through MainBehaviour. Show remembers the screen it replaced
 * so that Back can return to it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradesMenuBehaviour : MonoBehaviour
{
    public Button backButton;

    GameObject parent;

    public Color pointsColor;

    public Text points;

    public UpgradeBehaviour[] upgrades;

    // Use this for initialization
    public void Init()
    {
        DrawPoints();

        gameObject.SetActive(false);

        backButton.onClick.AddListener(() =>
        {
            Back();
        });

        foreach (var up in upgrades)
        {
            DrawUpgradeButton(up);
            DrawLevels(up);
            up.Init(this);
        }
    }

    public void Upgrade(UpgradeBehaviour up)
    {
        // A purchase needs at least one point and an upgrade below its size; otherwise nothing
        // changes.
        if(Main.currentChar.points < 1)
            return;
        var upgrade = Main.currentChar.upgrades[up.type];
        if(upgrade.value == upgrade.size)
            return;
        // Slots are indexed from 0, so the slot at the old value lights up before the increment: a
        // value of 2 lights levels[2] and then becomes 3.
        up.levels[upgrade.value].image.sprite = up.active;
        upgrade.value++;
        Main.currentChar.points--;

        Debug.Log(Main.currentChar.results.Print());
        // Writes into the existing upgrades and points nodes of the results tree, which SaveResult
        // then persists.
        Main.currentChar.results["upgrades"][up.type.ToString()].value = upgrade.value.ToString();
        Main.currentChar.results["points"].value = Main.currentChar.points.ToString();

        // All buttons are redrawn because spending a point can leave none, which disables every
        // tile.
        foreach (var ups in upgrades)
        {
            DrawUpgradeButton(ups);
        }

        DrawPoints();

        Main.behaviour.SaveResult();
    }

    void DrawPoints()
    {
        // Colours the count with pointsColor using rich text, and asks NumEnding, with the "ru"
        // locale and three ending forms, for the word ending that matches the count.
        points.text = "<color=#" + BelroRel.Colors.RGBToHex(pointsColor) + ">" + Main.currentChar.points + "</color> : э н е р г и " + BelroRel.Strings.NumEnding(Main.currentChar.points, "я","и","й","ru");
    }

    void DrawLevels(UpgradeBehaviour upBehaviour)
    {
        var upgrade = Main.currentChar.upgrades[upBehaviour.type];
        for(int i = 0; i < upgrade.value; i++)
        {
            upBehaviour.levels[i].image.sprite = upBehaviour.active;
        }
    }

    void DrawUpgradeButton(UpgradeBehaviour upBehaviour)
    {
        var upgrade = Main.currentChar.upgrades[upBehaviour.type];
        // A button is interactable only with a point to spend and room left to grow; for example,
        // 1 point with value 7 and size 7 gives false.
        upBehaviour.button.interactable = Main.currentChar.points > 0 && upgrade.size > upgrade.value;
    }

    public void Show(GameObject parent)
    {
        parent.SetActive(false);
        this.parent = parent;
        DrawPoints();
        foreach (var up in upgrades)
        {
            DrawUpgradeButton(up);
        }
        gameObject.SetActive(true);
    }

    void Back()
    {
        gameObject.SetActive(false);
        parent.SetActive(true);
    }
}
