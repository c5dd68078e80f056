/*
 * Handles mouse input while the dungeon view is active. A left release picks up an object, or
 * selects units when Shift is held or an enemy is under the cursor, or otherwise selects the room
 * under the floor tile. A right release fires right-click interactables, runs the back action, or
 * drops what is carried. Holding right with several objects starts a timer that UpdateMode uses to
 * drop them one after another. enemyIsNear is refreshed on mouse move and mode changes and is
 * passed on to the hand's sage controller.
 */
using UnityEngine;

using Seltalia.Shared;

namespace Seltalia.Client
{
	/// <summary>
	/// This input mode operates when in dungeon room allocation mode.
	/// </summary>
	public class DungeonInputMode : GameInputMode
	{
		private RoomClient selectedRoom;
		/// <summary>
		/// Zero means no repeated drop is pending; otherwise it holds the Time.time at which the
		/// next drop happens.
		/// </summary>
		private float nextDropTime;
		private bool enemyIsNear;
		public bool DetailInfoInDungeonShown;

		/// <summary>
		/// Example: a right press at t=10 with three carried objects sets nextDropTime to 10.2, so
		/// holding the button drops at 10.2, 10.4 and so on.
		/// </summary>
		public float multiDropInterval = 0.2f;	// in seconds


		public event System.Action<RoomClient> OnSelectedRoomChanged;

		public RoomClient SelectedRoom
		{
			get { return selectedRoom; }
			// The setter raises OnSelectedRoomChanged on every assignment, even when the same room
			// is assigned again.
			set { SelectRoom(value); }
		}

		private void SelectRoom(RoomClient room)
		{
			selectedRoom = room;
			if (OnSelectedRoomChanged != null)
				OnSelectedRoomChanged(room);
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			SelectedRoom = null;
		}

		public override void OnModeActiveChanged(bool modeActive)
		{
			base.OnModeActiveChanged(modeActive);
			if (EvilHand.MyHand != null)
				EvilHand.MyHand.SetVisible(modeActive);
			UpdateEnemyIsNear();
		}

		public override InputResult MouseButtonDown(MouseEventArgs e)
		{
			// The repeat timer starts only when more than one object is carried; releasing before
			// the interval clears it and drops a single object.
			if (e.Right && EvilHand.MyHand.CarriedObjects.Count > 1)
			{
				nextDropTime = Time.time + multiDropInterval;
			}
			// If an enemy is near, do nothing
			// but don't allow other modes to take over
			if (enemyIsNear && e.Left)
				return InputResult.Completed;

			// Returning Completed claims this press, so later modes do not receive it.
			if (EvilHand.MyHand.CanPickup(Picking.instance.selectableUnderMouse, true))
				return InputResult.Completed;

			return InputResult.Nothing;
		}
		

		public override InputResult MouseMove(MouseEventArgs e)
		{
			EvilHand.MyHand.SetInputPosition(e.positionVP);
			UpdateEnemyIsNear();

			return InputResult.Nothing;
		}


		private void UpdateEnemyIsNear()
		{
			GameObject selectable = Picking.instance.SelectableUnderMousePrecise;
			UnitClient unit = selectable != null ? selectable.GetComponent<UnitClient>() : null;
			// Any unit not owned by the local player counts as an enemy, and the same flag is
			// copied to the sage controller.
			enemyIsNear = unit != null && unit.Owner != OwnerClient.Myself;
			EvilHandSage_GameController sageController = EvilHand.MyHand != null ? EvilHand.MyHand.sageController : null;
			if (sageController != null)
				sageController.enemyIsNear = enemyIsNear;
		}


		public override InputResult MouseButtonUp(MouseEventArgs e)
		{
			if (EvilHand.MyHand.HandBlocked())
				return base.MouseButtonUp(e);
			if (e.Left)
			{
				// Holding Shift skips pickup, so a Shift-click always goes on to unit selection.
				if (!ShiftPressed() && EvilHand.MyHand.TryPickup())
				{
					if (SelectedRoom != null)
						SelectedRoom = null;
					IdleManagerClient.ResetIdle();
					return InputResult.Completed;
				}
				else if (EvilHand.MyHand.IsCarryingSomething())
				{
					return InputResult.Completed;
				}
				else
				{
					// If shift or enemy are near, do not select room
					if (ShiftPressed() || enemyIsNear)
					{
						if (SelectedRoom != null) SelectedRoom = null;
						
						// If shift is pressed, add unit to current selection
						bool toggle = DetailInfoInDungeonShown && ShiftPressed();
						// Toggling adds to the selection only when the clicked selectable has the
						// same ownership (mine or not mine) as every selected item; any mismatch
						// falls back to a plain select.
						if (toggle && RTSControl.Instance.Selection.Count > 0)
						{
							GameObject selectable = Picking.instance.SelectableUnderMousePrecise;
							Selectable selected = selectable != null ? selectable.GetComponent<Selectable>() : null;
							if (selected != null)
							{
								var selectedByMe = (selected.Owner == OwnerClient.Myself);
								for (int i = 0; i < RTSControl.Instance.Selection.Count; i++)
								{
									var itemByMe = (RTSControl.Instance.Selection[i].Owner == OwnerClient.Myself);
									if (selectedByMe != itemByMe)
									{
										toggle = false;
										break;
									}
								}
							}
						}
						// Select Unit under Mouse
						RTSControl.Instance.SelectUnitUnderMouse(toggle);
						return InputResult.Completed;
					}

					SoundManager.PlaySound(EvilHand.MyHand.gameObject, "ui_click");

					// Find room under mouse
					RoomClient selectedRoom = RoomClient.Get(Picking.instance.tileFloorUnderMouse);

					// Disable selection of non allowed rooms
					if (selectedRoom != null && selectedRoom.RoomRemoteType == "NoRoomAllowed")
						selectedRoom = null;
					// Select New Room under mouse
					SelectedRoom = selectedRoom;
				}
                
				// After a room is selected, a left-click interactable under the hand may still
				// fire.
				return TryEvilHandInteractable(false);
			}
			else if (e.Right)
			{
				// Releasing the right button cancels any pending repeated drop.
				nextDropTime = 0f;
				if (!EvilHand.MyHand.IsCarryingSomething())
				{
					InputResult r;

					r = TryEvilHandInteractable(true);
					if (r != InputResult.Nothing)
						return r;

					r = ActionsProvider.BackAction();
					if (r != InputResult.Nothing)
						return r;

					// When nothing else used the right click, it only clears the room selection.
					SelectedRoom = null;
					return InputResult.Completed;
				}
				else if (EvilHand.MyHand.TryDrop())
				{
					IdleManagerClient.ResetIdle();
					return InputResult.Completed;
				}
			}
			return InputResult.Nothing;
		}

		public override void UpdateMode()
		{
			base.UpdateMode();

			if (nextDropTime > 0f && Time.time > nextDropTime)
			{
				// Adding the interval instead of using Time.time keeps a fixed cadence; the repeat
				// stops once TryDrop returns false.
				nextDropTime += multiDropInterval;
				if (EvilHand.MyHand.TryDrop())
					IdleManagerClient.ResetIdle();
				else
					nextDropTime = 0f;
			}
		}

		private InputResult TryEvilHandInteractable(bool rightClick)
		{
			if (!EvilHand.MyHand.IsCarryingSomething() && EvilHand.MyHand.pickupObjectUnderHand != null)
			{
				EvilHandInteractableClient evilHandInteractable = EvilHand.MyHand.pickupObjectUnderHand.GetComponent<EvilHandInteractableClient>();
				if (evilHandInteractable && evilHandInteractable.RightClick == rightClick && !evilHandInteractable.DisabledFromClient && OwnerClient.IsMine(evilHandInteractable))
				{
					// The hand position is sent to the server before the click is fired.
					EvilHand.MyHand.SynchPositionToServer();
					evilHandInteractable.FireClicked();
					return InputResult.Completed;
				}
			}
			return InputResult.Nothing;
		}


		public override InputResult UpdateActionVisualization()
		{
			if (EvilHand.MyHand.couldPickupObjectUnderHand && !EvilHand.MyHand.HandBlocked())
			{
				EvilHand.MyHand.SetRune(EvilHandRunes.Pickup);
				// The sage counts the hand as near for 0.2 s after the last frame that refreshes
				// this value.
				EvilHand.MyHand.sageController.evilHandIsNearUntil = Time.time + 0.2f;
				return InputResult.Completed;
			}
			else
			{
				EvilHand.MyHand.sageController.evilHandIsNearUntil = 0;
				return InputResult.Nothing;
			}
		}

	}

}
