/*
 * Owns the zero-gravity Farseer world and, after each Step, writes physics results back to
 * entities. HandleBody disables bodies found at NaN and snaps friend-or-foe bodies onto their main
 * body. It nudges dynamic bodies onto walkable ground and lets touching bodies resolve pushes. It
 * then copies the body position, plus the heading for normally moving nav agents, into the
 * entity's Location. QuerySphere gathers Cat4 or Cat5 circle fixtures whose body lies within a
 * radius.
 */
using System.Collections.Generic;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Seltalia.Shared;
using Mathf = UnityEngine.Mathf;

namespace Seltalia.Server
{
	public class FarseerWorld : IComponent, IValidatableObject
	{
		[System.NonSerialized]
		public FarseerPhysics.Dynamics.World World = new FarseerPhysics.Dynamics.World(new Vector2(0, 0));

		public Entity Entity { get; private set; }

		public void Step(float deltaTime)
		{
			World.Step(deltaTime);

			for (int i = 0; i < World.BodyList.Count; i++)
			{
				HandleBody(World.BodyList[i]);
			}
		}

		private void HandleBody(Body body)
		{
			Vector2 bodyPosition = body.Position;
			if (float.IsNaN(bodyPosition.X) || float.IsNaN(body.Position.Y))
			{
				LoggingBase<IComponent>.Fail(body.GetFarseerBody(), "Farseer Body {0} is at NaN. Call Morgan.", body.GetEntity());
				body.Enabled = false;
				return;
			}

			if (body.IsFriendOrFoe())
			{
				body.Position = body.GetMainBody().Position;
				return;
			}

			// Only enabled dynamic bodies are synced back to entities; static obstacles stop here.
			if (body.BodyType != BodyType.Dynamic || !body.Enabled)
				return;

			Entity e = body.GetEntity();

			if (!e.IsValid())
				return;



			Location loc = e.Location;
			if (loc == null)
				return;


			// slightly adjust the position to be near a walkable spawn
			Pos newPos = BrainUtils.FindNearestWalkableNeighbour(e, loc.Position);
			// Pos.Zero signals that no walkable spot was found nearby, so a wider search follows;
			// if neither search finds one, or the spot is the current position, the body stays
			// where it is.
			if (newPos == Pos.Zero)
				newPos = BrainUtils.FindNearestWalkableInLargeArea(loc.Position);
			if (newPos != loc.Position && newPos != Pos.Zero)
			{
				loc.SetPositionEx(newPos, false, false);
				body.Position = newPos.ToV2();
				// Returning skips push handling and syncing for this step, since the body and the
				// location were just set to the same spot.
				return;
			}


			// check if there it's a stationary, pushable and handle moves
			for (ContactEdge contactEdge = body.ContactList; contactEdge != null; contactEdge = contactEdge.Next)
			{
				if (contactEdge.Contact.IsTouching)
				{
					// Whichever fixture of the contact belongs to this body supplies the
					// FarseerBody, and the other fixture is passed as the second argument.
					if (contactEdge.Contact.FixtureA.Body == body)
					{
						FarseerBody fb = contactEdge.Contact.FixtureA.GetFarseerBody();
						if (fb != null)
							fb.HandlePossiblePush(contactEdge.Contact.FixtureA, contactEdge.Contact.FixtureB);
					}
					else
					{
						FarseerBody fb = contactEdge.Contact.FixtureB.GetFarseerBody();
						if (fb != null)
							fb.HandlePossiblePush(contactEdge.Contact.FixtureB, contactEdge.Contact.FixtureA);
					}
				}
			}

			// get the back to our owner
			Vector2 position = body.Position;
			ServerNavAgent serverNavAgent = e.Cmp<ServerNavAgent>();
			bool heading = serverNavAgent != null && (serverNavAgent.Movement & MovementTypesEn.Normal) != 0;
			// Heading follows the physics rotation only for agents with the Normal movement flag,
			// otherwise the current heading is kept; a rotation of pi/2 gives a heading of -90
			// degrees.
			PosHead newLoc = new PosHead(position.ToPos(),  !heading ? loc.Heading : new Heading(-body.Rotation * Mathf.Rad2Deg));

			//Actual difference (because we have some numerical impression - A LOT of numerical impression.. aaaargh).
			if (newLoc == loc.location)
				return;

			// if farseer glitched, reset it to our currently known (server) position
			if (float.IsNaN(position.X) || float.IsNaN(position.Y))
			{
				var serverLoc = loc.location;
				body.SetTransform(serverLoc.Position.ToV2(), -serverLoc.Heading.Angle * Mathf.Deg2Rad);
				return;
			}

			// we are not on the current location - update it
			loc.SetLocationEx(newLoc, false, false);
		}

		public struct QueryHelper
		{
			public List<Fixture> list;
			public Vector2 center;
			public float radiusSq;

			public bool Do(Fixture f)
			{
				// Always returns true so the AABB query keeps visiting fixtures; a fixture is
				// added only when every filter passes.
				if (!(f.Shape is CircleShape))
					return true;
				if ((f.CollisionCategories & (Category.Cat4 | Category.Cat5)) == 0)
					return true;
				if ((f.Body.Position - center).LengthSquared() > radiusSq)
					return true;


				FarseerInfo i = f.UserData as FarseerInfo;
				if (i == null)
					return true;

				if (!i.Entity.IsValid())
					return true;

				list.Add(f);
				return true;
			}
		}

		public void QuerySphere(Pos center, float radius, List<Fixture> result)
		{
			QueryHelper q = new QueryHelper();
			q.center = center.ToV2();
			q.radiusSq = radius * radius;
			q.list = result;

			var dia = new Vector2(radius, radius);
			Vector2 c = center.ToV2();
			// The square box is only a broad pass, and QueryHelper then keeps bodies within the
			// circle. With radius 3, a body at offset (2, 2) has squared length 8 and is kept,
			// while (3, 3) gives 18 and is dropped. Results are appended to the list, not cleared.
			AABB aabb = new AABB(c - dia, c + dia);
			World.QueryAABB(q.Do, ref aabb);
		}
	}
}
