/*
 * Persists a representation version and reapplies it on creation, so a reloaded entity shows the
 * same visual representation.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class VisualRepresentationServer : IComponent, IComponentCreationCallback
	{
		[Persist]
		private int version;

		public Entity Entity { get; private set; }

		public void OnEndCreate(bool isNewCreated)
		{
			SetRepresentation(version);
		}

		public void SetRepresentation(int version)
		{
			this.version = version;

			RVisualRepresentationController.SetRepresentation(this, version);
		}
	}
}
