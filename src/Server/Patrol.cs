using System;
using System.Collections.Generic;
using System.Linq;

using Seltalia.Server.Scripting;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class Patrol : Activity, IActivityPerform, IActivityPriorized, IBrainStartActivity
	{
		/// <summary>
		/// Name of the global script variable that holds the patrol path.
		/// </summary>
		[Persist, GlobalScriptVariable(Type = typeof(List<Entity>))]
		public string PathVariableName;

		[Persist, Hidden]
		List<Entity> path;

		/// <summary>
		/// Use current index persist in order to let an unit continue
		/// its search after pop/push
		/// </summary>
		[Persist, Hidden]
		int currentPathIndex = 0;
		/// <summary>
		/// True to move the path from start to end, false to move from end to start
		/// </summary>
		[Persist, Description("True to move the path from start to end, false to move from end to start")]
		bool forward = true;
		/// <summary>
		/// If false, the unit will go back and forth the path. If true, it will
		/// go to first point directly after last position.
		/// </summary>
		[Persist, Description("If false, the unit will go back and forth the path. If true, it will go to first point directly after last position.")]
		public bool Loop;

		/// <summary>
		/// When true, attack enemies in sight (and continue patrolling later).
		/// If false, ignore enemies and get killed.
		/// </summary>
		[Persist, Constant, Description("When true, attack enemies in sight (and continue patrolling later). If false, ignore enemies and get killed.")]
		public bool fight = true;

		[Persist]
		public bool stopAtEndOfPath;

		[Persist, Hidden]
		public Mover.MovementData FormationMovementData;

	    [Persist, Hidden]
	    private bool shouldAdvance;


	    public Patrol()
		{
		}

	    public int ActivityPriority { get { return 60; } }

        public override void OnPush()
        {
	        base.OnPush();

			// Wenn die Variable nicht im Level existiert wird hier gecrasht...
			path = World.Cmp<ScriptManager>().GetValue<List<Entity>>(PathVariableName);
			// A path needs at least two points unless the unit stops at its end, and no entry may
			// be null.
			Assert(path != null && (path.Count > 1 || this.stopAtEndOfPath) && !path.Any(p => p == null), "No/Illegal patrol path {0} found", PathVariableName);
			// Bit of a hack: Set currentPathIndex to a value that indicates
			// an unknown position at which the unit is located (because there might have been a
			// delay between the last pop/push of this state where he could have moved)
			currentPathIndex = -1;
			shouldAdvance = false;

            if (fight)
                Fight.InstallFightTransition(this);
        }

	    private void FindNearest()
	    {
		    Entity nearest = BrainUtils.FindNearestEntity(Entity, path);
		    // FindNearest never leaves -1: a missing nearest node is clamped to index 0.
		    currentPathIndex = (nearest == null ? -1 : path.IndexOf(nearest)).Clamp(0, path.Count - 1);
	    }

	    public BrainInstruction Perform()
	    {
		    if (path == null)
		    {
			    this.Log("Could not find path in {0}", PathVariableName);
			    return BrainDead();
		    }
		    if (path.Count < 1)
		    {
				this.Log("Path in {0} is empty", PathVariableName);
			    return BrainDead();
		    }
		    if (currentPathIndex == -1)
		    {
			    FindNearest();
			    // With stopAtEndOfPath, a unit nearest to the last node does not advance, so
			    // Advance cannot mark the path finished before it gets there.
			    if (!this.stopAtEndOfPath || currentPathIndex < this.path.Count - 1)
			    {
				    this.shouldAdvance = true;
			    }

				if (currentPathIndex == -1)
				{
					this.Log("Could not find initial nearest reachable path node on {0}", PathVariableName);
					return Wait(2.2f);
				}
		    }

	        if (shouldAdvance)
	            Advance();
            if (currentPathIndex == -1)
            {
                this.Log("Could not advance in path {0}", PathVariableName);
                return BrainDead();
            }

	        // After the first step every later Perform moves on to the next node.
	        shouldAdvance = true;

			if (path[currentPathIndex] == null || path[currentPathIndex].Location == null)
			{
				Assert(false, "Missing path position at index {0}", currentPathIndex);
				return Wait();
			}

		    if (FormationMovementData != null)
		    {
				FormationMovementData.Target = new PosHead(path[currentPathIndex].Location.Position, Heading.Identity);
			    return Wait(this.Mover, FormationMovementData);
		    }
			
			return Move(path[currentPathIndex].Location.Position);
	    }

		private void Advance()
		{
			// Reached only with an empty path; -1 makes Perform end the brain.
			if (currentPathIndex == 0 && path.Count == 0)
			{
				currentPathIndex = -1;
			}
			else if (currentPathIndex == 0 && !forward)
            {
                if (Loop)
                    currentPathIndex = path.Count - 1;
                else
                {
                    if (this.stopAtEndOfPath)
                    {
                        currentPathIndex = -1;
                        return;
                    }

                    forward = true;
                    // Bouncing off the start goes straight to index 1 so the start node is not
                    // visited twice.
                    currentPathIndex = 1;
                }
            }
            else if (currentPathIndex >= path.Count - 1 && forward)
            {
                if (Loop)
                    currentPathIndex = 0;
                else
                {
                    if (this.stopAtEndOfPath)
                    {
                        // -1 here means the path is finished; Perform then returns BrainDead.
                        currentPathIndex = -1;
                        return;
                    }

                    forward = false;
                    // Same at the end: turn and go to the second-to-last node.
                    currentPathIndex = path.Count - 2;
                }
            }
            else
            {
                currentPathIndex += forward ? 1 : -1;
            }
		}

        public override void OnPop()
        {
	        base.OnPop();
            // Cleared so the next push reloads the path from the script variable.
            path = null;

            if (fight)
                Fight.UninstallFightTransition();
        }
	}
}
