/*
 * Estimates a skill's total damage from the damage-over-time value in the buff it applies. It
 * walks the applicable SkillBuff components and searches each buff template's default PartsData
 * for a Combat part whose property is DamageOverTime. That value is parsed and scaled by the
 * master's damage factor.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	public class SkillUseDamageProviderFromDoT : SkillComponent, ISkillTotalDamageProvider
	{
		Damage ISkillTotalDamageProvider.ApproximatelyTotalDamage {
			get {
				foreach (var buff in Entity.CmpList<SkillBuff>()) {
					// Buffs that are not applicable are skipped; the first applicable buff without
					// a Buff template fails the whole estimate and returns a default Damage.
					if (!buff.IsApplicable()) continue;

					var buffPrefab = buff.GetBuffTemplate();
					var buffTemplate = buffPrefab != null ? buffPrefab.Cmp<Buff>() : null;
					if (buffTemplate == null) {
						Fail ("No buff found to be used as damage provider");
						return new Damage();
					}
					var cmpData = buffTemplate .GetDefaultValue<Buff.PartData[]>("PartsData");
					foreach (Buff.PartData data in cmpData) {
						if (data.Component == typeof(Combat) && data.Property != null && data.Property.GetPropertyName() == "DamageOverTime")
							return Damage.Parse(data.value) * Attack.GetDamageFactor(Skill.Master);
					}
				}
				// Also returned when no applicable buff has a DamageOverTime part.
				return new Damage();
			}
		}
	}
}
