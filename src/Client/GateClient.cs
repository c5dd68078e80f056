/*
 * Pushes the synchronized lock state and the open-when-unlocked flag into a child door animation
 * controller at start and again when the lock state changes. Once the gate is unlocked it can also
 * switch the visual representation to index 1.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
[VisualRepresentationLabel(typeof(ChangeRepresentationOnDie.VisualControllerActiveDead))]
public class GateClient : EvilBehaviour
{
	[SynchFrom(54633)]
	private bool alwaysVisualizeOpenWhenUnlocked;
	
	[SynchFrom(13709)]
	private LockedEn locked;

	private DoorSage_GameController controller;

	public bool setDiedRepresentationWhenUnlocked;

	protected override void EvilStart()
	{
		base.EvilStart();
		// The controller is looked up once and cached; if none is found, nothing is applied.
		if (controller == null)
		{
			controller = GetComponentInChildren<DoorSage_GameController> ();
			if (controller == null)
			{
				return;
			}
		}
		controller.alwaysOpenWhenUnlocked = alwaysVisualizeOpenWhenUnlocked;
		controller.Locked = locked;
		if (setDiedRepresentationWhenUnlocked && locked == LockedEn.Unlocked)
		{
			var visualizer = GetComponent<VisualRepresentationController> ();
			if (visualizer)
			{
				visualizer.SetRepresentation (1);
			}
		}
	}

	[SynchFrom(13709)]
	private void OnLockedChanged ()
	{
		Start ();
	}
}
}
