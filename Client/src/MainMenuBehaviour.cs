/*
 * Wires the main menu's sound, start and upgrades buttons to MainBehaviour, makes sure the
 * character has a progress tree, prepares the stage slider with the reached stage, then shows the
 * menu.
 */
using UnityEngine;
using UnityEngine.UI;
using BelroRel.XML;

public class MainMenuBehaviour : MonoBehaviour {
    public Button startButton;
    public Button continueButton;
    public SwitchButtonBehaviour soundButton;
    public Button upgradesButton;

    public void Init(bool isSavedDataExist)
    {
        soundButton.button.onClick.AddListener(() =>
        {
            Main.behaviour.SwitchSound(soundButton);
        });
        startButton.onClick.AddListener(() =>
        {
            StartNewGame();
        });
        // The upgrades button is optional; an unassigned reference tests false here and is
        // skipped.
        if(upgradesButton)
            upgradesButton.onClick.AddListener(() =>
            {
                Main.behaviour.ShowUpgrades(gameObject);
            });
        // With no saved progress, stage and level restart at 0 and an empty tree rooted at
        // "results" is created for SaveResult to fill.
        if (Main.currentChar.results == null)
        {
            Main.currentChar.stage = 0;
            Main.currentChar.level = 0;

            var exml = new EXML();
            exml.rootName = "results";
            Main.currentChar.results = exml;
        }
        Main.behaviour.stageSlider.Init(Main.currentChar.stage);
        gameObject.SetActive(true);
    }

    void StartNewGame()
    {
        Main.behaviour.stageSlider.Show(gameObject);
    }

    void Continue()
    {
		
    }
}
