/*
 * Spreads hits over time. Deal picks a random delay between minDelay and maxDelay and either hits
 * at once or schedules a timed event carrying the target, damage and skill position. When the hit
 * lands it goes through SkillDamage.Deal, may add a buff and may knock the target back.
 */
namespace Seltalia.Server
{
	using Seltalia.Server;
	using Seltalia.Shared;
	using UnityEngine;

	public class SkillDamageAndKnockbackDistributed : SkillDamage
	{
		/// <summary>
		/// Snapshot of one pending hit; the position is captured at Deal time so the knockback
		/// origin does not follow later changes.
		/// </summary>
		private class DealDamageInfo
		{
			public Entity target;

			public Damage dam;

			public Pos position;
		}

		[Persist]
		private float minDelay;

		[Persist]
		private float maxDelay = 1.0f;

		[Persist]
		private float knockbackProbability;

		[Persist, EvilRequireComponent(typeof(Buff)), Description("One-Shot, self destroying buff to apply together with damage")]
		private EntityTemplate buffTemplate;


		protected override void Deal(Entity target, Damage dam)
		{
			float delay = RandomUtil.NextFloat(this.minDelay, this.maxDelay);
			DealDamageInfo info = new DealDamageInfo
			{
				target = target,
				dam = dam,
				position = this.Skill.Data.Position,
			};
			// A delay of 0 or less, e.g. both bounds at 0, hits synchronously.
			if (delay <= 0)
			{
				this.DoDealNow(info);
			}
			else
			{
				AI.Updater.AddTimedEvent(this.DelayedDealDamage, delay).Cookie = info;
			}
		}

		private void DoDealNow(DealDamageInfo info)
		{
			// The target may have been destroyed while the hit was pending.
			if (!info.target.IsValid())
			{
				return;
			}

			base.Deal(info.target, info.dam);
			if (this.buffTemplate != null)
			{
				Entity buffEntity = this.Entity.BeginCreate(this.buffTemplate);
				Buff buff = buffEntity.Cmp<Buff>();
				buff.Caster = this.Skill.Master;
				// Only Auto buffs get the damaged entity as target.
				if (buff.BuffTargetEntity == Buff.BuffTargetEntityEn.Auto)
				{
					buff.AddTarget(info.target);
				}
				World.EndCreate(buffEntity);
			}
			// Rolled separately for each hit.
			if (RandomUtil.NextChance(this.knockbackProbability))
			{
				ServerNavAgent na = info.target.Cmp<ServerNavAgent>();
				if (na != null)
				{
					// Uses the position captured when the hit was queued.
					na.Knockback(info.position, 0.1f, 0);
				}
			}
		}

		private void DelayedDealDamage(float timeLeft, Seltalia.Shared.Updater.TimedEvent timedEvent)
		{
			// Nothing in this class cancels pending events, so this check drops hits whose skill
			// no longer exists.
			if (!this.Skill.IsValid())
			{
				return; // skill vanished
			}

			this.DoDealNow((DealDamageInfo)timedEvent.Cookie);
		}
	}
}
