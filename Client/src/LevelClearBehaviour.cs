/*
 * End-of-level panel. Init hides it, wires its four buttons and prepares the reclame. Show stops
 * the level music, plays the win or die sound and then the menu sound, fills the result items and
 * decides whether Next is allowed. The buttons hide the panel and then open the stage menu,
 * restart, move to the next level or open upgrades.
 */
using System;
using BelroRel.XML;
using UnityEngine;
using UnityEngine.UI;

public class LevelClearBehaviour : MonoBehaviour
{
    public Button stageButton;
    public Button restartButton;
    public Button nextButton;
    public Button upgradesButton;
    public Image background;
    public LevelClearResultItemBehaviour[] resultItems;
    public Sprite levelClear;
    public Sprite levelFalse;
    public GameObject falseParent;
    public GameObject clearParent;
    public GameObject resultPanel;
    public ReclameBehaviour reclame;
    public void Init()
    {
        gameObject.SetActive(false);
        falseParent.SetActive(false);
        clearParent.SetActive(false);

        stageButton.onClick.AddListener(() => { ShowStageMenu(); });
        restartButton.onClick.AddListener(() => { RestartLevel(); });
        nextButton.onClick.AddListener(() => { NextLevel(); });
        upgradesButton.onClick.AddListener(() => { Main.behaviour.ShowUpgrades(gameObject); });
        reclame.Init();
    }

    public void Show(int result, int count = 3)
    {
        Main.behaviour.soundManager.level[Main.behaviour.worldBehaviour.currentLevelSound].Stop();
        // Only -1 means failure; any value of 0 or more is a win, even with zero items filled.
        bool winner = result > -1;
        if (winner)
        {
            Main.behaviour.soundManager.win.Play();
        }
        else
        {
            Main.behaviour.soundManager.die.Play();
        }
        Main.behaviour.soundManager.menu.Play();
        resultPanel.SetActive(result > -1);
        // Needs at least count result items, each with two sprites; with result -1 this pass sets
        // every item to sprites[0].
        for (int i = 0; i < count; i++)
        {
            var item = resultItems[i];
            item.image.sprite = item.sprites[result > i ? 1 : 0];
        }

        nextButton.interactable = true;
        // Next is disabled on the last level of the last stage.
        if (Main.currentChar.selectedStage == StagesDataTable.instance.Length-1 && 
            Main.currentChar.selectedLevel == StagesDataTable.instance[Main.currentChar.selectedStage].data.levels.Length - 1)
        {
            nextButton.interactable = false;
        }

        // A failure on the level equal to Main.currentChar.level also disables Next; the stage is
        // not compared.
        if (result == -1 && Main.currentChar.selectedLevel == Main.currentChar.level)
        {
            nextButton.interactable = false;
        }

        if (result == -1)
        {
            clearParent.SetActive(false);
            falseParent.SetActive(true);
            background.sprite = levelFalse;
            // Failure is shown as zero filled items in the pass below.
            result = 0;
        }
        else
        {
            clearParent.SetActive(true);
            falseParent.SetActive(false);
            background.sprite = levelClear;
        }

        for (int i = 0; i < count; i++)
        {
            var item = resultItems[i];
            item.image.sprite = item.sprites[result > i ? 1 : 0];
        }
        reclame.Show();
        gameObject.SetActive(true);
    }

    private void ShowStageMenu()
    {
        Hide();
        
        Main.behaviour.stageSlider.levelsSlider.Show();
    }

    private void RestartLevel()
    {
        Hide();
        
        // Unlike NextLevel, passes no level object to worldBehaviour.Init.
        Main.behaviour.worldBehaviour.Init(null);
    }

    private void Hide()
    {
        gameObject.SetActive(false);
        reclame.Hide();
    }

    private void NextLevel()
    {
        Hide();
        // Past a stage's last level, moves to level 0 of the next stage; e.g. level 4 of a 5-level
        // stage 0 goes to stage 1, level 0. It relies on Show having disabled Next after the final
        // stage.
        if (Main.currentChar.selectedLevel == StagesDataTable.instance[Main.currentChar.selectedStage].data.levels.Length - 1)
        {
            Main.currentChar.selectedStage++;
            Main.currentChar.selectedLevel = 0;
            

        }
        else
        {
            Main.currentChar.selectedLevel++;
           
        }
        Debug.Log("NextLevel:" + Main.currentChar.selectedStage + "," + Main.currentChar.selectedLevel);
        var sLevel = StagesDataTable.instance[Main.currentChar.selectedStage].data.levels[Main.currentChar.selectedLevel];
        try
        {
            // Saved results are looked up as stages, stage index, levels, level index, value. Any
            // exception from the lookup or from Int32.Parse, such as a non-numeric value, falls
            // back to -1.
            var val = Main.currentChar.results["stages"][Main.currentChar.selectedStage.ToString()]["levels"][Main.currentChar.selectedLevel.ToString()].value;
            Main.currentChar.selectedLevelLastResult = Int32.Parse(val);
        }
        catch (Exception e)
        {
            Main.currentChar.selectedLevelLastResult = -1;
            Debug.Log("no saved data.(" + e + ")");
        }
        Main.behaviour.worldBehaviour.Init(sLevel.worldLevelBehaviour);
    }
}
