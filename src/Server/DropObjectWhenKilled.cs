/*
 * Spawns loot from a template at most once. This happens when the entity dies, or, without Combat,
 * when the last member of its Raid dies. The loot is placed at the death position multiplied by
 * offset. It receives BounceAsideWhenCreated with this component's area, so it moves to a free
 * spot after creation.
 */
using Seltalia.Shared;

namespace Seltalia.Server 
{
    [EvilRequireComponent(typeof(Combat))]
    [EvilRequireComponent(typeof(Location))]
	public class DropObjectWhenKilled : IComponent, IComponentCreationCallback, IValidatableObject
    {
        [Persist] EntityTemplate dropLoot;
		[Persist] public PosHead offset;

		[Persist, Hidden]
		Pos dropPosition;
        [Persist] bool onlyOnce = true;

        [Persist,EditorRadius("1,1,1", Label="DropObjectWhenKilled")]
        public ArcSlice area = ArcSlice.FromCircle(3);

        #region IComponent
        public Entity Entity { get; private set; }
        #endregion

        #region IComponentCreationCallback Members

        public void OnEndCreate(bool isNewCreated)		{

			if(isNewCreated) {
				if(Entity.Combat!=null)
					Entity.Combat.Died.Register0(DoDrop);
				else {
					Raid raid = Entity.Cmp<Raid>();
					if(raid != null) raid.OnLastMemberDied.Register(OnLastRaidMemberDied);
				}
			}
		}

		private void OnLastRaidMemberDied(Combat lastMember) {
			// For raids the drop uses the last member's position. Otherwise dropPosition stays
			// Pos.Zero and the entity's own position is used.
			dropPosition = lastMember.Entity.Location.Position;
			DoDrop();
		}

		void DoDrop() {
            if (dropLoot != null) {
                Entity child = World.BeginCreate(dropLoot);
                Location newLocation = child.Location;
                if (newLocation != null) {
					newLocation.Position = dropPosition==Pos.Zero ? Entity.Location.Position : dropPosition;
					newLocation.location *= offset;
                }
                BounceAsideWhenCreated bounceAsideWhenCreated = child.CmpOrAdd<BounceAsideWhenCreated>();
                bounceAsideWhenCreated.dropArea = area;
                World.EndCreate(child);
                // Clearing the template makes any later call spawn nothing.
                dropLoot = null;
            }
        }

		#endregion
	}
}
