/*
 * Walks the skill master to the nearest corpse within the skill's effective range. CouldPerform
 * chooses the corpse and stores it, so it must run before preparing begins; preparing then issues
 * one move order and waits on it. A thought created when preparing starts stops the skill if the
 * corpse becomes invalid or comes back to life. Cleanup disposes that thought and clears the move
 * order, both when the effect starts and when the skill ends.
 */
using System.Linq;
using Seltalia;
using Seltalia.Shared;
using SeltaliaAsync;
using SeltaliaAsync.Evil;
using UnityEngine;

namespace Seltalia.Server
{
	[EvilRequireComponent (typeof (ISkillRangeProvider))]
	public class SkillMoveToClosestCorpse : SkillComponent, ISkillCouldPerform
	{
		[Persist, Hidden] Combat closestCorpse;

		[Persist, Hidden] Thought invalidCorpseThought;

		[Persist, Hidden] Mover.MovementData movement;

		public LocaContext CouldPerform (Skill.SkillData data)
		{
			var range = Entity.Cmp<ISkillRangeProvider>();
			if (range == null) {
				return Loca.internal_error;
			}
			var myPos = Skill.Master.Location.Position;
			// Candidates are Combat components that are not alive and whose position lies within
			// the effective range of the master's position.
			closestCorpse = BrainUtils.FindNearest <Combat>(Skill.Master, World.CmpList <Combat>().Where (c => !c.Alive && c.Entity.Location.Position.InRange (myPos, range.EffectiveRange)), false);
			return closestCorpse == null ? Loca.casterror_no_target_found : LocaContext.Null;
		}

		public override void OnStartPreparing ()
		{
			invalidCorpseThought = Skill.Thought.When (CorpseIsInvalid).Stop ();
		}

		bool CorpseIsInvalid ()
		{
			return !closestCorpse.IsValid () || closestCorpse.Alive;
		}

		public override BrainInstruction OnPreparing ()
		{
			// The first call creates the move order and waits on the master's Mover; later calls
			// check how it turned out.
			if (movement == null) {
				movement = Mover.MovementData.Move (closestCorpse.Entity.Location.Position, 0.5f);
				return Skill.Wait<Mover.MovementData> (Skill.Master.Cmp<Mover> (), movement);
			}
			// Any outcome other than Success stops the skill.
			if (movement.Status != Mover.Status.Success) {
				return Skill.Stop ();
			}
			return null;
		}

		public override void OnStartEffect ()
		{
			Cleanup ();
		}

		public override void OnEnd ()
		{
			Cleanup ();
		}

		void Cleanup ()
		{
			movement = null;
			if (invalidCorpseThought.IsValid ()) {
				invalidCorpseThought.Dispose ();
			}
			invalidCorpseThought = null;
		}
	}
}
