using UnityEngine;

/// <summary>
/// The chapter list over the quest map, opened and closed by MapController's chapter button.
/// </summary>
public class ChapterController : MonoBehaviour
{
}
