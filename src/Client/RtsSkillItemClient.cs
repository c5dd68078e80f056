/*
 * Ring menu entry bound to one skill, which is found on the provider by matching its template.
 * GetSkill searches the provider's SkillMasterClient skills for a template that IsA the synced
 * skillTemplate, then falls back to direct children with exactly that template. The overrides
 * derive disabled, active and cooldown state from that skill, forward its state changes to the
 * ring item, start it on left click and toggle autocast on right click. Tooltip lines from
 * effectsLoca are marked normal, error or hidden by GetEffectState, using the current provider's
 * skill and resources.
 */
using System;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    [RPCTarget]
	public class RtsSkillItemClient : RingMenuItemClient
	{
		[SynchFrom(8400)] private Template skillTemplate;
		[SynchFrom(56680)]	private SkillLocaEffect[] effectsLoca;
		[SynchFrom(31394)]	public CursorEn CustomCursor;
		[SynchFrom(23283)]	public bool UseCustomCursor = false;

        public Template SkillTemplate { get { return skillTemplate;  } }

        public override bool IsDisabled(RingMenuProviderClient provider)
        {
            if (base.IsDisabled(provider))
                return true;

            //all abilites on the army build monster clouds will be disabled 
            //instead of that we want to see the tooltip
            if (provider != null && provider.GetComponent<PlayerStatsClient>() == null)
                if (OwnerClient.IsMine(EvilTerrain.GetTerrainContaining(provider.transform.position.ToPos())))
                    return true;

            // When no skill is found, the item is never disabled by this step.
            SkillClient skill = GetSkill(provider);
            if (skill != null)
                return GetCooldownProgress(provider) < 1 || skill.CanBeCast(provider.gameObject).Valid;

            return false;
        }

        public override bool IsActive(RingMenuProviderClient provider)
        {
            SkillClient skill = GetSkill(provider);
            if (skill != null)
                return skill.AllowAutoCast && skill.IsAutoCast || skill.IsToggleable && skill.IsRunning;
            return base.IsActive(provider);
        }

        public override float GetCooldownProgress(RingMenuProviderClient provider)
        {
            SkillClient skill = GetSkill(provider);
            if (skill != null)
                return skill.CooldownTotal > 0 ? 1 - (skill.CooldownRemaining / skill.CooldownTotal) : 1;
            return base.GetCooldownProgress(provider);
        }

        public override void RegisterStateChanged(RingMenuProviderClient provider)
        {
            base.RegisterStateChanged(provider);
            SkillClient skill = GetSkill(provider);
            // Mirrors UnregisterStateChanged: the skill is subscribed after the base and
            // unsubscribed before it, and each call looks the skill up anew.
            if (skill != null)
                skill.OnStateChanged += RaiseStateChanged;
        }

        public override void UnregisterStateChanged(RingMenuProviderClient provider)
        {
            SkillClient skill = GetSkill(provider);
            if (skill != null)
                skill.OnStateChanged -= RaiseStateChanged;
            base.UnregisterStateChanged(provider);
        }

        public override void OnClick(RingMenuProviderClient provider)
        {
            HandleCommonClickStuff(provider);
            ExecuteSkill(provider);
        }

        public void ExecuteSkill(RingMenuProviderClient provider)
        {
            SkillClient skill = GetSkill(provider);
            if (skill != null)
                skill.StartExecute(provider.gameObject, UseCustomCursor ? CustomCursor : (CursorEn?)null);
        }

        public override void OnRightClick(RingMenuProviderClient provider)
        {
            SkillClient skill = GetSkill(provider);
            // Right click does nothing unless the skill allows autocast.
            if (skill != null && skill.AllowAutoCast)
                RSkill.ToggleAutoCast(skill);
        }

		public SkillClient GetSkill(RingMenuProviderClient provider)
		{
            if (provider == null)
                return null;

            SkillMasterClient skillMaster = provider.GetComponent<SkillMasterClient>();
			if (skillMaster != null)
				for (int i = 0; i < skillMaster.Skills.Length; i++)
				{
					// IsA lets a derived skill template match this slot, while the child fallback
					// below needs the exact template.
					Template t = EntityReference.GetTemplate(skillMaster.Skills[i]);
					if (t != null && t.IsA(skillTemplate))
						return skillMaster.Skills[i];
				}

			//if we dont have a SkillMaster, we might be an old "has skill under app master" style
			foreach (Transform child in provider.transform)
				if (EntityReference.GetTemplate(child) == skillTemplate)
					return child.GetComponent<SkillClient>();

			return null;
		}
        public override void UpdateMouseOverEffects(MouseOver mouseOver)
        {
            // Effects is reset first, so repeated hovers don't pile up lines.
            mouseOver.Effects = string.Empty;
            LocaEffectProvider.AddToTooltip(mouseOver, this.effectsLoca, GetEffectState);
        }

        private LocaEffectProvider.ErrorStateEn GetEffectState(SkillLocaEffect e)
        {
            // The provider comes from currentProvider, not from a parameter; with no skill found,
            // every effect line shows as normal.
            RingMenuProviderClient provider = currentProvider;
            SkillClient s = GetSkill(provider);
            if (s == null)
            {
                return LocaEffectProvider.ErrorStateEn.Normal;
            }
            switch (e.Type)
            {
                case SkillLocaTypeEn.Nothing : return LocaEffectProvider.ErrorStateEn.Normal;
                case SkillLocaTypeEn.Cooldown:
                    return s.CooldownRemaining <= 0 ? LocaEffectProvider.ErrorStateEn.Normal : LocaEffectProvider.ErrorStateEn.Error;
                case SkillLocaTypeEn.ManaCost:
                    // Mana comes from the global PlayerStatsClient instance, not from the
                    // provider, while energy below comes from the nearest SkillMasterClient up the
                    // provider's hierarchy.
                    return s.manaCost <= ManagerBehaviour<PlayerStatsClient>.Instance.Mana ? LocaEffectProvider.ErrorStateEn.Normal : LocaEffectProvider.ErrorStateEn.Error;
                case SkillLocaTypeEn.EnergyCost:
                    SkillMasterClient skillMaster = provider.GetComponentInParent<SkillMasterClient>();
                    if (skillMaster == null)
                    {
                        return LocaEffectProvider.ErrorStateEn.Normal;
                    }
                    return s.energyCost <= skillMaster.Energy ? LocaEffectProvider.ErrorStateEn.Normal : LocaEffectProvider.ErrorStateEn.Error;
                case SkillLocaTypeEn.NeedsResearch:
                    bool researchFullfilled = s.IsResearched();
                    // A met research requirement is hidden rather than shown as normal; an unmet
                    // one is shown as an error.
                    return researchFullfilled ? LocaEffectProvider.ErrorStateEn.Hide : LocaEffectProvider.ErrorStateEn.Error;
                case SkillLocaTypeEn.ImprovedByResearch :
                    // ValueParamName is looked up as a template name; a missing template, a
                    // missing research item or research not yet done all hide the line.
                    Template researchTemplate = Template.Find(e.ValueParamName);
                    ResearchItemClient research = researchTemplate != null ? RingMenuManagerClient.Instance.GetResearch(researchTemplate) : null;
                    if (research == null)
                        return LocaEffectProvider.ErrorStateEn.Hide;
                    return research.IsResearched ? LocaEffectProvider.ErrorStateEn.Normal : LocaEffectProvider.ErrorStateEn.Hide;
                default:
                    return LocaEffectProvider.ErrorStateEn.Normal;
            }
        }
    }
}
