/*
 * Decides whether a bed has a workplace free for a unit and lists the units currently in its
 * workplaces. Workplaces come from the entity's Workstation on first use and are cached. HasSpace
 * accepts a free workplace or one the unit already holds. When no healing worker is set and an
 * occupant has more than 1 health, it also accepts a unit with at most 1 health, or a null query.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Seltalia.Shared;


namespace Seltalia.Server
{
	/// <summary>
	/// Marks bed able to heal units standing here in the Hospital room.
	/// </summary>
	[RequireCanNotMove]
	public class HospitalBed : IComponent, IComponentCreationCallback, IValidatableObject
	{
		public Entity Entity { get; private set; }

		[NonSerialized]
		private List<Workplace> workplaces;

		[Synch]
		[Hidden]
		[Persist]
		[AllowNull]
		private Entity healingWorker;

		public Entity HealingWorker
		{
			get { return healingWorker; }
			set { ServerUtils.Set(this, 19217, ref healingWorker, value); }
		}


		[Persist]
		[AllowSceneViewOnlyTemplate]
		[RelativePosition(OnlyWhenNotPlaying = true)]
		public PosHead WorkerHealingPosition;

		public void OnEndCreate(bool isNewCreated)
		{
			InitWorkplaces();
			if (isNewCreated)
			{
				// Only on fresh creation is the stored relative position turned into a world
				// position, so it is not transformed a second time on later creations.
				WorkerHealingPosition = Entity.Location.location * WorkerHealingPosition;
			}
		}

		private void InitWorkplaces()
		{
			// The list is filled once and reused by HasSpace and GetPatients; later changes to the
			// workstation's workplaces are not picked up.
			if (workplaces == null)
				workplaces = Entity.Cmp<Workstation>().Workplaces.ToList();
		}

		public bool HasSpace(Entity forEntity)
		{
			InitWorkplaces();
			for (int i = 0; i < workplaces.Count; ++i)
			{
				if (workplaces[i].CurrentUnit == null || workplaces[i].CurrentUnit == forEntity)
					return true;

				if (HealingWorker == null && workplaces[i].CurrentUnit.Combat.Health > 1)
				{
					if (forEntity != null && forEntity.Combat.Health <= 1)
						return true;
					if (forEntity == null)
						return true;
				}
			}

			return false;
		}

		public IEnumerable<Entity> GetPatients()
		{
			InitWorkplaces();
			return workplaces.Select(w => w.CurrentUnit).Where(e => e != null);
		}
	}
}
