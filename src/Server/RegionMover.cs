/*
 * Moves the entity inside its current region. On push it hands the MovementData to the
 * ServerNavAgent, then idles until the agent calls back. The callback sets Success or NoPath and
 * triggers the TargetReached thought, which stops the activity. Popping disposes that thought and
 * stops the agent.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{

/// <summary>
/// This class handles sector specific movement
/// </summary>
[Once]
public class RegionMover : ActivityData<Mover.MovementData>, IActivityPerform
{
	[NonSerialized]
	protected ServerNavAgent agent;
	[Persist, Hidden]
	protected Thought targetReached;

	public override void OnEndCreate (bool isNewCreated)
	{
		base.OnEndCreate (isNewCreated);
		agent = Entity.Cmp<ServerNavAgent>();
	}

	public override void OnPush()
	{
		// An unreachable target starts no movement, and Perform then aborts on its first call.
		if (!IsTargetReachable()) return;
		var costField = ServerUtils.GetCostField(Entity);
		if (Data.HasTargetRotation)
			agent.MoveTurn(Data.Target, costField, Data.Distance, OnTargetReached, Data.FormationOffset, Data.FormationSpeedFactor);
		else if (Data.MultiTargets != null)
			agent.Move(Data.MultiTargets, costField, OnTargetReached);
		else
			agent.Move(Data.Target.Position, costField, Data.Distance, OnTargetReached, Data.FormationOffset, Data.FormationSpeedFactor);

		targetReached = Thought.WhenTriggered("TargetReached").Stop();
	}
	
	public virtual BrainInstruction Perform()
	{
		if(!IsTargetReachable())
		{
			Entity.Log("Unreachable target: {0}", Data.Target.Position);
			return Abort();
		}
		return BrainDead();
	}

	protected bool IsTargetReachable()
	{
		// With MultiTargets, the target counts as reachable if any one of them is.
		if(Data.MultiTargets == null)		
			return Entity.IsReachable(Data.Target.Position);
		foreach(var p in Data.MultiTargets)
		{
			if(Entity.IsReachable(p))
				return true;
		}
		return false;
	}

	public override void OnPop ()
	{
		base.OnPop ();
		
		if (targetReached != null)
		{
			targetReached.Dispose();
			targetReached = null;
		}
		agent.StopMoving();
	}
	
	void OnTargetReached(bool targetReached)
	{
		if (Running)
		{
			// Callbacks that arrive after the activity stopped running are ignored. Only a status
			// still Initializing or Moving is overwritten, so an Aborted status set by the owner
			// is kept.
			if (Data.Status == Mover.Status.Initializing || Data.Status == Mover.Status.Moving)
				Data.Status = targetReached ? Mover.Status.Success : Mover.Status.NoPath;
			if (this.targetReached != null) this.targetReached.Trigger();
		}
	}
}

}
