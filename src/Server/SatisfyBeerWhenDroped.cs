/*
 * Lets a held beer item be dropped for a thirsty creature. The nearest creature that wants a drink
 * within EvilInterestDistance is registered as a target. Once the drop finishes or the item is
 * destroyed, the chosen creature is given an evil interest in the beer manager's entity.
 */
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[EvilRequireComponent(typeof(EvilHandPickup))]
	public class SatisfyBeerWhenDroped : IComponent, IComponentCreationCallback
	{
		public Entity Entity
		{
			get;
			private set;
		}

		private MonsterDrinkBeer targetEvilInterest;

		public void OnEndCreate(bool isNewCreated)
		{
			if (isNewCreated)
			{
				Entity.Pickup.OnDecideEvilInterest.Register(OnDecideEvilInterest);
				Entity.Pickup.PutdownFinished.Register0(OnPutdownFinished);
				Entity.OnBeforeDestroyed.Register0(OnPutdownFinished);
			}
		}

		private void OnPutdownFinished()
		{
			if (targetEvilInterest != null)
			{
				targetEvilInterest.OnEvilInterest(Entity.GetManager<BeerManager>().Entity);
				CarriedTreasure cp = Entity.Cmp<CarriedTreasure>();
				if (cp != null)
				{
					// The carried amount becomes the barrel count, truncated toward zero, so 3.7
					// gives 3.
					targetEvilInterest.evilInterestBarrels = (int)cp.Current;
				}
			}

			targetEvilInterest = null;
		}

		private void OnDecideEvilInterest(EvilHandPickup.DecideEvilInterest d)
		{
			MonsterDrinkBeer closestBeer = BrainUtils.FindNearest(Entity, World.CmpList<MonsterDrinkBeer>(Entity.Owner).Where(WantsDrink));
			if (closestBeer != null)
			{
				float dist = Entity.Location.Position.Distance(closestBeer.Entity.Location.Position);
				if (dist < Constants.Instance.EvilInterestDistance)
				{
					d.Register(dist, closestBeer.Entity, OnEvilInterest);
				}
			}
		}

		private void OnEvilInterest(Entity e)
		{
			targetEvilInterest = e.Cmp<MonsterDrinkBeer>();
		}

		private bool WantsDrink(MonsterDrinkBeer m)
		{
			// A creature wants a drink if its thirst is at least 0.1 or it has taken damage.
			if (m.Data.Thirst < 0.1f && m.Combat.DamageTaken == 0f)
			{
				return false;
			}

			return true;
		}
	}
}
