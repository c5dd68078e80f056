// Stand-in for Farseer Physics: plain bodies, fixtures and shapes that keep the values set. World.Step moves each
// enabled dynamic body by its velocity (the forces applied since the last step change that velocity first); no
// contacts or collisions are computed, so contact lists stay empty and collision callbacks are only kept.
namespace FarseerPhysics.Dynamics
{
	using System;
	using System.Collections.Generic;
	using FarseerPhysics.Collision;
	using FarseerPhysics.Collision.Shapes;
	using FarseerPhysics.Dynamics.Contacts;
	using Microsoft.Xna.Framework;

	public enum BodyType
	{
		Static,
		Kinematic,
		Dynamic
	}

	[Flags]
	public enum Category
	{
		None = 0,
		All = int.MaxValue,
		Cat1 = 1,
		Cat2 = 2,
		Cat3 = 4,
		Cat4 = 8,
		Cat5 = 16
	}

	public delegate bool BeforeCollisionEventHandler(Fixture fixtureA, Fixture fixtureB);

	public class World
	{
		public Vector2 Gravity;
		public readonly List<Body> BodyList = new List<Body>();

		public World(Vector2 gravity)
		{
			Gravity = gravity;
		}

		/// <summary>
		/// Unlike Farseer, this Step applies neither Gravity nor LinearDamping, never changes
		/// Rotation and solves no contacts. A body whose Mass is 0 has its accumulated force
		/// cleared without any change to its velocity.
		/// </summary>
		public void Step(float dt)
		{
			foreach (Body body in BodyList)
			{
				if (body.BodyType != BodyType.Dynamic || !body.Enabled)
					continue;
				if (body.Mass > 0)
					body.LinearVelocity += body.Force * (dt / body.Mass);
				body.Force = Vector2.Zero;
				body.Position += body.LinearVelocity * dt;
			}
		}

		/// <summary>
		/// Calls back for each fixture of an enabled body whose bounds overlap the box, until the callback returns false.
		/// </summary>
		public void QueryAABB(Func<Fixture, bool> callback, ref AABB aabb)
		{
			foreach (Body body in BodyList.ToArray())
			{
				if (!body.Enabled)
					continue;
				foreach (Fixture fixture in body.FixtureList.ToArray())
				{
					AABB bounds = fixture.Shape.ComputeAABB(body.Position, body.Rotation);
					if (bounds.LowerBound.X <= aabb.UpperBound.X && bounds.UpperBound.X >= aabb.LowerBound.X
						&& bounds.LowerBound.Y <= aabb.UpperBound.Y && bounds.UpperBound.Y >= aabb.LowerBound.Y
						&& !callback(fixture))
						return;
				}
			}
		}
	}

	public class Body : IDisposable
	{
		readonly World world;
		public readonly List<Fixture> FixtureList = new List<Fixture>();
		public Vector2 Position;
		public float Rotation;
		public Vector2 LinearVelocity;
		public float LinearDamping;
		public float Mass;
		public BodyType BodyType;
		public bool Enabled = true;
		public object UserData;
		internal Vector2 Force;

		internal Body(World world)
		{
			this.world = world;
			world.BodyList.Add(this);
		}

		public bool IsStatic
		{
			get { return BodyType == BodyType.Static; }
		}

		/// <summary>
		/// Always null: no contacts are computed.
		/// </summary>
		public ContactEdge ContactList
		{
			get { return null; }
		}

		/// <summary>
		/// Unlike Farseer, which recomputes a body's mass from its fixtures' shapes and densities,
		/// this stub leaves Mass as it was set. A dynamic body built only through the factory and
		/// CreateFixture therefore keeps Mass 0, and its applied forces have no effect until Mass
		/// is assigned.
		/// </summary>
		public Fixture CreateFixture(Shape shape, object userData)
		{
			Fixture fixture = new Fixture(this, shape, userData);
			FixtureList.Add(fixture);
			return fixture;
		}

		public void SetTransform(Vector2 position, float rotation)
		{
			Position = position;
			Rotation = rotation;
		}

		public void ApplyForce(Vector2 force)
		{
			Force += force;
		}

		public void Dispose()
		{
			world.BodyList.Remove(this);
		}
	}

	public class Fixture : IDisposable
	{
		public readonly Body Body;
		public readonly Shape Shape;
		public object UserData;
		public Category CollisionCategories = Category.Cat1;
		public Category CollidesWith = Category.All;
		public Category IgnoreCCDWith;
		public bool IsSensor;
		public BeforeCollisionEventHandler BeforeCollision;

		internal Fixture(Body body, Shape shape, object userData)
		{
			Body = body;
			Shape = shape;
			UserData = userData;
		}

		public void Dispose()
		{
			Body.FixtureList.Remove(this);
		}
	}
}

namespace FarseerPhysics.Dynamics.Contacts
{
	public class Contact
	{
		public Fixture FixtureA;
		public Fixture FixtureB;
		public bool IsTouching;
	}

	public class ContactEdge
	{
		public Contact Contact;
		public ContactEdge Next;
	}
}

namespace FarseerPhysics.Collision
{
	using Microsoft.Xna.Framework;

	public struct AABB
	{
		public Vector2 LowerBound;
		public Vector2 UpperBound;

		public AABB(Vector2 min, Vector2 max)
		{
			LowerBound = min;
			UpperBound = max;
		}
	}
}

namespace FarseerPhysics.Collision.Shapes
{
	using System;
	using FarseerPhysics.Common;
	using Microsoft.Xna.Framework;

	public abstract class Shape
	{
		public float Radius;
		public float Density;

		internal abstract AABB ComputeAABB(Vector2 position, float rotation);
	}

	public class CircleShape : Shape
	{
		public CircleShape(float radius, float density)
		{
			Radius = radius;
			Density = density;
		}

		internal override AABB ComputeAABB(Vector2 position, float rotation)
		{
			Vector2 r = new Vector2(Radius, Radius);
			return new AABB(position - r, position + r);
		}
	}

	public class PolygonShape : Shape
	{
		public readonly Vertices Vertices;

		public PolygonShape(Vertices vertices, float density)
		{
			Vertices = vertices;
			Density = density;
		}

		internal override AABB ComputeAABB(Vector2 position, float rotation)
		{
			float c = (float)Math.Cos(rotation), s = (float)Math.Sin(rotation);
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
			foreach (Vector2 v in Vertices)
			{
				Vector2 w = position + new Vector2(c * v.X - s * v.Y, s * v.X + c * v.Y);
				min = new Vector2(Math.Min(min.X, w.X), Math.Min(min.Y, w.Y));
				max = new Vector2(Math.Max(max.X, w.X), Math.Max(max.Y, w.Y));
			}
			return new AABB(min, max);
		}
	}
}

namespace FarseerPhysics.Common
{
	using System;
	using System.Collections.Generic;
	using Microsoft.Xna.Framework;

	public class Vertices : List<Vector2>
	{
	}

	public static class PolygonTools
	{
		public static Vertices CreateRectangle(float hx, float hy)
		{
			return CreateRectangle(hx, hy, Vector2.Zero, 0);
		}

		/// <summary>
		/// The four corners of a box with the half extents, turned by the angle (radians) and moved to the center.
		/// </summary>
		public static Vertices CreateRectangle(float hx, float hy, Vector2 center, float angle)
		{
			float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
			Vertices vertices = new Vertices();
			foreach (Vector2 v in new[] { new Vector2(-hx, -hy), new Vector2(hx, -hy), new Vector2(hx, hy), new Vector2(-hx, hy) })
				vertices.Add(center + new Vector2(c * v.X - s * v.Y, s * v.X + c * v.Y));
			return vertices;
		}
	}
}

namespace FarseerPhysics.Factories
{
	using FarseerPhysics.Dynamics;
	using Microsoft.Xna.Framework;

	public static class BodyFactory
	{
		public static Body CreateBody(World world, Vector2 position, float rotation, BodyType bodyType, object userData = null)
		{
			Body body = new Body(world);
			body.Position = position;
			body.Rotation = rotation;
			body.BodyType = bodyType;
			body.UserData = userData;
			return body;
		}
	}
}
