using UnityEngine;

/// <summary>
/// The level being played: its instance, the player, the HUD, the input and the fire.
/// </summary>
public class WorldBehaviour : MonoBehaviour
{
    public WorldUIBehaviour worldUIBehaviour;
    public PauseMenuBehaviour pauseMenuBehaviour;
    public PlayerBehaviour playerBehaviour;
    public ScoreBehaviour scoreBehaviour;
    public InputController moveController;
    public InputController fireController;
    public GameObject[] flowers;
    public float distanceToEnemyForFire = 1.5f;

    public bool isPause;
    public bool dialogMode;
    public bool firstCrong;
    public bool fireEnable;
    public int collectedStars;
    // -1 while no level music has played.
    public int currentLevelSound = -1;

    float maxEnergy = 100f;
    float energyDrain = 50f;
    float energyRefill = 20f;

    WorldLevelBehaviour level;
    GameObject levelInstance;

    /// <summary>
    /// Starts a level; null replays the current one.
    /// </summary>
    public void Init(WorldLevelBehaviour level)
    {
        if (level != null)
            this.level = level;
        if (levelInstance)
            DestroyImmediate(levelInstance);
        gameObject.SetActive(true);
        pauseMenuBehaviour.gameObject.SetActive(true);
        levelInstance = (GameObject)Instantiate(this.level.gameObject);
        levelInstance.transform.SetParent(transform, false);

        collectedStars = 0;
        isPause = false;
        dialogMode = false;

        fireEnable = false;
        fireController.gameObject.SetActive(false);
        worldUIBehaviour.energyBehaviour.gameObject.SetActive(false);
        worldUIBehaviour.energyBehaviour.Init(maxEnergy);
        playerBehaviour.fireActive = false;
        playerBehaviour.fireBehaviour.gameObject.SetActive(false);

        playerBehaviour.lifes = playerBehaviour.max_lifes;
        playerBehaviour.transform.position = levelInstance.transform.position;
        playerBehaviour.Init();
        playerBehaviour.SetColor(playerBehaviour.color);
        scoreBehaviour.Init();

        var sounds = Main.behaviour.soundManager;
        sounds.menu.Stop();
        currentLevelSound = Main.currentChar.selectedStage % sounds.level.Length;
        sounds.level[currentLevelSound].Play();
        sounds.p_start.Play();
    }

    /// <summary>
    /// Fire burns while its button is held and energy is left; the energy refills while not firing.
    /// </summary>
    void Update()
    {
        if (!fireEnable || isPause || dialogMode)
            return;
        var energy = worldUIBehaviour.energyBehaviour;
        bool fire = fireController.GetAxis() != Vector3.zero && energy.current > 0;
        if (fire && !playerBehaviour.fireActive)
            Main.behaviour.soundManager.p_attack.Play();
        playerBehaviour.fireActive = fire;
        playerBehaviour.fireBehaviour.gameObject.SetActive(fire);
        if (fire)
            energy.Decrease(energyDrain * Time.deltaTime);
        else
            energy.Increase(energyRefill * Time.deltaTime);
    }

    /// <summary>
    /// collectedStars of -1 means the player died; otherwise the level is won and, when it is the
    /// furthest reached, the next one opens.
    /// </summary>
    public void EndLevel()
    {
        if (collectedStars == -1)
        {
            playerBehaviour.Destroy();
            return;
        }
        var ch = Main.currentChar;
        if (ch.selectedStage == ch.stage && ch.selectedLevel == ch.level)
        {
            if (ch.level < StagesDataTable.instance[ch.stage].data.levels.Length - 1)
            {
                ch.level++;
            }
            else if (ch.stage < StagesDataTable.instance.Length - 1)
            {
                ch.stage++;
                ch.level = 0;
            }
        }
        Main.behaviour.SaveResult(ch.stage, ch.level, ch.selectedStage, ch.selectedLevel, collectedStars);
        DestroyOnEndLevel();
        Main.behaviour.levelClearBehaviour.Show(collectedStars);
    }

    /// <summary>
    /// currentLevelSound stays, for PauseMenuBehaviour.Play to read.
    /// </summary>
    public void DestroyOnEndLevel()
    {
        Destroy(levelInstance);
        gameObject.SetActive(false);
    }
}
