/*
 * Hook that receives the spawned units and the raid entity on spawn.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server{
public interface IUnitSpawnerModifier
{
    void OnSpawn(List<Entity> units, Entity raid);
}

}
