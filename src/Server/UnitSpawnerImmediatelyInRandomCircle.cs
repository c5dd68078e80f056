/*
 * Places each spawned unit that has a Location at a free spot within spawnArea, a circle of radius
 * 3 by default, around the spawner's location combined with offset, and gives it a random heading.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class UnitSpawnerImmediatelyInRandomCircle : UnitSpawnerProcess
    {
        [ExpectedSceneChanged]
        [SynchAttribute]
        [PersistAttribute]
        [EditorRadiusAttribute("0,0.8,0.6")]
        ArcSlice spawnArea = ArcSlice.FromCircle(3.0f);

        [SynchAttribute]
        [PersistAttribute]
        Pos offset;

        public override void FinishSpawn(List<Entity> units, Raid raid)
        {
            foreach (var unit in units)
            {
                var loc = unit.Location;
                if (loc != null)
                {
                    // offset is combined with the spawner's location transform rather than added
                    // to a world position.
                    loc.Position = ServerUtils.GetFreeSpot(spawnArea, Entity.Owner, Entity.Location.location * offset);
                    loc.Heading = RandomUtil.Heading();
                }
            }
        }
    }
}
