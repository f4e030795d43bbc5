/// <summary>
/// The battle that the fake proxy starts on each reset: the novice character and a unit against
/// one wave with a boss, in the shape of the server's quest answer.
/// </summary>
public partial class BattleIOProxyFake
{
    /// <summary>
    /// BattleStart parses this with JSONNode.Parse and hands it to BattleInitUpdate, so it must
    /// stay valid JSON. The player's army and the wave's army each hold six slots, with an empty
    /// array for an empty slot: the player fills slots 0 and 1, and the wave holds only slot 5,
    /// which its boss_index "5" points to. Some numbers are written as strings, such as "5" and
    /// "10", and others as plain numbers; SimpleJSON's AsInt reads either form. The
    /// dungeon_enter_id of 0 is the value that BattleManager.DungeonEnterID receives from this
    /// input.
    /// </summary>
    const string QuestFakeInput = "{\"p1\":{\"character_position\":\"0\",\"army\":[{\"name\":\"Novice\",\"gender\":\"male\",\"level\":1,\"active_skill\":[{\"id\":1,\"target\":\"one\",\"damage_percent\":150}],\"passive_skill\":[],\"skill_level\":1,\"race_id\":1,\"element\":\"none\",\"job_id\":1,\"height\":\"5\",\"shadow\":\"mid\",\"atk\":120,\"def\":100,\"rec\":80,\"hp\":600,\"crt\":\"10\",\"hate\":\"50\",\"hate_skill\":\"300\",\"rarity\":\"1\",\"mp_max\":600},"
        + "{\"unit_id\":\"1\",\"name\":\"Rollo\",\"level\":1,\"focus\":\"balance\",\"element\":\"fire\",\"active_skill\":[{\"id\":1,\"target\":\"one\",\"damage_percent\":120}],\"passive_skill\":[],\"skill_level\":1,\"height\":\"3\",\"shadow\":\"small\",\"family_id\":\"1\",\"atk\":80,\"def\":60,\"rec\":40,\"hp\":400,\"crt\":\"5\",\"hate\":\"50\",\"hate_skill\":\"300\",\"rarity\":\"1\",\"mp_max\":400},[],[],[],[]],"
        + "\"reserve\":[[],[]],\"leader_skill\":{\"description\":\"None\",\"effect\":[]}},\"background\":\"village\",\"exp\":100,\"money\":{\"min\":\"10\",\"max\":20},\"star_dust\":{\"min\":\"10\",\"max\":20},"
        + "\"wave\":[{\"boss_index\":\"5\",\"army\":[[],[],[],[],[],{\"unit_id\":\"3\",\"name\":\"Golem\",\"level\":\"3\",\"focus\":\"def\",\"element\":\"nature\",\"hit_per_turn\":\"0\",\"passive_skill\":[],\"skill_level\":1,\"size\":\"1\",\"drop\":[{\"type\":\"item\",\"data\":1}],\"height\":\"5\",\"shadow\":\"big\",\"family_id\":\"2\",\"atk\":150,\"def\":120,\"rec\":50,\"hp\":1500,\"crt\":0.1,\"hate\":\"50\",\"hate_skill\":\"300\",\"rarity\":\"2\",\"mp_max\":0}]}],"
        + "\"inventory\":[{\"id\":\"1\",\"count\":\"3\"}],\"dungeon_enter_id\":0,\"team_id\":1}";
}
