/*
 * Mirrors each entity's position and heading into a Farseer physics world and turns contacts into
 * blocking and pushing between units. OnEndCreate builds a main body, dynamic for movable entities
 * and static otherwise, plus a kinematic half-radius friendOrFoeBody. Both bodies carry one shared
 * FarseerInfo that the extension methods read back from UserData. Enemy blocking is decided in the
 * BeforeCollision callbacks, and same-owner separation comes from HandlePossiblePush applying
 * forces. Ref-counted flags (Disabled, PassThroughEnemy, Hold) switch bodies on and off through
 * registered handlers, and SetVelocity drives the main body by force each AI step.
 */
using Seltalia.Util;
using System;
using Seltalia.Shared;
using Seltalia.Shared.Serialization;
using Microsoft.Xna.Framework;

namespace Seltalia.Server
{
	/// <summary>
	/// Helpers that convert between game and physics vectors and read the FarseerInfo stored in
	/// UserData; any UserData that is not a FarseerInfo, including null, makes the readers throw.
	/// </summary>
	internal static class FarseerExtensions
	{
		public static Pos ToPos( this Vector2 v )
		{
			return new Pos( v.X, v.Y );
		}

		/// <summary>
		/// Maps the Pos X and Z onto the physics plane's X and Y.
		/// </summary>
		public static Vector2 ToV2( this Pos p )
		{
			return new Vector2( p.X, p.Z );
		}

		public static Vector2 RotateRad( this Vector2 self, float headingRad )
		{
			// sinT holds the cosine and cosT the sine of -headingRad, so the result is the usual
			// rotation of the vector by -headingRad, clockwise for a positive angle, with its
			// length unchanged.
			float sinT = MathEx.Cos( -headingRad );
			float cosT = MathEx.Sin( -headingRad );
			return new Vector2( self.X * sinT - self.Y * cosT, self.X * cosT + self.Y * sinT );
		}

		public static FarseerBody GetFarseerBody( this FarseerPhysics.Dynamics.Fixture fixture )
		{
			return ( (FarseerInfo) fixture.UserData ).FarseerBody;
		}

		public static Entity GetEntity( this FarseerPhysics.Dynamics.Fixture fixture )
		{
			return ( (FarseerInfo) fixture.UserData ).Entity;
		}

		public static bool IsFriendOrFoe(this FarseerPhysics.Dynamics.Body body)
		{
			// True when the body's FarseerInfo names a different body as MainBody, which
			// OnEndCreate makes hold for friendOrFoeBody but not for Body.
			return body.GetMainBody()!=body;
		}

		public static FarseerBody GetFarseerBody( this FarseerPhysics.Dynamics.Body body )
		{
			return ( (FarseerInfo) body.UserData ).FarseerBody;
		}

		public static Entity GetEntity( this FarseerPhysics.Dynamics.Body body )
		{
			return ( (FarseerInfo) body.UserData ).Entity;
		}

		public static FarseerPhysics.Dynamics.Body GetMainBody( this FarseerPhysics.Dynamics.Fixture fixture )
		{
			return ( (FarseerInfo) fixture.UserData ).MainBody;
		}

		public static FarseerPhysics.Dynamics.Body GetMainBody( this FarseerPhysics.Dynamics.Body body )
		{
			return ( (FarseerInfo) body.UserData ).MainBody;
		}
	}

	[EvilRequireComponent( typeof(Location) )]
	public class FarseerBody : IDisposable, IComponent, IComponentCreationCallback, IValidatableObject
	{
		[NonSerialized]
		public FarseerPhysics.Dynamics.Body Body;
		[NonSerialized]
		private FarseerPhysics.Dynamics.Body friendOrFoeBody;
		[NonSerialized]
		private FarseerPhysics.Dynamics.Fixture bodyAvoider;
		[NonSerialized]
		private FarseerPhysics.Dynamics.Fixture friendOrFoeAvoider;
		/// <summary>
		/// Full-radius sensor and the only sensor fixture created here, so it is the only one of
		/// these fixtures that passes the sensor check in HandlePossiblePush.
		/// </summary>
		[NonSerialized]
		private FarseerPhysics.Dynamics.Fixture friendAvoider;
		[NonSerialized]
		private Location location;

		public Entity Entity { get; private set; }
		
		[Constant]
		[Persist]
		private float mass = 60;

		public float Mass
		{
			get { return mass; }
		}

		[Synch]
		[Constant]
		[Persist]
		[EditorRadius( "0,1,0", Label = "Obstacle Radius" )]
		private float radius = 1;
		/// <summary>
		/// Use radius! This is just the Value of Radius as Property!
		/// </summary>
		public float Radius
		{
			get { return radius; }
		}

		public Pos Position
		{
			get { return Body.Position.ToPos(); }
			set { Body.Position = value.ToV2(); }
		}

		public Heading Heading
		{
			// The body rotation is in radians and Heading is in degrees, with the sign flipped in
			// both the getter and the setter.
			get { return new Heading( -Body.Rotation*UnityEngine.Mathf.Rad2Deg ); }
			// 0.01745329 is pi/180, converting degrees to radians.
			set { Body.Rotation = -value.Angle*0.01745329f; }
		}

		[Hidden]
		[Persist]
		private RefCountedBool disabled = new RefCountedBool();

		public RefCountedBool Disabled
		{
			get { return disabled.With( this, "Disabled", 0 ); }
		}

		[Hidden]
		[Persist]
		private RefCountedBool passThroughEnemy = new RefCountedBool();
		[Hidden]
		[Persist]
		private float lastDesiredSpeed = 0;
		[Hidden]
		[Persist]
		private int lastPushFrame = 0;

		[Hidden]
		[Persist]
		private float pushDeactivatedTime;
		[Hidden]
		[Persist]
		private bool setPassThroughEnemyBecauseAiMovement;

		[Persist]
		[Constant]
		private bool deactivateWhenDied = true;

		[Buffable]
		public RefCountedBool PassThroughEnemy
		{
			get { return passThroughEnemy.With( this, "PassThroughEnemy", 0 ); }
		}

		private void OnDied()
		{
			// Uses the same "Died" tag as the Decrement in OnRevived.
			Disabled.Increment( "Died" );
		}

		private void OnRevived()
		{
			Disabled.Decrement( "Died" );
		}

		[Persist]
		[Hidden]
		private RefCountedBool hold = new RefCountedBool();

		public RefCountedBool Hold
		{
			get { return hold.With( this, "Hold", 0 ); }
		}

		[Persist]
		[Hidden]
		private float pushFactor = 1f;

		public void OnEndCreate( bool isNewCreated )
		{
			location = Entity.Location;

			var farseerWorld = World.Cmp<FarseerWorld>();
			var physicsWorld = farseerWorld.World;

			// Entities that cannot move get a static body with no fixtures, while the kinematic
			// friendOrFoeBody is still built below.
			bool isEvil = Entity.Location.CanNotMove;

			var position = location.Position.ToV2();

			Body = FarseerPhysics.Factories.BodyFactory.CreateBody( physicsWorld, position, 0,
				!isEvil
					? FarseerPhysics.Dynamics.BodyType.Dynamic
					: FarseerPhysics.Dynamics.BodyType.Static );
			FarseerInfo info = new FarseerInfo( Entity, this, Body );
			Body.UserData = info;

			if( !isEvil )
			{
				// A dynamic body gets three fixtures: bodyAvoider filtered by OnBeforeCollision,
				// the friendAvoider sensor, and a tiny blocker that touches only other Cat1
				// fixtures.
				Body.LinearDamping = 0.1f;
				Body.Mass = mass;
				bodyAvoider = Body.CreateFixture( new FarseerPhysics.Collision.Shapes.CircleShape( radius, 0 ), info );
				bodyAvoider.CollisionCategories = FarseerPhysics.Dynamics.Category.Cat4 | FarseerPhysics.Dynamics.Category.Cat5;
				// Excluding Cat1 keeps this fixture from touching blocker fixtures; IgnoreCCDWith
				// All skips continuous collision for it.
				bodyAvoider.CollidesWith = ~FarseerPhysics.Dynamics.Category.Cat1;
				bodyAvoider.IgnoreCCDWith = FarseerPhysics.Dynamics.Category.All;
				bodyAvoider.BeforeCollision = OnBeforeCollision;
				
				friendAvoider = Body.CreateFixture( new FarseerPhysics.Collision.Shapes.CircleShape( radius, 0 ), info );
				friendAvoider.IsSensor = true;

				var blocker = Body.CreateFixture( new FarseerPhysics.Collision.Shapes.CircleShape( 0.001f, 0 ), info );
				blocker.CollisionCategories = FarseerPhysics.Dynamics.Category.Cat1;
				blocker.CollidesWith = FarseerPhysics.Dynamics.Category.Cat1;
				blocker.IgnoreCCDWith = ~FarseerPhysics.Dynamics.Category.Cat1;
			}

			// Shares info with Body, so GetMainBody on this body returns Body and IsFriendOrFoe
			// returns true for it.
			friendOrFoeBody = FarseerPhysics.Factories.BodyFactory.CreateBody( physicsWorld, position, 0, FarseerPhysics.Dynamics.BodyType.Kinematic, info );
			friendOrFoeAvoider = friendOrFoeBody.CreateFixture( new FarseerPhysics.Collision.Shapes.CircleShape( radius * 0.5f, 0 ), info );
			friendOrFoeAvoider.CollisionCategories = FarseerPhysics.Dynamics.Category.Cat4 | FarseerPhysics.Dynamics.Category.Cat5;
			friendOrFoeAvoider.CollidesWith = ~FarseerPhysics.Dynamics.Category.Cat1;
			friendOrFoeAvoider.IgnoreCCDWith = FarseerPhysics.Dynamics.Category.All;
			// Same filter as on bodyAvoider, but this fixture is on the friend-or-foe side, so the
			// callback receives it directly as fixtureA.
			friendOrFoeAvoider.BeforeCollision = OnFriendOrFoeCollision;

			// Handlers are registered only when isNewCreated is true, so a later call with false
			// adds no duplicates.
			if( isNewCreated )
			{
				Disabled.OnActivated.Register( DoEnableFalse );
				Disabled.OnDeactivated.Register( DoEnableTrue );
				PassThroughEnemy.OnActivated.Register( DoPassThroughEnemyTrue );
				PassThroughEnemy.OnDeactivated.Register( DoPassThroughEnemyFalse );

				if( !isEvil )
				{
					location.OnTeleport.Register0( OnTeleport );
					location.OnHeadingTeleport.Register0( OnTeleport );
				}
				if( deactivateWhenDied && Entity.Combat != null )
				{
					Entity.Combat.Died.Register0(OnDied);
					Entity.Combat.Revived.Register0(OnRevived);
					// An entity created dead is disabled at once, since its Died event has already
					// passed.
					if( !Entity.Combat.Alive )
						OnDied();
				}

				var mover = Entity.Cmp<Mover>();
				if( mover != null )
				{
					mover.Immobilized.OnActivated.Register0( OnImmobilizedChanged );
					mover.Immobilized.OnDeactivated.Register0( OnImmobilizedChanged );
					// Hold mirrors Immobilized, so an entity that starts immobilized needs its
					// first increment here.
					if( mover.Immobilized )
						Hold.Increment();
				}
			}

			// Newly built bodies start enabled, so a Disabled state already set, by the death
			// check above or a persisted count, is applied to them here.
			if( Disabled )
				DoEnable( false );
		}

		private bool OnBeforeCollision( FarseerPhysics.Dynamics.Fixture fixtureA, FarseerPhysics.Dynamics.Fixture fixtureB )
		{
			// Contact between two main-body avoiders is always ignored; only contact with a
			// friend-or-foe body is checked, with the arguments swapped so fixtureA is that
			// friend-or-foe fixture.
			if( !fixtureB.Body.IsFriendOrFoe() ) //b is not friend or foe -> friendOrFoeBody
				return false;
			return OnFriendOrFoeCollision( fixtureB, fixtureA );
		}
		
		/// <summary>
		/// The two sides block each other only when fixtureB sits on a non-static main body of
		/// another entity, neither side passes through enemies, both entities are valid and their
		/// owners differ.
		/// </summary>
		private bool OnFriendOrFoeCollision( FarseerPhysics.Dynamics.Fixture fixtureA, FarseerPhysics.Dynamics.Fixture fixtureB )
		{
			if( fixtureB.Body.IsStatic )
				return false;
			if( fixtureB.Body == fixtureA.GetMainBody() )
				return false;

			bool bIsFriendOrFoe = fixtureB.Body.IsFriendOrFoe();
			if( bIsFriendOrFoe )
				return false;

			var my = fixtureA.GetFarseerBody();
			if( my != null )
			{
				if( my.PassThroughEnemy )
					return false;
			}
			var other = fixtureB.GetFarseerBody();
			if( other != null )
			{
				if( other.PassThroughEnemy )
					return false;
			}
			var myEntity = fixtureA.GetEntity();
			var otherEntity = fixtureB.GetEntity();

			if( !myEntity.IsValid() || !otherEntity.IsValid() )
				return false;

			return myEntity.Owner != otherEntity.Owner;
		}

		private void OnImmobilizedChanged()
		{
			// Called on both transitions, so it rereads Immobilized and moves Hold by one in the
			// matching direction.
			if( Entity.Cmp<Mover>().Immobilized )
				Hold.Increment();
			else
				Hold.Decrement();
		}

		private void DoPassThroughEnemyFalse()
		{
			DoPassThroughEnemy( false );
			
		}

		private void DoPassThroughEnemyTrue()
		{
			DoPassThroughEnemy(true);
		}

		private void DoPassThroughEnemy( bool value )
		{
			// friendOrFoeBody is null after Dispose; the body stays off while Disabled even when
			// pass-through ends.
			if( friendOrFoeBody != null )
				friendOrFoeBody.Enabled = !value && !Disabled;
		}

		private void DoEnableFalse()
		{
			DoEnable( false );
		}

		private void DoEnableTrue()
		{
			DoEnable( true );
		}

		private void DoEnable( bool enabled )
		{
			Body.Enabled = enabled;
			// The friend-or-foe body only comes back if PassThroughEnemy is not set.
			if( friendOrFoeBody != null )
				friendOrFoeBody.Enabled = enabled && !PassThroughEnemy;
			// Enabling resets the body transform from the current Location through OnTeleport.
			if( enabled )
				OnTeleport();
		}

		private void OnTeleport()
		{
			PosHead ph = location.location; //we need a struct copy here.
			// A NaN position or heading is reported and skipped rather than written into the
			// physics body.
			if (float.IsNaN(ph.Position.X) || float.IsNaN(ph.Position.Z) || float.IsNaN(ph.Heading.Angle) )
			{
				LoggingBase<IComponent>.Fail(this, "FarseerWorld.OnTeleport has NaN input");
				return;
			}
			// Heading degrees are negated and converted to radians, matching the Heading setter.
			Body.SetTransform( ph.Position.ToV2(), -ph.Heading.Angle*0.01745329f );
		}

		/// <summary>
		/// Steers the main body toward velocity with a force sized to close the gap in one AI step,
		/// F = (desired - current) * mass / DeltaTime; for example, mass 60, desired X 5, current X
		/// 3 and DeltaTime 0.1 give 2 * 60 / 0.1 = 1200 along X. Rotation is skipped for a
		/// near-zero velocity.
		/// </summary>
		public void SetVelocity( Pos velocity, bool rotateForward, bool adjustRotation )
		{
			velocity = velocity.GetClamped( 50f );
			lastDesiredSpeed = velocity.Length;
			Body.ApplyForce( ( velocity.ToV2() - Body.LinearVelocity ) * mass/AI.DeltaTime );
			if( adjustRotation && !velocity.AlmostEquals( Pos.Zero, 0.0001f ) )
			{
				Body.Rotation = -velocity.ToHeading().Angle*0.01745329f;
				if( !rotateForward )
				{
					// Adds pi, a half turn, so the body faces away from its movement.
					Body.Rotation += 3.1415923f;
				}
			}
		}

		/// <summary>
		/// Disposes both bodies and nulls their references; code using friendOrFoeBody checks it
		/// for null.
		/// </summary>
		public void Dispose()
		{
			if( Body != null )
				Body.Dispose();
			Body = null;

			bodyAvoider = null;
			if( friendOrFoeBody != null )
				friendOrFoeBody.Dispose();
			friendOrFoeBody = null;
			friendOrFoeAvoider = null;
		}

		/// <summary>
		/// Separates overlapping units of the same owner. fixtureA must be this entity's sensor on
		/// a dynamic body and fixtureB must belong to another FarseerBody. Hold must be clear and
		/// neither unit may be on a door tile. The force grows with the square of the overlap and
		/// scales with pushFactor and the other body's mass.
		/// </summary>
		internal void HandlePossiblePush(FarseerPhysics.Dynamics.Fixture fixtureA, FarseerPhysics.Dynamics.Fixture fixtureB)
		{
			if( Hold )
				return;
			if(!fixtureA.IsSensor )
				return;
			if(fixtureA.Body.BodyType!= FarseerPhysics.Dynamics.BodyType.Dynamic )
				return;
			var other = fixtureB.GetFarseerBody();
			if( other==null)
				return;
			var otherE = other.Entity;
			if(Entity.Owner!=otherE.Owner)
				return;

			if( DoorManager.Instance.GetDoor( Body.Position.ToPos().ToTile() ) != null || DoorManager.Instance.GetDoor( otherE.Location.Tile ) != null)
				return;
			
			var otherBody = other.Body;
			Vector2 diff = Body.Position - otherBody.Position;
			// Two units on the exact same spot get a tiny random offset so there is a direction to
			// push in.
			if( diff == Vector2.Zero )
				diff = new Vector2(RandomUtil.NextFloat(-0.01f, 0.01f), RandomUtil.NextFloat(-0.01f, 0.01f));
			diff = diff.RotateRad( 0.39269912f );
				//hack: rotate info direction by 22.5 degrees to fix bouncing issue where agendum objects nearly match each other.
			var diffLength = diff.Length();
			// Overlap depth; rotation keeps the length, so diffLength is the true center distance,
			// and radii 1 and 1 at distance 1.5 give colDist 0.5.
			var colDist = fixtureA.Shape.Radius + fixtureB.Shape.Radius - diffLength;
			if( colDist <= 0 )
				return;

			// While pushing continues from this or the previous frame, the factor is
			// current/desired speed clamped to [0, 1], squared, and zeroed below 0.2. Desired 4
			// and current 2 give 0.25, while current 1.6 gives 0.16 and so 0. Once zero, it can
			// only rise again 0.5 s after the last zero reading.
			if( lastPushFrame >= AI.FrameCount -1 && lastDesiredSpeed > 0 )
			{
				float currentSpeed = Body.LinearVelocity.Length();
				float newPushFactor = ( currentSpeed/lastDesiredSpeed ).Clamp01();
				newPushFactor = newPushFactor*newPushFactor;
				if( newPushFactor < 0.2f )
					newPushFactor = 0;
				if( newPushFactor == 0 )
					pushDeactivatedTime = AI.Time;
				if( pushFactor != 0 || newPushFactor == 0 || AI.Time > pushDeactivatedTime+0.5f )
				{
					pushFactor = newPushFactor;
				}
			}
			else
			{
				// A fresh push, or one with no desired speed, starts at full strength and clears
				// the cooldown.
				pushFactor = 1;
				pushDeactivatedTime = 0;
			}
			
			lastPushFrame = AI.FrameCount;
			if( pushFactor == 0 )
				return;
			
			// Unit direction times pushFactor times overlap squared times 200; with colDist 0.5,
			// pushFactor 1 and other mass 60 the force magnitude is 0.25 * 200 * 60 = 3000.
			diff = ( diff / diffLength*pushFactor )*colDist*colDist*200;
			Body.ApplyForce( diff*otherBody.Mass );
		}

		/// <summary>
		/// Holds one tagged PassThroughEnemy increment while a non-human-owned entity is moving and
		/// releases it otherwise; the flag keeps repeated calls from stacking.
		/// </summary>
		public void UpdatePassThroughEnemyBecauseAiMovement( bool isMoving )
		{
			if( !Entity.Owner.IsHuman() && isMoving )
			{
				if( !setPassThroughEnemyBecauseAiMovement )
				{
					setPassThroughEnemyBecauseAiMovement = true;
					PassThroughEnemy.Increment( "PassThroughEnemyBecauseAiMovement" );
				}
			}
			else
			{
				if( setPassThroughEnemyBecauseAiMovement )
				{
					setPassThroughEnemyBecauseAiMovement = false;
					PassThroughEnemy.Decrement( "PassThroughEnemyBecauseAiMovement" );
				}
			}
		}
	}
}
