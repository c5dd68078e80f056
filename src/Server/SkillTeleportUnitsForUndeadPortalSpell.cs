/*
 * Teleports the master owner's units, one at a time, from their home region to free spots around
 * the skill's target position. CouldPerform refuses to start when no unit qualifies. Each effect
 * step picks a random qualifying unit, moves it to a free spot with a random heading, runs its
 * Spawn skill if it has one, and waits a random time between minTimeNextUnit and maxTimeNextUnit.
 */
using System.Linq;
using Seltalia;
using Seltalia.Server;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	public class SkillTeleportUnitsForUndeadPortalSpell : SkillComponent, ISkillCouldPerform
	{
		[Persist]
		float minTimeNextUnit = 0.4f;

		[Persist]
		float maxTimeNextUnit = 0.6f;

		[Persist, UnitType] string exceptUnitType;

		public LocaContext CouldPerform (Skill.SkillData data) {
			if (FindUnitToTeleport () == null) return Loca.casterror_invalid_time;
			return LocaContext.Null;
		}

		Entity FindUnitToTeleport () {
			// Qualifying units are in their owner's home region and, when exceptUnitType is set,
			// do not have that unit type.
			var units = World.CmpList<Unit>(Skill.Master.Owner).Select(u => u.Entity)
				.Where(e => (string.IsNullOrEmpty(exceptUnitType) || !UnitType.HasType(e, exceptUnitType)) && Region.GetHomeRegion(e.Owner) == e.Region).ToArray();

			if (units.Length == 0) return null;

			return RandomUtil.RandomItem(units);
		}

		public override BrainInstruction OnEffect ()
		{
			Entity target = FindUnitToTeleport ();
			// With no unit left or no free spot found, no further wait is issued.
			if (target == null) return null;

			var spotToTeleport = FindFreePosition ();
			// Pos.Zero doubles as the failure result of FindFreePosition.
			if (spotToTeleport == Pos.Zero) return null;

			target.Location.location = new PosHead (spotToTeleport, RandomUtil.Heading ());
			var spawn = target.Child <Skill> ("Spawn");
			if (spawn != null) {
				spawn.StartSkill (Skill.SkillData.FromMyself ());
				RMonsterSage_GameController.HackBlendIntoSpawn(target);
			}
			return Skill.Wait (RandomUtil.NextFloat (minTimeNextUnit, maxTimeNextUnit));
		}

		Pos FindFreePosition ()
		{
			var skillRange = Entity .Cmp <SkillTargetSensor>();
			if (skillRange == null) {
				Fail ("No target sensor found");
				return Pos.Zero;
			}

			var range = skillRange.visualRadius;
			// The free spot is searched for within a full circle of the target sensor's visual
			// radius around the skill's target position.
			var checkSlice = ArcSlice.FromCircle (range);
			return checkSlice.GetFreeSpot(Skill.Master.Owner, Skill.Data.Position);
		}
	}
}
