namespace Seltalia.Server
{
	using System.Collections.Generic;
	using System.Linq;
	using Seltalia.Server;
	using Seltalia.Shared;

	/// <summary>
	/// Skill that deals damage every x seconds to all affected entites.
	/// </summary>
	[EvilRequireComponent(typeof(SkillEntitySelector))]
	public class SkillRepeatedDamage : SkillComponent, ISkillCooldownProvider, ISkillTotalDamageProvider, ISkillHasLoca
	{
		[Persist]
		private Damage damage;

		[Persist, OwnChild]
		private EntityTemplate buff;

		[Persist]
		private float cooldown;

		[Persist] [Hidden]
		private HashSet<Buff> buffs = new HashSet<Buff>();


		/// <summary>
		/// Calculates the used damage with all improvements in effect.
		/// </summary>
		Damage ISkillTotalDamageProvider.ApproximatelyTotalDamage
		{
			get
			{
				// Cooldown must be accounted for because of how damage-based skill rating works:
				// The skill rating expects the damage of this skill not to depend on the cooldown,
				// therefore we apply a dps scaling.
				return this.damage * (Attack.GetDamageFactor(this.Skill.Master) * this.EffectiveCooldown);
			}
		}


		#region Loca
		private static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
		{
			yield return SkillLocaEffect.GetDamage(Loca.buff_damage_factor, ComponentUtilsServer.GetDefaultValue<Damage>(c, "Damage"));
			yield return SkillLocaEffect.Get(SkillLocaPrio.Cooldown, Loca.buff_cooldown, ComponentUtilsServer.GetDefaultValue<float>(c, "Cooldown"), BuffManipulator.Set, SkillLocaTypeEn.Cooldown);
			foreach (SkillLocaEffect s in RtsSkillItem.BuildLoca(ComponentUtilsServer.GetDefaultValue<EntityTemplate>(c, "Buff")))
			{
				yield return s;
			}
		}
		#endregion


		public float EffectiveCooldown
		{
			// Scaled by the caster's cooldown factor. The timer itself uses the raw cooldown.
			get { return this.cooldown * Attack.GetCooldownFactor(this.Skill.Master); }
		}

		public float CooldownRemaining
		{
			// Always zero, so this never reports a pending cooldown.
			get { return 0f; }
		}

		public override void OnEntityAffected(Entity target)
		{
			// only start repeated damage timer when first entity is placed under affected area
			if (this.Skill.affectedEntities != null && this.Skill.affectedEntities.Count() == 1)
			{
				AI.Updater.AddPeriodicEvent(this.OnDoDamage, this.cooldown);

				// deal damage immediately without waiting for first tick
				this.DoDamage();
			}
		}

		// AI.Updater Callback
		private void OnDoDamage(float timeLeft, Seltalia.Shared.Updater.TimedEvent timedEvent)
		{
			// Setting Interval to 0 ends the periodic event.
			if (this.Skill.affectedEntities == null
				|| this.Skill.affectedEntities.Count == 0)
			{
				// no entities in affected area, stop timer
				timedEvent.Interval = 0f;
				return;
			}

			this.DoDamage();
		}

		private void DoDamage()
		{
			// Copied into an array because ReceiveDamage or buff creation can change the affected
			// set during the loop.
			Entity[] affectedEntities = this.Skill.affectedEntities.ToArray();
			for (int i = 0; i < affectedEntities.Length; ++i)
			{
				Entity entity = affectedEntities[i];
				if (!entity.IsValid())
				{
					continue;
				}
				// Damage comes from the skill's own Combat with the raw damage value, without the
				// caster's damage factor.
				if (entity.Combat != null)
				{
					entity.Combat.ReceiveDamage(this.Skill.Combat, this.damage);
				}
				if (this.buff != null)
				{
					// Each tick adds a new buff to every affected unit. All of them stay tracked
					// until OnEnd.
					Entity buffEntity = this.Entity.BeginCreateChild(this.buff, false);
					Buff cBuff = buffEntity.Cmp<Buff>();
					cBuff.Caster = this.Skill.Master;
					cBuff.AddTarget(entity);
					World.EndCreate(buffEntity);
					this.buffs.Add(cBuff);
				}
			}
		}

		public override void OnEnd()
		{
			// stop repeated damage timer when skill ends
			AI.Updater.RemoveEvent(this.OnDoDamage);
			foreach (Buff buff in this.buffs)
			{
				if (buff.IsValid())
				{
					World.Destroy(buff);
				}
			}
			this.buffs.Clear();
		}
	}
}
