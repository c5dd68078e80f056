using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillDelayCastingUntilGimmickBuild : SkillComponent
	{
		[Hidden]
		[Persist]
		private Gimmick gimmick;

		/// <summary>
		/// The master's Gimmick takes priority and the entity's own is the fallback. A persisted
		/// value is never looked up again.
		/// </summary>
		public override void OnMasterInitialized()
		{
			if (gimmick == null)
				gimmick = Skill.Master.Cmp<Gimmick>();
			if (gimmick == null)
				gimmick = Entity.Cmp<Gimmick>();
		}

		/// <summary>
		/// Preparing waits while the gimmick is a hologram or deactivated; without a gimmick it
		/// continues at once.
		/// </summary>
		public override BrainInstruction OnPreparing()
		{
			if (gimmick != null)
			{
				// wait for the gimmick to be built finished building before preparing
				if (gimmick.IsHologram)
					return Skill.WaitEvent(gimmick.OnBuild);
				else if (gimmick.Deactivated)
					return Skill.WaitEvent(gimmick.Deactivated.OnActivated);
			}

			return null;
		} // func
	} // class
} // ns
