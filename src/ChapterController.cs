using UnityEngine;

/// <summary>
/// The chapter list over the quest map, opened and closed by MapController's chapter button: an
/// ActBar for each act, built as the menu's story list builds them.
/// </summary>
public class ChapterController : StoryContainer
{
}
