/*
 * Holds the anger, boredom and Dept values shared by monster brains, each synchronised and
 * persisted through ServerUtils.Set. New entities subscribe to putdown and slap events. Both end a
 * boredom cool-down unless the unit is totally bored, and then ask the think brain to reconsider
 * its activity. Subclasses add their own need, extend the upgrade copy and choose the strike sign.
 */
using Seltalia.Shared;
using System;

namespace Seltalia.Server {
#pragma warning disable 108
	[Once]
	public abstract class CommonBrainData : IMonsterUpgraded, IComponent, IComponentCreationCallback, IValidatableObject {
		public Entity Entity {
			get;
			private set;
		}

		public void OnEndCreate(bool isNewCreated)		{

			if(isNewCreated)
            {
                if (Entity.Pickup != null)
                    Entity.Pickup.PutdownFinished.Register0(OnPutdown);

                GettingSlapped slapped = Entity.Cmp<GettingSlapped>();
                if (slapped != null)
                    slapped.OnSlap.Register(OnSlap);
			}
		}

        private void OnSlap()
        {
            DecreaseBoredom(Constants.Instance.DecreaseBoredomPerSlap);
            // A slap first lowers boredom by the configured amount, then runs the same
            // re-evaluation as a putdown.
            OnPutdown();
        }

        private void OnPutdown()
        {
            if (!TotallyBored())
                CoolingDownFromBoredom = false;

            // always check brain so unit can idle if it has nothing to do
            ThinkBrainBase thinkBrain = Entity.Cmp<ThinkBrainBase>();
            if (thinkBrain != null) {
                thinkBrain.CheckHasBetterActivity();
            }
        }

		#region IMonsterupgraded

		/// <summary>
		/// Copies anger, boredom and the cool-down flag onto the upgraded entity when it has a
		/// CommonBrainData. Subclasses copy their own values first and then call this.
		/// </summary>
		public virtual void UpgradeMonsterTo(Entity e) {
			CommonBrainData commonBrainData = e.Cmp<CommonBrainData>();

            if (commonBrainData != null) {
                commonBrainData.Anger = Anger;
                commonBrainData.Boredom = Boredom;
                commonBrainData.CoolingDownFromBoredom = CoolingDownFromBoredom;
            }
		}


		#endregion

		[Persist]
		[Synch]
		[Hidden]
		private float anger;

		[Persist]
		[Hidden]
		[Synch]
		private float boredom;

		[Hidden]
		[Persist]
		public bool CoolingDownFromBoredom;

		[Hidden]
		[Persist]
		[Synch]
		private float dept;

		[Buffable]
		[Additive]
		public float Anger
		{
			get
			{
				return anger;
			}
			set
			{
				ServerUtils.Set(this, ref anger, value);
			}
		}

        public bool IsStriking
        {
            // IncreaseAnger caps anger at 100, so striking means anger has reached that cap.
            get { return Anger >= 100; }
        }

        [Additive]
        [Buffable]
        public float Boredom
        {
            get
            {
                return boredom;
            }
            set
            {
                // Boredom stays within 0 to 100, so TotallyBored is true only at the upper bound.
                ServerUtils.Set(this, ref boredom, MathEx.Clamp(value, 0, 100));
            }
        }

        [Additive]
        [Buffable]
        public float Dept
        {
            get
            {
                return dept;
            }
            set
            {
                ServerUtils.Set(this, ref dept, value);
            }
        }

        #region Logic

        /// <summary>
        /// Checks if the target is total bored.
        /// </summary>
        /// <returns><c>true</c> if target is total bored; otherwise, <c>false</c>.</returns>
        public bool TotallyBored()
        {
            return Boredom >= 100;
        }

        /// <summary>
        /// Decreases the boredom; cooling down ends once it is lower or equal to stopAt.
        /// </summary>
        public void DecreaseBoredom(float by, float stopAt = 0.0f)
        {
            // The setter clamps at 0, so with the default stopAt the cool-down ends once boredom
            // is fully drained. For example, boredom 30 minus 50 becomes 0 and the flag clears.
            Boredom -= by;
            if (Boredom <= stopAt)
                CoolingDownFromBoredom = false;
        }

        public void IncreaseBoredom(float by)
        {
            Boredom += by;
            // Hitting the 100 clamp starts a cool-down. It lasts until DecreaseBoredom reaches
            // stopAt, or until a putdown finds boredom below 100.
            if (Boredom >= 100)
                CoolingDownFromBoredom = true;
        }

        public void IncreaseAnger(float amount)
        {
            Anger = Math.Min(100, Anger + amount);
        }

        #endregion

        /// <summary>
        /// Subclasses return a sign when Dept is positive or their own need is full, and fall back
        /// to this.
        /// </summary>
        public virtual AnimationPropsEn GetStrikeReason() {
            return AnimationPropsEn.Nothing;
        }
    }
}
