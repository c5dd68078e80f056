/*
 * Keeps the VisualRepresentationController on the same object in step with the synced alive flag,
 * switching to the Dead representation once alive becomes false.
 */
using Seltalia.Shared;

namespace Seltalia.Client
{
	/// <summary>
	/// Switches the visual representation when the object dies
	/// </summary>
	[VisualRepresentationLabel(typeof(VisualControllerActiveDead))]
	public class ChangeRepresentationOnDie : EvilBehaviour, ISynchDataUpdate
	{
		public enum VisualControllerActiveDead
		{
			Active,
			Dead,
		}
		
		[SynchFrom(Synch.Combat.Alive, false)]
		private bool alive = true;

		protected VisualRepresentationController controller;
		
		protected override void EvilAwake()
		{
			base.EvilAwake();
			controller = GetComponent<VisualRepresentationController>();
		}
		
		public virtual void OnAfterPropertySynch()
		{
			// The enum cast gives 0 for Active and 1 for Dead; nothing happens if EvilAwake found
			// no controller.
			if (controller)
				controller.SetRepresentation((int)(alive ? VisualControllerActiveDead.Active : VisualControllerActiveDead.Dead));
		}
	}
}
