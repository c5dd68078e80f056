/*
 * Armory room that reports its workstations' research activity through a RoomCollection cached in
 * OnEndCreate. Every other member reads that cached collection, so they depend on creation having
 * ended.
 */
using System.Linq;
using System.Collections.Generic;
using SeltaliaAsync.Evil;
using Seltalia.Shared;
using System;

namespace Seltalia.Server {

	[EvilRequireComponent(typeof(RoomCollection))]
    public class Armory : ProductionRoom, IEvilInterestRoomChecker
	{
		[NonSerialized]
		RoomCollection roomCollection;
		
		public bool HasWorkplace {
			get {
				return roomCollection.HasWorkstations;
			}
		}	
				
		public override void OnEndCreate(bool isNewCreated) {
			base.OnEndCreate(isNewCreated);
			roomCollection = Entity.Cmp<RoomCollection>();
		}

        public bool CanFullfillEvilInterest(Entity unit)
        {
            return roomCollection.AnyWorkstationIsResearching;
        }

        public IEnumerable<Pair<IEnumerable<Pos>, Entity>> GetEntitiesOfEvilInterest()
        {
            // Pairs each researching workstation entity with the centers of every tile it touches.
            return roomCollection.ProductionWorkstations
                .Where(w => w.IsResearching)
                .Select(w => Pair.Create(w.Entity.GetAllTouchedTiles().Select(t => t.Center), w.Entity));
        }
    }

}
