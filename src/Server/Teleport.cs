using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// Portal between regions. A unit that interacts with it, or is dropped into it, comes out at a
	/// free spot of the ExitArea around the Target portal.
	/// </summary>
	[EvilRequireComponent(typeof(Interactable))]
	public class Teleport : IComponent, IComponentCreationCallback, IValidatableObject
	{
		[Persist, AllowNull, Description("The portal the units come out of.")]
		public Teleport Target;

		[Persist, Description("Where around the target portal the units are placed.")]
		public ArcSlice ExitArea = ArcSlice.FromCircle(3f);

		[Persist, Description("A disabled portal takes nobody.")]
		public bool Enabled = true;

		public Entity Entity { get; private set; }

		public void OnEndCreate(bool isNewCreated)
		{
			if (isNewCreated)
				Entity.Interactable.InteractedWith.Register(OnInteractedWith);
		}

		void OnInteractedWith(Interactor interactor, Interactable interactedWith)
		{
			if (IsUsableBy(interactor.Entity.Owner))
				DoTeleport(interactor.Entity);
		}

		/// <summary>
		/// Usable while enabled and linked, for its own owner, its allies, and by anyone when the portal
		/// has no player owner.
		/// </summary>
		public bool IsUsableBy(OwnerEn owner)
		{
			if (!Enabled || !Target.IsValid())
				return false;
			OwnerEn mine = Entity.Owner;
			if (mine == OwnerEn.Invalid || mine == OwnerEn.NeutralPlayer16 || mine == owner)
				return true;
			AllianceEn alliance = PlayerStats.GetAlliance(mine);
			return alliance != AllianceEn.None && alliance == PlayerStats.GetAlliance(owner);
		}

		public void DoTeleport(Entity unit)
		{
			if (!Target.IsValid() || unit.Location == null)
				return;
			PosHead exit = Target.Entity.Location.location;
			Pos spot = ExitArea.GetFreeSpot(unit.Owner, exit);
			unit.Location.SetLocationEx(new PosHead(spot, exit.Heading), true, true);
		}
	}
}
