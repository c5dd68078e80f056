using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// A flying projectile: moves each frame towards its target, a moving Location or else a fixed
	/// position, and is destroyed on arrival. The client shows the flight and the impact effect.
	/// </summary>
	[EvilRequireComponent(typeof(Location))]
	public class Projectile : IComponent, IComponentUpdate, IValidatableObject
	{
		[Persist, Synch, AllowNull, Hidden]
		private Location targetLocation;

		[Persist, Synch, Hidden]
		private Pos targetPosition;

		[Persist, Synch, Description("Flight speed in units per second.")]
		private float speed = 10f;

		[Persist, Synch]
		private ProjectileEffects effectOnImpact;

		public Entity Entity { get; private set; }

		public Location TargetLocation
		{
			get { return targetLocation; }
			set { ServerUtils.Set(this, 40715, ref targetLocation, value); }
		}

		public Pos TargetPosition
		{
			get { return targetPosition; }
			set { ServerUtils.Set(this, 39039, ref targetPosition, value); }
		}

		public float Speed
		{
			get { return speed; }
			set { ServerUtils.Set(this, 14338, ref speed, value); }
		}

		public ProjectileEffects EffectOnImpact
		{
			get { return effectOnImpact; }
			set { ServerUtils.Set(this, 23387, ref effectOnImpact, value); }
		}

		Pos Target
		{
			get { return targetLocation.IsValid() ? targetLocation.Position : targetPosition; }
		}

		public void Update()
		{
			Pos position = Entity.Location.Position;
			Pos toTarget = Target - position;
			float distance = Pos.Distance(position, Target);
			float step = speed * AI.DeltaTime;
			if (distance <= step)
			{
				Entity.Location.Position = Target;
				World.Destroy(Entity);
				return;
			}
			Entity.Location.location = new PosHead(position + toTarget * (step / distance), toTarget.ToHeading());
		}
	}
}
