/*
 * Turns each affected entity into a buff. It instantiates the buff template, preferring an inner
 * "Buff" child of the skill's own template over the field. It sets the caster and, for
 * Auto-targeted buffs, the target, then records the buff in a set. When an entity stops being
 * affected or the skill ends, whenSkillEnds decides which recorded buffs get destroyed.
 * IsApplicable is a hook for subclasses.
 */
namespace Seltalia.Server
{
	using System.Collections.Generic;
	using System.Linq;
	using Seltalia.Server;
	using Seltalia.Shared;

	[EvilRequireComponent(typeof(SkillEntitySelector))]
	public class SkillBuff : SkillComponent, ISkillHasLoca
	{
		/// <summary>
		/// Auto removes buffs with negative duration, RemoveBuff removes every recorded buff, and
		/// KeepBuff removes none.
		/// </summary>
		public enum BuffRemoval
		{
			Auto,
			RemoveBuff,
			KeepBuff,
		}

		[AllowNew(AssetNameHint = "Buff", AssetFolder = "Assets/Templates/Misc/Buffs"), AllowInplace]
		[Persist, Description("An buffing effect on the skill target."), AllowNull, HiddenIf("BuffTemplate"), EvilRequireComponent(typeof(Buff))]
		private EntityTemplate buffTemplate;

		[Persist, Hidden, Description("What happens to the buff when the skill ends? 'Auto' will remove buffs with Duration < 0")]
		private BuffRemoval whenSkillEnds;

		/// <summary>
		/// Buffs created by this component, so they can be found again when removing.
		/// </summary>
		[Persist, Hidden]
		private HashSet<Buff> buffs = new HashSet<Buff>();


		#region Loca
		/// <summary>
		/// Builds localized effect entries from the component template's own "Buff" child if
		/// present, else from the default BuffTemplate value, else returns none.
		/// </summary>
		private static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
		{
			EntityTemplate buffTemplate = c.Template;
			if (buffTemplate != null && buffTemplate.Child("Buff") != null)
			{
				return RtsSkillItem.BuildLoca(buffTemplate.Child("Buff"));
			}
			buffTemplate = ComponentUtilsServer.GetDefaultValue<EntityTemplate>(c, "BuffTemplate");
			if (buffTemplate != null)
			{
				return RtsSkillItem.BuildLoca(buffTemplate);
			}
			return EvilEnumerable.Empty<SkillLocaEffect>();
		}
		#endregion


		/// <summary>
		/// Field first, then inner child: the reverse of the priority used by OnEntityAffected and
		/// OnEntityUnaffected.
		/// </summary>
		public EntityTemplate GetBuffTemplate()
		{
			return this.buffTemplate ?? this.Entity.Template.Child("Buff");
		}

		public override void OnEntityAffected(Entity target)
		{
			// Load inner template, if exists; or fallback
			EntityTemplate template = this.Entity.Template.Child("Buff") ?? this.buffTemplate;
			// We create this buff as a child of our own skill, if it entered via the inner child template
			Entity instantiationOfTemplate = (template != this.buffTemplate) ? this.Entity.BeginCreateChild(template, false) : this.Entity.BeginCreate(template);
			Buff buff = instantiationOfTemplate.Cmp<Buff>();
			buff.Caster = this.Skill.Master;
			// Only Auto buffs get the affected entity as target; other target modes are created
			// without it.
			if (buff.BuffTargetEntity == Buff.BuffTargetEntityEn.Auto)
			{
				buff.AddTarget(target);
				this.Log("Add Buff {0} to {1}", template, target);
			}
			else
			{
				this.Log("Create Buff {0} because affected entity {1}", template, target);
			}
			// EndCreate comes after Caster and target are set, so the buff is finished with them
			// in place.
			World.EndCreate(instantiationOfTemplate);
			// Recorded so OnEntityUnaffected and OnEnd can find and destroy it.
			this.buffs.Add(buff);
		}

		/// <summary>
		/// KeepBuff removes nothing. Otherwise removal happens under RemoveBuff, or under Auto when
		/// the template's default Duration is negative, e.g. -1.
		/// </summary>
		public override void OnEntityUnaffected(Entity target)
		{
			if (this.whenSkillEnds == BuffRemoval.KeepBuff)
			{
				return;
			}
			EntityTemplate template = this.Entity.Template.Child("Buff") ?? this.buffTemplate;
			if (this.whenSkillEnds == BuffRemoval.RemoveBuff || ComponentUtilsServer.GetDefaultValue<float>(template.Cmp<Buff>(), "Duration") < 0)
			{
				foreach (Buff buff in this.buffs)
				{
					if (buff != null && buff.HasTarget(target))
					{
						this.Log("Remove Buff {0} from {1}", buff, target);
						// Only the first recorded buff with this target is removed; returning
						// right after Remove also stops the foreach from continuing over the
						// changed set.
						this.buffs.Remove(buff);
						World.Destroy(buff);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Auto destroys only buffs whose current Duration is negative, RemoveBuff destroys all,
		/// and KeepBuff destroys none; the set is cleared in every case.
		/// </summary>
		public override void OnEnd()
		{
			if (this.whenSkillEnds == BuffRemoval.RemoveBuff || this.whenSkillEnds == BuffRemoval.Auto)
			{
				foreach (Buff buff in this.buffs)
				{
					if (buff != null)
					{
						if (this.whenSkillEnds == BuffRemoval.RemoveBuff || buff.Duration < 0)
						{
							World.Destroy(buff);
						}
					}
				}
			}
			this.buffs.Clear();
		}

		/// <summary>
		/// Gate for subclasses; the base always allows buffing.
		/// </summary>
		public virtual bool IsApplicable()
		{
			return true;
		}
	}
}
