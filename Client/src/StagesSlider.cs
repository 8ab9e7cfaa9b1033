/*
 * Builds the stage selection screen: Init instantiates one tile per StagesDataTable entry,
 * registers each by its data id and locks those beyond the character's reached stage. Show hides
 * the calling screen and reapplies the locks, since the reached stage may have advanced since
 * Init. Back returns to the main menu.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using BelroRel.XML;

[Serializable]
public class StageData : BelroRel.Data
{
    public LevelData[] levels;
}

public class StagesSlider : MonoBehaviour {
	public Transform content;
    public Button backButton;

    public LevelsSlider levelsSlider;

    public Dictionary<int, StageBehaviour> stages;
    public ScrollRect scrollRect;

	// Use this for initialization
    public void Init(int currentStage)
    {
        stages = new Dictionary<int, StageBehaviour>();

        backButton.onClick.AddListener(() =>
        {
            Back();
        });

        foreach(var s in StagesDataTable.instance)
        {
            GameObject instance = (GameObject)Instantiate(s.prefab.gameObject);
            instance.transform.SetParent(content, false);
            // Each new tile is moved to the front, so tiles appear in the reverse of the table's
            // order.
            instance.transform.SetSiblingIndex(0);
            StageBehaviour stageBehaviour = instance.GetComponent<StageBehaviour>();
            stageBehaviour.caption.text = s.data.name;
            Debug.Log(s.data.id + "<" + currentStage);
            stageBehaviour.Init(this, levelsSlider, s);
            SetLocker(s.data.id, currentStage, stageBehaviour);
            // Tiles are keyed by stage id; Dictionary.Add throws if two stages share an id.
            stages.Add(stageBehaviour.stage.data.id, stageBehaviour);
        }
	}

    void SetLocker(int id, int currentStage, StageBehaviour stage)
    {
        // Stages up to and including the reached one are open: with currentStage 2, ids 0 to 2
        // unlock and ids from 3 onward lock.
        if (id > currentStage)
        {
            stage.Lock();
        }
        else
        {
            stage.UnLock();
        }
    }
	
    public void Show(GameObject parent)
    {
        parent.gameObject.SetActive(false);
        gameObject.SetActive(true);
        foreach (var s in stages)
            SetLocker(s.Key, Main.currentChar.stage, s.Value);
    }

    void Back()
    {
        gameObject.SetActive(false);
        Main.behaviour.mainMenuBehaviour.gameObject.SetActive(true);
    }
}
