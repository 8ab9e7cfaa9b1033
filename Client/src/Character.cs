using System.Collections.Generic;
using BelroRel.XML;

/// <summary>
/// With User.id, the id names the save file; stage and level are the furthest reached, results is
/// the saved tree (null until loaded or a new game starts).
/// </summary>
public class Character
{
    public long id;
    public Dictionary<UpgradeType, Upgrade> upgrades;
    public EXML results;
    public int points;
    public int stage;
    public int level;
    public int selectedStage;
    public int selectedLevel;
    public int selectedLevelLastResult;
}
