/*
 * Represents one stage tile in the stage slider. Init links it to both sliders and its stage
 * entry, Lock and UnLock gate its button, and a click opens the level list for that stage.
 */
using UnityEngine;
using UnityEngine.UI;

public class StageBehaviour : MonoBehaviour {
    public Text caption;
    public Button button;
    public Image background;
    public Image locker;

    public LevelBehaviour levelPrefab;

    public StageContainer stage;

    StagesSlider stageSlider;
    LevelsSlider levelsSlider;
	public void Init (StagesSlider stageSlider, LevelsSlider levelsSlider, StageContainer stage) {
        levelsSlider.gameObject.SetActive(false);
        this.stageSlider = stageSlider;
        this.levelsSlider = levelsSlider;
        this.stage = stage;
        button.onClick.AddListener(() =>
        {
            ShowLevels();
        });
	}
	
    public void Lock()
    {
        button.interactable = false;
        locker.gameObject.SetActive(true);
    }

    public void UnLock()
    {
        button.interactable = true;
        locker.gameObject.SetActive(false);
    }

	public void ShowLevels() {
        Main.behaviour.soundManager.button.Play();
        // The chosen stage is recorded first, because SaveResult compares against selectedStage.
        // The levels slider is then built from the character's reached stage and level.
        Main.currentChar.selectedStage = stage.data.id;
        levelsSlider.gameObject.SetActive(true);
        stageSlider.gameObject.SetActive(false);
        levelsSlider.Init(stageSlider, this, Main.currentChar.stage, Main.currentChar.level, levelPrefab);
	}
}
