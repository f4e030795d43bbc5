using SimpleJSON;

/// <summary>
/// The hit and skill particles a unit or job shows in battle.
/// </summary>
public struct ParticleData
{
    public int HitCount;
    public string HitParticle;
    public int SkillCount;
    public string SkillParticle;
    public float SkillDelayBetweenHit;

    public ParticleData(JSONNode data)
    {
        HitCount = data["hit_count"].AsInt;
        HitParticle = data["hit"].AsString;
        SkillCount = data["skill_count"].AsInt;
        SkillParticle = data["skill"].AsString;
        SkillDelayBetweenHit = data["skill_delay"].AsFloat;
    }
}
