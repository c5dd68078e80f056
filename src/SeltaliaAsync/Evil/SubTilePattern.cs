using System;
using System.Collections.Generic;

namespace SeltaliaAsync.Evil
{
	/// <summary>
	/// What a quarter tile holds, or, in a pattern slot, what it has to hold. In a slot the wall
	/// type, tier, room and special fields are sets of accepted values.
	/// </summary>
	[Serializable]
	public struct SubTileState : IEquatable<SubTileState>
	{
		public SubTileTypes type;
		/// <summary>
		/// Quarter turns about the up axis.
		/// </summary>
		public byte rotation;
		public WallTypeFlags wallType;
		public WallTier wallTier;
		public RoomType room;
		public SpecialFlags special;

		public bool Equals(SubTileState o)
		{
			return type == o.type && rotation == o.rotation && wallType == o.wallType && wallTier == o.wallTier && room == o.room && special == o.special;
		}
	}

	/// <summary>
	/// One quarter tile of a pattern, at an offset in quarter tiles from the pattern origin.
	/// A restriction-only slot has to match but gets no mesh.
	/// </summary>
	[Serializable]
	public struct SubTileSlot : IEquatable<SubTileSlot>
	{
		public sbyte offsetX, offsetY;
		public bool isRestrictionOnly;
		public SubTileState state;

		public bool Equals(SubTileSlot o)
		{
			return offsetX == o.offsetX && offsetY == o.offsetY && isRestrictionOnly == o.isRestrictionOnly && state.Equals(o.state);
		}
	}

	/// <summary>
	/// The slot is only placed when the pattern named depends covers the area from/on.
	/// </summary>
	[Serializable]
	public struct SubTileDep : IEquatable<SubTileDep>
	{
		public sbyte fromX, fromY;
		public sbyte onX, onY;
		public string depends;

		public bool Equals(SubTileDep o)
		{
			return fromX == o.fromX && fromY == o.fromY && onX == o.onX && onY == o.onY && depends == o.depends;
		}
	}

	/// <summary>
	/// The reverse of a dependency: placing the slot offers the pattern named offers at from,
	/// scaled by to.
	/// </summary>
	[Serializable]
	public struct SubTileOffer : IEquatable<SubTileOffer>
	{
		public sbyte fromX, fromY;
		public sbyte toX, toY;
		public string offers;

		public bool Equals(SubTileOffer o)
		{
			return fromX == o.fromX && fromY == o.fromY && toX == o.toX && toY == o.toY && offers == o.offers;
		}
	}

	/// <summary>
	/// Immutable value form of a sub tile pattern: the slots it fills plus its dependencies and
	/// offers. Two patterns are equal when all of these match.
	/// </summary>
	public class SubTilePattern : IEquatable<SubTilePattern>
	{
		readonly SubTileSlot[] slots;
		readonly SubTileDep[] deps;
		readonly SubTileOffer[] offers;

		public bool randomRotation;
		public Pos rotationCenter;

		public SubTilePattern(List<SubTileSlot> slots, List<SubTileDep> deps, List<SubTileOffer> offers)
		{
			this.slots = slots.ToArray();
			this.deps = deps.ToArray();
			this.offers = offers.ToArray();
		}

		public int SubTileCount
		{
			get { return slots.Length; }
		}

		public SubTileSlot GetSubTileSlot(int index)
		{
			return slots[index];
		}

		public bool HasFilledSlotsOfType(SubTileTypes type)
		{
			foreach (var slot in slots)
			{
				if (!slot.isRestrictionOnly && slot.state.type == type) return true;
			}
			return false;
		}

		static bool SameItems<T>(T[] a, T[] b) where T : IEquatable<T>
		{
			if (a.Length != b.Length) return false;
			for (int i = 0; i < a.Length; i++)
			{
				if (!a[i].Equals(b[i])) return false;
			}
			return true;
		}

		public bool Equals(SubTilePattern other)
		{
			if (ReferenceEquals(other, null)) return false;
			return randomRotation == other.randomRotation && SameItems(slots, other.slots) && SameItems(deps, other.deps) && SameItems(offers, other.offers);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as SubTilePattern);
		}

		public override int GetHashCode()
		{
			return slots.Length * 31 + deps.Length * 7 + offers.Length;
		}
	}

	public struct TileSetOptions
	{
		/// <summary>
		/// Chance that a spot gets no variation at all.
		/// </summary>
		public float nullChance;
		/// <summary>
		/// Longest dependency chain followed, in tiles.
		/// </summary>
		public float maxDepLength;
	}

	/// <summary>
	/// All variations of one pattern, by LOD and variation index.
	/// </summary>
	public class PatternVariations
	{
		public SubTilePattern pattern;
		public float patternWeight = 1;
		public PredefinedVariation[,] variations;
	}

	/// <summary>
	/// The baked look of one variation: its meshes and Unity objects plus the point lights.
	/// </summary>
	public struct PredefinedVariation
	{
		public MeshBaking.MeshAndUnityRefs visualData;
		public TilingPointLight[] lights;
		public float sizeVariation;
		public float variationWeight;
		public string csvTags;

		public bool IsNull()
		{
			return visualData == null && lights == null;
		}

		/// <summary>
		/// A copy with its own visual data, so clearing geometries or refs on it leaves this one
		/// untouched.
		/// </summary>
		public PredefinedVariation Clone()
		{
			var copy = this;
			if (visualData != null)
			{
				copy.visualData = visualData.Clone();
			}
			return copy;
		}
	}

	/// <summary>
	/// The thread-safe form of a tile set: the tile and the decoration pools.
	/// </summary>
	public class AsyncTileSet
	{
		public class Pool
		{
			public PatternVariations[] variations;
			public TileSetOptions options;
		}

		public readonly Pool tileVariations = new Pool();
		public readonly Pool tileDecorations = new Pool();
	}
}
