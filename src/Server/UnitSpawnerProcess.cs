/*
 * Abstract base for the one step per spawner that finalizes spawned units through FinishSpawn,
 * such as placing them.
 */
using System.Collections.Generic;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(UnitSpawner))]
    [Once]
    public abstract class UnitSpawnerProcess : Logging, IComponent, IValidatableObject
    {
        public abstract void FinishSpawn(List<Entity> units, Raid raid);

        public Entity Entity { get; private set; }
    }
}
