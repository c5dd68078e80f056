/*
 * Server contracts for entities and their components. They cover the base IComponent that ties a
 * component to its Entity, callbacks for creation, loading, saving and aggro, and component
 * templates. Other contracts handle entity creation and template lookup, per-cell cost fields, and
 * room and gimmick hooks. Changeable cost fields expose EventRegistrar events typed with the
 * ChangeableCostFieldDirtyFn delegate, whose handlers receive the changed TileBounds and the cost
 * field.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public delegate void ChangeableCostFieldDirtyFn(TileBounds bounds, ICostField costField);

    /// <summary>
    /// Builds a component for the given entity; ICreateCallbackManager returns one of these for
    /// each component type.
    /// </summary>
    public delegate IComponent CreateComponentCallback(Entity entity);

    public interface IActivatableThroughDirectlyAggroed : IComponent, IValidatableObject
    {
        void OnAggroed();
    }

    [NoAliasing]
    public interface IComponent : IValidatableObject
    {
        Entity Entity { get; }
    }

    public interface IComponentCreationCallback
    {
        /// <summary>
        /// The single flag isNewCreated is passed so the implementor can branch on it; the Late
        /// variant takes the same flag.
        /// </summary>
        void OnEndCreate(bool isNewCreated);
    }

    public interface IComponentCreationCallbackLate
    {
        void OnEndCreateLate(bool isNewCreated);
    }

    public interface IComponentEntityPriorized
    {
        EntityCreationPriority EntityConstructionPriority { get; }
    }

    public interface IComponentPriorized
    {
        ComponentCreationPriority ConstructionPriority { get; }
    }

    public interface IComponentRegisterEventsAfterLoad
    {
        void OnAfterLoadRegisterEvents();
    }

    public interface IComponentSaveCallback
    {
        void OnBeforeSave();

        /// <summary>
        /// Save and load share this method and are told apart by isAfterSave.
        /// </summary>
        void OnAfterSaveOrLoad(bool isAfterSave);
    }

    public interface IComponentTemplate
    {
        System.Type ComponentType { get; }

        object GetDefaultValue(string propertyName);

        /// <summary>
        /// context defaults to null, while ApplySaveGame requires one to be passed.
        /// </summary>
        void Apply(IComponent component, global::SerializationContext context = null);

        void ApplySaveGame(IComponent component, global::SerializationContext context);

        EntityTemplate Template { get; }
    }

    [Once]
    public interface ICostField : IComponent, IValidatableObject, IDebugInfo
    {
        TileBounds Bounds { get; }

        int GetCost(NavCell cell);

        bool IsOpaque(NavCell cell);

        /// <summary>
        /// Height is a byte, so it ranges from 0 to 255.
        /// </summary>
        byte GetHeight(NavCell cell);

        void CheckInit();
    }

    public interface ICostFieldChangeable : IComponent, ICostField, IValidatableObject, IDebugInfo
    {
        /// <summary>
        /// Dirty, DirtyNoWalkable and DirtyHeight all use the same delegate and argument types, so
        /// one handler method can subscribe to any of them.
        /// </summary>
        EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField> Dirty { get; }

        EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField> DirtyNoWalkable { get; }
    }

    public interface ICostFieldHeightChangeable : IComponent, ICostField, IValidatableObject, IDebugInfo
    {
        EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField> DirtyHeight { get; }
    }

    public interface ICostFieldLockedChangeable : IComponent, ICostField, IValidatableObject, IDebugInfo
    {
        void SetLockedState(LockedEn state);
    }

    public interface ICreateCallbackManager
    {
        CreateComponentCallback GetCreateCallback(System.Type type);
    }

    public interface IEnemyPlayerActivity
    {
        void SetEnemyPlayer(OwnerEn enemy);
    }

    public interface IEntityCreator
    {
        /// <summary>
        /// additionalComponents is params, so callers may pass none, several, or an array.
        /// </summary>
        Entity CreateInstanceFromComponentType(System.Type componentType, int id, params System.Type[] additionalComponents);

        Entity CreateInstanceFromTemplate(EntityTemplate template, int id);
    }

    public interface IEntityTemplates
    {
        EntityTemplate GetEntityTemplate(string template);

        IEnumerable<EntityTemplate> NamedTemplates { get; }
    }

    public interface IEvilInterestRoomChecker
    {
        bool CanFullfillEvilInterest(Entity unit);

        /// <summary>
        /// Each pair joins a sequence of positions with an entity.
        /// </summary>
        IEnumerable<Pair<IEnumerable<global::Pos>, Entity>> GetEntitiesOfEvilInterest();
    }

    public interface IJobWithCurrencyManager
    {
        CurrencyManagerBase Manager { get; }

        float Amount { get; }

        SeltaliaAsync.Evil.Tile TargetTile { get; }

        bool IsOnTheWay { get; }
    }

    public interface IMonsterUpgraded
    {
        void UpgradeMonsterTo(Entity e);
    }

    public interface IPerkConstraint
    {
        bool CanApply(Entity unit, IComponentTemplate component);
    }

    public interface IRoomGimmickBuildCallback
    {
        /// <summary>
        /// location is passed by reference, so the check can change the caller's position; the
        /// result is a LocaContext rather than a bool.
        /// </summary>
        LocaContext CanBuildGimmick(OwnerEn owner, EntityTemplate gimmick, ref global::PosHead location);

        void OnGimmickBuildPreEndCreate(Entity gimmick);

        void OnGimmickBuildPostEndCreate(Entity gimmick);
    }

    public interface IRoomMerger
    {
        void CopyRoomTo(Room room);

        void SplitAreaOff(List<SeltaliaAsync.Evil.Tile> tiles);
    }
}
