using UnityEngine;

public class WorldUIBehaviour : MonoBehaviour
{
    public EnergyBehaviour energyBehaviour;

    /// <summary>
    /// The pause button stops the level music and time; PauseMenuBehaviour.Play undoes it.
    /// </summary>
    public void Init()
    {
        var world = Main.behaviour.worldBehaviour;
        world.pauseMenuBehaviour.pauseButton.onClick.AddListener(() =>
        {
            Main.behaviour.soundManager.level[world.currentLevelSound].Stop();
            Time.timeScale = 0f;
            world.isPause = true;
            world.pauseMenuBehaviour.Show();
        });
    }
}
