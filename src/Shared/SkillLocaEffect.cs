/*
 * Describes one line of a skill's localized effect text as a plain serializable struct. The static
 * factories fill in a consistent combination of fields. All except GetCustom use
 * Loca.buff_generic_property_value as the template, with the value given directly, as a damage, as
 * a loca entry or by parameter name. MakeSpawnPriority then moves a few priorities to their spawn
 * counterparts in place.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Shared
{
    [Serializable]
    public struct SkillLocaEffect
    {
        public SkillLocaPrio Priority;
        public Loca.EntryP<Loca.Buff> Loca;
        public Loca.Entry Property;
        [Description("Name of the value that is to be used when asking the loca provider, e.g. 'GoldCost' if you asking for gold value cost (these are the enum names in Loca.cs)")]
        public string ValueParamName;
        [HiddenUnless("ValueParamName", "")]
        [Description("Direct value to use. Ignored, if 'Value Provider Name' is set")]
        public float Value;
        [Description("Direct value formatted as a damage display. Ignored, if 'Value Provider Name' is set")]
        [HiddenUnless("ValueParamName", "")]
        public Damage Damage;
        [HiddenUnless("ValueParamName", "")]
        [Description("Direct value formatted as an reference to some entity. Ignored, if 'Value Param Name' is set")]
        public Loca.EntryP<Loca.ResearchLevel> ValueEntry;
        [HiddenUnless("ValueParamName", "")]
        [HiddenIf("ValueEntry", "")]
        [Description("EntityID to use as the loca provider when translating the 'ValueEntry' or 'ValueParamName'")]
        public int ValueEntryProvider;
        
        public BuffManipulator Manipulator;
        public SkillLocaTypeEn Type;

        // custom loca override the entire priorities also tooltip value property and value, parametrised value param is solely used to provide value for the loca
        public static SkillLocaEffect GetCustom(SkillLocaPrio priority, Loca.EntryP<Loca.Buff> customLoca) => new SkillLocaEffect {Loca = customLoca, Priority=priority};

        /// <summary>
        /// Builds a property-with-number line; the manipulator defaults to Set, the type to
        /// Nothing, and the number goes in Value.
        /// </summary>
        public static SkillLocaEffect Get(SkillLocaPrio priority, Loca.Entry property, float value, BuffManipulator manipulator=BuffManipulator.Set, SkillLocaTypeEn type=SkillLocaTypeEn.Nothing) => new SkillLocaEffect
        {
            Priority = priority,
            Loca = Seltalia.Shared.Loca.buff_generic_property_value,
            Property = property,
            Manipulator = manipulator,
            Value = value,
            Type = type,
        };
        
        /// <summary>
        /// Leaves Value at zero and puts the template name in ValueParamName; the priority is
        /// always Other and the type ImprovedByResearch.
        /// </summary>
        public static SkillLocaEffect GetImprovedResearch(string templateName) => new SkillLocaEffect
        {
            Priority = SkillLocaPrio.Other,
            Loca = Seltalia.Shared.Loca.buff_generic_property_value,
            Property = Seltalia.Shared.Loca.buff_apllied_research,
            ValueParamName = templateName,
            Type = SkillLocaTypeEn.ImprovedByResearch,
            Manipulator = BuffManipulator.Set
        };
        
        /// <summary>
        /// Same shape as Get, but the value is a loca entry in ValueEntry and the manipulator is
        /// fixed to Set.
        /// </summary>
        public static SkillLocaEffect GetEntry(SkillLocaPrio priority, Loca.Entry property, Loca.EntryP<Loca.ResearchLevel> value, SkillLocaTypeEn type=SkillLocaTypeEn.Nothing) => new SkillLocaEffect
        {
            Priority = priority,
            Loca = Seltalia.Shared.Loca.buff_generic_property_value,
            Property = property,
            Manipulator = BuffManipulator.Set,
            ValueEntry = value,
            Type = type,
        };

        /// <summary>
        /// The priority is always Damage, which MakeSpawnPriority can later turn into SpawnDamage.
        /// </summary>
        public static SkillLocaEffect GetDamage(Loca.Entry property, Damage damage) => new SkillLocaEffect
        {
            Priority = SkillLocaPrio.Damage,
            Loca = Seltalia.Shared.Loca.buff_generic_property_value,
            Property = property,
            Manipulator = BuffManipulator.Set,
            Damage = damage
        };

        /// <summary>
        /// Being a struct, this changes only the instance it is called on; calling it on a copy,
        /// such as a value read through a list indexer, leaves the stored element unchanged.
        /// </summary>
        public void MakeSpawnPriority()
        {
            //switch to spawn special index
            switch (Priority)
            {
                // Damage, Area, Range and OtherEffect map to their spawn versions; any other
                // priority falls through unchanged, and since the spawn values are not cases, a
                // second call changes nothing.
                case SkillLocaPrio.Damage:
                    Priority = SkillLocaPrio.SpawnDamage;
                    break;
                case SkillLocaPrio.Area:
                    Priority = SkillLocaPrio.SpawnArea;
                    break;
                case SkillLocaPrio.Range:
                    Priority = SkillLocaPrio.SpawnRange;
                    break;
                case SkillLocaPrio.OtherEffect:
                    Priority = SkillLocaPrio.SpawnOtherEffect;
                    break;
            }
        }
    }
}
