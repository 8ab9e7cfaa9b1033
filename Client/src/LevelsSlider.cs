/*
 * Shows one stage's level buttons. Init records the stage id, wires Back and Upgrades and creates
 * a LevelBehaviour per LevelData, numbered by position. SetLevel locks or unlocks each button and
 * draws its saved result. Show rebuilds the buttons when Main.currentChar.selectedStage has
 * changed and only refreshes them otherwise. Back destroys the buttons and returns to the stage
 * slider.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelsSlider : MonoBehaviour
{
    public Transform content;
    public Button backButton;
    public Button upgradesButton;
    private List<LevelBehaviour> levels;
    int currentStageID;

    public void Init(StagesSlider stageSlider, StageBehaviour stageBehaviour, int currentStage, int currentLevel, LevelBehaviour prefab)
    {
        currentStageID = stageBehaviour.stage.data.id;
        // Each Init call adds another listener to both buttons.
        this.backButton.onClick.AddListener(() => { Back(stageSlider); });
        upgradesButton.onClick.AddListener(() => { Main.behaviour.ShowUpgrades(this.gameObject); });
        // The list is created once; Init appends to it without clearing, so Back must have emptied
        // it first.
        if (levels == null)
        {
            levels = new List<LevelBehaviour>();
        }
        int count = 0;
        foreach (LevelData lev in stageBehaviour.stage.data.levels)
        {
            var go = (GameObject)Instantiate(stageBehaviour.levelPrefab.gameObject);
            go.transform.SetParent(content, false);
            var levelBehaviour = go.GetComponent<LevelBehaviour>();
            levelBehaviour.Init(lev.worldLevelBehaviour, count);
            SetLevel(levelBehaviour, count, currentStage, currentLevel, stageBehaviour);
            levels.Add(levelBehaviour);
            count++;
        }
    }


    void SetLevel(LevelBehaviour level, int index, int currentStage, int currentLevel, StageBehaviour stageBehaviour)
    {
        level.caption.text = (index+1).ToString();
        // Locks only levels after currentLevel on the stage currently in progress. E.g. progress
        // at stage 1, level 2 locks indexes 3 and up on stage 1, while every level of stage 0
        // stays open.
        if (index > currentLevel && currentStage == currentStageID)
        {
            level.Lock();
            level.DrawResult(0);
        }
        else
        {
            level.UnLock();
            try
            {
                var stage = stageBehaviour.stage.data.id.ToString();
                var l = index.ToString();
                // Keys are the stage id and level index as strings; a missing entry or bad number
                // is caught and drawn as zero filled items.
                var val = Main.currentChar.results["stages"][stage]["levels"][l].value;

                level.DrawResult(Int32.Parse(val));
            }
            catch (Exception e)
            {
                level.DrawResult(0);
                Debug.Log("no saved data.(" + e + ")");
            }
           
        }
    }

    public void Show()
    {
        Main.behaviour.soundManager.menu.Play();
        if (Main.behaviour.worldBehaviour.currentLevelSound > -1)
        {
            Main.behaviour.soundManager.level[Main.behaviour.worldBehaviour.currentLevelSound].Stop();
        }
        
        Debug.Log("show:" + currentStageID + " " + Main.currentChar.selectedStage);
        // A selectedStage at or beyond the table length skips the rebuild and only refreshes the
        // current stage's buttons.
        if (currentStageID != Main.currentChar.selectedStage && Main.currentChar.selectedStage < StagesDataTable.instance.Length)
        {
            currentStageID = Main.currentChar.selectedStage;
            foreach (var l in levels)
            {
                
                DestroyImmediate(l.gameObject);
            }
            levels = new List<LevelBehaviour>();
            int count = 0;
            // Indexes stageSlider.stages by stage id, which assumes that list is ordered by id.
            var stageBehaviour = Main.behaviour.stageSlider.stages[currentStageID];
            foreach (LevelData lev in stageBehaviour.stage.data.levels)
            {
                var go = (GameObject)Instantiate(stageBehaviour.levelPrefab.gameObject);
                go.transform.SetParent(content, false);
                var levelBehaviour = go.GetComponent<LevelBehaviour>();
                levelBehaviour.Init(lev.worldLevelBehaviour, count);
                // Lock state comes from Main.currentChar.stage and level, the saved progress, not
                // the selection.
                SetLevel(levelBehaviour, count, Main.currentChar.stage, Main.currentChar.level, stageBehaviour);
                levels.Add(levelBehaviour);
                count++;
            }
        }
        else
        {
            int count = 0;
            var stageBehaviour = Main.behaviour.stageSlider.stages[currentStageID];
            foreach (var level in levels)
            {
                SetLevel(level, count, Main.currentChar.stage, Main.currentChar.level, stageBehaviour);
                count++;
            }
        }
        this.gameObject.SetActive(true);
    }

    private void Back(StagesSlider stageSlider)
    {
        // Clearing the list here lets a later Init start from an empty list.
        foreach (LevelBehaviour l in levels)
        {
            DestroyImmediate(l.gameObject);
        }
        this.levels = new List<LevelBehaviour>();
        stageSlider.Show(gameObject);
    }


}
