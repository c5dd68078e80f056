/*
 * Shows a details panel for one unit and keeps it current while open. Init binds to the unit's
 * GameObject and subscribes SetDirty to change events from the unit. For units owned by the local
 * player, it also subscribes to their combat, brain-data and buff components, then draws once.
 * Events only raise a flag, and the per-update EvilUpdate turns any number of changes into a
 * single full redraw. UpdateUI rewrites labels, tooltips, aspect icons and buff slots from the
 * unit's current state. Close removes the handlers under the same ownership test before destroying
 * the panel.
 */
using Seltalia.Shared;
using System;
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    /// <summary>
    /// Implements IEvilUpdate so that an external updater drives EvilUpdate instead of Unity's own
    /// Update.
    /// </summary>
    public class UnitDetails : DetailsContainer, IEvilUpdate
    {
        /// <summary>
        /// The flag is cleared before UpdateUI runs, so a change event raised during the redraw
        /// sets it again and causes another redraw on the next update instead of being lost.
        /// </summary>
        void IEvilUpdate.EvilUpdate()
        {
            if (dirty)
            {
                dirty = false;
                UpdateUI();
            }
        }

        [SerializeField]
        private Image portrait;
        /// <summary>
        /// The text label fields are typed as UnityEngine.Object, and their text is set only
        /// through the UpgradeToTMPro wrapper properties below.
        /// </summary>
        [SerializeField]
        private UnityEngine.Object populationPoints;
        [SerializeField]
        private UnityEngine.Object currentHealth;
        [SerializeField]
        private UnityEngine.Object currentEnergy;
        /// <summary>
        /// Hidden together with maxEnergyObject when the unit's MaxEnergy is 0.
        /// </summary>
        [SerializeField]
        private GameObject currentEnergyObject;
        [SerializeField]
        private UnityEngine.Object unitName;
        [SerializeField]
        private UnityEngine.Object className;
        [SerializeField]
        private UnityEngine.Object fightLevel;
        [SerializeField]
        private Image fightBar;
        /// <summary>
        /// Slots for vulnerability icons. The empty default lets the loops in UpdateUI run zero
        /// times when nothing is assigned.
        /// </summary>
        [SerializeField]
        private Image[] aspects = new Image[0];
        [SerializeField]
        private UnityEngine.Object damageValue;
        [SerializeField]
        private UnityEngine.Object armorValue;
        [SerializeField]
        private UnityEngine.Object maxHealthValue;
        [SerializeField]
        private UnityEngine.Object maxEnergyValue;
        [SerializeField]
        private UnityEngine.Object speedValue;
        /// <summary>
        /// Besides showing max energy, its local position is reused as the place for speedObject
        /// when the energy rows are hidden.
        /// </summary>
        [SerializeField]
        private GameObject maxEnergyObject;
        [SerializeField]
        private GameObject speedObject;
        /// <summary>
        /// Fixed number of buff icon slots. Buffs beyond this count are not shown.
        /// </summary>
        [SerializeField]
        private Image[] buffs = new Image[0];
        [SerializeField]
        private UnityEngine.Object workLevel;
        [SerializeField]
        private Image workBar;
        [SerializeField]
        private Image jobIcon;
        /// <summary>
        /// Deactivated in UpdateUI when the unit has no job. It may be left null, which the null
        /// check there allows.
        /// </summary>
        [SerializeField]
        private GameObject[] hideWhenNoJob;
        [SerializeField]
        private UnityEngine.Object jobValue;
        [SerializeField]
        private UnityEngine.Object salaryValue;
        [SerializeField]
        private UnityEngine.Object thirstValue;
        [SerializeField]
        private UnityEngine.Object worshipValue;
        [SerializeField]
        private UnityEngine.Object restingValue;
        [SerializeField]
        private UnityEngine.Object boredomValue;
        [SerializeField]
        private UnityEngine.Object angerValue;
        /// <summary>
        /// Slots for the aspects of the unit's damage, filled by the same index as
        /// ApproximatelyTotalDamage.Aspects.
        /// </summary>
        [SerializeField]
        private Image[] goodAgainstAspects = new Image[0];
        /// <summary>
        /// Set active only when the unit has a name.
        /// </summary>
        [SerializeField]
        private GameObject[] disableForNonPlayer;
        /// <summary>
        /// Deactivated in Init when the target has no CommonBrainDataClient component.
        /// </summary>
        [SerializeField]
        private GameObject[] disableForNonCommonData;

        /// <summary>
        /// Each of these properties builds a new wrapper around the serialized object on every
        /// access, so no wrapper state survives between calls.
        /// </summary>
        private UpgradeToTMPro _populationPoints => new UpgradeToTMPro(populationPoints);
        private UpgradeToTMPro _currentHealth => new UpgradeToTMPro(currentHealth);
        private UpgradeToTMPro _currentEnergy => new UpgradeToTMPro(currentEnergy);
        private UpgradeToTMPro _unitName => new UpgradeToTMPro(unitName);
        private UpgradeToTMPro _className => new UpgradeToTMPro(className);
        private UpgradeToTMPro _fightLevel => new UpgradeToTMPro(fightLevel);
        private UpgradeToTMPro _damageValue => new UpgradeToTMPro(damageValue);
        private UpgradeToTMPro _armorValue => new UpgradeToTMPro(armorValue);
        private UpgradeToTMPro _maxHealthValue => new UpgradeToTMPro(maxHealthValue);
        private UpgradeToTMPro _maxEnergyValue => new UpgradeToTMPro(maxEnergyValue);
        private UpgradeToTMPro _speedValue => new UpgradeToTMPro(speedValue);
        private UpgradeToTMPro _workLevel => new UpgradeToTMPro(workLevel);
        private UpgradeToTMPro _jobValue => new UpgradeToTMPro(jobValue);
        private UpgradeToTMPro _salaryValue => new UpgradeToTMPro(salaryValue);
        private UpgradeToTMPro _thirstValue => new UpgradeToTMPro(thirstValue);
        private UpgradeToTMPro _worshipValue => new UpgradeToTMPro(worshipValue);
        private UpgradeToTMPro _restingValue => new UpgradeToTMPro(restingValue);
        private UpgradeToTMPro _boredomValue => new UpgradeToTMPro(boredomValue);
        private UpgradeToTMPro _angerValue => new UpgradeToTMPro(angerValue);

        /// <summary>
        /// Null when the target has no UnitClient; UpdateUI then changes nothing and Close
        /// unsubscribes nothing.
        /// </summary>
        private UnitClient unit;
        /// <summary>
        /// Set by event handlers and consumed by EvilUpdate.
        /// </summary>
        private bool dirty;

        /// <summary>
        /// Must run before the panel updates, because it sets unit and performs the first draw that
        /// EvilUpdate otherwise waits for.
        /// </summary>
        public override void Init(GameObject go)
        {
            unit = go.GetComponent<UnitClient>();
            if (unit != null)
            {
                // These five events are subscribed for every unit, whoever owns it.
                unit.HealthChanged += SetDirty;
                unit.MaxHealthChanged += SetDirty;
                unit.EnergyChanged += SetDirty;
                unit.MaxEnergyChanged += SetDirty;
                unit.OnNameSuffixChanged += SetDirty;

                var reference = unit.GetComponent<EntityReference>();
                // Armor, damage, brain data and buff events are subscribed only for units owned by
                // the local player. Close repeats this test to remove the same handlers.
                if (reference != null && reference.Owner == OwnerClient.Myself)
                {
                    var comb = unit.GetComponent<CombatClient>();
                    if (comb != null)
                    {
                        comb.OnArmorChanged += SetDirty;
                        comb.OnApproximatelyTotalDamageChanged += SetDirty;
                    }

                    var dataClient = unit.GetComponent<CommonBrainDataClient>();
                    if (dataClient != null)
                    {
                        dataClient.OnValueChanged += SetDirty;
                    }

                    var buffManager = unit.GetComponent<BuffManagerClient>();
                    if (buffManager != null)
                    {
                        buffManager.BuffsChanged += SetDirty;
                    }
                }

                // Unnamed units hide the disableForNonPlayer objects.
                bool hasName = unit.HasName;
                for (int i = 0; i < disableForNonPlayer.Length; i++)
                {
                    disableForNonPlayer[i].SetActive(hasName);
                }

                // Draws immediately, because dirty starts false and no event may fire soon.
                UpdateUI();
            }

            // Runs even when unit is null. It shows a default level of "1" with an empty bar,
            // matching the 1-based level display used when brain data exists.
            if (go.GetComponent<CommonBrainDataClient>() == null)
            {
                for (int i = 0; i < disableForNonCommonData.Length; i++)
                {
                    disableForNonCommonData[i].SetActive(false);
                }
                _fightLevel.s_text($"{1}");
                fightBar.fillAmount = 0;

                // The tooltip is searched on the label and its parents, so the component may live
                // on a container above the text.
                var mop = _fightLevel.gameObject.GetComponentInParent<StringMouseOverProvider>();
                if (mop != null)
                {
                    mop.title = LocaManager.Get(Loca.ui_overlay_unit_fight_xp_title);
                    mop.description = LocaManager.Get(Loca.ui_overlay_unit_fight_xp_desc);
                }
            }

            // A pooled list avoids an allocation per call. Every jump button under this panel is
            // pointed at the inspected object, and the list is then returned to the pool.
            var list = ListPool<JumpToObjectButton>.Get();
            gameObject.GetComponentsInChildren(list);
            for (int i = 0; i < list.Count; i++)
            {
                list[i].Target = go;
            }
            ListPool<JumpToObjectButton>.Free(ref list);
        }

        /// <summary>
        /// This parameterless overload and the one below exist so that events with and without a
        /// UnitClient argument can all mark the panel dirty.
        /// </summary>
        private void SetDirty()
        {
            dirty = true;
        }

        private void SetDirty(UnitClient unit)
        {
            dirty = true;
        }

        /// <summary>
        /// Rebuilds the whole panel from scratch on each call. Because of that, the slot-clearing
        /// steps at the top must run before any slot is refilled.
        /// </summary>
        private void UpdateUI()
        {
            if (unit != null)
            {
                // Title
                _unitName.s_text(unit.HasName ?
                    unit.FullName :
                    LocaManager.Get<Loca.ResearchLevel>(unit.TypeName, unit.gameObject));
                // GetOrAddComponent reuses one tooltip across redraws instead of stacking new
                // components on each call.
                var parentMop = _unitName.gameObject.GetOrAddComponent<StringMouseOverProvider>();
                parentMop.title = LocaManager.Get<Loca.ResearchLevel>(unit.TypeName, unit.gameObject);
                parentMop.description = LocaManager.Get(unit.Description);
                // Without a heroic perk, effects is not assigned here, so the reused tooltip keeps
                // whatever value it held before.
                if (unit.HeroicPerk != null)
                {
                    parentMop.effects = unit.HeroicPerk.GetDescription();
                }

                // className
                _className.s_text(LocaManager.Get<Loca.ResearchLevel>(unit.TypeName, unit.gameObject));

                // portrait
                portrait.sprite = unit.icon;
                // The portrait tooltip copies the name tooltip, so both show the same title,
                // description and effects.
                var mop = portrait.GetOrAddComponent<StringMouseOverProvider>();
                mop.title = parentMop.title;
                mop.description = parentMop.description;
                mop.effects = parentMop.effects;

                // Health
                _currentHealth.s_text(Mathf.RoundToInt(unit.NiceHealth) + " / " + Mathf.RoundToInt(unit.MaxHealth));
                // Health values are rounded to whole numbers. For example, 37.6 of 80 is shown as
                // "38 / 80".
                _maxHealthValue.s_text("" + Mathf.RoundToInt(unit.MaxHealth));

                // With no energy, both energy rows are hidden and the speed row takes the
                // max-energy row's position to close the gap.
                if (unit.MaxEnergy == 0)
                {
                    currentEnergyObject.SetActive(false);
                    maxEnergyObject.SetActive(false);
                    speedObject.transform.localPosition = maxEnergyObject.transform.localPosition;
                }
                else
                {
                    // Energy
                    _currentEnergy.s_text(Mathf.RoundToInt(unit.Energy) + " / " + Mathf.RoundToInt(unit.MaxEnergy));
                    _maxEnergyValue.s_text("" + Mathf.RoundToInt(unit.MaxEnergy));
                }
                // Speed
                _speedValue.s_text(LocaManager.FormatPreciseNumber(unit.MaxSpeed)); 

                // Icons created on the previous redraw are destroyed and the slots hidden first.
                // Without this step, each redraw would add another icon on top of the old ones.
                for (int i = 0; i < aspects.Length; i++)
                {
                    aspects[i].transform.DestroyChildren();
                    aspects[i].gameObject.SetActive(false);
                }
                for (int i = 0; i < goodAgainstAspects.Length; i++)
                {
                    goodAgainstAspects[i].transform.DestroyChildren();
                    goodAgainstAspects[i].gameObject.SetActive(false);
                }

                // Buffs
                int outputBuffIndex = 0;
                // Buffs, aspects, job and labourer data are filled only when the unit has an
                // EntityReference.
                var reference = unit.GetComponent<EntityReference>();
                if (reference != null)
                {
                    var bm = unit.GetComponent<BuffManagerClient>();
                    if (bm != null)
                    {
                        // The loop stops when either the buffs or the slots run out. Null entries
                        // and buffs without a localized name are skipped. For example, 5 buffs
                        // with the second null and 3 slots fill the slots with buffs 0, 2 and 3.
                        for (int i = 0; i < bm.Buffs.Length && outputBuffIndex < buffs.Length; i++)
                        {
                            if (bm.Buffs[i] == null) continue;
                            var buffClient = bm.Buffs[i].GetComponent<BuffClient>();
                            if (buffClient == null || !buffClient.HasLocaName) continue;
                            buffs[outputBuffIndex].sprite = buffClient.Icon;
                            buffs[outputBuffIndex].gameObject.SetActive(true);
                            var buffMop = buffs[outputBuffIndex].GetOrAddComponent<StringMouseOverProvider>();
                            buffMop.title = LocaManager.Get<Loca.ResearchLevel>(buffClient.Title, buffClient);
                            buffMop.description = LocaManager.Get(buffClient.Description);
                            outputBuffIndex++;
                        }
                        // Slots left over after the loop are hidden.
                        for (int i = outputBuffIndex; i < buffs.Length; i++)
                        {
                            buffs[i].gameObject.SetActive(false);
                        }
                    }

                    // Aspects
                    var comb = unit.GetComponent<CombatClient>();
                    if (comb != null)
                    {
                        // The order of these enum values also sets the order of the vulnerability
                        // icons.
                        var allAspects = Enum<Aspect>.GetValues();

                        // Vulnerabilities
                        for (int i = 0, outputAspectII = 0; i < allAspects.Length && outputAspectII < aspects.Length; i++)
                        {
                            // Vulnerabilities is treated as a bit set. If it holds flags A and C,
                            // only those two aspects get icons, placed in slots 0 and 1.
                            if ((comb.Vulnerabilities & allAspects[i]) > 0)
                            {
                                var aspect = allAspects[i];

                                // The icon is a new child GameObject of the slot. Copying the
                                // slot's layer keeps the icon on the same layer as the slot, and
                                // SetNativeSize sizes it to its sprite.
                                var aspectImage = new GameObject($"{aspect}").AddComponent<Image>();
                                aspectImage.transform.SetParent(aspects[outputAspectII].transform, false);
                                aspectImage.gameObject.layer = aspects[outputAspectII].gameObject.layer;
                                aspectImage.sprite = GetAspectSprite(aspect);
                                aspectImage.SetNativeSize();
                                // The tooltip goes on the slot rather than the icon, so it
                                // survives DestroyChildren on the next redraw.
                                var aspectMop = aspects[outputAspectII].GetOrAddComponent<StringMouseOverProvider>();
                                aspectMop.title = LocaManager.Get(LocaManagerConstants.GetAspect(aspect, LocaManagerConstants.AspectLocaType.Title));
                                aspectMop.description = LocaManager.Get(LocaManagerConstants.GetAspect(aspect, LocaManagerConstants.AspectLocaType.VulnerabilityDesc));
                                aspects[outputAspectII].gameObject.SetActive(true);
                                outputAspectII++;
                            }
                        }

                        // Good against
                        if (comb.ApproximatelyTotalDamage.Aspects != null)
                        {
                            for (int i = 0; i < comb.ApproximatelyTotalDamage.Aspects.Length; i++)
                            {
                                var aspect = comb.ApproximatelyTotalDamage.Aspects[i].Aspect;

                                var aspectImage = new GameObject($"{aspect}").AddComponent<Image>();
                                aspectImage.transform.SetParent(goodAgainstAspects[i].transform, false);
                                // The icon is shifted down by one unit inside its slot.
                                aspectImage.rectTransform.anchoredPosition = new Vector2(0, -1);
                                aspectImage.gameObject.layer = goodAgainstAspects[i].gameObject.layer;
                                aspectImage.sprite = GetAspectSprite(aspect);
                                aspectImage.SetNativeSize();
                                var aspectMop = goodAgainstAspects[i].GetOrAddComponent<StringMouseOverProvider>();
                                aspectMop.title = LocaManager.Get(GetGoodAgainstAspectTitle(aspect));
                                aspectMop.description = LocaManager.Get(LocaManagerConstants.GetAspect(aspect, LocaManagerConstants.AspectLocaType.DamageDesc));
                                goodAgainstAspects[i].gameObject.SetActive(true);
                            }
                        }

                        // Damage
                        _damageValue.s_text(LocaManager.FormatPreciseNumber(comb.ApproximatelyTotalDamage.Amount));
                        // Damage and armor are written only when a CombatClient exists; otherwise
                        // the labels keep their previous text.
                        _armorValue.s_text(LocaManager.FormatPreciseNumber(comb.Armor));
                    }

                    // The objects are hidden only when the unit has no job.
                    if (hideWhenNoJob != null && !unit.HasJob)
                    {
                        for (int i = 0; i < hideWhenNoJob.Length; i++)
                        {
                            hideWhenNoJob[i].SetActive(false);
                        }
                    }
                    // Labourer
                    var cbd = unit.GetComponent<CommonBrainDataClient>();
                    if (cbd != null)
                    {
                        // Levels are stored from 0 and shown from 1. For example, a CombatLevel of
                        // 2 is shown as "3".
                        _populationPoints.s_text(cbd.FocusPoints.ToString());
                        _fightLevel.s_text((1 + cbd.CombatLevel).ToString());
                        // The progress value goes straight into the bar's fill, whose range is 0
                        // to 1.
                        fightBar.fillAmount = cbd.CombatXpProgress;
                        _workLevel.s_text((1 + cbd.ProductionLevel).ToString());
                        workBar.fillAmount = cbd.ProductionXpProgress;

                        var fightMop = _fightLevel.gameObject.GetComponentInParent<StringMouseOverProvider>();
                        if (fightMop != null)
                        {
                            fightMop.title = LocaManager.Get(Loca.ui_overlay_unit_fight_xp_title);
                            fightMop.description = LocaManager.Get(Loca.ui_overlay_unit_fight_xp_desc);
                            // When the XP needed for the next level is negative, no XP text is
                            // written and effects keeps its previous value.
                            if (cbd.CombatXpForNextLevel >= 0)
                            {
                                fightMop.effects = LocaManager.GetDirect<FloatingNumber>(Loca.floating_xp,
                                    "Amount", Mathf.RoundToInt(cbd.CombatXP) + " / " + Mathf.RoundToInt(cbd.CombatXpForNextLevel));
                            }
                        }
                        var workMop = _workLevel.gameObject.GetComponentInParent<StringMouseOverProvider>();
                        if (workMop != null)
                        {
                            workMop.title = LocaManager.Get(Loca.ui_overlay_unit_production_xp_title);
                            workMop.description = LocaManager.Get(Loca.ui_overlay_unit_production_xp_desc);
                            if (cbd.ProductionXpForNextLevel >= 0)
                            {
                                workMop.effects = LocaManager.GetDirect<FloatingNumber>(Loca.floating_xp,
                                    "Amount", Mathf.RoundToInt(cbd.ProductionXP) + " / " + Mathf.RoundToInt(cbd.ProductionXpForNextLevel));
                            }
                        }
                        // The job label shows the rounded perk bonus factor rather than a job
                        // name.
                        _jobValue.s_text(Mathf.RoundToInt(unit.PointsPerMinutePerkBonusFactor).ToString());
                        if (unit.HasJob)
                        {
                            // The job tooltip is filled only for units that have a job.
                            var jobMop = _jobValue.gameObject.GetComponentInParent<StringMouseOverProvider>();
                            jobMop.title = LocaManager.Get(unit.JobTitle);
                            jobMop.description = LocaManager.Get(unit.JobDescription);
                        }
                        _salaryValue.s_text(Mathf.RoundToInt(cbd.Salary).ToString());
                        // These three labels are optional and are written only when assigned.
                        if (thirstValue != null)
                        {
                            _thirstValue.s_text(LocaManager.FormatPercent(cbd.ThirstPercent));
                        }
                        if (worshipValue != null)
                        {
                            _worshipValue.s_text(LocaManager.FormatPercentFactor(cbd.Worship));
                        }
                        if (restingValue != null)
                        {
                            _restingValue.s_text(LocaManager.FormatPercent(cbd.RestingPercent));
                        }
                        _angerValue.s_text(LocaManager.FormatPercent(cbd.Anger));
                        _boredomValue.s_text(LocaManager.FormatPercent(cbd.Boredom));
                    }
                }

                // This also covers units without an EntityReference or a buff manager. In that
                // case outputBuffIndex is still 0, so every buff slot is hidden.
                for (int i = outputBuffIndex; i < buffs.Length; i++)
                {
                    buffs[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Mirrors the subscriptions in Init, then destroys the whole panel GameObject.
        /// </summary>
        public override void Close()
        {
            if (unit != null)
            {
                unit.HealthChanged -= SetDirty;
                unit.MaxHealthChanged -= SetDirty;
                unit.EnergyChanged -= SetDirty;
                unit.MaxEnergyChanged -= SetDirty;
                unit.OnNameSuffixChanged -= SetDirty;

                var reference = unit.GetComponent<EntityReference>();
                if (reference != null && reference.Owner == OwnerClient.Myself)
                {
                    var comb = unit.GetComponent<CombatClient>();
                    if (comb != null)
                    {
                        comb.OnArmorChanged -= SetDirty;
                        comb.OnApproximatelyTotalDamageChanged -= SetDirty;
                    }
                    var dataClient = unit.GetComponent<CommonBrainDataClient>();
                    if (dataClient != null)
                    {
                        dataClient.OnValueChanged -= SetDirty;
                    }

                    var buffManager = unit.GetComponent<BuffManagerClient>();
                    if (buffManager != null)
                    {
                        buffManager.BuffsChanged -= SetDirty;
                    }
                }

            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Finds the aspect's position among the enum values and uses the same index into
        /// aspectSprites.Values. The sprite list must therefore follow the enum's declaration
        /// order. An aspect that is not found gives null.
        /// </summary>
        private Sprite GetAspectSprite(Aspect aspect)
        {
            var allAspects = Enum<Aspect>.GetValues();
            for (int i = 0; i < allAspects.Length; i++)
            {
                if (allAspects[i] == aspect)
                {
                    return EvilUIConstants.Instance.aspectSprites.Values[i];
                }
            }
            return null;
        }

        /// <summary>
        /// IgnoreArmorPercent has its own fixed title. Every other aspect uses the generic
        /// good-against text, with AspectLocaProvider filling in the aspect name.
        /// </summary>
        private LocaSerializable GetGoodAgainstAspectTitle(Aspect aspect)
        {
            if (aspect == Aspect.IgnoreArmorPercent)
            {
                return new LocaSerializable() { id = Loca.ui_damageaspect_ignorearmorpercent_title.id };
            }
            else
            {
                return new LocaSerializable()
                {
                    id = Loca.ui_damageaspect_goodagainst.id,
                    provider = new AspectLocaProvider(aspect),
                };
            }
        }

        /// <summary>
        /// Storage required by IEvilUpdateBase for the updater that drives this component.
        /// </summary>
        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater { get; set; }
    }

    /// <summary>
    /// Supplies the name of one aspect as the "Aspect" parameter of a localized string.
    /// </summary>
    class AspectLocaProvider : UnityEngine.Object, ILocaProviderGeneric, ILocaProvider<Loca.DamageAspect>
    {
        private Aspect aspect;

        public AspectLocaProvider(Aspect aspect)
        {
            this.aspect = aspect;
        }

        /// <summary>
        /// Only the "Aspect" parameter is resolved, to the aspect's localized title. Any other
        /// parameter returns null.
        /// </summary>
        public string GetLoca(string param)
        {
            switch (param)
            {
                case "Aspect": return LocaManager.Get(LocaManagerConstants.GetAspect(aspect, LocaManagerConstants.AspectLocaType.Title));
                default: return null;
            }
        }
    }
}
