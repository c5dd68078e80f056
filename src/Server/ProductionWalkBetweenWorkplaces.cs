/*
 * Has a unit choose a free workplace at a workstation, get there and play that workplace's
 * animation for a set time or until stopped. PerformAll picks a configuration weighted by
 * probability, then either teleports or walks to it. It makes up to three tries when a walk fails
 * or another unit takes the spot. Once in place it claims the workplace, informs the workstation,
 * raises OnStartWorking and holds the unit at its position. OnPop and the workplace's destroy
 * handler release the claim and raise OnEndWorking.
 */
using System;
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class ProductionWalkBetweenWorkplaces : ActivityData<Workstation>, IActivityPerformAll
	{
		/// <summary>
		/// Offset from a workplace's location to where the unit stands for the animation with this
		/// id. GetRealWorkplaceLocation uses the first entry whose id matches.
		/// </summary>
		public struct DeltaEntry
		{
			public string AnimationId;
			public PosHead Delta;
		}

		[Hidden, Persist]
		private Workplace myWorkplace;
		[Hidden, Persist]
		private Workstation.WorkplaceConfiguration playAnimation;
		[Hidden, Persist]
		private bool isPlaying;
		[SynchAttribute]
		private PosHead workingLocation;
		[Persist]
		private DeltaEntry[] deltaLocationsForWorkplaces;
		[Persist, Hidden]
		public bool CanInterruptForOutputCleaning;

		[Persist, Hidden]
		public bool TeleportToWorkplace;

		public ProductionWalkBetweenWorkplaces()
		{
		}

		public Workplace CurrentWorkplace { get { return myWorkplace; } }

		[Synch]
		private string PlayAnimationId { get { return playAnimation.AnimationId; } }

		private PosHead WorkingLocation { get { return workingLocation; } set { this.Set(ref workingLocation, value); } }

	    public EventRegistrar OnStartWorking { get { return new EventRegistrar(this, "OnStartWorking"); } }
		public EventRegistrar OnEndWorking { get { return new EventRegistrar(this,  "OnEndWorking"); } }


        public override void OnPush()
        {
	        base.OnPush();
            Thought.WhenEvent<EventManager.SenderOnly<Entity>, Entity>(Data.Entity.OnBeforeDestroyed).Abort();
	    }

	    public IEnumerable<BrainInstruction> PerformAll()
        {
			if (!Data.IsValid())
                yield return Abort("Workstation unexpected invalid");

            Workstation.WorkplaceConfiguration newConfig = playAnimation;
		    int triesLeft = 3;
		    // Each try picks afresh, so a retry may go to a different workplace. triesLeft drops
		    // only after a walk that did not end on a valid, unclaimed workplace.
		    while (triesLeft > 0)
		    {
		        if (!TryGetRandomFreeWorkplaceConfiguration(ref newConfig))
		        {
		            yield return Wait(1f);
		            yield return Abort("!TryGetRandomFreeWorkplaceConfiguration");
		        }

		        if (this.TeleportToWorkplace)
		        {
		            // Teleporting skips both the walk and the occupancy check, and leaves the loop
		            // with triesLeft unchanged.
		            this.Entity.Location.location = GetRealWorkplaceLocation(newConfig.AnimationId);
		            break;
		        }
			    
				// Achtung: Der Code geht natürlich davon aus dass wenn ein Ziel angelaufen wird, das auch frei ist.
                this.Mover.Thought.Every(0.55f).When(MyFreeWorkplaceIsNotFreeAnymore).Stop();
		        var moveData = new Mover.MovementData
		        {
		            Target = GetRealWorkplaceLocation(newConfig.AnimationId),
		            HasTargetRotation = true
		        };
		        yield return Wait(this.Mover, moveData);

		        // Checked again on arrival, because the workplace may have been taken since the
		        // last 0.55-second check.
		        if (moveData.Status == Mover.Status.Success && myWorkplace.IsValid() && myWorkplace.CurrentUnit == null)
		            break;

		        triesLeft--;
            }

	        // Also reached when all three tries failed while myWorkplace and newConfig still hold
	        // the last failed choice; triesLeft catches that case.
	        if (triesLeft == 0 || myWorkplace == null || newConfig.AnimationId == null)
		    {
				yield return Wait(1f);
	            yield return Abort($"no more tries to find workplace. myWorkplace={myWorkplace} newConfig.AnimationId={newConfig.AnimationId}");
		    }

			playAnimation = newConfig;
			WorkingLocation = GetRealWorkplaceLocation(newConfig.AnimationId);
            // Claiming here makes MyFreeWorkplaceIsNotFreeAnymore return true for any other unit
            // heading to the same workplace.
            myWorkplace.CurrentUnit = this.Entity;
			Data.SetWorking(myWorkplace, true, playAnimation, this.Entity);
		    OnStartWorking.Raise();
			Thought.StopWhenInvalid(myWorkplace);
			Thought.Every(0.7f).StopWhenInvalid(myWorkplace);
			// Lets the claim be released if the workplace is destroyed. OnPop unregisters this
			// handler while the workplace is still valid.
			myWorkplace.Entity.OnBeforeDestroyed.Register(OnWorkplaceDestroyed);
			Dirty_ProductionWalkBetweenWorkplaces.PlayAnimationId(this, PlayAnimationId);
			this.Entity.ServerAnimation.SetCurrentAnimationPartner(Data.Entity, false);
			// Adds one StayAtPosition count. SetIsPlaying ignores repeated values, so this pairs
			// with the single decrement in OnPop.
			SetIsPlaying(true);

		    // A time of -1 gives no timed end: the activity yields BrainDead and marks itself as
		    // open to interruption for output cleaning.
		    if (playAnimation.Time == -1f)
		    {
                CanInterruptForOutputCleaning = true;
                yield return BrainDead();
            }
            else
		        yield return Wait(playAnimation.Time);
        }

	    private void OnWorkplaceDestroyed(Entity sender)
	    {
			var workplace = sender.Cmp<Workplace>();
			if (workplace != null)
            {
                workplace.CurrentUnit = null;
                Data.SetWorking(workplace, false, playAnimation, this.Entity);
                var eventDispatcher = OnEndWorking;
                eventDispatcher.Raise();
            }
		}

	    private PosHead GetRealWorkplaceLocation(string animId)
	    {
			// Needs myWorkplace to be set. Returns the workplace's own location when the array is
			// null or no entry's AnimationId matches.
			PosHead loc = myWorkplace.Entity.Location.location;
			// Der Charakter ist eben meistens parallel aber in Abstand zu der Seitenkante des Feldes.
			if (deltaLocationsForWorkplaces != null)
                foreach (var d in deltaLocationsForWorkplaces)
                {
                    if (d.AnimationId == animId)
                    {
                        return loc * d.Delta;
                    }
                }
            
			return loc;
	    }

		public override void OnPop()
		{
		    this.CanInterruptForOutputCleaning = false;
            // Only the unit recorded as CurrentUnit releases the workplace, so popping after
            // another unit took it leaves that unit's claim intact.
            if (myWorkplace.IsValid())
		    {
		        myWorkplace.Entity.OnBeforeDestroyed.Unregister(OnWorkplaceDestroyed);
				if (myWorkplace.CurrentUnit == this.Entity)
				{
	                myWorkplace.CurrentUnit = null;
	                Data.SetWorking(myWorkplace, false, playAnimation, this.Entity);
	                var eventDispatcher = OnEndWorking;
                    eventDispatcher.Raise();
				}
		    }

			// Resetting the configuration makes PlayAnimationId null before it is sent out again.
			playAnimation = default(Workstation.WorkplaceConfiguration);
			Dirty_ProductionWalkBetweenWorkplaces.PlayAnimationId(this, PlayAnimationId);
			this.Entity.ServerAnimation.SetCurrentAnimationPartner(null, false);
			SetIsPlaying(false);
            this.TeleportToWorkplace = false;
			base.OnPop();
		}

		public bool IsPlaying()
		{
			return isPlaying;
		}

		/// <summary>
		/// Dieser Aufruf lässt sich einfacher mit dem Workplace synchronisieren (im Vergleich zu Animation-state oder ähnlichem).
		/// </summary>
		public void DoWhilePlaying(Func<BrainInstruction> action)
		{
			// The check runs every second, so action starts up to about a second after playing
			// begins and stops once OnPop clears isPlaying.
			Thought.Every(1f).When(IsPlaying).Do(action).Quiet();
		}

		private void SetIsPlaying(bool value)
		{
			if (value == isPlaying)
				return;

			isPlaying = value;

			if (isPlaying)
				this.Mover.StayAtPosition.Increment();
			else
				this.Mover.StayAtPosition.Decrement();
		}

		/// <summary>
		/// Liefert den Konfigurationsdatensatz für mich für den ein Arbeitplatz frei ist, ansonsten false.
		/// </summary>
		private bool TryGetRandomFreeWorkplaceConfiguration(ref Workstation.WorkplaceConfiguration newConfig)
		{
			var FreeConfigs = Data.GetAllFreeWorkplaceConfigurations(this.Entity);
			if (FreeConfigs == null || FreeConfigs.Count == 0)
				return false;

		    // A single free config is taken directly, and several are drawn weighted by each
		    // config's Probability. In both cases myWorkplace is set to the chosen workplace. On
		    // false, myWorkplace and newConfig stay unchanged.
		    if (FreeConfigs.Count == 1)
		    {
		        newConfig = FreeConfigs[0];
		    }
		    else
		    {
		        var rand = new ProbabilityRandomizer<Workstation.WorkplaceConfiguration>();
		        foreach (var config in FreeConfigs)
		            rand.Add(config.Probability, config);

		        newConfig = rand.Next();
		    }

			myWorkplace = Data.GetWorkplace(newConfig);

			return true;
		}

		private bool MyFreeWorkplaceIsNotFreeAnymore()
		{
			// Returning true stops the walk. A workplace already claimed by this unit still counts
			// as free.
			if (!myWorkplace.IsValid())
			{
				this.Log("My workplace {0} is invalid", myWorkplace);
				return true;
			}
			if (myWorkplace.CurrentUnit != null && myWorkplace.CurrentUnit != this.Entity)
			{
				this.Log("Sneaky {0} took my workplace {1}", myWorkplace.CurrentUnit, myWorkplace);
				return true;
			}
			return false;
		}
	}
}
