/*
 * Ring-menu item for a skill that builds the skill's effect descriptions when creation ends.
 * BuildLoca scans each component of the skill template for a type in its base-type chain that
 * implements ISkillHasLoca and has a static GetLoca. EnhanceLoca drops the configured lines and
 * appends the extra ones. The result is sorted by priority into the synchronized effectsLoca.
 */
using System;
using System.Linq;
using Seltalia.Shared;
using System.Collections.Generic;
using Loca = Seltalia.Shared.Loca;

namespace Seltalia.Server
{
    [RPCTarget]
    [AutoAddComponent(typeof(RRtsSkillItemClient), new string[] { })]
    public class RtsSkillItem : RingMenuItem, IComponentCreationCallback
    {
        [EvilRequireComponent(typeof(Skill))]
        [NoAllowAbstract]
        [Synch]
        [Persist]
        public EntityTemplate SkillTemplate;

        [Persist]
        private List<SkillLocaEffect> additionalEffects;
        [Persist]
        private List<RemovedEffectLine> removedEffects;

        [Synch]
        [ShowInInspector]
        [Hidden]
        private List<SkillLocaEffect> effectsLoca;

        [Persist]
        [Synch]
        [Constant]
        public bool useCustomCursor;

        [Constant][Persist]
        [Synch]
        [HiddenIf("UseCustomCursor", "False")]
        private CursorEn customCursor;

        public void OnEndCreate(bool isNewCreated)
        {
            effectsLoca = BuildLoca(SkillTemplate);
            EnhanceLoca(effectsLoca, removedEffects, additionalEffects);

            // OrderBy is a stable sort, so effects with equal priority keep the order built above,
            // with the added effects after the skill's own.
            effectsLoca = effectsLoca.OrderBy(a => a.Priority).ToList();
        }

        public struct RemovedEffectLine
        {
            public Loca.EntryP<Loca.Buff> Loca;
            public Loca.Entry Property;
        }

        public static void EnhanceLoca(List<SkillLocaEffect> effectsLoca, List<RemovedEffectLine> removedEffects, List<SkillLocaEffect> additionalEffects)
        {
            if (removedEffects != null)
            {
                // Iterating backwards lets RemoveAt run without skipping the element that slides
                // into the removed index.
                for (int i = effectsLoca.Count - 1; i >= 0; i--)
                {
                    SkillLocaEffect effect = effectsLoca[i];
                    foreach (var removal in removedEffects)
                    {
                        // A line is removed when both its loca id and its property id match one
                        // removal entry. break stops after the first match because the element is
                        // already gone.
                        if (effect.Loca.id == removal.Loca.id && effect.Property.id == removal.Property.id)
                        {
                            effectsLoca.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            if (additionalEffects != null)
            {
                effectsLoca.AddRange(additionalEffects);
            }
        }

        public static List<SkillLocaEffect> BuildLoca(EntityTemplate template)
        {
            var list = new List<SkillLocaEffect>();

            if (template == null)
            {
                return list;
            }

            foreach (var cmp in template.CmpList())
            {
                // Walks from the component's type up through its base types, so a GetLoca declared
                // on an ancestor is found as well.
                for (Type type = cmp.ComponentType; type != null; type = type.BaseType)
                {
                    if (!typeof(ISkillHasLoca).IsAssignableFrom(type))
                    {
                        continue;
                    }

                    var method = type.GetMethod("GetLoca", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                    if (method != null)
                    {
                        var values = (IEnumerable<SkillLocaEffect>)method.Invoke(null, new object[] { cmp });
                        list.AddRange(values);
                        // Only the first type in the chain that has a GetLoca contributes, so a
                        // derived GetLoca hides an ancestor's.
                        break;
                    }
                }
            }

            return list;
        }
    }
}
