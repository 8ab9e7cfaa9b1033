using UnityEngine;

/// <summary>
/// The root of a level prefab; the level's pieces are its children and the player starts at its
/// position.
/// </summary>
public class WorldLevelBehaviour : MonoBehaviour
{
}
