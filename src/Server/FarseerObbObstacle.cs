/*
 * Places one static Farseer box at the entity's location when the component is created, and
 * disposes it on Dispose. The body sits at the origin, and the box's own centre and angle carry
 * the placement, so the collider is not moved afterwards.
 */
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class FarseerObbObstacle : System.IDisposable, IComponent, IComponentCreationCallback, IValidatableObject
	{
		[System.NonSerialized]
		private Body body;

		[Persist]
		private PosHead offset;
		[Persist]
		private float halfWidth = 1;
		[Persist]
		private float halfHeight = 1;


		public Entity Entity { get; private set; }


		public void OnEndCreate(bool isNewCreated)
		{
			body = BodyFactory.CreateBody(World.Cmp<FarseerWorld>().World, Vector2.Zero, 0, BodyType.Static);
			body.UserData = new FarseerInfo(Entity, null, body);

			PosHead r = Entity.Location.location * offset;

			// The heading angle is negated and turned into radians, the inverse of the conversion
			// FarseerWorld uses when it reads rotations back.
			PolygonShape box = new PolygonShape(PolygonTools.CreateRectangle(halfWidth, halfHeight, new Vector2(r.Position.X, r.Position.Z), -r.Heading.Angle * UnityEngine.Mathf.Deg2Rad), 0);

			Fixture fixture = body.CreateFixture(box, new FarseerInfo(Entity, null, body));
			fixture.CollisionCategories = Category.Cat1;
			fixture.CollidesWith = Category.Cat1;
		}

		public void Dispose()
		{
			if (body != null)
				body.Dispose();
			body = null;
		}
	}
}
