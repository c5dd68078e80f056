using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
	/// <summary>
	/// Axis-aligned box around the sensor's position, given by its half extents; the heading is
	/// ignored.
	/// </summary>
	public class PhxAABBSensor : PhxSensor
	{
		[Persist] private Pos offset;
		[Persist] private float extentX = 1.5f;
		[Persist] private float extentZ = 1.5f;

		public PhxAABBSensor()
		{
		}

		public PhxAABBSensor(float extentX, float extentZ)
		{
			this.extentX = extentX;
			this.extentZ = extentZ;
		}

		public override Pos CenterInside
		{
			get { return Position + offset; }
		}

		public override float VisualRadius
		{
			get { return System.Math.Max(extentX, extentZ); }
		}

		public override bool Contains(Pos center, float radius)
		{
			Pos c = CenterInside;
			return System.Math.Abs(center.X - c.X) <= extentX + radius && System.Math.Abs(center.Z - c.Z) <= extentZ + radius;
		}

		public override EvilBounds Bounds
		{
			get { return new EvilBounds(CenterInside, new Pos(extentX * 2, extentZ * 2)); }
		}
	}

	/// <summary>
	/// Box turned with the sensor's heading: offset and half extents are in the sensor's own frame.
	/// </summary>
	public class PhxOBBSensor : PhxSensor
	{
		[Persist] private Pos offset;
		[Persist] private float extentX = 1.5f;
		[Persist] private float extentZ = 1.5f;

		public PhxOBBSensor()
		{
		}

		public override Pos CenterInside
		{
			get { return Location * offset; }
		}

		public override float VisualRadius
		{
			get { return System.Math.Max(extentX, extentZ); }
		}

		public override bool Contains(Pos center, float radius)
		{
			// The point in the box frame: its distance along the box's forward and right axes.
			Pos c = CenterInside;
			Pos forward = (Location * (offset + Pos.Forward)) - c;
			Pos d = center - c;
			float along = d.X * forward.X + d.Z * forward.Z;
			float across = d.X * forward.Z - d.Z * forward.X;
			return System.Math.Abs(across) <= extentX + radius && System.Math.Abs(along) <= extentZ + radius;
		}

		public override EvilBounds Bounds
		{
			get
			{
				float r = (float)System.Math.Sqrt(extentX * extentX + extentZ * extentZ) * 2;
				return new EvilBounds(CenterInside, new Pos(r, r));
			}
		}
	}

	/// <summary>
	/// Union of several sensors sharing this sensor's parent and location.
	/// </summary>
	public class PhxCombinedSensor : PhxSensor
	{
		[Persist, NoAllowNull] private PhxSensor[] sensors = new PhxSensor[0];

		public PhxCombinedSensor()
		{
		}

		public override void SetParent(IComponent parent)
		{
			base.SetParent(parent);
			foreach (PhxSensor sensor in sensors)
				sensor.SetParent(parent);
		}

		public override void SetLocationComponent(Location location)
		{
			base.SetLocationComponent(location);
			foreach (PhxSensor sensor in sensors)
				sensor.SetLocationComponent(location);
		}

		public override Pos CenterInside
		{
			get { return sensors.Length > 0 ? sensors[0].CenterInside : Position; }
		}

		public override float VisualRadius
		{
			get { return sensors.Length > 0 ? sensors.Max(s => s.VisualRadius) : 0f; }
		}

		public override bool Contains(Pos center, float radius)
		{
			foreach (PhxSensor sensor in sensors)
				if (sensor.Contains(center, radius))
					return true;
			return false;
		}

		public override bool Contains(PhxStimulus stimulus)
		{
			foreach (PhxSensor sensor in sensors)
				if (sensor.Contains(stimulus))
					return true;
			return false;
		}

		public override EvilBounds Bounds
		{
			get
			{
				if (sensors.Length == 0)
					return new EvilBounds(Position, Pos.Zero);
				EvilBounds b = sensors[0].Bounds;
				Pos min = b.Min, max = b.Max;
				foreach (PhxSensor sensor in sensors.Skip(1))
				{
					EvilBounds o = sensor.Bounds;
					min = new Pos(System.Math.Min(min.X, o.Min.X), System.Math.Min(min.Z, o.Min.Z));
					max = new Pos(System.Math.Max(max.X, o.Max.X), System.Math.Max(max.Z, o.Max.Z));
				}
				return new EvilBounds() { Min = min, Max = max };
			}
		}
	}

	/// <summary>
	/// Circle cut to an arc of the given half angle (degrees) either side of the sensor's heading.
	/// </summary>
	public class ArcSensor : PhxCircleSensor
	{
		[Persist, Description("Half opening angle in degrees; 180 is the full circle.")]
		private float arc = 90f;

		public ArcSensor()
		{
		}

		public override bool Contains(Pos center, float radius)
		{
			if (!base.Contains(center, radius))
				return false;
			if (arc >= 180f)
				return true;
			Pos origin = Location.Position;
			Pos forward = (Location * Pos.Forward) - origin;
			Pos d = center - origin;
			float length = Pos.Distance(center, origin);
			// Within the stimulus' own radius of the apex it counts as inside.
			if (length <= radius)
				return true;
			float cos = (d.X * forward.X + d.Z * forward.Z) / length;
			return cos >= (float)System.Math.Cos(arc * System.Math.PI / 180.0);
		}
	}

	/// <summary>
	/// Arc sensor that only notices enemies of its parent's entity.
	/// </summary>
	public class EnemyArcSensor : ArcSensor
	{
		public EnemyArcSensor()
		{
		}

		public override bool Contains(PhxStimulus stimulus)
		{
			if (!base.Contains(stimulus))
				return false;
			return stimulus.Entity.Combat != null && Combat.AreEnemies(Parent.Entity, stimulus.Entity);
		}
	}

	/// <summary>
	/// Circle sensor that only notices friends of its parent's entity.
	/// </summary>
	public class FriendlyCircleSensor : PhxCircleSensor
	{
		public FriendlyCircleSensor()
		{
		}

		public override bool Contains(PhxStimulus stimulus)
		{
			if (!base.Contains(stimulus))
				return false;
			return stimulus.Entity.Combat != null && Combat.AreFriends(Parent.Entity, stimulus.Entity);
		}
	}

	/// <summary>
	/// Covers the tiles of a TileArea, e.g. a room. It does not move with any location: its world
	/// is the region of the area.
	/// </summary>
	public class PhxTileAreaSensor : PhxSensor
	{
		[Persist, NoAllowNull] private TileArea tileArea;

		public PhxTileAreaSensor()
		{
		}

		public TileArea TileArea
		{
			get { return tileArea; }
			set { tileArea = value; }
		}

		public override void SetLocationComponent(Location location)
		{
			// The area decides where the sensor is; a moving location would only cost callbacks.
		}

		protected override PhxWorld GetPhxWorld()
		{
			if (!tileArea.IsValid() || tileArea.Count == 0)
				return null;
			Region r = Region.GetRegion(tileArea.SampleTile);
			return r == null ? null : r.PhxWorld;
		}

		public override Pos CenterInside
		{
			get { return tileArea.Center; }
		}

		public override float VisualRadius
		{
			get { return 0f; }
		}

		public override bool Contains(Pos center, float radius)
		{
			return tileArea.IsValid() && tileArea.Contains(center.ToTile());
		}

		public override bool Contains(PhxSensor sensor)
		{
			PhxCircleSensor circle = sensor as PhxCircleSensor;
			return Contains(circle != null ? circle.CenterInside : sensor.Position, 0);
		}

		public override EvilBounds Bounds
		{
			get
			{
				if (!tileArea.IsValid() || tileArea.Count == 0)
					return new EvilBounds(Pos.Zero, Pos.Zero);
				int minX = tileArea.Tiles.Min(t => t.X), minZ = tileArea.Tiles.Min(t => t.Z);
				int maxX = tileArea.Tiles.Max(t => t.X), maxZ = tileArea.Tiles.Max(t => t.Z);
				return new EvilBounds() { Min = new Pos(minX * Tile.SIZE, minZ * Tile.SIZE), Max = new Pos((maxX + 1) * Tile.SIZE, (maxZ + 1) * Tile.SIZE) };
			}
		}
	}
}
