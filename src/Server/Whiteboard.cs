/*
 * Lets activities post and look up entities under string keys. A Whiteboard component stores a
 * list of offered entities per key, and the server-owned one becomes the global board. Accessor
 * binds an entity to its owner's board so it can offer, withdraw and search as itself. Nearest
 * picks the closest offer, and NullWhiteboard discards writes where there is no board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Server;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public static class WhiteboardExtensions
	{
		public static Entity Nearest(this IWhiteboard whiteboard, string what, Entity fromWhom, Func<Entity, bool> predicate = null)
		{
			Location fromLoc = fromWhom == null ? null : fromWhom.Location;
			Pos fromPos = fromLoc == null ? Pos.Zero : fromLoc.Position;

			IEnumerable<Entity> all = whiteboard.AllOffers(what);
			if(predicate != null)
			{
				all = all.Where(predicate);
			}
			// With no position to measure from (no entity, no location, or standing at the origin)
			// the first offer wins. Server-owned entities and entities outside a region use
			// straight-line distance; all others search their cost field from their tile.
			if(fromPos == Pos.Zero)
			{
				return all.FirstOrDefault();
			}

			if(fromWhom == null || fromWhom.Owner == OwnerEn.Server || fromWhom.Region == null)
			{
				return all.MinItem(e => e.Location.Position.DistanceSq(fromPos));
			}
			else
			{
				return ServerUtils.FindNearestTile(ServerUtils.GetCostField(fromWhom), fromLoc.Tile, e => e.Location.Tile, all);
			}
		}
	}


	public class NullWhiteboard : IWhiteboard
	{
		public void Offer(string what, Entity who)
		{
		}

		public void Remove(string what, Entity who)
		{
		}


		public IEnumerable<Entity> AllOffers(string what)
		{
			return EvilEnumerable.Empty<Entity>();
		}
	}

	[Description("A global place to exchange information between different activities.")]
	public class Whiteboard : IWhiteboard, IComponent, IComponentCreationCallback, IValidatableObject
	{
		public struct Accessor
		{
			private Entity self;
			private IWhiteboard whiteboard;

			public Accessor(Entity self)
			{
				this.self = self;
				this.whiteboard = Whiteboard.GetInstance(self.Owner);
			}

			public Accessor(Entity self, IWhiteboard whiteboard)
			{
				this.self = self;
				this.whiteboard = whiteboard;
			}



			public static Whiteboard.Accessor Null = new Accessor(null, new NullWhiteboard());


			public void Offer(string what)
			{
				whiteboard.Offer(what, self);
			}

			public void OfferOther(string what, Entity whom)
			{
				whiteboard.Offer(what, whom);
			}

			public void Remove(string what)
			{
				whiteboard.Remove(what, self);
			}

			public Entity Nearest(string what)
			{
				return whiteboard.Nearest(what, self);
			}

			public IEnumerable<Entity> AllOffers(string what)
			{
				return whiteboard.AllOffers(what);
			}
		}

		public Entity Entity
		{
			get;
			private set;
		}

		[Persist]
		[Hidden]
		private Dictionary<string, List<Entity>> offers = new Dictionary<string, List<Entity>>();


		private static Whiteboard globalInstance = null;
		public static Whiteboard Global
		{
			get
			{
				return Whiteboard.globalInstance;
			}
		}

		public void OnEndCreate(bool isNewCreated)
		{
			if(this.Entity.Owner == OwnerEn.Server)
			{
				globalInstance = this;
			}
		}


		/// <summary>
		/// Player-owned entities use their player's board, falling back to the global one when the
		/// player entity is missing; the global board is null until a server-owned Whiteboard has
		/// been created.
		/// </summary>
		private static Whiteboard GetInstance(OwnerEn owner)
		{
			if(owner == OwnerEn.Server)
			{
				return globalInstance;
			}

			Entity player = PlayerEntityManager.GetPlayerEntity(owner);
			if(player == null)
			{
				return globalInstance;
			}

			return player.Cmp<Whiteboard>();
		}
		public void Offer(string what, Entity who)
		{
			offers.AddToList(what, who);
		}

		public void Remove(string what, Entity who)
		{
			offers.RemoveFromList(what, who);
		}

		public IEnumerable<Entity> AllOffers(string what)
		{
			List<Entity> all;
			if(!this.offers.TryGetValue(what, out all))
			{
				return EvilEnumerable.Empty<Entity>();
			}

			// Invalid entities are pruned from the stored list in place, and the stored list
			// itself is returned rather than a copy.
			all.RemoveAll(Utils.IsNotValid);

			return all;
		}
	}
}
