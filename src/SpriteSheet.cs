using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The battle sprite sheet of a unit or job: the number of frames of each animation.
/// </summary>
public class SpriteSheet
{
    public Dictionary<string, int> Frames;

    public SpriteSheet(JSONNode data)
    {
        Frames = new Dictionary<string, int>();
        if (data.AsObject != null)
        {
            foreach (string key in data.AsObject.Keys)
            {
                Frames.Add(key, data[key].AsInt);
            }
        }
    }
}
