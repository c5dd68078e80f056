/*
 * Fills the placeholders of skill-effect tooltip texts from a SkillLocaEffect and appends the
 * results to a MouseOver. AddToTooltip puts each effect into one shared static instance and passes
 * it to LocaManager.Get as the provider. LocaManager then calls GetLoca back for each named
 * parameter in the text. An optional state callback can show an effect in the error colour or hide
 * it.
 */
using System;
using Seltalia.Shared;
using SkillLocaEffect = Seltalia.Shared.SkillLocaEffect;
using Loca = Seltalia.Shared.Loca;
using Buff = Seltalia.Shared.Loca.Buff;
using UnityEngine;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class LocaEffectProvider : ILocaProviderGeneric
    {
        /// <summary>
        /// A single instance reused for every effect. Its effect field must be set right before
        /// each LocaManager.Get call that uses it.
        /// </summary>
        private static LocaEffectProvider provider = new LocaEffectProvider();
        public SkillLocaEffect effect;
        public enum ErrorStateEn
        {
            Normal,
            Error,
            Hide,
        }

        /// <summary>
        /// Resolves one placeholder from the current effect. Most numbers are wrapped in white
        /// colour tags.
        /// </summary>
        public string GetLoca(string param) {
            switch (param) {
            case "Property": return LocaManager.Get(effect.Property);
            case "Manipulator":
                switch (effect.Manipulator) {
                    case Seltalia.Shared.BuffManipulator.Add:
                    case Seltalia.Shared.BuffManipulator.Percent:
                    case Seltalia.Shared.BuffManipulator.AddPercent:
                        // Only non-negative values of additive or percent effects get the
                        // positive-sign format text; negative values get none here.
                        return effect.Value >= 0 ? string.Format("<color=#FFFFFF>{0}</color>", LocaManager.Get(Loca._format_positive)) : string.Empty;
                    case Seltalia.Shared.BuffManipulator.Multiply:
                        return string.Format ("<color=#FFFFFF>{0}</color>", LocaManager.Get(Loca._format_multiplicative));
                    case Seltalia.Shared.BuffManipulator.Set:
                    case Seltalia.Shared.BuffManipulator.Toggle:
                        return string.Empty;
                    default:
                        return string.Empty;
                }
            // Picks the value text by precedence: research title, then parameter from a network
            // object, then a translated value entry, then damage amount, then the plain value.
            case "Value": 
                if (!string.IsNullOrEmpty(effect.ValueParamName)) 
                {
                    if (effect.Type == SkillLocaTypeEn.ImprovedByResearch)
                    {
                        Template template = Template.Find(effect.ValueParamName);
                        // Outside play mode the research lookup is not attempted and the raw
                        // parameter name is shown.
                        if (!Application.isPlaying) 
                        {
                            return effect.ValueParamName;
                        }
                        // If no template or research is found, this falls through to the
                        // network-object check and the later cases.
                        ResearchItemClient research = template != null ? RingMenuManagerClient.Instance.GetResearch(template) : null;
                        if (research != null) 
                        {
                            return LocaManager.Get(research.Title, research);
                        }
                    }

                    if (effect.ValueEntryProvider != 0)
                    {
                        GameObject go = NOMClient.Instance.GetClientGameObject(effect.ValueEntryProvider);
                        return string.Format("<color=#FFFFFF>{0}</color>", LocaManager.GetParam(go, effect.ValueParamName));
                    }
                }
                if (!string.IsNullOrEmpty(effect.ValueEntry.id)) 
                {
                    if (effect.ValueEntryProvider != 0)
                    {
                        return LocaManager.Get(effect.ValueEntry, NOMClient.Instance.GetClientGameObject(effect.ValueEntryProvider));
                    }
                    else
                    {
                        // Without a provider object, the entry is translated with its "Level"
                        // parameter set to an empty string.
                        return LocaManager.GetDirect(effect.ValueEntry, "Level", string.Empty);
                    }
                }
                // A damage amount counts when it is nonzero, or when it is zero but aspects are
                // set.
                if (effect.Damage.Amount != 0 || effect.Damage.Aspects != null)
                {
                    return string.Format("<color=#FFFFFF>{0:0.#}</color>", effect.Damage.Amount);
                }
                // "0.#" keeps at most one decimal, so 12.34 shows as 12.3 and 3.0 as 3.
                return string.Format("<color=#FFFFFF>{0:0.#}</color>", effect.Value);
            case "ValueHighPrecision":
                if(!string.IsNullOrEmpty(effect.ValueEntry.id)) 
                {
                    // With a value entry this reuses the "Value" text, which gets an extra pair of
                    // colour tags here.
                    return string.Format("<color=#FFFFFF>{0}</color>", GetLoca("Value"));
                }
                // Two decimals instead of one: 12.34 stays 12.34.
                return string.Format("<color=#FFFFFF>{0:0.##}</color>", effect.Value);
            case "PercentSign":
                if (effect.Manipulator == Seltalia.Shared.BuffManipulator.Percent || effect.Manipulator == Seltalia.Shared.BuffManipulator.AddPercent)
                {
                    return string.Format("<color=#FFFFFF>{0}</color>", LocaManager.Get(Loca._format_percent));
                }
                return string.Empty;
            }
            // Null marks a parameter as not handled by this provider.
            return null;
        }

        /// <summary>
        /// Appends one line per effect to the tooltip. It does nothing if the tooltip has no
        /// effects section; a null or empty effect list clears that section.
        /// </summary>
        public static void AddToTooltip(MouseOver mouseOver, SkillLocaEffect[] effectsLoca, Func<SkillLocaEffect, ErrorStateEn> getState = null)
        {
            if (mouseOver == null || !mouseOver.HasEffects)
            {
                return;
            }

            if (effectsLoca == null || effectsLoca.Length == 0)
            {
                mouseOver.Effects = string.Empty;
                return;
            }

            for (int i = 0; i < effectsLoca.Length; i++)
            {
                SkillLocaEffect currentLocaEffect = effectsLoca [i];

                // Without a callback every effect is shown normally. Error shows the text in the
                // error colour, and Hide leaves the effect out.
                if (getState != null)
                {
                    switch(getState(currentLocaEffect))
                    {
                        case ErrorStateEn.Normal:
                            break;
                        case ErrorStateEn.Error:
                            // The shared provider must point at this effect before Get runs,
                            // because the placeholders are resolved during that call.
                            provider.effect = currentLocaEffect;
                            mouseOver.AppendEffects(ConstantsClient.Instance.ColorRedError.ToUIColor() + LocaManager.Get<Buff>(currentLocaEffect.Loca, provider) + "</color>");
                            continue;
                        case ErrorStateEn.Hide:
                            continue;
                    }
                }

                provider.effect = currentLocaEffect;
                mouseOver.AppendEffects(LocaManager.Get<Buff>(currentLocaEffect.Loca, provider));
            }
        }
    }
}
