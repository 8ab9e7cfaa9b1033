using UnityEngine;

/// <summary>
/// One stage's asset: its data and the button prefab that shows it.
/// </summary>
public class StageContainer : ScriptableObject
{
    public StageData data;
    public StageBehaviour prefab;
}
