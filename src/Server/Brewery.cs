/*
 * Brewery room storage whose synchronized barrel count mirrors the beer currency stored on its
 * tiles. OnEndCreate caches the area and the RoomCollection. For new entities it subscribes to
 * owner and workstation-creation events, and it always recounts. An owner change moves the
 * currency-change subscription from the old owner's BeerManager to the new one. Every path ends in
 * OnCurrentChanged, which sums the manager's amount over each tile of the area.
 */
using System;
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(RoomCollection))]
    public class Brewery : IComponent, IComponentCreationCallback, IRoomStorage, IRoom, IRoomWithEfficiency
    {
        [Synch]
        [NonSerialized]
        private int barrelCount;

        [NonSerialized]
        private TileArea area;
        [NonSerialized]
        private RoomCollection roomCollection;

        public Entity Entity { get; private set; }
        public int BarrelCount
        {
            get { return barrelCount; }
            set { this.Set(ref barrelCount, value); }
        }

        public bool IsFull
        {
            get { return BarrelCount >= roomCollection.Capacity; }
        }

        public CurrencyManagerBase CurrencyManager
        {
            get { return Entity.GetManager<BeerManager>(); }
        }

        public void OnEndCreate(bool isNewCreated)
        {
            area = Entity.Area;
            roomCollection = Entity.Cmp<RoomCollection>();
            if (isNewCreated)
            {
                Entity.OnOwnerChanged.Register(OnOwnerChanged);
                // Called once by hand with Invalid as the old owner, so the current owner's
                // manager is subscribed without unsubscribing anything.
                this.OnOwnerChanged(Entity, OwnerEn.Invalid);
                roomCollection.OnWorkstationCreated.Register(OnWorkstationCreated);
            }
            OnCurrentChanged();
        }

        private void OnWorkstationCreated()
        {
            // Lets the RoomCollection adjust the currency capacity for the new workstation, then
            // recounts the barrels.
            roomCollection.TryFixCurrencyCapacity(Entity.GetManager<WorkshopManager>());
            OnCurrentChanged();
        }

        private void OnOwnerChanged(Entity entity, OwnerEn oldOwner)
        {
            // Invalid marks that there was no previous owner, as in the first call from
            // OnEndCreate.
            if (oldOwner != OwnerEn.Invalid)
            {
                BeerManager cm = ManagerComponentHelper.GetInstance<BeerManager>(oldOwner, false);
                if(cm != null)
                {
                    cm.RefreshLater();
                    cm.CurrencyChanged.Unregister(OnCurrentChanged);
                }
            }

            BeerManager beerManager = Entity.GetManager<BeerManager>(false);
            if(beerManager != null)
            {
                beerManager.RefreshLater();
                beerManager.CurrencyChanged.Register(OnCurrentChanged);
            }
            
            OnCurrentChanged();
        }

        private void OnCurrentChanged()
        {
            float amount = 0;
            BeerManager beerManager = Entity.GetManager<BeerManager>(false);
            if(beerManager != null)
            {
                foreach(var t in area.Tiles)
                {
                    amount += beerManager.Get(t);
                }
            }

            // The float total is truncated, so 2.9 units of beer show as 2 barrels. With no
            // BeerManager the count drops to 0.
            BarrelCount = (int)amount;
        }

        public float Capacity
        {
            get { return roomCollection.Capacity; }
        }

        public IEnumerable<SeltaliaAsync.Evil.Tile> StorageTiles
        {
            get { return area.Tiles; }
        }
    }
}
