/*
 * Turns a door entity into a blocker for unit paths by switching its CostFieldDoor on or off.
 * Clicks from the evil hand cycle the stored state, and UpdateOpenState recomputes blocking after
 * clicks, builds, deaths, revivals and activation changes. A newly created door registers those
 * callbacks and its cost field with its home region once. Every creation, including loaded doors,
 * adds the door to DoorManager and applies the current state. Dispose undoes the registrations and
 * makes rooms on the four neighbouring tiles refresh their wall efficiency.
 */
using System;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
	[AutoAddComponentAttribute(typeof(RDoorClient))]
	[AutoAddComponentAttribute(typeof(CostFieldDoor))]
	[EvilRequireComponent(typeof(Combat))]
	[EvilRequireComponent(typeof(Location))]
	public class Door :
		IDisposable,
		IComponent,
		IComponentCreationCallback,
		IComponentPriorized,
		IValidatableObject
	{
		[NonSerialized]
		Gimmick gimmick;

		[Synch, Persist]
		DoorStateEn state;

		[NonSerialized]
		CostFieldDoor costField;

		public ComponentCreationPriority ConstructionPriority
		{
			get { return ComponentCreationPriority.Door; }
		}

		public Entity Entity { get; private set; }

		public DoorStateEn State { get { return state; } }

		public bool EffectiveBlocked { get { return costField.Active; } }

		public EventRegistrar<EventManager.SenderOnly<Door>, Door> OnDoorStateChanged
		{
			get { return new EventRegistrar<EventManager.SenderOnly<Door>, Door>(this, "OnDoorStateChanged"); }
		}

		public void OnEndCreate(bool isNewCreated)
		{
			gimmick = Entity.Cmp<Gimmick>();

			costField = Entity.CmpOrAdd<CostFieldDoor>();

			if (isNewCreated)
			{
				if (gimmick != null && gimmick.IsHologram)
				{
					gimmick.OnBuild.Register0(UpdateOpenState);
				}

				Entity.Combat.Died.Register0(UpdateOpenState);
				Entity.Combat.Revived.Register0(UpdateOpenState);

				var interactable = Entity.Cmp<EvilHandInteractable>();
				if (interactable != null)
					interactable.OnClicked.Register(ToggleOpenState);

				Entity.Region.CostFieldUnitsInHomeRegion.Add(costField, true);

				if (gimmick != null)
				{
					gimmick.Deactivated.OnActivated.Register(UpdateOpenState);
					gimmick.Deactivated.OnDeactivated.Register(UpdateOpenState);
				}
			}

			DoorManager.Instance.AddDoor(this);

			UpdateOpenState();
		}

		void ToggleOpenState()
		{
			// Adds one to the enum's byte value and takes it modulo the number of values, so the
			// last state wraps back to byte value 0.
			state = (DoorStateEn)(((byte)state + 1) % Enum<DoorStateEn>.GetNumberOfValues());

			Dirty_Door.State(this, state);

			UpdateOpenState();
		}

		void UpdateOpenState()
		{
			// The door blocks only when all of these hold: the state is Locked, the entity is
			// alive, it is not a hologram, and the gimmick is not deactivated. Any other case
			// leaves it passable.
			bool open = state != DoorStateEn.Locked;

			if (!open && !Entity.Combat.Alive)
				open = true;

			if (!open && gimmick != null && gimmick.IsHologram)
				open = true;

			if (!open)
			{
				var gimmick = Entity.Cmp<Gimmick>();
				if (gimmick != null && gimmick.Deactivated)
					open = true;
			}

			bool newBlocked = !open;
			bool wasBlocked = costField.Active;

			costField.Active = newBlocked;

			// The event is raised only when the door actually changes between blocked and open.
			if (newBlocked != wasBlocked)
				OnDoorStateChanged.Raise(this);
		}

		public void Dispose()
		{
			costField.Active = false;

			Entity.Region.CostFieldUnitsInHomeRegion.Remove(costField, true);

			DoorManager.Instance.RemoveDoor(this);

			foreach (Tile tile in TileExtensionsServer.FourNeighbours(Entity.Location.Tile))
			{
				var room = Room.Get(tile);

				if (room != null)
					room.UpdateWallEfficiency();
			}
		}
	}
}
