/*
 * Priority categories for skill localization lines; the Spawn group mirrors the first categories.
 */
using System;
using Loca = Seltalia.Shared.Loca;

namespace Seltalia.Shared {
	public enum SkillLocaPrio
	{
		Damage,
		Range,
		Area,
		OtherEffect,
		Duration,
		Cooldown,
		CastingCost,
		Other,

		Spawn,
		SpawnDamage,
		SpawnRange,
		SpawnArea,
		SpawnOtherEffect
	}
}
