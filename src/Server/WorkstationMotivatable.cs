/*
 * Holds the motivator assigned to a workstation and exposes the units working at the entity's
 * Workstation component.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class WorkstationMotivatable : IComponent
	{
		[Persist]
		[Hidden]
		public MonsterMotivator Motivator;

		public Entity Entity
		{
			get;
			private set;
		}

		public IEnumerable<Entity> WorkingUnits
		{
			get
			{
				return Entity.Cmp<Workstation>().GetWorkingUnits();
			}
		}
	}
}
