/*
 * Marks an entity as something an Interactor can walk up to and use. InteractDistance sets how
 * close it must come. InteractWith raises InteractedWith with the interactor and this component
 * for subscribers to act on.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	[EvilRequireComponent(typeof(Location))]
	public class Interactable : IComponent, IComponentSynch, IValidatableObject
	{
        public delegate void InteractedWithFn(Interactor interactor, Interactable interactedWith);
		[EditorRadius("1,0,1")]
		[Persist]
		public float InteractDistance = 2.5f;

        [Persist, Constant, Synch]
        CursorEn cursor = CursorEn.Teleport;

        public EventRegistrar<InteractedWithFn, Interactor, Interactable> InteractedWith {
            get { return new EventRegistrar<InteractedWithFn, Interactor, Interactable>(this, "InteractedWith"); }
        } 

		public Entity Entity		{
			get;
			private set;
		}

		public void InteractWith(Interactor whoInteracts)
		{
            InteractedWith.Raise(whoInteracts, this);
		}
	}
}
