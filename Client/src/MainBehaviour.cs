/*
 * Boots the game client: on Awake it builds one user with a single character, loads that
 * character's saved progress, loads the stage data and then initialises each menu and world UI
 * behaviour it references. Progress is an EXML tree held on the character. Depending on mode, that
 * tree is stored in PlayerPrefs under "data" or in a file named from the user id and character id
 * under the persistent data path. SaveResult merges a finished level's outcome into the tree,
 * awards points and writes it back through Save. Other behaviours reach this instance through
 * Main.behaviour.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using BelroRel.XML;
using System.Linq;
using BelroRel;
using BelroRel.Client;

public class MainBehaviour : MonoBehaviour {
    public StagesSlider stageSlider;
    public MainMenuBehaviour mainMenuBehaviour;
    public WorldBehaviour worldBehaviour;
    public LevelClearBehaviour levelClearBehaviour;
    public UpgradesMenuBehaviour upgradesMenuBehaviour;

    public bool debug = false;
    /// <summary>
    /// Save handles "prefs", "data" and "xml", while LoadResult reads only "prefs" and "xml".
    /// </summary>
    public string mode = "xml";

    public bool isSoundOn = true;

    public SoundManager soundManager;

    /// <summary>
    /// When set, PlayerBehaviour.DecreaseLifes pushes the player along the hit direction.
    /// </summary>
    public bool pushOnEnemyAttack = false;

    public DialogManager dialogManager;

    /// <summary>
    /// ReclameBehaviour.Init returns early unless this is true, so ads are only initialised when it
    /// is set.
    /// </summary>
    public bool reclame = false;

    void Awake(){
        // The world stays hidden until a level is started from the menus.
        worldBehaviour.gameObject.SetActive(false);
        // This is set before anything else because the behaviours initialised below reach this
        // instance through Main.behaviour.
        Main.behaviour = this;

        User user = new User();
        // Each of the three upgrades starts with a maximum size of 7; LoadResult then restores
        // only their values.
        user.chars = new List<Character>(){ new Character(){ upgrades = new Dictionary<UpgradeType, Upgrade>(){
                    { UpgradeType.Glow, new Upgrade() { size = 7 } },
                    { UpgradeType.Size, new Upgrade() { size = 7 } },
                    { UpgradeType.Speed, new Upgrade() { size = 7 } },
                }} };
        Main.user = user;
        Main.currentChar = Main.user.chars[0];
        // Loading must run before Init, because MainMenuBehaviour.Init checks whether results is
        // still null to decide whether to start a fresh progress tree.
        LoadResult();

        LoadDataTables();
        Init();
    }

    void LoadDataTables()
    {
        StagesDataTable.Load();
    }

    void Init()
    {
        mainMenuBehaviour.Init(Main.currentChar.results == null);
        levelClearBehaviour.Init();
        upgradesMenuBehaviour.Init();
        worldBehaviour.worldUIBehaviour.Init();
        worldBehaviour.pauseMenuBehaviour.Init();

    }

    public void ShowUpgrades(GameObject parent)
    {
        upgradesMenuBehaviour.Show(parent);
    }

    void LoadResult()
    {
        try
        {
            // For example, user id 5 and character id 2 give "<persistentDataPath>/5_2.xml".
            string path = Application.persistentDataPath + "/" + Main.user.id + "_" + Main.currentChar.id + ".xml";
            Debug.Log(path);
            switch (mode)
            {
                case "prefs":
                    // Without a stored key the method returns early and leaves results untouched.
                    if (PlayerPrefs.HasKey("data"))
                    {
                        Debug.Log("data");
                        Debug.Log("data:" + PlayerPrefs.GetString("data"));
                        Main.currentChar.results = new EXML(PlayerPrefs.GetString("data"), false);
                    }
                    else
                        return;
                    break;
                case "xml":
                    Main.currentChar.results = new EXML(path, false);
                    break;
            }

            Debug.Log(Main.currentChar.results.Print());

            // Fields are parsed in the order points, stage, level, then upgrades. A missing node
            // or a non-numeric value throws, and the catch keeps whatever was already assigned.
            Main.currentChar.points = int.Parse(Main.currentChar.results["points"].value);
            Main.currentChar.stage = int.Parse(Main.currentChar.results["stage"].value);
            Main.currentChar.level = int.Parse(Main.currentChar.results["level"].value);
            Debug.Log("level: " + Main.currentChar.level);
            var names = Enum.GetValues(typeof(UpgradeType)).Cast<UpgradeType>();
            foreach (var name in names)
            {
                // Each UpgradeType is looked up by its enum name in the saved upgrades node and by
                // value in the character's dictionary. Only the upgrade's value is restored; its
                // size stays as set in Awake.
                Main.currentChar.upgrades[name].value = int.Parse(Main.currentChar.results["upgrades"][name.ToString()].value);
            }
                
        }
        catch(Exception ex)
        {
            // Any failure here, including a missing or unreadable file, is only logged, and the
            // game continues with defaults plus whatever was parsed.
            Debug.Log(ex);
        }
    }

    /// <summary>
    /// Recursively logs a node tree, prefixing each line with one underscore per depth, so a node
    /// at level 2 is shown as "__name".
    /// </summary>
    void print(EXMLNode node, int level = 0)
    {
        string space = string.Empty;
        for (int i = 0; i < level; i++)
            space += "_";
        Debug.Log(space + node.nodeName);
        level++;
        foreach (var pair in node)
        {
            Debug.Log(space + pair.Key + ": " + pair.Value);
            print(pair.Value, level);
        }
    }

    /// <summary>
    /// Writes the current tree as it is, without merging any level outcome; the upgrades menu calls
    /// it after spending a point.
    /// </summary>
    public void SaveResult()
    {
        string path = Application.persistentDataPath + "/" + Main.user.id + "_" + Main.currentChar.id + ".xml";
        Save(Main.currentChar.results, path);
    }

    /// <summary>
    /// Merges one level outcome into the results tree and creates any missing nodes. The result
    /// goes under stages/&lt;stage&gt;/levels/&lt;level&gt;, while maxStage and maxLevel overwrite
    /// the top-level stage and level nodes on every call.
    /// </summary>
    public void SaveResult(int maxStage, int maxLevel, int stage, int level, int result)
    {
        Debug.Log("SAVE: " + stage + " " + level + " " + result);
        var ch = Main.currentChar;

        if(!ch.results.ContainsKey("upgrades"))
        {
            // A missing upgrades node is created with every UpgradeType name set to "0", so later
            // lookups by enum name find each key.
            var ups = new EXMLNode("upgrades", new Dictionary<string, string>());
            var names = Enum.GetNames(typeof(UpgradeType));
            foreach(var name in names)
            {
                var un = new EXMLNode("upgrade", new Dictionary<string, string>());
                un.value = "0";
                un.id = name;
                ups.Add(name, un);
            }
            ch.results.Add("upgrades", ups);
        }

        if(!ch.results.ContainsKey("stage"))
        {
            var stageNode = new EXMLNode("stage", new Dictionary<string, string>());
            stageNode.value = maxStage.ToString();
            ch.results.Add("stage", stageNode);
        }
        else
            ch.results["stage"].value = maxStage.ToString();

        if (!ch.results.ContainsKey("level"))
        {
            var levelNode = new EXMLNode("level", new Dictionary<string, string>());
            Debug.Log("level:"+ch.level + "<" + level);
            
            levelNode.value = maxLevel.ToString();
            ch.results.Add("level", levelNode);
        }
        else
            ch.results["level"].value = maxLevel.ToString();

        if (!ch.results.ContainsKey("stages"))
        {
            var stagesNode = new EXMLNode("stages", new Dictionary<string, string>());
            ch.results.Add("stages", stagesNode);
        }
        var stages = ch.results["stages"];

        if (!stages.ContainsKey(stage.ToString()))
        {
            var stageNode = new EXMLNode("stage", new Dictionary<string, string>());
            stageNode.id = stage.ToString();
            stages.Add(stageNode.id, stageNode);
        }
        var stageG = stages[stage.ToString()];

        if(!stageG.ContainsKey("levels"))
        {
            EXMLNode levelsNode = new EXMLNode("levels", new Dictionary<string, string>());
            stageG.Add("levels", levelsNode);
        }
        var levels = stageG["levels"];

        if (!levels.ContainsKey(level.ToString()))
        {
            var lvl = new EXMLNode("level", new Dictionary<string, string>());
            lvl.id = level.ToString();
            // A value of -1 marks a level with no stored result yet, so any result of 0 or more
            // counts as an improvement.
            lvl.value = "-1";
            levels.Add(lvl.id, lvl);
        }

        var lvlG = levels[level.ToString()];
        var r = int.Parse(lvlG.value);
        Debug.Log("res:" + r + "<" + result);
        // A point is granted only when a level first reaches a result of 3. A stored -1 or 2
        // followed by a result of 3 adds one point; a stored 3 blocks any further point for that
        // level.
        if (r < result && result == 3)
        {
            Main.currentChar.points ++;
        }
        
        if (!ch.results.ContainsKey("points"))
        {
            var pointsNode = new EXMLNode("points", new Dictionary<string, string>());
            
            ch.results.Add("points", pointsNode);
        }
        // The points node is refreshed in memory on every call, even when the disk write below is
        // skipped.
        ch.results["points"].value = Main.currentChar.points.ToString();

        // The result is written and saved when it beats the stored one, for example 2 over 1. When
        // stage exceeds selectedStage, it is written and saved even if it is lower.
        if (r < result || stage > Main.currentChar.selectedStage)
        {
            lvlG.value = result.ToString();

            string path = Application.persistentDataPath + "/" + Main.user.id + "_" + ch.id + ".xml";
            Save(ch.results, path);
        }
    }

    /// <summary>
    /// Persists according to mode. The prefs and xml branches read Main.currentChar.results
    /// directly, which is the same object every call in this class passes as xml.
    /// </summary>
    void Save(EXML xml, string path)
    {
        switch (mode)
        {
            case "prefs":
                PlayerPrefs.SetString("data", Main.currentChar.results.Print());
                PlayerPrefs.Save();
                break;
            case "data":
                ESerializator serializator = new ESerializator();
                var data = serializator.Serialize(xml);
                // The StreamWriter replaces any existing file at path with the serialized string.
                StreamWriter fs = new StreamWriter(path);
                fs.Write(serializator.GetString(data));
                fs.Close();
                break;
            case "xml":
                // Only the xml branch catches failures; errors from PlayerPrefs or the stream
                // writer reach the caller.
                try
                {
                    Main.currentChar.results.Save(path);
                }
                catch(Exception ex)
                {
                    Debug.Log(ex);
                }
                break;
        }
    }

    /// <summary>
    /// Flips the sound flag, pauses or resumes all audio at once through AudioListener.pause, and
    /// sets the switch button's images to match.
    /// </summary>
    public void SwitchSound(SwitchButtonBehaviour sbutton)
    {
        isSoundOn = !isSoundOn;
        AudioListener.pause = !isSoundOn;
        sbutton.Switch(isSoundOn);
    }
}
