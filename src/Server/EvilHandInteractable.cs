/*
 * Server side of an entity the player can click. The Click RPC checks that the calling player owns
 * the entity, then raises this instance's OnClicked and the static OnInteracted with the entity. A
 * click from any other owner only logs a warning.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	[AutoAddComponent(typeof (REvilHandInteractableClient))]
	public class EvilHandInteractable : Logging, IComponent
	{
		[Constant] [Persist] [Synch] bool rightClick;

		public Entity    Entity { get; private set; }

		public EventRegistrar OnClicked { get { return new EventRegistrar(this, "OnClicked"); } }
		public static EventRegistrar<EventManager.SenderOnly<Entity>, Entity> OnInteracted { get { return new EventRegistrar<EventManager.SenderOnly<Entity>, Entity>(null, "OnInteracted"); } }

		[RPCTarget]
		void Click( Player player )
		{
			if(player.Owner == Entity.Owner)
			{
				EventRegistrar ev = OnClicked;
				ev.Raise();
				EventRegistrar<EventManager.SenderOnly<Entity>, Entity> ev2 = OnInteracted;
				ev2.Raise(Entity);
			}
			else Warn("Puny attempt of cheating... someone clicked an unowned interactable.");
		}
	}
}
