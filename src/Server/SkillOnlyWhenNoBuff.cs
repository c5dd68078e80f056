/*
 * Refuses the skill while any buff spawned from the configured template targets the master, or the
 * cast target when testMasterForBuff is false.
 */
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillOnlyWhenNoBuff : SkillComponent, ISkillCouldPerform
	{
		[EvilRequireComponent(typeof (Buff))]
		[Persist, OwnChild]
		private EntityTemplate buff;

		[Persist]
		private bool testMasterForBuff = true;

		public LocaContext CouldPerform(Skill.SkillData data)
		{
			// Scans every Buff in the world, so the cost of this check grows with the number of
			// buffs.
			foreach (Buff cmp in World.CmpList<Buff>())
				if (cmp.Entity.TemplateNonScene == buff)
					if (cmp.CurrentTargets.Contains(testMasterForBuff ? Skill.Master : data.Target))
						return Loca.casterror_invalid_time; // Rejects skill

			return Loca.Null;
		} // func
	} // class
} // ns
