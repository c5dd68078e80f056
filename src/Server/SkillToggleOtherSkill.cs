/*
 * Starts, stops or flips another skill of the master at one chosen stage of this skill: the start
 * of casting, the start of the effect, or the end.
 */
using Seltalia;
using Seltalia.Shared;
using UnityEngine;
using Skill = Seltalia.Server.Skill;

namespace Seltalia.Server
{
    public class SkillToggleOtherSkill : SkillComponent
    {
        /// <summary>
        /// Toggle flips the current running state; On and Off act only when the other skill is not
        /// already in the wanted state.
        /// </summary>
        public enum ToggleEn
        {
            Toggle,
            On,
            Off
        }

        /// <summary>
        /// Chooses which of this skill's hooks triggers the toggle.
        /// </summary>
        public enum Stage
        {
            Casting,
            Effect,
            End
        }

		[Persist]
        ToggleEn toggle;

		[Persist, EvilRequireComponent (typeof(Skill))]
		EntityTemplate skillToToggle;

		[Persist]
		Stage stage = Stage.Effect;

        public override void OnStartCasting()
        {
            if (stage == Stage.Casting) DoIt();
        }

        public override void OnStartEffect()
        {
            if (stage == Stage.Effect) DoIt();
        }

        public override void OnEnd()
        {
            if (stage == Stage.End) DoIt();
        }

        void DoIt()
        {
			// The other skill is looked up among the master's children by its template; a missing
			// skill is reported through Skill.Assert.
			var toToggle = Skill.Master.Child <Skill>(skillToToggle);
			Skill.Assert (toToggle != null, "Could not find skill to toggle on my master: {0}", skillToToggle);

            switch (toggle)
            {
                case ToggleEn.On:
                    if (toToggle.Running) return;
                    // Started with SkillData.FromMyself, which is the same data used in the Toggle
                    // branch.
                    toToggle.StartSkill(Skill.SkillData.FromMyself(), false);
                    break;
                case ToggleEn.Off:
                    if (!toToggle.Running) return;
                    toToggle.StopSkill();
                    break;
                case ToggleEn.Toggle:
                    if (toToggle.Running) toToggle.StopSkill();
                    else toToggle.StartSkill(Skill.SkillData.FromMyself(), false);
                    break;
            }
        }
    }
}
