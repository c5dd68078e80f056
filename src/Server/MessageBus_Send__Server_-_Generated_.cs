/*
 * Marks entity values as changed. Each Dirty_ class has, for each value, a public overload taking
 * an Entity and one taking an IComponent. Both check that the reference can be used, return early
 * if it cannot, and forward the entity Id to a private overload. That private overload calls
 * NOMServer.Instance.SetDirty with the id, a fixed integer and the new value; no two members here
 * pass the same integer. A null entity, a null component, or a component with a null Entity leads
 * to an assert call and a return, so SetDirty is not reached in those cases.
 */
#pragma warning disable
#pragma warning disable 0618
namespace Seltalia.Server { 
	
/// <summary>
/// A single bool value, ActiveHealing, handled by the usual Entity, IComponent and private int
/// chain.
/// </summary>
public class Dirty_WorkerHealMonster {
    
    public static void ActiveHealing(Entity entity, bool newValue)
    {
        // Calls AssertC with the entity as context; the IComponent overloads use Assert instead.
        global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: ActiveHealing");
        // This check, not the assert, is what stops entity.Id from being read on a null entity.
        if (entity == null) return;
        ActiveHealing(entity.Id, newValue);
    }
    
    public static void ActiveHealing(IComponent comp, bool newValue)
    {
        // One condition covers both a null component and a component without an Entity.
        global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: ActiveHealing");
        // Thanks to short-circuit ||, comp.Entity is only read when comp is non-null, so this
        // guard cannot itself throw.
        if (comp == null || comp.Entity == null) return;
        ActiveHealing(comp.Entity.Id, newValue);
    }
    
    /// <summary>
    /// Private, so callers cannot mark a raw id directly; every path has passed a null guard first.
    /// </summary>
    private static void ActiveHealing(int entityId, bool newValue)
    {
        // The bool goes to SetDirty as is; the integer is the only thing separating this value
        // from others on the same entity.
        NOMServer.Instance.SetDirty(entityId, 25818, newValue);
    }
    
}

}
namespace Seltalia.Server { 
	
/// <summary>
/// Handles one float value, Current, through the same guarded chain.
/// </summary>
public class Dirty_Workshop {
    
    public static void Current(Entity entity, float newValue)
    {
        global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Current");
        if (entity == null) return;
        Current(entity.Id, newValue);
    }
    
    public static void Current(IComponent comp, float newValue)
    {
        global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Current");
        if (comp == null || comp.Entity == null) return;
        Current(comp.Entity.Id, newValue);
    }
    
    private static void Current(int entityId, float newValue)
    {
        // The float is forwarded unchanged; nothing checks its range or sign.
        NOMServer.Instance.SetDirty(entityId, 58386, newValue);
    }
    
}

}
namespace Seltalia.Server { 
	
/// <summary>
/// Three independent float values, each with its own guarded chain and its own SetDirty integer.
/// </summary>
public class Dirty_WorkshopManager {
    
    public static void TotalToolboxes(Entity entity, float newValue)
    {
        global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: TotalToolboxes");
        if (entity == null) return;
        TotalToolboxes(entity.Id, newValue);
    }
    
    public static void TotalToolboxes(IComponent comp, float newValue)
    {
        global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: TotalToolboxes");
        if (comp == null || comp.Entity == null) return;
        TotalToolboxes(comp.Entity.Id, newValue);
    }
    
    private static void TotalToolboxes(int entityId, float newValue)
    {
        // Setting TotalToolboxes leaves ReservedToolboxes and CarryMax untouched; each value is
        // marked separately.
        NOMServer.Instance.SetDirty(entityId, 43333, newValue);
    }
    
    public static void ReservedToolboxes(Entity entity, float newValue)
    {
        global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: ReservedToolboxes");
        if (entity == null) return;
        ReservedToolboxes(entity.Id, newValue);
    }
    
    public static void ReservedToolboxes(IComponent comp, float newValue)
    {
        global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: ReservedToolboxes");
        if (comp == null || comp.Entity == null) return;
        ReservedToolboxes(comp.Entity.Id, newValue);
    }
    
    private static void ReservedToolboxes(int entityId, float newValue)
    {
        // Forwarded unchanged, like every other setter here.
        NOMServer.Instance.SetDirty(entityId, 7889, newValue);
    }
    
    public static void CarryMax(Entity entity, float newValue)
    {
        global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CarryMax");
        if (entity == null) return;
        CarryMax(entity.Id, newValue);
    }
    
    public static void CarryMax(IComponent comp, float newValue)
    {
        global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CarryMax");
        if (comp == null || comp.Entity == null) return;
        CarryMax(comp.Entity.Id, newValue);
    }
    
    private static void CarryMax(int entityId, float newValue)
    {
        // Forwarded unchanged to SetDirty.
        NOMServer.Instance.SetDirty(entityId, 44881, newValue);
    }
    
}

}
namespace Seltalia.Server { 
	
/// <summary>
/// The widest set in this file: bools, ints, floats and two list types, each passed to SetDirty in
/// its declared type.
/// </summary>
public class Dirty_Workstation {
    
    public static void HasReadyToFetchCurrency(Entity entity, bool newValue)
    {
        global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: HasReadyToFetchCurrency");
        if (entity == null) return;
        HasReadyToFetchCurrency(entity.Id, newValue);
    }
    
    public static void HasReadyToFetchCurrency(IComponent comp, bool newValue)
    {
        global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: HasReadyToFetchCurrency");
        if (comp == null || comp.Entity == null) return;
        HasReadyToFetchCurrency(comp.Entity.Id, newValue);
    }
    
    /// <summary>
    /// Marks the bool value for this entity id and integer.
    /// </summary>
    private static void HasReadyToFetchCurrency(int entityId, bool newValue)
    {
        NOMServer.Instance.SetDirty(entityId, 924, newValue);
    }
    
    public static void PlayAnimationIds(Entity entity, global::System.Collections.Generic.List<string> newValue)
    {
        global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: PlayAnimationIds");
        if (entity == null) return;
        PlayAnimationIds(entity.Id, newValue);
    }
    
    public static void PlayAnimationIds(IComponent comp, global::System.Collections.Generic.List<string> newValue)
    {
        global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: PlayAnimationIds");
        if (comp == null || comp.Entity == null) return;
        PlayAnimationIds(comp.Entity.Id, newValue);
    }
    
    private static void PlayAnimationIds(int entityId, global::System.Collections.Generic.List<string> newValue)
    {
        // The list instance is passed to SetDirty as is; this method makes no copy, so the caller
        // and NOMServer receive the same reference.
        NOMServer.Instance.SetDirty(entityId, 947, newValue);
    }
    
    public static void UiPriority(Entity entity, int newValue)
    {
        global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: UiPriority");
        if (entity == null) return;
        UiPriority(entity.Id, newValue);
    }
    
    public static void UiPriority(IComponent comp, int newValue)
    {
        global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: UiPriority");
        if (comp == null || comp.Entity == null) return;
        UiPriority(comp.Entity.Id, newValue);
    }
    
    private static void UiPriority(int entityId, int newValue)
    {
        // The int is forwarded unchanged; nothing checks its range.
        NOMServer.Instance.SetDirty(entityId, 14947, newValue);
    }
    
    public static void WorkspaceWorkingFlags(Entity entity, int newValue)
    {
        global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: WorkspaceWorkingFlags");
        if (entity == null) return;
        WorkspaceWorkingFlags(entity.Id, newValue);
    }
    
    public static void WorkspaceWorkingFlags(IComponent comp, int newValue)
    {
        global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: WorkspaceWorkingFlags");
        if (comp == null || comp.Entity == null) return;
        WorkspaceWorkingFlags(comp.Entity.Id, newValue);
    }
    
    private static void WorkspaceWorkingFlags(int entityId, int newValue)
    {
        // The int is passed as a whole value; this method does not inspect or combine its bits.
        NOMServer.Instance.SetDirty(entityId, 60448, newValue);
    }
    
    public static void LastOutputCreated(Entity entity, float newValue)
    {
        global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: LastOutputCreated");
        if (entity == null) return;
        LastOutputCreated(entity.Id, newValue);
    }
    
    public static void LastOutputCreated(IComponent comp, float newValue)
    {
        global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: LastOutputCreated");
        if (comp == null || comp.Entity == null) return;
        LastOutputCreated(comp.Entity.Id, newValue);
    }
    
    private static void LastOutputCreated(int entityId, float newValue)
    {
        // Forwarded as a raw float with no conversion.
        NOMServer.Instance.SetDirty(entityId, 38726, newValue);
    }
    
    public static void MaxWorkingUnits(Entity entity, int newValue)
    {
        global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: MaxWorkingUnits");
        if (entity == null) return;
        MaxWorkingUnits(entity.Id, newValue);
    }
    
    public static void MaxWorkingUnits(IComponent comp, int newValue)
    {
        global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: MaxWorkingUnits");
        if (comp == null || comp.Entity == null) return;
        MaxWorkingUnits(comp.Entity.Id, newValue);
    }
    
    private static void MaxWorkingUnits(int entityId, int newValue)
    {
        // Nothing relates this maximum to the count of WorkingUnits; each is marked separately.
        NOMServer.Instance.SetDirty(entityId, 791, newValue);
    }
    
    public static void WorkingUnits(Entity entity, global::System.Collections.Generic.List<Entity> newValue)
    {
        global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: WorkingUnits");
        if (entity == null) return;
        WorkingUnits(entity.Id, newValue);
    }
    
    public static void WorkingUnits(IComponent comp, global::System.Collections.Generic.List<Entity> newValue)
    {
        global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: WorkingUnits");
        if (comp == null || comp.Entity == null) return;
        WorkingUnits(comp.Entity.Id, newValue);
    }
    
    private static void WorkingUnits(int entityId, global::System.Collections.Generic.List<Entity> newValue)
    {
        // Passes the same List<Entity> reference received; a null list is not checked and goes
        // through as null.
        NOMServer.Instance.SetDirty(entityId, 24073, newValue);
    }
    
    public static void ProducedCurrency(Entity entity, float newValue)
    {
        global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: ProducedCurrency");
        if (entity == null) return;
        ProducedCurrency(entity.Id, newValue);
    }
    
    public static void ProducedCurrency(IComponent comp, float newValue)
    {
        global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: ProducedCurrency");
        if (comp == null || comp.Entity == null) return;
        ProducedCurrency(comp.Entity.Id, newValue);
    }
    
    private static void ProducedCurrency(int entityId, float newValue)
    {
        // The final setter follows the same pattern, a float forwarded with its own integer.
        NOMServer.Instance.SetDirty(entityId, 36224, newValue);
    }
    
}

}
#pragma warning restore 0618
#pragma warning restore
