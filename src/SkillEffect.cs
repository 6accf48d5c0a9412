using System;

/// <summary>
/// One effect of a hero skill: its type, its value in percent (25 means +25 %) and, for active
/// skills, how long it lasts in seconds.
/// </summary>
[Serializable]
public class SkillEffect {
	public Enums.EffectType EffectType;
	public float EffectValue;
	public float EffectTime;

	/// <summary>
	/// A missing "Type" yields None, which HeroSkill skips; an unknown name makes Enum.Parse throw.
	/// A missing "Time" gives 0, an effect without duration.
	/// </summary>
	public static SkillEffect ParseSkillEffect(JSONObject jsonSkillEffect) {
		SkillEffect effect = new SkillEffect();

		string typeBuffer;
		jsonSkillEffect.GetField(out typeBuffer, "Type", Enums.EffectType.None.ToString());
		effect.EffectType = (Enums.EffectType)Enum.Parse(typeof(Enums.EffectType), typeBuffer);

		jsonSkillEffect.GetField(out effect.EffectValue, "Value", 0f);
		jsonSkillEffect.GetField(out effect.EffectTime, "Time", 0f);

		return effect;
	}
}
