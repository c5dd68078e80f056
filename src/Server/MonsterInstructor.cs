/*
 * Component for a training station that may need a worker sacrificed before it becomes active.
 * When NeedsActivationWithWorker is set, new instances offer nearby creatures that can be
 * sacrificed as evil hand targets. Accepting one starts that creature's sacrifice toward this
 * instructor.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	[EvilRequireComponent(typeof(Location))]
	public class MonsterInstructor : IComponent, IComponentCreationCallback
	{
		[Persist]
		[Constant]
		public bool NeedsActivationWithWorker;

		[OwnChild]
		[EvilRequireComponent(typeof(Skill))]
		[Persist]
		[AllowNull]
		public EntityTemplate KillWorkerSkill;
	
		[OwnChild]
		[EvilRequireComponent(typeof(Skill))]
		[Persist]
		[AllowNull]
		public EntityTemplate ActivationWorkerSkill;

		[Persist]
		[Constant]
		public float XpTrainingPerSecond;

		[AllowNull]
		[Persist]
		[Hidden]
		[Synch]
		private MonsterTraining trainee;

		public Entity Entity
		{
			get;
			private set;
		}

		[BuffableAttribute]
		public bool EffectiveIsActive
		{
			get
			{
				return !NeedsActivationWithWorker || isActive;
			}
			set
			{
				if (!NeedsActivationWithWorker)
				{
					return;
				}

				this.SynchSet(value, ref isActive);
			}
		}

		[Synch]
		[Persist]
		[Hidden]
		private bool isActive;

		[Hidden]
		[Persist]
		public float CanBeAutomaticallyReservedAt;

		public MonsterTraining Trainee { get { return trainee; } set { this.SynchSet(value, ref trainee); } }

		public void OnEndCreate(bool isNewCreated)
		{
			if (isNewCreated)
			{
				if (NeedsActivationWithWorker)
				{
					EvilInterestGenerator evilInterestGenerator = Entity.CmpOrAdd<EvilInterestGenerator>();
					evilInterestGenerator.DecideEvilInterestFor.Register(OnDecideEvilInterest);
				}
			}
		}

		private void OnDecideEvilInterest(Entity entity, EvilHandPickup.DecideEvilInterest decider)
		{
			float dist = entity.Location.Position.Distance(Entity.Location.Position);
			// The radius is 1.5 times the usual one, so a limit of 8 accepts creatures up to 12
			// away.
			if (dist > Constants.Instance.EvilInterestDistance * 1.5f)
			{
				return;
			}

			SacrificeToActivateMonsterInstructor sacrifice = entity.Cmp<SacrificeToActivateMonsterInstructor>();
			// Creatures that are already sacrificing are not offered again.
			if (sacrifice != null && !sacrifice.Sacrifice)
			{
				decider.Register(dist, entity, delegate(Entity e)
				{
					sacrifice.StartSacrificing(this);
				}, Entity);
			}
		}
	}
}
