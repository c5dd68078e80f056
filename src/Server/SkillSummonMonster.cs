using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// Summons a monster at the skill's target position when the effect starts. The summon belongs
	/// to the caster and is bound to it through SummonedMonster.
	/// </summary>
	public class SkillSummonMonster : SkillComponent
	{
		[Persist, NoAllowNull, EvilRequireComponent(typeof(Location))]
		public EntityTemplate summon;

		/// <summary>
		/// Raised with the new summon before its EndCreate, so listeners can still change it.
		/// </summary>
		public EventRegistrar<EventManager.SenderOnly<Entity>, Entity> OnSummonPreCreate
		{
			get { return new EventRegistrar<EventManager.SenderOnly<Entity>, Entity>(this, "OnSummonPreCreate"); }
		}

		public override void OnStartEffect()
		{
			if (summon == null)
				return;
			Entity newMonster = Skill.Master.BeginCreate(summon);
			newMonster.Location.location = new PosHead(Skill.Data.Position, Skill.Master.Location.Heading);
			SummonedMonster summoned = newMonster.Cmp<SummonedMonster>();
			if (summoned != null)
				summoned.Master = Skill.Master;
			OnSummonPreCreate.Raise(newMonster);
			World.EndCreate(newMonster);
		}
	}
}
