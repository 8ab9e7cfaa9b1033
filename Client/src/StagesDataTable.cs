using System.Linq;
using UnityEngine;

public class StagesDataTable
{
    /// <summary>
    /// Indexed by stage id, so the assets are ordered by it.
    /// </summary>
    public static StageContainer[] instance;

    public static void Load()
    {
        instance = Resources.LoadAll<StageContainer>("Stages").OrderBy(s => s.data.id).ToArray();
    }
}
