/*
 * Counts units around either the spell target or the caster and lets the cast through only when
 * the count reaches minAmount. Candidates come from one of four sources: all threatening combat
 * units, the caster's friends, its enemies, or a script list variable. They are narrowed to valid,
 * non-ignored units inside the radius, excluding the center entity. They are then counted by
 * alive, dead or affected state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Server.Scripting;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class SkillAiCastFilterNumberOfOtherUnitsAround : SkillAiCastFilterBase
    {
        public enum AliveEn
        {
            Alive,
            Dead,
            All,
            Affected
        }

        public enum AroundWhomEn
        {
            SpellTarget,
            Self
        }

        public enum FoFEn
        {
            Enemies,
            Friends,
            All,
            Variable
        }

        [Persist]
        private FoFEn friendOrFoe;

        [HiddenUnless("FriendOrFoe", "Variable")]
        [GlobalScriptVariable(Type = typeof(List<Entity>))]
        [Persist]
        public string unitVariable;

        [Persist]
        private float radius = 5.0f;

        [Persist]
        private AroundWhomEn aroundWhom;

        [Persist]
        private AliveEn onlyCountUnits;

        [Persist]
        private float minAmount = 1;

        public override bool ShouldCast(Skill.SkillData data)
        {
            // A non-positive minimum is reported through Fail and the cast is then allowed,
            // whereas a bad radius below blocks it.
            if (minAmount <= 0)
            {
                LoggingBase<IComponent>.Fail(this, "Minimal amount of units must be >0");
                return true;
            }

            if (radius <= 0)
            {
                LoggingBase<IComponent>.Fail(this, "Radius must be >0");
                return false;
            }

            // aroundWhom chooses which entity is excluded from the count and whose position
            // distance is measured from below.
            Entity target = aroundWhom == AroundWhomEn.SpellTarget ? data.Target : Skill.Master;

            if (target == null)
            {
                LoggingBase<IComponent>.Fail(this, "Could not find correct target");
                return false;
            }

            // A null sequence, such as an unset script list, blocks the cast.
            IEnumerable<Entity> units = null;
            switch (friendOrFoe)
            {
                case FoFEn.All:
                    units = World.CmpList<Combat>().Where(c => !c.NonThreat).Select(c => c.Entity);
                    break;

                case FoFEn.Friends:
                    units = BrainUtils.GetAllFriends(Skill.Master);
                    break;

                case FoFEn.Enemies:
                    // These are threatening combat units that Combat.AreEnemies pairs against the
                    // caster, not against the center entity.
                    units = World.CmpList<Combat>().Where(c => !c.NonThreat).Select(c => c.Entity).Where(e => Combat.AreEnemies(Skill.Master, e));
                    break;

                case FoFEn.Variable:
                    units = World.Cmp<ScriptManager>().GetValue<List<Entity>>(unitVariable);
                    break;
            }

            if (units == null)
                return false;

            Pos myPos = target.Location.Position;
            // The query is lazy: the source is enumerated inside whichever Count call is chosen
            // below, against the squared radius, e.g. 25 for radius 5.
            units = units.Where(e => e.IsValid() && e != target && !e.Combat.Ignored && e.Location.Position.DistanceSq(myPos) <= radius*radius);


            int count = 0;
            switch (onlyCountUnits)
            {
                case AliveEn.All:
                    count = units.Count();
                    break;
                case AliveEn.Dead:
                    count = units.Count(c => !Combat.IsAlive(c));
                    break;
                case AliveEn.Alive:
                    count = units.Count(c => Combat.IsAlive(c));
                    break;
                case AliveEn.Affected:
                    count = units.Count(Skill.IsAffected);
                    break;
            }

            // minAmount is a float, so 1.5 needs two units; an unmatched onlyCountUnits value
            // leaves count at 0 and blocks the cast.
            if (count < minAmount)
                return false;

            return true;
        }
    }
}
