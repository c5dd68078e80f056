/*
 * Moves an entity's shown position and heading toward the latest position the server reports,
 * rather than jumping there. SetServerPosition stores that target, picks a heading from the
 * movement flags and keeps a windowed estimate of speed. EvilUpdate then steps the location toward
 * the target at that speed each frame, turns it, and snaps it forward once it falls far behind.
 * During a knockback on the DraggableClient, the location is read from and written to that
 * component instead of the transform. The per-frame update stays registered only while IsMoving is
 * true, which turns false once the target is reached.
 */
using System;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	public class ClientNavAgent : EvilBehaviour, IEvilUpdate
	{
		private const float rotationSlerpTime = 1.5f;

		Pos serverPosition;
		Heading moveDirection;

		[SynchFrom(5648)]
		float maxSpeed;
		float currentSpeed;

		float lastServerPositionTime;
		float speedServerPosDiff;
		float speedServerTimeDiff;

		Transform transform;
		LookAtTarget lookAt;

		EvilHandPickupClient pickup;
		[SynchFromAttribute(56440)]
		MovementTypesEn movement;

		bool isMoving = true;
		[SynchFromAttribute(24400, false)]
		Transform resurrectingShrine;
		[SynchFromAttribute(10692, false)]
		Pos slapOrKnockbackVelocity;

		DraggableClient draggable;

		[NonSerialized]
		float targetHeight;
		[NonSerialized]
		bool teleportHeightOnce = true;

		public event Action<float> OnSetMovementSpeed;

		void IEvilUpdate.EvilUpdate()
		{
			// These early returns skip the frame but leave the update registered, so movement
			// resumes once the flag clears, the pickup ends or the shrine is cleared.
			if((movement & MovementTypesEn.Stopped) > 0)
			{
				return;
			}
			if(pickup != null && pickup.IsPickedUp)
			{
				return;
			}
			if(resurrectingShrine != null)
			{
				return;
			}
			OnSetMovementSpeed?.Invoke(currentSpeed);

			PosHead clientLocation = GetCurrentLocation();

			// An active look-at target replaces moveDirection each frame, and the rotation step
			// below is then skipped.
			if(lookAt != null && lookAt.IsLookingAtSomething)
			{
				moveDirection = lookAt.CurrentTargetHeading;
			}
			float speed = currentSpeed;

			if(draggable != null && draggable.IsKnockback)
			{
				// Knockback moves at a fixed 10 units per second, whatever the estimated speed.
				speed = 10;
			}

			clientLocation.Position = clientLocation.Position.MoveTowards(serverPosition, speed * Time.deltaTime);

			if(moveDirection.IsValid)
			{
				if(lookAt == null || !lookAt.IsLookingAtSomething)
				{
					clientLocation.Heading = RotateTowards(clientLocation.Heading, moveDirection, Time.deltaTime, maxSpeed);
				}
			}

			// 625 is 25 squared, so this snaps to the server position when the gap left after this
			// frame's step exceeds 25 units.
			if(clientLocation.Position.DistanceSq(serverPosition) > 625)
			{
				clientLocation.Position = serverPosition; //we get too far behind, teleport forward!
			}

			ApplyResultLocation(clientLocation);

			// Within 0.01 of the target the per-frame work stops until a new server position or a
			// teleport sets IsMoving again.
			if(clientLocation.Position.AlmostEquals(serverPosition, 0.01f))
			{
				IsMoving = false;
			}
		}

		private bool IsMoving
		{
			get { return this.isMoving; }
			// Register and unregister run only on a real change, so repeated assignments never
			// register the update twice.
			set
			{
				if(this.isMoving == value)
				{
					return;
				}
				this.isMoving = value;
				if(this.isMoving)
				{
					RegisterUpdate();
				}
				else
				{
					UnregisterUpdate();
				}
			}
		}

		protected override void EvilAwake()
		{
			base.EvilAwake();
			transform = base.transform;
			lookAt = GetComponent<LookAtTarget>();
			// The added Rigidbody is kinematic so physics does not push the object while its
			// transform is set directly.
			if(GetComponent<Rigidbody>() == null)
			{
				Rigidbody rigidBody = gameObject.AddComponent<Rigidbody>();
				rigidBody.isKinematic = true;
			}
			this.draggable = GetComponent<DraggableClient>();
			// Invalid keeps EvilUpdate from rotating until a heading is known.
			this.moveDirection = Heading.Invalid;
		}

		protected override void EvilStart()
		{
			base.EvilStart();
			pickup = GetComponent<EvilHandPickupClient>();
			var entityReference = GetComponent<EntityReference>();
			if(entityReference != null)
			{
				entityReference.OnTeleported += OnTeleported;
			}
			else
			{
				this.Fail("Missing an EntityReference. ClientNavAgent needs a server component or must be disabled directly after creation.");
			}

			// Starting the target at the current position means the first updates do not move the
			// object.
			this.serverPosition = transform.position.ToPos();

			this.IsMoving = true;
		}

		public void SetPredictedServerPosition(Pos newPosition)
		{
			// Forces the next SetPosHead to snap the height instead of easing toward it.
			this.teleportHeightOnce = true;
			SetServerPosition(newPosition);
		}

		[SynchFromAttribute(23190)]
		public void SetServerPosition(Pos newPosition)
		{
			// Taken before serverPosition is overwritten; it feeds both the running heading and
			// the speed estimate.
			Pos diff = newPosition - this.serverPosition; //in case of a slap, we don't want to move forward, so save this
			if(newPosition != this.serverPosition)
			{
				bool runs = (this.movement & MovementTypesEn.Runs) != 0;
				bool swims = (this.movement & MovementTypesEn.Swims) != 0;
				// With neither flag set the previous heading is kept.
				if(runs || swims)
				{
					//set heading to the direction we want to go
					if(swims && !runs)
					{
						// Swimming alone faces along the vector from the new position toward the
						// camera.
						moveDirection = (GodsCamera.instance.transform.position.ToPos() - newPosition).ToHeading();
					}
					else
					{
						moveDirection = diff.ToHeading();
					}
				}
			}

			//see how fast we are averaged across frames
			if(lastServerPositionTime != 0 && lastServerPositionTime < ServerTime.time)
			{
				// Skipped when lastServerPositionTime is zero (first update, or after a movement
				// or max speed change) or server time has not advanced. Distance and time add up
				// until the window passes 0.5 s: two updates 0.3 s apart moving 1.2 units each
				// give 1.2/0.3 = 4 with too short a window, then 2.4/0.6 = 4, which becomes
				// currentSpeed.
				float diffDistance = diff.Length;
				float diffTime = ServerTime.time - lastServerPositionTime;
				speedServerPosDiff += diffDistance;
				speedServerTimeDiff += diffTime;

				float speed = speedServerPosDiff / speedServerTimeDiff;
				// Both sums are cleared, so the 0.5 s check below fails and the outlier speed is
				// not applied.
				if(speed > 50) //some random value that will fix itself in a second, sudden changes in speed might mean that the server speed value and the client prediction are messed up
				{
					speedServerPosDiff = 0;
					speedServerTimeDiff = 0;
				}

				//collect time
				if(speedServerTimeDiff > 0.5f)
				{
					currentSpeed = MathEx.Max(speed, 0.4f); //0.4f because of intermittend network latencies
					speedServerPosDiff = 0;
					speedServerTimeDiff = 0;
				}
			}

			this.lastServerPositionTime = ServerTime.time;

			this.serverPosition = newPosition;
			this.IsMoving = true;
		}

		[SynchFrom(5648)]
		[SynchFromAttribute(56440)]
		private void OnMovementOrMaxSpeedChanged()
		{
			// Zeroing the time makes the next SetServerPosition skip its speed sample, so no
			// window spans the change; maxSpeed is used until a new window completes.
			lastServerPositionTime = 0;
			currentSpeed = maxSpeed;
		}

		[SynchFromAttribute(56440)]
		private void OnMovementChanged(MovementTypesEn oldValue, MovementTypesEn newValue)
		{
			if(oldValue == newValue)
			{
				return;
			}
			// Only a change of the Floating flag matters: gaining it starts a knockback, adding a
			// DraggableClient if missing, and losing it ends one.
			bool oldFloating = (oldValue & MovementTypesEn.Floating) > 0;
			bool newFloating = (newValue & MovementTypesEn.Floating) > 0;
			if(oldFloating != newFloating)
			{
				if(newFloating)
				{
					if(draggable == null)
					{
						draggable = UtilsClient.GetOrAddComponent<DraggableClient>(this);
					}
					if(draggable != null)
					{
						draggable.StartKnockback();
					}
				}
				else
				{
					if(draggable != null)
					{
						draggable.EndKnockback();
					}
				}
			}
		}

		[RPCTarget]
		public void SetArrivalHeading(Heading heading)
		{
			this.moveDirection = heading;
		}

		void OnTeleported()
		{
			// The current transform becomes both the target and the heading source, and the height
			// snaps on the next SetPosHead.
			this.serverPosition = transform.position.ToPos();
			this.IsMoving = true;
			this.moveDirection = transform.rotation.ToHeading();
			this.teleportHeightOnce = true;
		}

		PosHead GetCurrentLocation()
		{
			// During knockback the position comes from the DraggableClient while the heading still
			// comes from the transform.
			if(draggable != null && draggable.IsKnockback)
			{
				PosHead location = new PosHead(draggable.GetCurrentKnockbackPosition(), transform.rotation.ToHeading());
				return location;
			}
			return transform.GetPosHead();
		}

		void ApplyResultLocation(PosHead clientLocation)
		{
			if(draggable != null && draggable.IsKnockback)
			{
				// The knockback velocity is handed over with the stepped location so the
				// DraggableClient applies the result itself.
				draggable.UpdateKnockback(new PosHead(clientLocation.Position, clientLocation.Heading), slapOrKnockbackVelocity);
			}
			else
			{
				SetPosHead(clientLocation);
			}
		}

		public void SetPosHead(PosHead posHead)
		{
			// Ground height is sampled only when x or z changed or a snap is pending; otherwise
			// the stored targetHeight is reused.
			bool samePlanarPosition = Mathf.Approximately(transform.position.x, posHead.Position.X) && Mathf.Approximately(transform.position.z, posHead.Position.Z);
			if(!samePlanarPosition || teleportHeightOnce)
			{
				Vector3 groundPosition = posHead.Position.ToVector3Ground();
				targetHeight = groundPosition.y;
				// The current y is kept here so height can ease separately below.
				transform.position = new Vector3(groundPosition.x, transform.position.y, groundPosition.z);
			}

			if(!Mathf.Approximately(targetHeight, transform.position.y))
			{
				Vector3 position = transform.position;
				// Gaps above 0.5 close at once; smaller ones close by deltaTime*10 of the gap per
				// frame, about one sixth at 60 frames per second.
				float heightLerp = Mathf.Abs(targetHeight - position.y) > 0.5f ? 1f : Time.deltaTime * 10f;
				position.y = Mathf.Lerp(position.y, targetHeight, heightLerp);
				transform.position = position;
			}

			if(teleportHeightOnce)
			{
				teleportHeightOnce = false;
				transform.position = new Vector3(transform.position.x, targetHeight, transform.position.z);
			}

			if(!Mathf.Approximately(transform.rotation.ToHeading().Angle, posHead.Heading.Angle))
			{
				transform.rotation = posHead.Heading.ToQuaternion();
			}
		}

		/// <summary>
		/// A maxSpeed at or below zero becomes 3.5 and anything above 5 becomes 5; the slerp
		/// fraction is 1.5 * maxSpeed * dt clamped to 0..1, so maxSpeed 4 and dt 0.02 cover 0.12 of
		/// the remaining turn.
		/// </summary>
		public static Heading RotateTowards(Heading current, Heading target, float dt, float maxSpeed = 3.5f)
		{
			if(maxSpeed <= 0)
			{
				maxSpeed = 3.5f;
			}

			if(maxSpeed > 5)
			{
				maxSpeed = 5;
			}

			return Heading.Slerp(current, target, MathEx.Clamp(rotationSlerpTime * maxSpeed * dt, 0, 1));
		}
	}
}
