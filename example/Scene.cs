// The game's scene and prefabs, built in code: what the engine would load from the scene file, with
// every field wired as the inspector leaves it. Sprites are blank placeholders with names.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every object is made through Go, so each carries a RectTransform and a position local to its
/// parent; prefabs hang under an inactive Assets root, and the playing scene hangs under the other
/// roots.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Made once per process and shared by the HUD, result, level-clear and upgrade stars and pips,
    /// so a Build after Engine.Reset reuses them.
    /// </summary>
    static readonly Sprite off = Sprite("off"), on = Sprite("on");
    /// <summary>
    /// One half-second clip for every sound source.
    /// </summary>
    static readonly AudioClip effect = new AudioClip { name = "effect", length = 0.5f };

    /// <summary>Builds the scene in a new engine; the first frame then runs MainBehaviour.Awake.</summary>
    public static MainBehaviour Build()
    {
        // Reset runs first, so a second Build in the same process starts from an empty scene with
        // timeScale 1 and sound on.
        Engine.Reset();
        var assets = Go("Assets", null);
        // The engine only wakes, updates and collides objects active in the hierarchy, so nothing
        // under this root runs; it serves only as prefabs to copy.
        assets.SetActive(false);
        var stageButton = StageButton(assets.transform);
        // Registered under "Stages", the path StagesDataTable.Load asks Resources for; its sort by
        // data.id turns the ids 0 and 1 into table indices.
        var stages = Resources.assets["Stages"] = new List<UnityEngine.Object>();
        for (int s = 0; s < 2; s++)
        {
            // ToArray below runs this Select in the same iteration; left deferred, every lambda
            // would read the shared loop variable s after the loop, when it is 2. Here stage 0
            // gets Level0_0 and Level0_1.
            var levels = Enumerable.Range(0, 2).Select(l => new LevelData { worldLevelBehaviour = Level($"Level{s}_{l}", assets.transform) });
            var data = new StageData { id = s, name = "Stage " + (s + 1), levels = levels.ToArray() };
            stages.Add(new StageContainer { name = data.name, data = data, prefab = stageButton });
        }
        var flower = Add<FlowerBehaviour>("Flower", assets.transform);
        flower.sr = Renderer(flower.gameObject, "flower");
        // The body prefab given to the player's only color, with an Animator and a renderer
        // showing "glow".
        var playerBody = Go("PlayerBody", assets.transform);
        playerBody.AddComponent<Animator>();
        Renderer(playerBody, "glow");

        // MainBehaviour.Awake waits for the first Engine.Frame, because Engine.Awake does nothing
        // before a frame starts, so every field set below is in place by then.
        var main = Add<MainBehaviour>("Main", null);
        main.soundManager = Sounds();
        var ui = Go("UI", null).transform;
        main.mainMenuBehaviour = MainMenu(ui);
        main.stageSlider = Add<StagesSlider>("Stages", ui);
        // Inactive at start; its behaviours get Awake on the first frame after something activates
        // it.
        main.stageSlider.gameObject.SetActive(false);
        main.stageSlider.content = Go("Content", main.stageSlider.transform).transform;
        main.stageSlider.scrollRect = main.stageSlider.content.gameObject.AddComponent<ScrollRect>();
        main.stageSlider.backButton = Button("Back", main.stageSlider.transform);
        var levelsSlider = main.stageSlider.levelsSlider = Add<LevelsSlider>("Levels", ui);
        levelsSlider.gameObject.SetActive(false);
        levelsSlider.content = Go("Content", levelsSlider.transform).transform;
        levelsSlider.backButton = Button("Back", levelsSlider.transform);
        levelsSlider.upgradesButton = Button("Upgrades", levelsSlider.transform);
        main.levelClearBehaviour = LevelClear(ui);
        main.upgradesMenuBehaviour = UpgradesMenu(ui);
        main.dialogManager = Add<DialogManager>("Dialog", ui);
        main.dialogManager.panel = Go("Panel", main.dialogManager.transform);
        // Hidden until ShowDialog; the OK button hides it again.
        main.dialogManager.panel.SetActive(false);
        main.dialogManager.text = Label("Text", main.dialogManager.panel.transform, "");
        main.dialogManager.button = Button("OK", main.dialogManager.panel.transform);
        // Fifteen slots make id 14 valid; only that one has text, and the rest stay null.
        main.dialogManager.dialogs = new string[15];
        main.dialogManager.dialogs[14] = "Dialog 14: placeholder text.";
        // Built last, after the prefabs it refers to.
        main.worldBehaviour = World(flower.gameObject, playerBody);
        return main;
    }

    static GameObject Go(string name, Transform parent, float x = 0, float y = 0)
    {
        // SetParent with false keeps local values, so x and y are offsets from the parent: a star
        // at 1,0 sits one unit right of its level copy's origin.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y);
        return go;
    }

    /// <summary>
    /// Makes a named object and returns the T added to it; the new() constraint lets the component
    /// be built directly.
    /// </summary>
    static T Add<T>(string name, Transform parent, float x = 0, float y = 0) where T : Component, new() =>
        Go(name, parent, x, y).AddComponent<T>();

    /// <summary>
    /// Sprites carry only a name, which Host.Screen prints in brackets.
    /// </summary>
    static Sprite Sprite(string name) => new Sprite { name = name };

    static Text Label(string name, Transform parent, string text)
    {
        var label = Add<Text>(name, parent);
        label.text = text;
        return label;
    }

    static Image Image(string name, Transform parent, Sprite sprite)
    {
        var image = Add<Image>(name, parent);
        image.sprite = sprite;
        return image;
    }

    /// <summary>
    /// Bare buttons have no Text child, so Host.Click finds them by object name alone.
    /// </summary>
    static Button Button(string name, Transform parent) => Add<Button>(name, parent);

    static SpriteRenderer Renderer(GameObject go, string sprite)
    {
        var renderer = go.AddComponent<SpriteRenderer>();
        renderer.sprite = Sprite(sprite);
        return renderer;
    }

    /// <summary>
    /// A pair where either collider is a trigger gets OnTrigger messages; two solid ones get
    /// OnCollision messages.
    /// </summary>
    static CircleCollider2D Circle(GameObject go, float radius, bool trigger)
    {
        var circle = go.AddComponent<CircleCollider2D>();
        circle.radius = radius;
        circle.isTrigger = trigger;
        return circle;
    }

    static SoundManager Sounds()
    {
        var sounds = Add<SoundManager>("Sounds", null);
        AudioSource Sound(string name, bool loop = false)
        {
            // Sources are children of Sounds; Host.Screen lists the playing ones by name.
            var source = Add<AudioSource>(name, sounds.transform);
            source.loop = loop;
            source.clip = effect;
            return source;
        }
        sounds.menu = Sound("menu", true);
        // Two tracks: WorldBehaviour.Init plays level[selectedStage % 2], so stage 0 gets level0
        // and stage 1 gets level1.
        sounds.level = new[] { Sound("level0", true), Sound("level1", true) };
        sounds.button = Sound("button");
        sounds.win = Sound("win");
        sounds.die = Sound("die");
        sounds.p_attack = Sound("p_attack");
        sounds.p_die = Sound("p_die");
        sounds.p_start = Sound("p_start");
        sounds.p_star = Sound("p_star");
        sounds.p_teleport = Sound("p_teleport");
        sounds.e_attack = Sound("e_attack");
        sounds.e_die = Sound("e_die");
        sounds.e_hit = Sound("e_hit");
        return sounds;
    }

    static MainMenuBehaviour MainMenu(Transform ui)
    {
        var menu = Add<MainMenuBehaviour>("MainMenu", ui);
        menu.startButton = Button("Start", menu.transform);
        menu.soundButton = Add<SwitchButtonBehaviour>("Sound", menu.transform);
        menu.soundButton.button = menu.soundButton.gameObject.AddComponent<Button>();
        menu.soundButton.on = Image("SoundOn", menu.soundButton.transform, Sprite("sound on"));
        menu.soundButton.off = Image("SoundOff", menu.soundButton.transform, Sprite("sound off"));
        // The off image starts hidden, so the switch first shows sound on.
        menu.soundButton.off.gameObject.SetActive(false);
        menu.upgradesButton = Button("Upgrades", menu.transform);
        return menu;
    }

    /// <summary>
    /// Builds the prefab chain of StageButton, then LevelButton, then Result; all of it sits under
    /// the inactive Assets root.
    /// </summary>
    static StageBehaviour StageButton(Transform assets)
    {
        var result = Add<ResultBehaviour>("Result", assets);
        // StarOn and StarOff are siblings of Result under Assets, not its children.
        result.itemPrefab = Image("StarOn", assets, on).gameObject;
        result.itemBackgroundPrefab = Image("StarOff", assets, off).gameObject;
        var level = Add<LevelBehaviour>("LevelButton", assets);
        level.button = level.gameObject.AddComponent<Button>();
        // Empty here; once filled in a copy, this Text child lets Host.Click find the button by
        // its text.
        level.caption = Label("Caption", level.transform, "");
        level.image = Image("Image", level.transform, Sprite("level"));
        level.locker = Image("Locker", level.transform, Sprite("locker"));
        level.resultPrefab = result;
        var stage = Add<StageBehaviour>("StageButton", assets);
        stage.button = stage.gameObject.AddComponent<Button>();
        stage.caption = Label("Caption", stage.transform, "");
        stage.background = Image("Background", stage.transform, Sprite("stage"));
        stage.locker = Image("Locker", stage.transform, Sprite("locker"));
        stage.levelPrefab = level;
        return stage;
    }

    static LevelClearBehaviour LevelClear(Transform ui)
    {
        var clear = Add<LevelClearBehaviour>("LevelClear", ui);
        clear.background = clear.gameObject.AddComponent<Image>();
        clear.levelClear = Sprite("clear");
        clear.levelFalse = Sprite("failed");
        clear.clearParent = Label("Cleared", clear.transform, "Level clear").gameObject;
        clear.falseParent = Label("Failed", clear.transform, "Level failed").gameObject;
        clear.resultPanel = Go("Result", clear.transform);
        // Three result stars, Star1 to Star3, each holding the shared off and on sprites in that
        // order.
        clear.resultItems = Enumerable.Range(1, 3).Select(i =>
        {
            var item = Add<LevelClearResultItemBehaviour>("Star" + i, clear.resultPanel.transform);
            item.image = item.gameObject.AddComponent<Image>();
            item.sprites = new[] { off, on };
            return item;
        }).ToArray();
        // Stages and Restart also name pause-menu buttons, and Back and Upgrades repeat too; when
        // both are active, Host.Click takes the one earlier in hierarchy order.
        clear.stageButton = Button("Stages", clear.transform);
        clear.restartButton = Button("Restart", clear.transform);
        clear.nextButton = Button("Next", clear.transform);
        clear.upgradesButton = Button("Upgrades", clear.transform);
        clear.reclame = clear.gameObject.AddComponent<ReclameBehaviour>();
        clear.reclame.key = "example-app-key";
        return clear;
    }

    static UpgradesMenuBehaviour UpgradesMenu(Transform ui)
    {
        var menu = Add<UpgradesMenuBehaviour>("UpgradesMenu", ui);
        menu.backButton = Button("Back", menu.transform);
        menu.points = Label("Points", menu.transform, "");
        menu.pointsColor = new Color(1, 0.8f, 0);
        // One row per UpgradeType value, named after it, so "click Speed" finds the Speed row's
        // button.
        menu.upgrades = Enum.GetValues<UpgradeType>().Select(type =>
        {
            var upgrade = Add<UpgradeBehaviour>(type.ToString(), menu.transform);
            upgrade.button = upgrade.gameObject.AddComponent<Button>();
            upgrade.type = type;
            upgrade.active = on;
            // Seven pips, pip1 to pip7, all starting on the off sprite.
            upgrade.levels = Enumerable.Range(1, 7).Select(i =>
            {
                var pip = Add<UpgradeLevelBehaviour>("pip" + i, upgrade.transform);
                pip.image = pip.gameObject.AddComponent<Image>();
                pip.image.sprite = off;
                return pip;
            }).ToArray();
            return upgrade;
        }).ToArray();
        return menu;
    }

    static WorldBehaviour World(GameObject flower, GameObject playerBody)
    {
        var world = Add<WorldBehaviour>("World", null);
        world.flowers = new[] { flower };

        // The Rigidbody2D lets the player's colliders pair with level triggers, which have no
        // body, and moves the player by its velocity each frame.
        var player = world.playerBehaviour = Add<PlayerBehaviour>("Player", world.transform);
        player.gameObject.AddComponent<Rigidbody2D>();
        player.animator = player.gameObject.AddComponent<Animator>();
        player.speed = 2f;
        player.moved = player.transform;
        // The solid body collider sits on a child, so collider.transform.parent is Player, where
        // the star, exit and teleport look for PlayerBehaviour.
        var body = Go("Body", player.transform);
        Circle(body, 0.3f, false);
        player.body = body.transform;
        player.spriteRenderer = body.AddComponent<SpriteRenderer>();
        player.fireBehaviour = Add<FireBehaviour>("Fire", player.transform);
        player.fireBehaviour.spritesRenderers = new[] { Renderer(player.fireBehaviour.gameObject, "fire") };
        player.glow = Go("Glow", player.transform).transform;
        player.light = player.glow.gameObject.AddComponent<Light>();
        player.particleSystem = Add<ParticleSystem>("Particles", player.transform);
        // One color: white, with a pale green tint for particles and fire.
        player.sprites = new[] { new ColorSprite { color = Color.white, color2 = new Color(0.5f, 1, 0.5f), prefab = playerBody } };

        var hud = world.worldUIBehaviour = Add<WorldUIBehaviour>("HUD", world.transform);
        var score = world.scoreBehaviour = Add<ScoreBehaviour>("Score", hud.transform);
        score.off = off;
        score.on = on;
        score.h_off = Sprite("heart off");
        score.h_on = Sprite("heart on");
        // The three HUD stars start off and the three hearts start on.
        score.stars = Enumerable.Range(1, 3).Select(i => Image("Star" + i, score.transform, off)).ToArray();
        score.hearts = Enumerable.Range(1, 3).Select(i => Image("Heart" + i, score.transform, score.h_on)).ToArray();
        hud.energyBehaviour = Add<EnergyBehaviour>("Energy", hud.transform);
        hud.energyBehaviour.progress = Image("Bar", hud.energyBehaviour.transform, Sprite("energy"));
        player.hitEffect = Image("HitEffect", hud.transform, Sprite("hit"));
        player.hitEffect.gameObject.SetActive(false);

        var pause = world.pauseMenuBehaviour = Add<PauseMenuBehaviour>("PauseMenu", hud.transform);
        pause.pauseButton = Button("Pause", pause.transform);
        pause.menu = Go("Menu", pause.transform);
        pause.playButton = Button("Play", pause.menu.transform);
        pause.restartButton = Button("Restart", pause.menu.transform);
        pause.stageButton = Button("Stages", pause.menu.transform);

        // Screen pixels: the joystick sits at 150,150 and takes the whole screen until fire is on.
        var stick = Add<TouchInputController>("Joystick", hud.transform);
        stick.area = (RectTransform)stick.transform;
        // Controller and cursor pivot are one object at 150,150 pixels, with the cursor under it;
        // radius 100 is in the same pixel units.
        stick.controller = stick.cursorPivot = (RectTransform)Go("Controller", stick.transform, 150, 150).transform;
        stick.cursor = (RectTransform)Image("Cursor", stick.controller, Sprite("cursor")).transform;
        stick.radius = 100;
        stick.rect = new Rect(0, 0, 1, 1);
        world.moveController = stick;
        var fire = Add<TouchInputController>("FireButton", hud.transform, 700, 100);
        fire.controller = (RectTransform)fire.transform;
        // Normalized screen rect: x from 0.5 to 1 and y from 0 to 0.5, the lower right quarter,
        // where the button sits at 700,100.
        fire.rect = new Rect(0.5f, 0, 0.5f, 0.5f);
        world.fireController = fire;
        Add<InputManager>("Input", world.transform).axisController = stick;
        return world;
    }

    /// <summary>
    /// The player starts at 0,0: three stars and the exit to the right, grass of both kinds to the
    /// left, the fire activator and then the enemy above, the teleport below.
    /// </summary>
    static WorldLevelBehaviour Level(string name, Transform assets)
    {
        // Kept under Assets as a prefab; WorldBehaviour.Init places a copy under World and puts
        // the player at its origin.
        var level = Add<WorldLevelBehaviour>(name, assets);
        var t = level.transform;
        for (int i = 1; i <= 3; i++)
        {
            // Three separate triggers at x 1, 2 and 3: walking right from 0 collects them in
            // order, passing collectedStars 0, 1 and 2 to CollectStar, so it is 3 when the exit at
            // x 5 is reached.
            var star = Add<StarBehaviour>("Star", t, i, 0);
            Circle(star.gameObject, 0.3f, true);
            Renderer(star.gameObject, "star");
        }
        Circle(Add<ExitBehaviour>("Exit", t, 5, 0).gameObject, 0.3f, true);

        var grass = Add<GrassBehaviour>("Grass", t, -2, 0);
        Circle(grass.gameObject, 0.4f, true);
        grass.animator = grass.gameObject.AddComponent<Animator>();
        // BendingGrass holds Stem, which holds the Blade trigger; its flower pivot sits half a
        // unit above the blade.
        var stem = Go("Stem", Go("BendingGrass", t, -4, 0).transform);
        var blade = Add<GrassBehaviour2>("Blade", stem.transform);
        Circle(blade.gameObject, 0.4f, true);
        blade.pivot = Go("Pivot", blade.transform).transform;
        blade.flowersPivots = new[] { Go("FlowerPivot", blade.transform, 0, 0.5f).transform };

        Circle(Add<FireActivator>("FireActivator", t, 0, 2).gameObject, 0.5f, true);
        var enemy = Add<EnemyBehaviour>("Enemy", t, 0, 6);
        enemy.gameObject.AddComponent<Rigidbody2D>();
        // A wide trigger of radius 2 on the enemy and a small solid collider on its body child;
        // because they share one Rigidbody2D, the two never pair with each other.
        enemy.collider = Circle(enemy.gameObject, 2f, true);
        enemy.animator = enemy.gameObject.AddComponent<Animator>();
        enemy.particleSystem = Add<ParticleSystem>("Burst", enemy.transform);
        enemy.body = Go("EnemyBody", enemy.transform);
        enemy.bodyCollider = Circle(enemy.body, 0.3f, false);
        Renderer(enemy.body, "enemy");

        var teleport = Add<TeleportBehaviour>("Teleport", t, 0, -2);
        Circle(teleport.gameObject, 0.3f, true);
        // The target is a child of the level, so it moves with each copy; with World at the
        // origin, the teleport sends the player to 4,-4.
        teleport.target = Go("Target", t, 4, -4).transform;
        return level;
    }
}
