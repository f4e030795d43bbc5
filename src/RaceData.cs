using GlobalEnum;
using SimpleJSON;

public struct RaceData
{
    public int ID;
    public string Codename;
    public string Name;
    public string Description;
    public GlobalEnum.Element Element;
    public int[] Jobs;

    public RaceData(JSONNode data)
    {
        ID = data["id"].AsInt;
        Codename = data["codename"].AsString;
        Name = Localization.Exists("data_race_name_" + ID) ? Localization.Get("data_race_name_" + ID) : data["name"].AsString;
        Description = Localization.Exists("data_race_description_" + ID) ? Localization.Get("data_race_description_" + ID) : data["description"].AsString;
        Element = GlobalEnum.ElementExtensions.Parse(data["element"].AsString);
        // The jobs a character of this race can take.
        Jobs = Utils.ParseJSONToIntArray(data["jobs"]);
    }

    /// <summary>
    /// Shows the race: its element icon and its name.
    /// </summary>
    public void SetRace(UISprite element, UILabel name)
    {
        element.spriteName = Element.Icon();
        name.text = Name;
    }
}
