using SimpleJSON;

/// <summary>
/// A unit's or job's skill: its effect data as the server sends it, and the text shown for it.
/// A skill the server leaves empty reads "None".
/// </summary>
public class Skill
{
    public JSONNode Data;
    public string Description;

    public Skill(JSONNode data, string description)
    {
        Data = data;
        Description = string.IsNullOrEmpty(description) ? "None" : description;
    }

    /// <summary>
    /// The description with {0} filled by the first effect's value at the skill level: value,
    /// plus value_up for each level above 1.
    /// </summary>
    public string DescriptionAt(int level)
    {
        JSONNode effect = Data["effect"][0];
        if (effect == null)
        {
            return Description;
        }
        int value = effect["value"].AsInt + effect["value_up"].AsInt * (level - 1);
        return Description.Replace("{0}", value.ToString());
    }
}
