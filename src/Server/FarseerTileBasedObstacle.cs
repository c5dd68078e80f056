/*
 * Base for obstacles that build colliders from grid places. One static parent body at the world
 * origin holds a box fixture for each place, tracked by place so each can be added or removed on
 * its own. Subclasses must call this OnEndCreate before AddCollider, since AddCollider needs the
 * parent body.
 */
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public abstract class FarseerTileBasedObstacle : System.IDisposable, IComponent, IComponentCreationCallback, IValidatableObject
	{
		[System.NonSerialized]
		private Body parent;

		[System.NonSerialized]
		private FarseerPhysics.Dynamics.World world;

		[System.NonSerialized]
		private Dictionary<Vector2i, Fixture> fixtures = new Dictionary<Vector2i, Fixture>(Vector2iComparer.Default);

		[System.NonSerialized]
		protected float extend = 0.5f * NavCell.Width;

		public Entity             Entity      { get; private set; }


		public virtual void OnEndCreate(bool isNewCreated)
		{
			world	= World.Cmp<FarseerWorld>().World;
			this.parent = BodyFactory.CreateBody(world, Vector2.Zero, 0, BodyType.Static);
			parent.UserData = new FarseerInfo(Entity, null, parent);
		}

		protected void RemoveCollider(Vector2i place)
		{
			Fixture fixture;
			if (fixtures.TryGetValue(place, out fixture))
			{
				fixture.Dispose();
				fixtures.Remove(place);
			}
		}

		protected void AddCollider(Vector2i place)
		{
			if (fixtures.ContainsKey(place))
				return;

			// Places are cells of width 2*extend, so the box centre is place*2*extend+extend; with
			// extend 0.5 and place (3, 1) the centre is (3.5, 1.5).
			PolygonShape expandedBox = new PolygonShape(PolygonTools.CreateRectangle(extend, extend, new Vector2(place.X * extend * 2 + extend,
			                                                                                                     place.Z * extend * 2 + extend), 0), 0);

			Fixture fixture = parent.CreateFixture(expandedBox, new FarseerInfo(Entity, null, parent));
			fixture.CollisionCategories = Category.Cat1;
			fixture.CollidesWith = Category.Cat1;

			fixtures[place] = fixture;
		}

		public void Dispose()
		{
			// The fixtures belong to the parent body, so disposing it removes them all.
			parent.Dispose();
		}
	}
}
