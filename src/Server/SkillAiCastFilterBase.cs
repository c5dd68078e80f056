/*
 * Shared base for AI cast filters: each subclass answers ShouldCast for a given SkillData, using
 * the owning Skill and its Master. Filters are persisted components, and the editor hides the
 * auto-cast flag unless the skill permits auto-cast.
 */
using System;
using Seltalia.Server.Scripting;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
    public abstract class SkillAiCastFilterBase : IComponent, IValidatableObject
    {
        [NonSerialized]
        public Skill Skill;

        [Persist]
        [Description("If set, this restriction also applies when the unit is in RTS mode and the skill is on AutoCast.")]
        [HiddenIf("SkillAiCastFilterBase._Editor_FindSkillHasAutoCast")]
        public bool RestrictsAutoCast;

        public abstract bool ShouldCast(Skill.SkillData data);

        public Entity Entity { get; private set; }

        public override string ToString()
        {
            return GetType().Name;
        }

        /// <summary>
        /// True hides the field, and a missing Skill component hides it as well.
        /// </summary>
        static bool _Editor_FindSkillHasAutoCast(IPropertyAccess p)
        {
            var s = p.GetComponent().Entity.Cmp<Skill>();
            if (s == null)
                return true;
            return !s.GetValue<bool>("AllowAutoCast");
        }
    }
}
