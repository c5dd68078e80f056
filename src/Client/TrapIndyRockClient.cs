/*
 * Drives the client side of a rolling rock trap from server-synchronised state. Each update moves
 * the rock along its heading by speed times frame time and spins a child root by the matching roll
 * angle. While drift from the synchronised server position is large, it also pulls the rock
 * halfway back, with hysteresis. Units the server reports as inside are parented to the spinning
 * root, lose their health bar, navigation and controller components, and are eased into a random
 * pose; removed units get those components back. A collision stops updates and switches the visual
 * representation, and a master change informs the sage trap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
	[VisualRepresentationLabel( typeof( ChangeRepresentationOnDie.VisualControllerActiveDead ) )]
	class TrapIndyRockClient : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
	{
		// Synchronize speed.
		[SynchFrom( 37229 )]
		private bool moving;
		[SynchFrom( 43775 )]
		private bool collide;
		[SynchFrom( 10809 )]
		private Pos todoRemoveMeCurrentServerPos;
		private bool todoRemoveMeBackToServerPos;

		[SynchFrom( 5648 )]
		private float speed;

		// Local values 
		public string rotationRootName;
		public float radius;
		private Transform rotationRoot;
		private float circumference;

		public bool canBeSlapped = true;

		void IEvilUpdate . EvilUpdate()
		{
			// Once collided, the component disables itself, so movement and rolling stop unless it
			// is enabled again.
			if (collide)
			{
				enabled = false;
				return;
			}

			if (speed == 0 || !moving)
			{
				return;
			}

			float nextStep = speed * Time.deltaTime;

			if (rotationRoot != null)
			{
				// The roll angle in degrees is distance over circumference: speed 2, a 0.02 s
				// frame and radius 0.5 give 0.04 / 3.14 × 360 ≈ 4.6°.
				float rotation = nextStep / circumference * 360f;
				rotationRoot.Rotate(Vector3.right, rotation);
			}

			var currentPos = transform.position.ToPos();
			// A zero position on either side is treated as unknown and produces no correction.
			Pos delta = todoRemoveMeCurrentServerPos == Pos.Zero || currentPos == Pos.Zero ? Pos.Zero : todoRemoveMeCurrentServerPos - currentPos;
			float distToMySet = delta . LengthSq;
			// The squared thresholds give hysteresis: correction starts past 0.5 units of drift
			// and stops only below 0.1, so a drift of 0.3 keeps whichever state it already had.
			if (distToMySet > 0.5f * 0.5f)
			{
				todoRemoveMeBackToServerPos = true;
			}
			else if (distToMySet < 0.1f * 0.1f)
			{
				todoRemoveMeBackToServerPos = false;
			}

			// make up the movement.
			Pos next = currentPos + (Pos.Forward * nextStep).Rotate(transform.rotation.ToHeading());
			 
			if (todoRemoveMeBackToServerPos)
			{
				next = Pos.Lerp(todoRemoveMeCurrentServerPos, next, 0.5f);
			}

			transform.position = next.ToVector3Ground();
		}

		#region rotation on units inside
		[SynchFrom( 30348 )]
		private void OnUnitsInsideChanged(GameObject unit, CollectionChanged change)
		{
			if (unit == null)
			{
				return;
			}

			if (change == CollectionChanged.ItemAdded)
			{
				unitsInside.Add(unit);

				unit.transform.parent = rotationRoot;

				SetEnabled<HealthBarProvider>(unit, false);
				SetEnabled<ClientNavAgent>(unit, false);
				SetEnabled<SageController>(unit, false);

				StartCoroutine(SlerpToInside(unit.transform));
			}
			else if (change == CollectionChanged.ItemRemoved)
			{
				unit.transform.rotation = RandomUtil.Heading().ToQuaternion();

				SetEnabled<HealthBarProvider>(unit, true);
				SetEnabled<ClientNavAgent>(unit, true);
				SetEnabled<SageController>(unit, true);

				// Get into the correct container.
				unit.PutIntoContainer(GameObjectContainers.RuntimeObjects);
			}
		}

		private void SetEnabled<T>(GameObject unit, bool enabled) where T : MonoBehaviour
		{
			var comp = unit.GetComponent<T>();
			if (comp != null)
			{
				comp.enabled = enabled;
			}
		}

		[SerializeField]
		private float slerpInsideTime = 0.4f;

		private IEnumerator SlerpToInside(Transform target)
		{
			var targetRotation = UnityEngine.Random.rotationUniform;

			var common = new CommonBonePositionOffset();
			common.bone = RandomUtil.NextBool() ? CommonBones.SkillEffektTarget : CommonBones.Spine;

			var center = common.GetPosition(target.gameObject, CommonBones.SkillEffektTarget);
			// Negating the bone point's local position and then rotating it by the new rotation
			// places that bone at the rotation root's origin when scales are one, so the unit
			// hangs centred on the spinning root.
			Vector3 targetPosition = -target.InverseTransformPoint(center);
			//until now the targetPosition is in terms of the local space. 
			targetPosition = targetRotation * targetPosition;

			Quaternion startRotation = target.rotation;
			Vector3 startPosition = target.localPosition;

			var t = 0f;
			// The wait comes before each change, so the pose starts moving from the next frame;
			// with 0.4 s and 0.02 s frames the blend takes about 20 steps.
			while (t < 1f)
			{
				yield return null;

				// Breaks if target was destroyed.
				if (target == null)
				{
					break;
				}

				target.localRotation = Quaternion.Lerp(startRotation, targetRotation, t);
				target.localPosition = Vector3.Lerp(startPosition, targetPosition, t);

				t += Time.deltaTime / slerpInsideTime;
			}

		}

		private List<GameObject> unitsInside = new List<GameObject>();

		#endregion

		#region start
		protected override void EvilStart()
		{
			base.EvilStart();

			if (!string.IsNullOrEmpty(rotationRootName))
			{
				rotationRoot = transform.FindChildRecursive(rotationRootName);

				if (rotationRoot == null)
				{
					// A missing root disables the whole component, not just the rolling.
					enabled = false;
				}

				circumference = 2 * Mathf.PI * radius;
			}

			if(canBeSlapped)
			{
				// Requires an EvilHandInteractableClient on the same object whenever canBeSlapped
				// is set.
				GetComponent<EvilHandInteractableClient>().OnEvilHandInteractableBeforeServer += OnSlap;
			}
		}

		private void OnSlap()
		{
			EvilHand.MyHand.Slap();
		}
		#endregion

		#region new master
		[SynchFrom( 44182 )]
		void OnMasterChanged(GameObject trap) 
		{
			if (trap != null) 
			{
				var sage = trap.GetComponent<TrapIndySageClient>();
				if (sage != null) 
				{
					sage.OnNewRock(this.gameObject);
				}
			}
		}
		#endregion

		#region collide
		[SynchFrom( 43775 )]
		private void OnCollide(bool collide)
		{
			if(collide)
			{
				var rep = GetComponent<VisualRepresentationController>();
				// Representation 1 is used only when more than one representation exists.
				if(rep != null && rep.representations.Length>1)
				{
					rep.SetRepresentation(1);
				}
			}
		}
		#endregion

	    #region Update
	    EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater { get { return _Debug_Updater; } set { _Debug_Updater = value; } }
		#endregion
	}
}
