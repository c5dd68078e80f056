/*
 * Holds a region's sectors and keeps a static registry of every created RegionSectors, so sectors
 * can be found by id or position from anywhere on the server. On creation an instance registers
 * itself and pushes each sector's owner to RTerrainSectors. On first creation it also subscribes
 * to owner changes, so later changes are pushed by sector index. Dispose removes the instance from
 * the registry.
 */
using System;
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class RegionSectors : IDisposable, IComponent, IComponentCreationCallback
    {
        /// <summary>
        /// Shared by all instances; filled in OnEndCreate and emptied through Dispose.
        /// </summary>
        static List<RegionSectors> allRegionSectors = new List<RegionSectors>();

        [ExpectedSceneChanged]
        [Persist]
        public List<Sector> sectorList = new List<Sector>();

        void IDisposable.Dispose()
        {
            allRegionSectors.Remove(this);
        }

        #region IComponent

        public Entity Entity { get; private set; }

        #endregion

        public int Count
        {
            get { return sectorList.Count; }
        }

        public Sector this[int i]
        {
            get { return sectorList[i]; }
        }

        public void OnEndCreate(bool isNewCreated)
        {
            allRegionSectors.Add(this);
            for (int i = 0; i < sectorList.Count; ++i)
            {
                // Runs on every create, including loads, so the terrain display matches the
                // persisted owners.
                RTerrainSectors.ChangeOwner(Entity, i, sectorList[i].Owner);
                if (isNewCreated)
                {
                    sectorList[i].OwnerChanged += OwnerChanged;
                }
            }
        }

        public void OwnerChanged(Sector sector, OwnerEn newOwner)
        {
            for (int i = 0; i < sectorList.Count; ++i)
            {
                // Matches the sector by reference to find the index RTerrainSectors needs; unknown
                // sectors are ignored.
                if (sectorList[i] == sector)
                {
                    RTerrainSectors.ChangeOwner(Entity, i, newOwner);
                    break;
                }
            }
        }

        public static Sector GetSector(int id)
        {
            // Linear search over every registered region and sector: the first id match wins, and
            // null comes back if none matches.
            for (int i = 0; i < allRegionSectors.Count; i++)
            {
                for (int j = 0; j < allRegionSectors[i].Count; j++)
                {
                    if (allRegionSectors[i][j].id == id)
                        return allRegionSectors[i][j];
                }
            }
            return null;
        }

        public static Sector GetSector(Pos point)
        {
            return GetSector(point, true);
        }

        public static Sector GetSector(Pos point, bool errorOnOutside)
        {
            for (int i = 0; i < allRegionSectors.Count; i++)
            {
                // Regions that do not contain the point are skipped before their sectors are
                // tested.
                if (!allRegionSectors[i].Entity.Cmp<Region>().IsInRegion(point))
                    continue;

                for (int j = 0; j < allRegionSectors[i].sectorList.Count; j++)
                {
                    if (allRegionSectors[i].sectorList[j].IsPointInside(point))
                        return allRegionSectors[i].sectorList[j];
                }
            }
            // Passing false lets callers probe positions without logging an error.
            if (errorOnOutside)
                LoggingBase<IComponent>.Error("Point " + point + " is not within a sector!");
            return null;
        }

        /// <summary>
        /// Searches only this instance's sectors and logs an error whenever nothing matches.
        /// </summary>
        public Sector FindSectorContaining(Pos point)
        {
            for (int i = 0; i < sectorList.Count; i++)
            {
                if (sectorList[i].IsPointInside(point))
                    return sectorList[i];
            }
            LoggingBase<IComponent>.Error("Point " + point + " is not within a sector!");
            return null;
        }
    }
}
