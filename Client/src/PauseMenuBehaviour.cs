/*
 * Runs the in-level pause menu: Show opens it and hides the pause button, and its buttons resume
 * play, restart the level or leave for the level list. Restarting and leaving first clear the
 * level and resume normal time before switching screens.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenuBehaviour : MonoBehaviour {
    public Button stageButton;
    public Button restartButton;
    public Button playButton;
    public Button pauseButton;

    public GameObject menu;
	// Use this for initialization
	public void Init () {
        menu.SetActive(false);
        stageButton.onClick.AddListener(() =>
        {
            ShowStageMenu();
        });

        restartButton.onClick.AddListener(() =>
        {
            RestartLevel();
        });

        playButton.onClick.AddListener(() =>
        {
            Play();
        });
	}
	
	public void Show () {
        menu.SetActive(true);
        pauseButton.gameObject.SetActive(false);
	}

    void ShowStageMenu()
    {
        Main.behaviour.worldBehaviour.DestroyOnEndLevel();
        Play();
        gameObject.SetActive(false);
        Main.behaviour.stageSlider.levelsSlider.Show();
    }

    void RestartLevel()
    {
        // Level objects are cleared before Init(null) starts the level again.
        Main.behaviour.worldBehaviour.DestroyOnEndLevel();
        Play();
        gameObject.SetActive(false);
        Main.behaviour.worldBehaviour.Init(null);
    }

    /// <summary>
    /// Undoes the pause: it resumes the level music selected by currentLevelSound, sets timeScale
    /// back to 1 and swaps the menu for the pause button.
    /// </summary>
    void Play()
    {
        Main.behaviour.soundManager.level[Main.behaviour.worldBehaviour.currentLevelSound].Play();
        Time.timeScale = 1f;
        Main.behaviour.worldBehaviour.isPause = false;
        pauseButton.gameObject.SetActive(true);
        menu.SetActive(false);
    }
}
