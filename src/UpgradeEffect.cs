using System;

/// <summary>
/// One effect of a sub-upgrade, shared by every sub-upgrade that lists its ID. EffectValue is in
/// percent: 25 means +25 % of the effect's type.
/// </summary>
[Serializable]
public class UpgradeEffect {
	public int ID;
	public UpgradeEffectType UpgradeEffectType;
	public float EffectValue;

	/// <summary>
	/// A missing "Type" yields None, which adds nothing; an unknown name makes Enum.Parse throw.
	/// </summary>
	public static UpgradeEffect ParseUpgradeEffect(JSONObject jsonUpgradeEffect) {
		UpgradeEffect effect = new UpgradeEffect();

		jsonUpgradeEffect.GetField(out effect.ID, "ID", 0);

		string typeBuffer;
		jsonUpgradeEffect.GetField(out typeBuffer, "Type", UpgradeEffectType.None.ToString());
		effect.UpgradeEffectType = (UpgradeEffectType)Enum.Parse(typeof(UpgradeEffectType), typeBuffer);

		jsonUpgradeEffect.GetField(out effect.EffectValue, "Value", 0f);

		return effect;
	}
}
