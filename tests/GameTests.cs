using System;
using System.IO;
using System.Linq;
using AppodealAds.Unity.Api;
using UnityEngine;
using Xunit;

/// <summary>
/// The game as a player drives it: the example's scene, its first frame, then typed commands.
/// </summary>
public class GameTests
{
    /// <summary>
    /// A new GUID folder under the temp path on each call, so a save from one test is never read by
    /// another; returns its full path.
    /// </summary>
    static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString())).FullName;

    /// <summary>
    /// The data path is set before Scene.Build, and the inspector runs after Build but before the
    /// first Engine.Frame, so fields it sets (mode, reclame) are already in place when that frame
    /// runs.
    /// </summary>
    static MainBehaviour Start(string folder = null, Action<MainBehaviour> inspector = null)
    {
        Application.persistentDataPath = folder ?? NewFolder();
        // As in a new process.
        InputManager.axis = Vector3.zero;
        var main = Scene.Build();
        inspector?.Invoke(main);
        Engine.Frame(Host.Step);
        return main;
    }

    /// <summary>
    /// Host.Do gives null for a command that succeeded, so the first command that gives anything
    /// else fails the test.
    /// </summary>
    static void Do(params string[] commands)
    {
        foreach (var command in commands)
            Assert.Null(Host.Do(command));
    }

    /// <summary>
    /// These read through the static Main.behaviour, not the object Start returns, so after a
    /// second Start in the same test they follow the newest scene.
    /// </summary>
    static WorldBehaviour World => Main.behaviour.worldBehaviour;
    static PlayerBehaviour Player => World.playerBehaviour;
    static SoundManager Sounds => Main.behaviour.soundManager;
    /// <summary>
    /// The results file that the xml mode writes;
    /// LevelListShowsTheSavedStarsAndLocksLevelsBeyondTheReachedOne writes one here before Start to
    /// seed the saved state.
    /// </summary>
    static string SaveFile => Path.Combine(Application.persistentDataPath, "0_0.xml");

    static void Play(string stage = "Stage 1", string level = "1") => Do("click Start", "click " + stage, "click " + level);

    // Right along the three stars to the exit.
    static void WinWithThreeStars() => Do("keys 1 0", "wait 3", "keys 0 0");

    // Up through the fire activator to the enemy (dialog 14), then out of its sight and back, so that it chases.
    static void MeetEnemy()
    {
        Play();
        Do("keys 0 1", "wait 2.5", "keys 0 0", "click OK", "keys 0 -1", "wait 0.3", "keys 0 1", "wait 0.4", "keys 0 0");
    }

    /// <summary>
    /// The first active object carrying a T; First throws if there is none, so it is only called
    /// once the object is expected to be on screen.
    /// </summary>
    static T Find<T>() => Engine.Objects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).First(c => c != null);

    /// <summary>
    /// Runs at most 500 frames of Host.Step and then asserts, so a condition that never comes true
    /// fails the test instead of hanging it.
    /// </summary>
    static void WaitUntil(Func<bool> done)
    {
        for (int i = 0; i < 500 && !done(); i++)
            Engine.Frame(Host.Step);
        Assert.True(done());
    }

    [Fact]
    public void StartShowsTheMainMenu()
    {
        var main = Start();

        Assert.True(main.mainMenuBehaviour.gameObject.activeInHierarchy);
        Assert.False(main.worldBehaviour.gameObject.activeSelf);
        Assert.False(main.stageSlider.gameObject.activeSelf);
        Assert.Contains("    Start (button)", Host.Screen());
        Assert.Equal("results", Main.currentChar.results.rootName);
    }

    [Fact]
    public void SoundSwitchTogglesTheListener()
    {
        Start();

        Do("click Sound");
        Assert.True(AudioListener.pause);
        Assert.Contains("SoundOff [sound off]", Host.Screen());
        Assert.DoesNotContain("SoundOn", Host.Screen());

        Do("click Sound");
        Assert.False(AudioListener.pause);
        Assert.Contains("SoundOn [sound on]", Host.Screen());
    }

    [Fact]
    public void StageListLocksStagesAboveTheSavedOne()
    {
        var main = Start();

        Do("click Start");
        Assert.True(main.stageSlider.stages[0].button.interactable);
        Assert.False(main.stageSlider.stages[1].button.interactable);
        // Stage 2 is locked, so clicking it gives Host.Do a non-null answer instead of an error in
        // Do.
        Assert.NotNull(Host.Do("click Stage 2"));

        Do("click Back");
        Assert.True(main.mainMenuBehaviour.gameObject.activeSelf);
        Assert.False(main.stageSlider.gameObject.activeSelf);
    }

    [Fact]
    public void LevelListShowsTheSavedStarsAndLocksLevelsBeyondTheReachedOne()
    {
        var folder = NewFolder();
        // Stage 0, level 0 saved with val 2 and the reached level at 0: the list should show two
        // on stars and one off on the first button, which stays clickable, while the second button
        // is locked.
        File.WriteAllText(Path.Combine(folder, "0_0.xml"), "<?xml version=\"1.0\"?><results><stage val=\"0\" /><level val=\"0\" />" +
            "<stages><stage id=\"0\"><levels><level id=\"0\" val=\"2\" /></levels></stage></stages></results>");
        var main = Start(folder);

        Do("click Start", "click Stage 1");
        var buttons = main.stageSlider.levelsSlider.content;
        Assert.Equal(2, buttons.childCount);
        var first = buttons.GetChild(0).GetComponent<LevelBehaviour>();
        Assert.True(first.button.interactable);
        var stars = first.transform.GetChild(3);
        Assert.Equal(new[] { "on", "on", "off" }, Enumerable.Range(0, 3).Select(i => stars.GetChild(i).GetComponent<UnityEngine.UI.Image>().sprite.name));
        Assert.False(buttons.GetChild(1).GetComponent<LevelBehaviour>().button.interactable);

        Do("click Back");
        Assert.True(main.stageSlider.gameObject.activeSelf);
        // Leaving the level list removes its buttons, so the content is empty until a stage is
        // opened again.
        Assert.Equal(0, buttons.childCount);
    }

    [Fact]
    public void ALevelButtonStartsTheLevelAndTheKeysAndJoystickMoveThePlayer()
    {
        Start();
        Play();

        Assert.True(World.gameObject.activeInHierarchy);
        Assert.True(Sounds.level[0].isPlaying);
        Assert.True(Sounds.p_start.isPlaying);
        Assert.All(World.scoreBehaviour.stars, s => Assert.Equal("off", s.sprite.name));
        Assert.Equal(3, Player.lifes);

        Do("keys 0 1", "wait 0.5", "keys 0 0");
        Assert.InRange(Player.transform.position.y, 0.8f, 1.2f);

        // The joystick's centre is at 150,150 with a radius of 100 pixels.
        Do("touch 150 50", "wait 0.5", "touch off", "wait 0.2");
        Assert.InRange(Player.transform.position.y, -0.2f, 0.2f);
        Assert.Equal(0f, Player.transform.position.x);
    }

    [Fact]
    public void StarsShowOnTheHudAndTheExitWinsAndSaves()
    {
        var main = Start();
        Play();

        // 1.2 s of right input reaches two of the three stars; the further 1.8 s makes the same 3
        // s as WinWithThreeStars and ends on the exit.
        Do("keys 1 0", "wait 1.2");
        Assert.Equal(new[] { "on", "on", "off" }, World.scoreBehaviour.stars.Select(s => s.sprite.name));
        Do("wait 1.8", "keys 0 0");

        Assert.False(World.gameObject.activeSelf);
        Assert.True(main.levelClearBehaviour.clearParent.activeSelf);
        Assert.All(main.levelClearBehaviour.resultItems, i => Assert.Equal("on", i.image.sprite.name));
        Assert.Equal(1, Main.currentChar.level);
        Assert.Equal(1, Main.currentChar.points);
        var saved = File.ReadAllText(SaveFile);
        // val 3 records three stars for level 0, and level val 1 records the furthest level
        // reached.
        Assert.Contains("<level id=\"0\" val=\"3\" />", saved);
        Assert.Contains("<level val=\"1\" />", saved);

        // Only the first 3-star clear of a level earns a point.
        Do("click Restart");
        WinWithThreeStars();
        Assert.Equal(1, Main.currentChar.points);
    }

    [Fact]
    public void TheFirstEnemyAfterTheActivatorOpensTheDialogThenChasesAndFireKillsIt()
    {
        var main = Start();
        Play();
        Do("keys 0 1", "wait 1.5");
        Assert.True(World.fireEnable);
        Assert.True(World.fireController.gameObject.activeSelf);
        Assert.True(World.worldUIBehaviour.energyBehaviour.gameObject.activeSelf);

        Do("wait 1", "keys 0 0");
        Assert.True(World.dialogMode);
        Assert.Equal("Dialog 14: placeholder text.", main.dialogManager.text.text);
        Do("click OK");
        Assert.False(main.dialogManager.panel.activeSelf);
        Assert.False(World.dialogMode);

        Do("keys 0 -1", "wait 0.3", "keys 0 1", "wait 0.4", "keys 0 0");
        var enemy = Find<EnemyBehaviour>();
        Assert.Equal(Player.transform, enemy.target);
        var start = enemy.transform.position;
        Do("wait 1.5");
        Assert.True(enemy.transform.position.y < start.y - 0.5f);

        // 700,100 lies on the right of the 800-pixel-wide screen, well away from the joystick at
        // 150,150.
        Do("touch 700 100", "wait 0.5");
        Assert.True(Player.fireActive);
        Assert.True(Player.fireBehaviour.gameObject.activeSelf);
        // Compared with zero decimal places, so anything that rounds to 75 passes.
        Assert.Equal(75f, World.worldUIBehaviour.energyBehaviour.current, 0);
        Assert.True(Sounds.e_die.isPlaying);
        Do("touch off", "wait 1.1");
        Assert.False(enemy);
        Assert.False(Player.fireActive);
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(7, false)]
    public void TheSizeUpgradeWidensTheFireRange(int size, bool survives)
    {
        Start();
        // Set before MeetEnemy so that the level is played with it; at 0 the enemy outlives the
        // same burst of fire, at 7 it dies.
        Main.currentChar.upgrades[UpgradeType.Size].value = size;
        MeetEnemy();
        var enemy = Find<EnemyBehaviour>();

        Do("touch 700 100", "wait 0.5", "touch off", "wait 1.1");
        Assert.Equal(survives, (bool)enemy);
    }

    [Fact]
    public void ContactCostsALifeAndAHeartThenASecondOfInvulnerabilityAndARestartGivesTheHeartsBack()
    {
        Start();
        MeetEnemy();

        WaitUntil(() => Player.lifes < 3);
        Assert.Equal(2, Player.lifes);
        Assert.Equal(new[] { "heart on", "heart on", "heart off" }, World.scoreBehaviour.hearts.Select(h => h.sprite.name));
        Assert.True(Sounds.e_hit.isPlaying);
        // 0.9 s and then 0.2 s straddle the one second after the first hit: the count holds at 2
        // until then and falls to 1 just after, while the contact goes on.
        Host.Wait(0.9f);
        Assert.Equal(2, Player.lifes);
        Host.Wait(0.2f);
        Assert.Equal(1, Player.lifes);

        // Restart goes through the pause menu, and must reset both the life count and the heart
        // sprites.
        Do("click Pause", "click Restart");
        Assert.Equal(3, Player.lifes);
        Assert.All(World.scoreBehaviour.hearts, h => Assert.Equal("heart on", h.sprite.name));
    }

    [Fact]
    public void TouchingTheEnemyThatOnlyOpenedTheDialogCostsALife()
    {
        Start();
        Play();
        // The up key is left held after OK, so the player walks into the enemy without ever
        // leaving its sight; its target staying null shows it never chased.
        Do("keys 0 1", "wait 2.5", "keys 0 0", "click OK", "keys 0 1");

        WaitUntil(() => Player.lifes < 3);
        Assert.Null(Find<EnemyBehaviour>().target);
    }

    [Fact]
    public void GrassBendsAndGrowsAFlowerInThePlayersColorAndTheTeleportMovesThePlayer()
    {
        Start();
        Play();
        var grass = Find<GrassBehaviour>();
        var blade = Find<GrassBehaviour2>();

        Do("keys -1 0", "wait 1");
        Assert.True(grass.animator.GetBool("Collide"));
        Do("wait 1", "keys 0 0");
        var flower = Find<FlowerBehaviour>();
        Assert.Equal(Player.color2, flower.sr.color);
        Assert.NotEqual(Quaternion.identity, blade.transform.parent.localRotation);

        // After a restart, 0.8 s of down input reaches the teleport, which moves the player to x 4
        // and y between -4.3 and -4.
        Do("click Pause", "click Restart", "keys 0 -1", "wait 0.8", "keys 0 0");
        Assert.Equal(4f, Player.transform.position.x, 3);
        Assert.InRange(Player.transform.position.y, -4.3f, -4f);
        Assert.True(Sounds.p_teleport.isPlaying);
    }

    [Fact]
    public void TheThirdHitEndsTheLevelAsFailed()
    {
        var main = Start();
        MeetEnemy();

        WaitUntil(() => Player.lifes == 0);
        Assert.False(Player.alive);
        Assert.Equal(60, Player.particleSystem.particleCount);
        Assert.True(Sounds.p_die.isPlaying);
        Host.Wait(1.1f);

        Assert.False(World.gameObject.activeSelf);
        Assert.True(main.levelClearBehaviour.falseParent.activeSelf);
        Assert.False(main.levelClearBehaviour.resultPanel.activeSelf);
        Assert.False(main.levelClearBehaviour.nextButton.interactable);
        // A failed level leaves the reached level at 0, so nothing is unlocked.
        Assert.Equal(0, Main.currentChar.level);
    }

    [Fact]
    public void LevelClearLeadsToTheNextLevelAndStageRestartStagesAndUpgrades()
    {
        var main = Start();
        Play();
        WinWithThreeStars();
        Do("click Next");
        Assert.Equal(1, Main.currentChar.selectedLevel);
        WinWithThreeStars();

        Do("click Next");
        // Next after the last level of stage 1 opens stage 2, level 0, and both the selection and
        // the reached pair move to (1, 0).
        Assert.Equal((1, 0), (Main.currentChar.selectedStage, Main.currentChar.selectedLevel));
        Assert.True(World.gameObject.activeSelf);
        Assert.Equal((1, 0), (Main.currentChar.stage, Main.currentChar.level));
        WinWithThreeStars();

        // Restart from the clear screen replays the selected level, level 0 of stage 2.
        Do("click Restart");
        Assert.True(World.gameObject.activeSelf);
        Assert.Equal(0, Main.currentChar.selectedLevel);
        WinWithThreeStars();

        Do("click Upgrades");
        Assert.True(main.upgradesMenuBehaviour.gameObject.activeSelf);
        Do("click Back");
        Assert.True(main.levelClearBehaviour.gameObject.activeSelf);

        Do("click Stages");
        Assert.True(main.stageSlider.levelsSlider.gameObject.activeSelf);
        Assert.Equal("Stage 2", main.stageSlider.stages[1].caption.text);
        Assert.Equal(2, main.stageSlider.levelsSlider.content.childCount);
        Assert.True(Sounds.menu.isPlaying);
        Do("click Back");
        Assert.True(main.stageSlider.stages[1].button.interactable);
        Do("click Stage 2");

        // The last level of the last stage stays the furthest, and has no Next.
        Do("click 2");
        WinWithThreeStars();
        Assert.Equal((1, 1), (Main.currentChar.stage, Main.currentChar.level));
        Assert.False(main.levelClearBehaviour.nextButton.interactable);
    }

    [Theory]
    [InlineData(1, "я")]
    [InlineData(101, "я")]
    [InlineData(3, "и")]
    [InlineData(24, "и")]
    [InlineData(0, "й")]
    [InlineData(12, "й")]
    [InlineData(114, "й")]
    [InlineData(25, "й")]
    public void PointsTakeTheRussianPluralForm(int points, string ending)
    {
        // Worked cases: 1 and 101 end in 1 and take the first form; 3 and 24 end in 2 to 4 and
        // take the second; 0, 25, 12 and 114 take the third, since 12 and 114 fall in the teens
        // (114 mod 100 is 14), where the last digit does not count.
        Assert.Equal(ending, BelroRel.Strings.NumEnding(points, "я", "и", "й", "ru"));
    }

    [Fact]
    public void PauseStopsTimeAndMusicThenPlayRestartAndStages()
    {
        var main = Start();
        Play();

        Do("click Pause", "keys 1 0", "wait 0.5");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(World.isPause);
        Assert.False(Sounds.level[0].isPlaying);
        Assert.True(World.pauseMenuBehaviour.menu.activeSelf);
        Assert.Equal(0f, Player.transform.position.x);

        Do("click Play", "wait 0.5", "keys 0 0");
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Sounds.level[0].isPlaying);
        Assert.True(Player.transform.position.x > 0.5f);

        Do("click Pause", "click Restart");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(Vector3.zero, Player.transform.position);

        Do("click Pause", "click Stages");
        Assert.False(World.gameObject.activeSelf);
        Assert.True(main.stageSlider.levelsSlider.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void UpgradesCostAPointStopAtSevenAndAreSaved()
    {
        var main = Start();
        var menu = main.upgradesMenuBehaviour;
        Do("click Upgrades");
        // With no points yet, every upgrade button is locked.
        Assert.All(menu.upgrades, u => Assert.False(u.button.interactable));
        Do("click Back");

        Play();
        WinWithThreeStars();
        Do("click Upgrades", "click Size");
        var size = menu.upgrades.Single(u => u.type == UpgradeType.Size);
        Assert.Equal(new[] { "on", "off" }, size.levels.Take(2).Select(l => l.image.sprite.name));
        Assert.Equal(0, Main.currentChar.points);
        // The point count is shown coloured before the rest of the text.
        Assert.StartsWith("<color=#FFCC00>0</color>", menu.points.text);
        Assert.Contains("<upgrade id=\"Size\" val=\"1\" />", File.ReadAllText(SaveFile));
        Assert.All(menu.upgrades, u => Assert.False(u.button.interactable));

        // Size is already 1: seven points let six more upgrades take it to 7 and leave 1 point,
        // and the seventh call changes nothing because 7 is the cap.
        Main.currentChar.points = 7;
        for (int i = 0; i < 7; i++)
            menu.Upgrade(size);
        Assert.Equal(7, Main.currentChar.upgrades[UpgradeType.Size].value);
        Assert.Equal(1, Main.currentChar.points);
        Assert.False(size.button.interactable);
    }

    [Fact]
    public void TheLevelClearScreenShowsAdsInTurnAndHidesThemOnLeaving()
    {
        // Appodeal's record sets are static and outlive a test, so they are emptied first.
        Appodeal.loaded.Clear();
        Appodeal.shown.Clear();
        Appodeal.hidden.Clear();
        Start(inspector: main => main.reclame = false);
        Play();
        WinWithThreeStars();
        Assert.Null(Appodeal.key);

        // With two ids loaded, the first clear shows the first one, Restart hides it, and the next
        // clear shows the second, so shown ends as 8 then 2.
        Appodeal.loaded.UnionWith(new[] { 8, 2 });
        Start(inspector: main =>
        {
            main.reclame = true;
            main.levelClearBehaviour.reclame.video = true;
        });
        Play();
        WinWithThreeStars();
        Assert.Equal(new[] { 8 }, Appodeal.shown);
        Do("click Restart");
        Assert.Equal(new[] { 8 }, Appodeal.hidden);
        WinWithThreeStars();
        Assert.Equal(new[] { 8, 2 }, Appodeal.shown);
    }

    [Theory]
    [InlineData("xml")]
    [InlineData("prefs")]
    public void ASecondStartLoadsTheSavedResults(string mode)
    {
        // Run once for the xml file and once for PlayerPrefs: both modes must bring back the same
        // state in a second Start on the same folder.
        var folder = NewFolder();
        Start(folder, main => main.mode = mode);
        Play();
        WinWithThreeStars();
        Do("click Upgrades", "click Glow");

        var main = Start(folder, m => m.mode = mode);
        // Stage 0, level 1 reached, and 0 points, since the one point from the 3-star clear was
        // spent on Glow.
        Assert.Equal((0, 1, 0), (Main.currentChar.stage, Main.currentChar.level, Main.currentChar.points));
        Assert.Equal(1, Main.currentChar.upgrades[UpgradeType.Glow].value);
        Do("click Start", "click Stage 1");
        var stars = main.stageSlider.levelsSlider.content.GetChild(0).GetChild(3);
        // The third star of level 0 is on, so the saved val of 3 came back.
        Assert.Equal("on", stars.GetChild(2).GetComponent<UnityEngine.UI.Image>().sprite.name);
        Assert.True(main.stageSlider.levelsSlider.content.GetChild(1).GetComponent<LevelBehaviour>().button.interactable);
    }
}
