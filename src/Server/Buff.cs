/*
 * A buff component picks its target entities from a rule, keeps that list current through world
 * and unit events, and applies itself to each target through the target's BuffManager. When the
 * entity is first created, OnEndCreate turns the persisted PartData entries into Part objects and
 * fills each one from its data, the caster and the strength. It then gathers targets for the
 * BuffTargetEntity mode, applies them, and schedules the buff's destruction when Duration is not
 * negative. Each part changes one member of a target component by reflection and reverses that
 * change on un-apply. Disposing un-applies each non-null target and clears the list.
 */
namespace Seltalia.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Seltalia.Shared;

    /// <summary>
    /// Component that holds the target list and the parts of one buff. Create sets Caster and
    /// Strength between BeginCreate and EndCreate, so both are in place before OnEndCreate builds
    /// the parts.
    /// </summary>
    public class Buff : IDisposable, IComponent, IComponentCreationCallback, IComponentPriorized, ISkillHasLoca, IValidatableObject
    {
        /// <summary>
        /// For Auto, OnEndCreate collects nothing itself. Its targets come from AddTarget calls,
        /// such as the one in the Create overload that takes an autoTarget.
        /// </summary>
        public enum BuffTargetEntityEn
        {
            [Description("Will be initialized manually")]
            Auto,
            [Description("Targets player entity of the owner of this research item")]
            Player,
            [Description("Targets all entities and all future entities of the given template and the owner of this buff")]
            Template,
            [Description("All entities that have a specific unit type")]
            UnitType,
            [Description("Targets all units and all future units of the owner of this buff")]
            Unit,
            [Description("Target only the caster of the buff")]
            Caster,
            [Description("Targets all units that cost no focus points, except summons.")]
            UnitsWithoutFocusPoints,
            [Description("Targets all AI-units (used for difficulty balancing).")]
            AiUnits,
        }

        [Persist, Description("Who is affected as target of the buff")]
        public BuffTargetEntityEn BuffTargetEntity;

        /// <summary>
        /// Persisted list of targets. AddTarget does not check for duplicates, and the Player and
        /// Caster modes can put a null here, so ApplyToTarget and Dispose both skip null entries.
        /// </summary>
        [Hidden, Persist, DescriptionAttribute("Target of this buff. Usually auto-set during runtime.")]
        private List<Entity> targets = new List<Entity>();

        [HiddenUnless("BuffTargetEntity", "Template"), Description("All current and future instances of this template are buffed"), Persist, AllowNull]
        public EntityTemplate BuffTargetTemplate;

        [HiddenUnless("BuffTargetEntity", "UnitType"), Persist, Description("All current and future instances that have this unit type are buffed"), AllowNull, UnitType]
        public string BuffTargetUnitType;

        /// <summary>
        /// Raw part descriptions. Null means the buff has no parts, unless a HeroicPerk adds one in
        /// OnEndCreate.
        /// </summary>
        [Persist]
        private PartData[] partsData;

        /// <summary>
        /// Built in OnEndCreate with the same length and index order as partsData.
        /// </summary>
        [Persist, Hidden]
        public Part[] Parts;

        [Synch, Persist, Hidden]
        public BuffType BuffType;

        [Persist, Description("Buffs with the same category supress each other. (The oldest buff with the highest strength will win)")]
        public string Category;

        [Persist, Hidden]
        public bool WarnIfPartIsMissing = true;

        /// <summary>
        /// OnEndCreate schedules destruction for any value of 0 or more, so 0 ends the buff at the
        /// next timed update. GetLoca only reports durations above 0.
        /// </summary>
        [Persist, Description("Total duration in seconds. Sometimes overwritten from the skill. -1 means 'forever'")]
        public float Duration = -1;

        /// <summary>
        /// If set to true, the buff effect is permanent and will not be reverted when the buff ends.
        /// </summary>
        [Persist, Description("If set to true, the buff effect is permanent and will not be reverted when the buff ends.")]
        private bool keepEffectWhenBuffEnds;

        public Entity Entity { get; private set; }

        public ComponentCreationPriority ConstructionPriority { get { return ComponentCreationPriority.Buff; } }

        /// <summary>
        /// Returns the live list, not a copy. Callers see later additions and removals.
        /// </summary>
        public IEnumerable<Entity> CurrentTargets { get { return targets; } }

        /// <summary>
        /// Each access builds a new registrar bound to this buff under the event name. No registrar
        /// is kept between calls.
        /// </summary>
        public EventRegistrar<AddRemoveTargetFn, Entity> OnAddTarget { get { return new EventRegistrar<AddRemoveTargetFn, Entity>(this, "OnAddTarget"); } }
        public EventRegistrar<AddRemoveTargetFn, Entity> OnRemoveTarget { get { return new EventRegistrar<AddRemoveTargetFn, Entity>(this, "OnRemoveTarget"); } }

        /// <summary>
        /// When set, ApplyToTarget adds a component of this type to each target first. Parts that
        /// look up that component then find it instead of skipping the target.
        /// </summary>
        [Hidden, NoAllowAbstract, Persist, NeedsInterfaceOrBase(typeof(IComponent))]
        Type addComponentBeforeApply;

        /// <summary>
        /// Set by Create to the creating entity. It is used by the Caster target mode, by
        /// Caster-valued part data and as the extra argument to two-parameter list methods.
        /// </summary>
        [Synch, Persist, Description("The entity who cast this buff."), Hidden, Constant, AllowNull]
        public Entity Caster;

        /// <summary>
        /// Passed to each part's FillFromData. With a BuffStrength value, a strength of 10 and a
        /// value of "50" give 10 * (0.5 + 1) = 15.
        /// </summary>
        [Persist, Description("The buff strength. This is only used if any of the buff parts has a 'Buff Strength' instead of the value."), Constant, HiddenIf("Strength", "0")]
        public float Strength;

        /// <summary>
        /// The target is always recorded and the event is always raised. It is applied at once only
        /// when the entity already reports this component as initialized. Before that point, for
        /// example during Create's Auto path, the loop at the end of OnEndCreate applies it.
        /// </summary>
        public void AddTarget(Entity t)
        {
            targets.Add(t);

            if (Entity.IsInitialized(this))
                ApplyToTarget(t);

            OnAddTarget.Raise(t);
        }

        /// <summary>
        /// Un-applies only when the entity was actually in the list, which removes just its first
        /// occurrence, and only after initialization. OnRemoveTarget is raised even when the entity
        /// was not a target.
        /// </summary>
        public void RemoveTarget(Entity t)
        {
            if (targets.Remove(t))
            {
                if (Entity.IsInitialized(this))
                    UnApplyFromTarget(t);
            }

            OnRemoveTarget.Raise(t);
        }

        /// <summary>
        /// Entities whose BuffManager has this buff applied right now (targets where it is
        /// suppressed are not among them). The managers fill it again after a load.
        /// </summary>
        [System.NonSerialized]
        private HashSet<Entity> appliedTargets;

        /// <summary>
        /// Creates the set lazily on the first add.
        /// </summary>
        public void AddBuffTarget(Entity t)
        {
            (appliedTargets ?? (appliedTargets = new HashSet<Entity>())).Add(t);
        }

        /// <summary>
        /// Tolerates a set that was never created, which is the state after deserialization because
        /// the field is not serialized.
        /// </summary>
        public void RemoveBuffTarget(Entity t)
        {
            if (appliedTargets != null)
                appliedTargets.Remove(t);
        }

        /// <summary>
        /// A null entity is never a target.
        /// </summary>
        public bool HasTarget(Entity t)
        {
            return t != null && targets.Contains(t);
        }

        /// <summary>
        /// All work happens only for a new creation. When isNewCreated is false, no parts are
        /// built, no event handlers are registered, no targets are collected or applied and no
        /// duration timer is scheduled.
        /// </summary>
        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                HeroicPerk perk = Entity.Cmp<HeroicPerk>();
                if (perk != null)
                {
                    // A perk on the buff entity is added as one extra part whose type is the
                    // perk's own type, so the loop below picks up the perk component itself as a
                    // part. A missing partsData array is started with this single extra part.
                    Array.Resize(ref partsData, partsData == null ? 1 : partsData.Length + 1);
                    partsData[partsData.Length - 1] = new PartData()
                    {
                        Type = TypeUtils.GetStorage(perk.GetType()),
                    };
                }

                // Only the Generic type is refined, to Heroic when the entity has a HeroicPerk.
                // Any other BuffType set in the data stays as it is.
                if (BuffType == BuffType.Generic)
                {
                    if (Entity.Has<HeroicPerk>())
                        BuffType = BuffType.Heroic;
                    else
                        BuffType = BuffType.Generic;
                }

                // An empty array when partsData is null, so code that walks Parts never meets a
                // null array.
                Parts = new Part[partsData == null ? 0 : partsData.Length];

                if (partsData != null)
                {
                    for (int i = 0; i < partsData.Length; i++)
                    {
                        // The stored type name is resolved to a Type. An existing component of
                        // that type on the buff entity is reused. Otherwise a component type is
                        // added to the entity, and any other type is created with its
                        // parameterless constructor. A type that does not derive from Part fails
                        // the cast.
                        Type partType = TypeUtils.Get(partsData[i].Type);
                        Parts[i] = (Part)Entity.Cmp(partType);
                        if (Parts[i] == null)
                        {
                            if (typeof(IComponent).IsAssignableFrom(partType))
                                Parts[i] = (Part)Entity.CmpOrAdd(partType);
                            else
                                Parts[i] = (Part)Activator.CreateInstance(partType);
                        }
                        // The back-reference must be set before the part is used, because parts
                        // read Buff for the caster, the buff's owner and their log messages.
                        Parts[i].Buff = this;
                        Parts[i].FillFromData(partsData[i], Caster, Strength);
                    }
                }

                // Each mode fills targets with the matches that exist now and, except for Auto,
                // Player and Caster, registers a handler so that later matches are added through
                // AddTarget.
                switch (BuffTargetEntity)
                {
                    case BuffTargetEntityEn.Auto:
                        break;
                    case BuffTargetEntityEn.Player:
                        // A single target: the player entity of the buff's owner.
                        targets.Add(PlayerEntityManager.GetPlayerEntity(Entity.Owner));
                        break;

                    case BuffTargetEntityEn.Template:
                        // Any existing entity that passes the owner and template checks, then each
                        // new entity through OnEntityCreated.
                        targets.AddRange(World.All.Where(IsTemplateMatch));
                        World.OnEntityCreated.Register(OnEntityCreated);
                        break;

                    case BuffTargetEntityEn.UnitType:
                        // The owner's UnitType components that have BuffTargetUnitType, mapped to
                        // their entities. New entities are checked in OnUnitTypeCreated.
                        targets.AddRange(World.CmpList<UnitType>(Entity.Owner).Where(u => u.HasType(BuffTargetUnitType)).Select(u => u.Entity));
                        World.OnEntityCreated.Register(OnUnitTypeCreated);
                        break;

                    case BuffTargetEntityEn.Unit:
                        // Only units that have finished creation are taken now. The others arrive
                        // through Unit.Created.
                        targets.AddRange(World.CmpList<Unit>(Entity.Owner).Select(u => u.Entity).Where(UnitAlreadyCreated));
                        Unit.Created.Register(OnUnitCreated);
                        break;

                    case BuffTargetEntityEn.Caster:
                        // The caster may be null. ApplyToTarget then skips it.
                        targets.Add(Caster);
                        break;

                    case BuffTargetEntityEn.UnitsWithoutFocusPoints:
                        // The owner's hired units with zero focus points that are not summoned.
                        // OnUnitFocusPointsChanged later adds or removes units as their focus
                        // points change.
                        targets.AddRange(World.CmpList<HiringInfo>(Entity.Owner).Where(HasNoFocusPoints).Select(u => u.Entity));
                        HiringInfo.OnFocusPointsChanged.Register(OnUnitFocusPointsChanged);
                        break;

                    case BuffTargetEntityEn.AiUnits:
                        // Units of every owner are listed here, with no owner argument, and kept
                        // only when that owner is an AI.
                        targets.AddRange(World.CmpList<Unit>().Where(u => u.Entity.Owner.IsAI()).Select(u => u.Entity).Where(UnitAlreadyCreated));
                        Unit.Created.Register(OnUnitCreatedForAllAiUnits);
                        break;

                    default:
                        // Any value outside the declared modes throws.
                        throw new InvalidOperationException();
                }

                // Applies every collected target, including Auto targets that were added before
                // EndCreate.
                foreach (Entity t in targets)
                    ApplyToTarget(t);

                // -1 or any other negative value leaves the buff active until something else
                // destroys it.
                if (Duration >= 0)
                    AI.Updater.AddTimedEvent(OnDurationFinished, Duration);
            }      
        }

        /// <summary>
        /// Returns false if the given unit is currently networked (which means the synch vars are not yet complete)
        /// </summary>
        private bool UnitAlreadyCreated(Entity e)
        {
            // A unit counts as created once its lifetime is past EndCreate, or when it is at
            // EndCreate and its Unit component is already initialized. Units still being created
            // are left to the Unit.Created handlers.
            return e.Lifetime > Entity.LifetimeEn.EndCreate || (e.Lifetime == Entity.LifetimeEn.EndCreate && e.IsInitialized(e.Cmp<Unit>()));
        }

        private void OnUnitCreatedForAllAiUnits(Unit sender)
        {
            if (sender.Entity.Owner.IsAI())
                AddTarget(sender.Entity);
        }

        /// <summary>
        /// Moving from 2 to 0 focus points adds the unit if its owner matches and it is not already
        /// a target. Moving from 0 to 1 removes it if it is a target. The removal branch does not
        /// check the owner.
        /// </summary>
        private void OnUnitFocusPointsChanged(HiringInfo sender)
        {
            bool noFocusPoints = HasNoFocusPoints(sender);
            if (noFocusPoints && IsOwnerMatch(sender.Entity) && !targets.Contains(sender.Entity))
                AddTarget(sender.Entity);
            else if (!noFocusPoints && targets.Contains(sender.Entity))
                RemoveTarget(sender.Entity);
        }

        private bool HasNoFocusPoints(HiringInfo unit)
        {
            // Null gives false, and summoned monsters never count as having no focus points.
            return unit != null && !unit.Entity.Has<SummonedMonster>() && unit.FocusPoints == 0;
        }

        /// <summary>
        /// New entities are added only if the owner matches and they have the configured unit type.
        /// </summary>
        private void OnUnitTypeCreated(Entity sender)
        {
            if (IsOwnerMatch(sender) && UnitType.HasType(sender, BuffTargetUnitType))
                AddTarget(sender);
        }

        private bool IsOwnerMatch(Entity e)
        {
            // A buff owned by OwnerEn.None matches entities of every owner.
            return this.Entity.Owner == OwnerEn.None || this.Entity.Owner == e.Owner;
        }

        private void OnUnitCreated(Unit sender)
        {
            if (IsOwnerMatch(sender.Entity))
                AddTarget(sender.Entity);
        }

        private bool IsTemplateMatch(Entity e)
        {
            // Requires both an owner match and the template check, for existing and for newly
            // created entities alike.
            return IsOwnerMatch(e) && e.Template.IsA(BuffTargetTemplate);
        }

        private void OnEntityCreated(Entity e)
        {
            if (IsTemplateMatch(e))
                AddTarget(e);
        }

        private void OnDurationFinished(float timeLeft, Updater.TimedEvent timedEvent)
        {
            // Destroys the buff when its timer fires. The timeLeft argument is not used.
            World.Destroy(this);
        }

        /// <summary>
        /// Null targets and targets whose lifetime has reached Dispose are skipped. A BuffManager
        /// is added to the target if it lacks one, and the manager performs the actual application.
        /// </summary>
        private void ApplyToTarget(Entity t)
        {
            if (t == null)
                return;    
    
            if (t.Lifetime < Entity.LifetimeEn.Dispose)
            {
                if (addComponentBeforeApply != null)
                    t.CmpOrAdd(addComponentBeforeApply);

                t.CmpOrAdd<BuffManager>().Apply(this);
            }
        }

        /// <summary>
        /// Uses the same null and lifetime guards as ApplyToTarget. keepEffectWhenBuffEnds is
        /// passed to the manager, which decides whether the effect is reverted.
        /// </summary>
        private void UnApplyFromTarget(Entity t)
        {
            if (t == null)
                return;

            if (t.Lifetime < Entity.LifetimeEn.Dispose)
                t.CmpOrAdd<BuffManager>().UnApply(this, keepEffectWhenBuffEnds);
        }

        /// <summary>
        /// Caster and Strength are set before World.EndCreate, so OnEndCreate and the parts'
        /// FillFromData see them. If the template has no Buff component, the entity is still
        /// created and null is returned.
        /// </summary>
        public static Buff Create(Entity from, EntityTemplate template, Entity autoTarget, float strength = 0)
        {
            Entity newBuff = from.BeginCreate(template);
            Buff buff = newBuff.Cmp<Buff>();
            if (buff != null)
            {
                buff.Caster = from;
                buff.Strength = strength;
                if (buff.BuffTargetEntity == BuffTargetEntityEn.Auto)
                    buff.AddTarget(autoTarget);
            }
            World.EndCreate(newBuff);
            return buff;
        }

        public static Buff Create(Entity from, EntityTemplate template)
        {
            // The literal 0 binds to the float overload, so no auto target is added.
            return Create(from, template, 0);
        }

        /// <summary>
        /// Same as the overload above without an auto target. An Auto buff created here starts with
        /// no targets.
        /// </summary>
        public static Buff Create(Entity from, EntityTemplate template, float strength)
        {
            Entity newBuff = from.BeginCreate(template);
            Buff buff = newBuff.Cmp<Buff>();
            if (buff != null)
            {
                buff.Caster = from;
                buff.Strength = strength;
            }
            World.EndCreate(newBuff);
            return buff;
        }

        public override string ToString()
        {
            return Entity != null ? Entity.ToString() : "Unknown Buff";
        }

        /// <summary>
        /// Each non-null target is un-applied and announced through OnRemoveTarget, and then the
        /// list is emptied. Handlers registered in OnEndCreate are not touched here.
        /// </summary>
        void IDisposable.Dispose()
        {
            foreach (Entity t in targets)
            {
                if (t != null)
                {
                    UnApplyFromTarget(t);
                    OnRemoveTarget.Raise(t);
                }
            }
            targets.Clear();
        }

        /// <summary>
        /// Builds one localization effect per part data entry that has a localization id. When the
        /// entry names a Property, its value is parsed as the member's type. A List&lt;T&gt; member
        /// uses its element type, so List&lt;float&gt; parses as float. Unparsable numbers and
        /// other types skip the entry. A Duration above 0 adds one duration line.
        /// </summary>
        private static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
        {
            var data = ComponentUtilsServer.GetDefaultValue<PartData[]>(c, "PartsData");
            if (data != null)
            {
                foreach (var d in data)
                {
                    if (string.IsNullOrEmpty(d.Localization.id))
                        continue;

                    SkillLocaEffect effect = new SkillLocaEffect()
                    {
                        Loca = d.Localization,
                        Property = d.LocalizationProperty,
                        Manipulator = d.Manipulator,
                        Priority = SkillLocaPrio.OtherEffect,
                    };
                    if (d.Property != null)
                    {
                        Type type = d.Property.GetMemberType();
                        Type elemType = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
                        if (elemType != null)
                            type = elemType;
                        if (type == typeof(Damage))
                            effect.Damage = Damage.Parse(d.value);
                        else if (type == typeof(float))
                        {
                            float val;
                            if (!float.TryParse(d.value, out val))
                                continue;
                            effect.Value = val;
                        }
                        else if (type == typeof(int))
                        {
                            int val;
                            if (!int.TryParse(d.value, out val))
                                continue;
                            effect.Value = val;
                        }
                        else
                            continue;
                    }

                    yield return effect;
                }
            }

            var duration = ComponentUtilsServer.GetDefaultValue<float>(c, "Duration");
            if (duration > 0)
                yield return SkillLocaEffect.Get(SkillLocaPrio.Duration, Loca.buff_duration, duration, BuffManipulator.Set, SkillLocaTypeEn.Nothing);
        }

        /// <summary>
        /// Persisted description of one buff part. OnEndCreate resolves Type into a Part and passes
        /// this object to the part's FillFromData.
        /// </summary>
        public class PartData
        {
            [Persist, NeedsInterfaceOrBase(typeof(IComponent))]
            public Type Component;

            [Persist]
            public MemberInfo Property;

            [Persist]
            public BuffManipulator Manipulator;

            [Persist, AllowNull]
            public Loca.Entry LocalizationProperty;

            [Persist]
            public Loca.EntryP<Loca.Buff> Localization = Loca.Null;

            /// <summary>
            /// Type name that TypeUtils.Get resolves to the Part type in OnEndCreate.
            /// </summary>
            [Persist]
            public string Type = "float";

            [Persist]
            public ValueTypeEn valueType;

            [Persist]
            public string value;

            /// <summary>
            /// Constant deserializes value as fieldType. BuffStrength reads value as a percent of
            /// the buff strength: strength 20 with "-25" gives 20 * 0.75 = 15, and "-100" gives 0.
            /// Caster returns the caster entity itself for Entity fields and otherwise the caster's
            /// component of fieldType, which throws for a null caster. Unknown kinds return null.
            /// </summary>
            public object GetValue(Type fieldType, Entity caster, float strength)
            {
                switch (valueType)
                {
                    case ValueTypeEn.Constant:
                        return Factory.Instance(fieldType).DeserializeBlock(value);
                    case ValueTypeEn.BuffStrength:
                        float relativeStrength = Factory<float>.Instance.DeserializeBlock(value);
                        return strength * (relativeStrength / 100 + 1);
                    case ValueTypeEn.Caster:
                        if (fieldType == typeof(Entity))
                            return caster;
                        else
                            return caster.Cmp(fieldType);
                    default:
                        return null;
                }
            }

            public enum ValueTypeEn
            {
                Constant,
                BuffStrength,
                Caster,
            }
        }

        public delegate void AddRemoveTargetFn(Entity target);

        /// <summary>
        /// Base type for anything that changes a target entity while the buff is applied. Apply and
        /// UnApply are expected to reverse each other.
        /// </summary>
        public abstract class Part : Logging
        {
            [Persist, Hidden]
            public Buff Buff;

            [Persist, HiddenCompletely]
            public Loca.EntryP<Loca.Buff> Localization = Loca.buff_generic_property_value;

            [Persist, HiddenCompletely]
            public Loca.Entry LocalizationProperty;

            /// <summary>
            /// Buff parts with the same category will supress each other
            /// </summary>
            [Description("Buff parts with the same category will supress each other")]
            public virtual BuffPartCategoriesEn Category
            {
				// Parts have no category unless a subclass overrides this property.
				get {  return BuffPartCategoriesEn.None; }
            }

            public abstract void Apply(Entity e);
            public abstract void UnApply(Entity e);

            /// <summary>
            /// Overrides call this base first and then copy their own fields.
            /// </summary>
            public virtual void FillFromData(PartData data, Entity caster, float strength)
            {
                Localization = data.Localization;
                LocalizationProperty = data.LocalizationProperty;
            }
        }
        /// <summary>
        /// A part that changes one member (Property) of one component type (Component) on the
        /// target.
        /// </summary>
        public abstract class PartComponentProperty : Part
        {
            [Persist, NeedsInterfaceOrBase(typeof(IComponent))]
            public Type Component;

            [Persist]
            public MemberInfo Property;

            /// <summary>
            /// Taken from the BuffableAttribute on the member. It is None when no member is set or
            /// the member has no attribute.
            /// </summary>
            public override BuffPartCategoriesEn Category
            {
                get
                {
                    if (this.Property == null)
                        return BuffPartCategoriesEn.None;

                    var attr = this.Property.GetCustomAttribute<BuffableAttribute>();

                    if (attr != null)
                        return attr.Category;

                    return BuffPartCategoriesEn.None;
                }
            }

            /// <summary>
            /// A missing Property logs a warning and skips the part. A target without the component
            /// is skipped silently. DoApply only ever receives an existing component.
            /// </summary>
            public sealed override void Apply(Entity e)
            {
                if (Property == null)
                {
                    LoggingBase<IComponent>.Warn(Buff, "Skipping buff part {0} of {1} because Property field is not set.", this, Buff);
                    return;
                }

                IComponent cmp = e.Cmp(Component);
                if (cmp == null)
                    return;

                DoApply(cmp);
            }

            public sealed override void UnApply(Entity e)
            {
                // Like Apply, a part without a Property is skipped.
                if (Property == null)
                    return;

                // A target that lacks the component is skipped, as in Apply.
                IComponent cmp = e.Cmp(Component);
                if (cmp == null)
                    return;

                DoUnApply(cmp);
            }

            public override void FillFromData(PartData data, Entity caster, float strength)
            {
                base.FillFromData(data, caster, strength);

                Component = data.Component;
                Property = data.Property;
            }

            protected abstract void DoApply(IComponent cmp);
            protected abstract void DoUnApply(IComponent cmp);
        }
        /// <summary>
        /// Adds a manipulator and a typed value. oldValues holds the previous value of each target
        /// for Set, keyed by the target entity's id.
        /// </summary>
        public abstract class PartDataBase : PartComponentProperty
        {
            [Persist]
            public BuffManipulator Manipulator;

            [Persist, Hidden]
            protected Dictionary<int, object> oldValues = new Dictionary<int, object>();

            public override void FillFromData(PartData data, Entity caster, float strength)
            {
                base.FillFromData(data, caster, strength);

                Manipulator = data.Manipulator;

                // ValueType makes a Constant value deserialize as the part's own T.
                object value = data.GetValue(ValueType, caster, strength);
                ValueAsObject = value;
            }

            public abstract object ValueAsObject { get; set; }
            public abstract Type ValueType { get; }
        }

        /// <summary>
        /// Increments the RefCountedBool member with this buff as the key on apply and decrements
        /// it on un-apply. A member of another type logs a failure on apply, while un-apply skips
        /// it silently.
        /// </summary>
        public class PartRefCount : PartComponentProperty
        {
            protected override void DoApply(IComponent cmp)
            {
                if (Property.GetMemberType() == typeof(RefCountedBool))
                {
                    RefCountedBool r = (RefCountedBool)Property.GetValue(cmp);
                    r.Increment(Buff);
                }
                else
                {
                    LoggingBase<IComponent>.Fail("Buff Part {0} of {1} is a RefCountedBool but target Property is not (Type: {2}).", this, Buff, Property.GetMemberType().Name);
                }
            }

            protected override void DoUnApply(IComponent cmp)
            {
                if (Property.GetMemberType() == typeof(RefCountedBool))
                {
                    RefCountedBool r = (RefCountedBool)Property.GetValue(cmp);
                    r.Decrement(Buff);
                }
            }
        }
        /// <summary>
        /// Value-typed part. The arithmetic is done through the virtual operators, which only some
        /// subclasses implement.
        /// </summary>
        public class PartData<T> : PartDataBase
        {
            [Persist]
            public T Value;

            public override object ValueAsObject
            {
                get { return Value; }
                // Null becomes default(T), for example 0 for float or false for bool.
                set { Value = value == null ? default(T) : (T)value; }
            }
            public override Type ValueType
            {
                get { return typeof(T); }
            }

            /// <summary>
            /// Reads the member's current value, checks it against T, and writes back the result of
            /// the manipulator. For a float with Add 5, 10 becomes 15. For Percent 20, 50 becomes
            /// 60.
            /// </summary>
            protected override void DoApply(IComponent cmp)
            {
                object objVal = Property.GetValue(cmp);
                LoggingBase<IComponent>.Assert(objVal == null || typeof(T).IsAssignableFrom(objVal.GetType()), "Cannot execute buff part {0} because target property {1} has type {2} but {3} was expected.", this, Property, Property.GetMemberType(), typeof(T));

                T val = (T)objVal;

                switch (Manipulator)
                {
                    case BuffManipulator.Add:
                        Property.SetValue(cmp, Add(val, Value));
                        break;

                    case BuffManipulator.Multiply:
                        Property.SetValue(cmp, Multiply(val, Value));
                        break;

                    case BuffManipulator.Percent:
                        Property.SetValue(cmp, Multiply(val, PercentToFactor(Value)));
                        break;

                    case BuffManipulator.AddPercent:
                        Property.SetValue(cmp, Add(val, PercentToFactorAdd(Value)));
                        break;

                    case BuffManipulator.Set:
                        // Set keeps the previous value of each target, by the target's entity id,
                        // so that un-applying restores that target's own value.
                        oldValues[cmp.Entity.Id] = val;
                        Property.SetValue(cmp, Value);
                        break;

                    case BuffManipulator.Toggle:
                        Property.SetValue(cmp, Toggle(val));
                        break;
                }
            }

            /// <summary>
            /// Reverses the manipulation from the member's current value. Add subtracts, Multiply
            /// and Percent divide, and Toggle flips again, so 60 with Percent 20 returns to 50. Set
            /// writes back the saved value, and the dictionary indexer throws KeyNotFoundException
            /// if that entity id was never applied.
            /// </summary>
            protected override void DoUnApply(IComponent cmp)
            {
                T val = (T)Property.GetValue(cmp);

                switch (Manipulator)
                {
                    case BuffManipulator.Add:
                        Property.SetValue(cmp, Substract(val, Value));
                        break;

                    case BuffManipulator.Multiply:
                        Property.SetValue(cmp, Divide(val, Value));
                        break;

                    case BuffManipulator.Percent:
                        Property.SetValue(cmp, Divide(val, PercentToFactor(Value)));
                        break;

                    case BuffManipulator.AddPercent:
                        Property.SetValue(cmp, Substract(val, PercentToFactorAdd(Value)));
                        break;

                    case BuffManipulator.Set:
                        Property.SetValue(cmp, oldValues[cmp.Entity.Id]);
                        break;

                    case BuffManipulator.Toggle:
                        Property.SetValue(cmp, Toggle(val));
                        break;
                }
            }

            /// <summary>
            /// This operator and the others below it log a failure and return their first argument.
            /// A manipulator that T does not support therefore leaves the member's value unchanged.
            /// </summary>
            public virtual T Add(T v1, T v2)
            {
                LoggingBase<IComponent>.Fail("Cannot use {0} manipulator with data type {1}", Manipulator, typeof(T).Name);
                return v1;
            }

            public virtual T Substract(T v1, T v2)
            {
                LoggingBase<IComponent>.Fail("Cannot use {0} manipulator with data type {1}", Manipulator, typeof(T).Name);
                return v1;
            }

            public virtual T Multiply(T v1, T v2)
            {
                LoggingBase<IComponent>.Fail("Cannot use {0} manipulator with data type {1}", Manipulator, typeof(T).Name);
                return v1;
            }

            public virtual T Divide(T v1, T v2)
            {
                LoggingBase<IComponent>.Fail("Cannot use {0} manipulator with data type {1}", Manipulator, typeof(T).Name);
                return v1;
            }

            public virtual T PercentToFactor(T value)
            {
                LoggingBase<IComponent>.Fail("Cannot use {0} manipulator with data type {1}", Manipulator, typeof(T).Name);
                return value;
            }

            public virtual T PercentToFactorAdd(T value)
            {
                LoggingBase<IComponent>.Fail("Cannot use {0} manipulator with data type {1}", Manipulator, typeof(T).Name);
                return value;
            }

            public virtual T Toggle(T v)
            {
                LoggingBase<IComponent>.Fail("Cannot use {0} manipulator with data type {1}", Manipulator, typeof(T).Name);
                return v;
            }

            /// <summary>
            /// Builds a short text such as Component.Property+5, or Component.Property-10% for a
            /// Percent part of -10. A plus sign is added only when the value does not already start
            /// with a minus.
            /// </summary>
            public override string ToString()
            {
                string sign = string.Empty;
                string strVal = Value == null ? "<null>" : Value.ToString();
                switch (Manipulator)
                {
                    case BuffManipulator.Add:
                    case BuffManipulator.Percent:
                    case BuffManipulator.AddPercent:
                        sign = strVal.StartsWith("-") ? string.Empty : "+";
                        break;
                    case BuffManipulator.Multiply:
                        sign = "*";
                        break;
                    case BuffManipulator.Set:
                        sign = "=";
                        break;
                    case BuffManipulator.Toggle:
                        sign = "toggle";
                        break;
                }
                return string.Format("{0}.{1}{2}{3}{4}", Component?.Name ?? "?", Property?.GetPropertyName() ?? "?", sign, strVal, Manipulator == BuffManipulator.Percent || Manipulator == BuffManipulator.AddPercent ? "%" : string.Empty);
            }
        }
        /// <summary>
        /// Float arithmetic. In Multiply and Divide, a factor of 0 is replaced by 0.0001 so that
        /// un-apply can divide it back out: 50 becomes 0.005, and 0.005 divided back gives 50
        /// again.
        /// </summary>
        public class PartFloat : PartData<float>
        {
            public override float Add(float v1, float v2)
            {
                return v1 + v2;
            }

            public override float Substract(float v1, float v2)
            {
                return v1 - v2;
            }

            public override float Multiply(float v1, float v2)
            {
                return v1 * (v2 != 0 ? v2 : 0.0001f);
            }

            public override float Divide(float v1, float v2)
            {
                return v1 / (v2 != 0 ? v2 : 0.0001f);
            }

            /// <summary>
            /// Turns a percent into a factor: 20 gives 1.2 and -50 gives 0.5.
            /// </summary>
            public override float PercentToFactor(float value)
            {
                return 1 + (value / 100);
            }

            /// <summary>
            /// Turns a percent into an amount to add: 20 adds 0.2, so 0.5 becomes 0.7.
            /// </summary>
            public override float PercentToFactorAdd(float value)
            {
                return value / 100;
            }
        }
        /// <summary>
        /// Supports only Add and Set. Multiply, Percent, AddPercent and Toggle log a failure and
        /// leave the member unchanged.
        /// </summary>
        public class PartInt : PartData<int>
        {
            public override int Add(int v1, int v2)
            {
                return v1 + v2;
            }
            public override int Substract(int v1, int v2)
            {
                return v1 - v2;
            }
        }

        /// <summary>
        /// Supports Toggle and Set. Apply and un-apply both negate the value, so a pair of them
        /// restores it.
        /// </summary>
        public class PartBool : PartData<bool>
        {
            public override bool Toggle(bool v)
            {
                return !v;
            }
        }

        /// <summary>
        /// T is the element type and Value is a single element. AddX, RemoveX and ClearX methods on
        /// the component are used when they exist, and the collection is changed directly
        /// otherwise.
        /// </summary>
        public class PartList<T> : PartData<T>
        {
            [Persist]
            private MethodInfo addMethod;

            [Persist]
            private MethodInfo removeMethod;

            [Persist]
            private MethodInfo clearMethod;

            public override void FillFromData(PartData data, Entity caster, float strength)
            {
                base.FillFromData(data, caster, strength);

                // Looks the methods up by prefix plus the member's name, public or not. Any of
                // them may be null, and the apply code falls back to the collection itself.
                addMethod = Component.GetMethod("Add" + Property.GetPropertyName(), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                removeMethod = Component.GetMethod("Remove" + Property.GetPropertyName(), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                clearMethod = Component.GetMethod("Clear" + Property.GetPropertyName(), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            }

            protected override void DoApply(IComponent cmp)
            {
                switch (Manipulator)
                {
                    case BuffManipulator.Add:
                        if (addMethod != null)
                        {
                            // A two-parameter method also receives the caster.
                            if (addMethod.GetParameters().Length == 2)
                                addMethod.Invoke(cmp, new object[] { Value, Buff.Caster });
                            else
                                addMethod.Invoke(cmp, new object[] { Value});
                        }
                        else
                            ((ICollection<T>)Property.GetValue(cmp)).Add(Value);
                        break;

                    case BuffManipulator.Set:
                        // The previous contents of each target are kept in oldValues as List<T> so
                        // that un-applying can restore them.
                        if (clearMethod != null && addMethod != null)
                        {
                            oldValues[cmp.Entity.Id] = new List<T>((IEnumerable<T>)Property.GetValue(cmp));
                            clearMethod.Invoke(cmp, null);
                            if (addMethod.GetParameters().Length == 2)
                                addMethod.Invoke(cmp, new object[] { Value, Buff.Caster });
                            else
                                addMethod.Invoke(cmp, new object[] { Value });
                        }
                        else
                        {
                            // Without both component methods, the collection is copied, cleared
                            // and refilled directly.
                            ICollection<T> list = (ICollection<T>)Property.GetValue(cmp);
                            oldValues[cmp.Entity.Id] = new List<T>(list);
                            list.Clear();
                            list.Add(Value);
                        }
                        break;

                    // List parts support only Add and Set. Other manipulators log a failure and
                    // change nothing.
                    default:
                        LoggingBase<IComponent>.Fail("Cannot use {0} manipulator with list type {1}", Manipulator, typeof(T).Name);
                        break;
                }
            }

            protected override void DoUnApply(IComponent cmp)
            {
                switch (Manipulator)
                {
                    case BuffManipulator.Add:
                        // Removes one occurrence of Value, through RemoveX when it exists.
                        if (removeMethod != null)
                        {
                            if (removeMethod.GetParameters().Length == 2)
                                removeMethod.Invoke(cmp, new object[] { Value, Buff.Caster });
                            else
                                removeMethod.Invoke(cmp, new object[] { Value });
                        }
                        else
                            ((ICollection<T>)Property.GetValue(cmp)).Remove(Value);
                        break;

                    case BuffManipulator.Set:
                        if (clearMethod != null && addMethod != null)
                        {
                            clearMethod.Invoke(cmp, null);
                            bool useOwner = addMethod.GetParameters().Length == 2;
                            // Restores the contents saved in oldValues, one item at a time, through
                            // the component's own Add method.
                            foreach (T e in (List<T>)oldValues[cmp.Entity.Id])
                            {
                                if (useOwner)
                                    addMethod.Invoke(cmp, new object[] { e, Buff.Caster });
                                else
                                    addMethod.Invoke(cmp, new object[] { e });
                            }
                        }
                        else
                        {
                            // Direct path: empties the collection and copies the saved items back.
                            ICollection<T> list = (ICollection<T>)Property.GetValue(cmp);
                            list.Clear();
                            foreach (T item in (List<T>)oldValues[cmp.Entity.Id])
                                list.Add(item);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the owner of the target component. Charm is its category.
        /// </summary>
        public class PartOwner : PartData<OwnerEn>
        {
            protected override void DoApply(IComponent cmp)
            {
                // Value None means the buff entity's owner is used for this application. The
                // stored value is put back afterwards, so each target picks up the owner at the
                // time it is applied.
                OwnerEn old = Value;
                if (Value == OwnerEn.None)
                    Value = Buff.Entity.Owner;
                base.DoApply(cmp);
                Value = old;
            }

            public override BuffPartCategoriesEn Category
            {
                get { return BuffPartCategoriesEn.Charm;  }
            }
        }
    }
}
