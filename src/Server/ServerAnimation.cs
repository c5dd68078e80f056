/*
 * Holds an entity's animation state for sync and persistence. Each setter goes through
 * ServerUtils.Set with its own fixed numeric key. Clips are picked from the world's
 * ServerAnimationData, using this entity's assignment id. Dragging another entity also toggles a
 * carrying slowdown on the Mover.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class ServerAnimation : IComponent, IComponentCreationCallback
	{
		//SYNCH OUTPUT
		[Synch]
		[Hidden]
		[Persist]
		private bool allowIdleAnimation;

		public bool AllowIdleAnimation
		{
			get { return allowIdleAnimation; }
			set { ServerUtils.Set(this, 23828, ref allowIdleAnimation, value); }
		}

		[Synch]
		[Hidden]
		[Persist]
		[AllowNull]
		private Entity currentAnimationPartner;

		[Synch]
		[Hidden]
		[Persist]
		private bool currentAnimationPartnerLookAt;

		private Entity CurrentAnimationPartner
		{
			get { return currentAnimationPartner; }
			set { ServerUtils.Set(this, 64656, ref currentAnimationPartner, value); }
		}

		private bool CurrentAnimationPartnerLookAt
		{
			get { return currentAnimationPartnerLookAt; }
			set { ServerUtils.Set(this, 57314, ref currentAnimationPartnerLookAt, value); }
		}

		/// <summary>
		/// Partner and look-at flag are set together through their setters.
		/// </summary>
		public void SetCurrentAnimationPartner(Entity partner, bool shouldLookAt)
		{
			CurrentAnimationPartner = partner;
			CurrentAnimationPartnerLookAt = shouldLookAt;
		}

		[Synch]
		[Persist]
		[Hidden]
		private Entity scriptLookAtTarget;

		public Entity ScriptLookAtTarget
		{
			get { return scriptLookAtTarget; }
			set { ServerUtils.Set(this, 34715, ref scriptLookAtTarget, value); }
		}

		[Synch]
		[Persist]
		[Hidden]
		private string specialAnimation;
		[Synch]
		[Persist]
		[Hidden]
		private bool specialAnimationOnce;

		public string SpecialAnimation
		{
			get { return specialAnimation; }
			set { ServerUtils.Set(this, 12760, ref specialAnimation, value); }
		}

		public bool SpecialAnimationOnce
		{
			get { return specialAnimationOnce; }
			set { ServerUtils.Set(this, 6265, ref specialAnimationOnce, value); }
		}

		public void SetSpecialAnimation(string animation, bool once = false)
		{
			SpecialAnimation = animation;
			SpecialAnimationOnce = once;
		}

		#region Animation Speed
		[Synch]
		[Persist]
		[Hidden]
		private float globalAnimationSpeed = 1.0f;

		[Buffable]
		[Multiplicative]
		public float GlobalAnimationSpeed
		{
			get { return globalAnimationSpeed; }
			// Near-zero and negative values snap to exactly 0, and values within 0.0001 of 1 snap
			// to 1. For example, -0.2 becomes 0 and 0.99995 becomes 1.
			set
			{
				var a = value;
				if (a < 0 || a.AlmostEquals(0.0f, 0.0001f))
					a = 0.0f;
				if (a.AlmostEquals(1.0f, 0.0001f))
					a = 1.0f;

				ServerUtils.Set(this, 58931, ref globalAnimationSpeed, a);
			}
		}

		#endregion
		[Constant]
		[Persist]
		private bool slowWhenTransporting = true;

		/// <summary>
		/// Chosen once at creation in OnEndCreate and then persisted.
		/// </summary>
		[Persist]
		[Synch]
		private string animationAssignmentId;

		[Persist]
		private string[] alternativeAnimationAssignmentIds;

		/// <summary>
		/// Returns null when either id is empty, the world lacks ServerAnimationData, or no
		/// variations are registered.
		/// </summary>
		public ServerAnimationClipInfo[] GetAnimationVariations(string animationId)
		{
			if (string.IsNullOrEmpty(animationAssignmentId) || string.IsNullOrEmpty(animationId))
				return null;

			var c = World.Cmp<ServerAnimationData>();

			if (c == null)
				return null;

			return c.GetVariations(animationAssignmentId, animationId);
		}

		public ServerAnimationClipInfo GetRandomAnimation(string animationId)
		{
			return GetRandomAnimation(animationId, true);
		}

		public ServerAnimationClipInfo GetRandomAnimation(string animationId, bool assertIfMissing)
		{
			var list = GetAnimationVariations(animationId);

			// The assertion is skipped when assertIfMissing is false, but a missing list still
			// returns null.
			LoggingBase<IComponent>.Assert(!assertIfMissing || (list != null && list.Length > 0), "Could not find '{0}' assignments.", animationId);
			if (list == null || list.Length == 0)
				return null;

			var randomizer = new ProbabilityRandomizer<ServerAnimationClipInfo>();

			// Weights become integers by scaling by 1000. For example, 0.25 becomes 250, and
			// anything under 0.0005 rounds to 0.
			foreach (var info in list)
				randomizer.Add((info.Weight * 1000).RoundToInt(), info);

			return randomizer.Next();
		}

		/// <summary>
		/// The first argument is looked up as the animation id under this component's own
		/// assignment id.
		/// </summary>
		public ServerAnimationClipInfo GetAnimationInfo(string animationAssignmentId, string animationClipName)
		{
			var variations = GetAnimationVariations(animationAssignmentId);

			if (variations != null)
			{
				// A name without '@' is compared with the part of each clip after its first '@',
				// ignoring case; for example, 'Walk' matches 'Group@Walk'.
				bool noNamespace = animationClipName.IndexOf('@') == -1;

				for (var i = 0; i < variations.Length; i++)
				{
					string n = variations[i].Clip;

					if (noNamespace)
					{
						var idx = n.IndexOf('@');

						n = (idx != -1) ? n.Substring(idx + 1) : n;
					}

					if (n.EqualsIgnoreCase(animationClipName))
						return variations[i];
				}
			}

			return null;
		}


		[Persist]
		[Hidden]
		private bool transportingSomething;

		public bool IsTransportingSomething { get { return transportingSomething; } }



		[Synch]
		[Persist]
		[AllowNull]
		[Hidden]
		private Entity currentDragged;

		private Entity CurrentDragged
		{
			get { return currentDragged; }
			set { ServerUtils.Set(this, 11302, ref currentDragged, value); }
		}

		/// <summary>
		/// Transport speed is updated first. The previous target's Draggable then has its Dragger
		/// cleared. The new target gets a Draggable, added if missing, whose Dragger is this
		/// entity's Location.
		/// </summary>
		public void DragDraggable(Entity target)
		{
			SetTransportSpeed(target != null);

			if (currentDragged != null && currentDragged.Has<Draggable>())
			{
				var d = currentDragged.Cmp<Draggable>();
				d.Dragger = null;
			}

			this.CurrentDragged = target;

			if (currentDragged != null)
			{
				var d = currentDragged.CmpOrAdd<Draggable>();

				d.Dragger = this.Entity.Location;
			}
		}

		public void SetTransportSpeed(bool transportSpeed)
		{
			// The early return keeps the factor from being applied twice. Multiplying on start and
			// dividing on stop return the Mover to its previous speed.
			if (this.transportingSomething == transportSpeed)
				return;

			this.transportingSomething = transportSpeed;

			if (this.slowWhenTransporting)
			{
				var mover = this.Entity.Cmp<Mover>();

				if (mover == null)
					return;

				if (transportSpeed)
					mover.SpeedFactor *= Constants.Instance.CarryingSlowFactor;
				else
					mover.SpeedFactor /= Constants.Instance.CarryingSlowFactor;
			}
		}

		public void DragMonster(Entity entity)
		{
			DragDraggable(entity);
		}

		public Entity Entity { get; private set; }
		public void OnEndCreate(bool isNewCreated)
		{
			if (isNewCreated)
			{
				if (alternativeAnimationAssignmentIds != null && alternativeAnimationAssignmentIds.Length > 0)
				{
					// The index may equal the array length, and that value keeps the configured
					// id. With 2 alternatives there are 3 outcomes.
					int i = RandomUtil.Next(alternativeAnimationAssignmentIds.Length + 1);
					if (i != alternativeAnimationAssignmentIds.Length)
						this.animationAssignmentId = alternativeAnimationAssignmentIds[i];
				}
			}
		}
	}
}
