/*
 * Moves a raid along a list of path entities read from a global script variable. The mission on
 * the raid entity stores their locations once at creation and keeps a shared cursor; Advance moves
 * it to the next location and picks up any wait time set for that point. Each member's brain goes
 * to CurrentTarget, waits while the raid-wide WaitUntilTimeAtCurrentTarget lies ahead, and then
 * calls Advance. A member arriving after another has advanced just heads for the new target, and
 * the brain finishes once Advance leaves the target unchanged.
 */
namespace Seltalia.Server {
	using System.Collections.Generic;
	using Seltalia.Server.Scripting;
	using Seltalia.Shared;

	public class HeroMissionFollowPath : HeroMission, IComponentCreationCallbackLate {
		public HeroMissionFollowPath() {
			BrainActivityType = typeof(HeroMissionFollowPathBrain);
		}

		[Persist]
		[GlobalScriptVariable(Type = typeof(List<Entity>))]
		public string PathVariableName;

		[Persist]
		public PathPointInfo[] pathInfo;

		public class PathPointInfo {
			[GlobalScriptVariable(Type = typeof(Entity))]
			public string point;
			public float waitTime;
		}

		[Persist]
		[Hidden]
		private Location[] path;

		[Persist]
		[Hidden]
		int currentPathIndex;

		[Persist]
		[Hidden]
		public Location CurrentTarget;

		[Persist]
		[Hidden]
		public PathPointInfo CurrentPathInfo;

		[Hidden]
		[Persist]
		public float WaitUntilTimeAtCurrentTarget;

		[Persist]
		public bool UseFormationWalk = true;

		public void Advance() {
			if(path == null)
				return;
			// At the last point the index and CurrentTarget stay as they are; the brain reads an
			// unchanged target as the end of the path.
			if(currentPathIndex + 1 >= path.Length)
				return;

			currentPathIndex++;
			CurrentTarget = path[currentPathIndex];
			CurrentPathInfo = null;
			if(pathInfo != null) {
				for (int i = 0; i < pathInfo.Length; i++) {
					if(pathInfo[i] == null)
						continue;
					// Path info is matched by comparing the resolved entity's Location with the
					// stored path location; the first match wins.
					var info = World.Cmp<ScriptManager>().GetValue<Entity>(pathInfo[i].point);
					if(info != null && info.Location == path[currentPathIndex]) {
						CurrentPathInfo = pathInfo[i];
						break;
					}
				}
			}
		}

		public void OnEndCreateLate(bool isNewCreated) {
			if (!isNewCreated)
				return;
			var loaded = World.Cmp<ScriptManager>().GetValue<List<Entity>>(PathVariableName);
			if(loaded != null) {
				path = new Location[loaded.Count];
				for (var i = 0; i < loaded.Count; i++) {
					path[i] = loaded[i].Location; // Store one time for speed
				}
			}
			// Starting at -1 makes this Advance select index 0.
			currentPathIndex = -1;
			Advance();
		}
	}

	public class HeroMissionFollowPathBrain : HeroMissionActivity<HeroMissionFollowPath>, IActivityPerform {
		public enum StageEn {
			Unstarted,
			Goto,
			Wait,
			Finished
		}

		public BrainInstruction Perform() {
			if(Mission == null) {
				Entity.Log("My Mission is gone.");
				return Wait(5);
			}

			switch(nextThingToDo) {
				case StageEn.Unstarted: {
					nextThingToDo = StageEn.Goto;
					// we need random start delay
					return Wait(RandomUtil.NextFloat(0.1f, 0.5f));
				}
				case StageEn.Goto: {
					currentGoto = Mission.CurrentTarget;
					if(!currentGoto.IsValid()) {
						Entity.Log("No current mission target for {0}", Mission);
						return Wait(5);
					}

					nextThingToDo = StageEn.Wait;
					return Move(currentGoto.Position);
				}

				case StageEn.Wait : {
					// Another member has already moved the shared cursor, so this member goes
					// straight to the new target.
					if(Mission.CurrentTarget != currentGoto) {
						nextThingToDo = StageEn.Goto;
						registeredWaitTime = false;
						return Perform(); // avoid a full think loop
					}

					// Each arrival adds the wait time once, and Max keeps a longer wait set by
					// another member. Example: if the wait already ends at 20 and a member arrives
					// at T=12 with waitTime 5, the end stays at 20.
					if(!registeredWaitTime && Mission.CurrentPathInfo != null && Mission.CurrentPathInfo.waitTime > 0) {
						registeredWaitTime = true;
						Mission.WaitUntilTimeAtCurrentTarget = System.Math.Max(Mission.WaitUntilTimeAtCurrentTarget, AI.Time + Mission.CurrentPathInfo.waitTime);
					}

					if(AI.Time < Mission.WaitUntilTimeAtCurrentTarget) {
						return Wait(Mission.WaitUntilTimeAtCurrentTarget - AI.Time);
					}

					Mission.Advance();
					registeredWaitTime = false;
					// No next point, or an Advance that did not move at the end of the path,
					// finishes the walk.
					if(!Mission.CurrentTarget.IsValid() || Mission.CurrentTarget == currentGoto) {
						nextThingToDo = StageEn.Finished;
						return Perform();
					}

					nextThingToDo = StageEn.Goto;
					return Perform(); // This is 'same' as going to the end of this
				}

				case StageEn.Finished: {
					// Go to idle
					break;
				}
			}

			return BrainDead();
		}

		[Hidden]
		[Persist]
		StageEn nextThingToDo;

		[Hidden]
		[Persist]
		Location currentGoto;

		[Hidden]
		[Persist]
		bool registeredWaitTime;
	}
}
