/*
 * Server entity registry: looks entities up by id, optionally including inactive ones, lists
 * components by type and optionally by owner, and creates, activates or destroys entities.
 */
using System;
using System.Collections.Generic;
using Seltalia.Shared;
using Seltalia.Server;

namespace Seltalia.Server {

public interface IWorld
{
    bool IsInactiveEntity(int id);
    Entity Get(int id, bool includeInactive);
    IEnumerable<Entity> All { get; }
    
    IEnumerable<T> CmpList<T>();
    IEnumerable<IComponent> CmpList(Type type);
    
    IEnumerable<T> CmpList<T>(OwnerEn owner);
    IEnumerable<IComponent> CmpList(Type type, OwnerEn owner);

    Entity Create(EntityTemplate template);
    T Create<T>(EntityTemplate template) where T : IComponent;
    
    T Create<T>(params Type[] additionalComponents) where T:IComponent;
    Entity Create(Type mainComponent, params Type[] additionalComponents);

    /// <summary>
    /// BeginCreate and EndCreate split creation into two steps, and the entity returned by
    /// BeginCreate is the one passed to EndCreate.
    /// </summary>
    Entity BeginCreate(EntityTemplate template);
    Entity BeginCreate(Type componentType, params Type[] additionalComponents);
    void EndCreate(Entity entity);
    
    void Destroy(Entity entity);
    void DestroyNextFrame(Entity entity);
    
    void ActivateEntity(Entity entity);
}

}
