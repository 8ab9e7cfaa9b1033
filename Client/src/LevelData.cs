/*
 * Serialized entry linking one level to its world level.
 */
using System;

[Serializable]
public class LevelData
{
    public WorldLevelBehaviour worldLevelBehaviour;
}
