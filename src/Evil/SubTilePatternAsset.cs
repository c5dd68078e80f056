namespace Seltalia.Evil
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Seltalia.Client;
    using SeltaliaAsync.Evil;

    using UnityEngine;

    using Object = UnityEngine.Object;

    /// <summary>
    /// A separate piece of a subtile that cannot be divided (at least, currently not divided).
    /// </summary>
    [Serializable]
    public class SubTileSlotEditable
    {
        public int offsetX, offsetY;
        public bool isRestrictionOnly;
        public SubTileTypes type;
        public int quarter;

        [Obsolete("Use wallTypeFlags instead")]
        [SerializeField, HideInInspector]
        public WallType wallType;

        [EnumFlags]
        public WallTypeFlags wallTypeFlags;

        [EnumFlags]
        public WallTier wallTier = WallTier.None;

        [EnumFlags]
        public RoomType room;

        [EnumFlags]
        public SpecialFlags special;

        [HideInInspector]
        public int tier = 0;

        public SubTileSlotEditable()
        {
        }

        public SubTileSlot AsValueType()
        {
            // One-time migration from the legacy tier number: 0 means every tier, and n means the
            // bit 1<<(n-1). Setting tier to -1 marks it done, and it mutates this serialized
            // object.
            if (tier != -1)
            {
                if (tier == 0)
                {
                    wallTier = ~WallTier.None;
                }
                else
                {
                    wallTier = (WallTier)(1 << (tier - 1));
                }

                tier = -1;
            }

            // Offsets are truncated to sbyte, so values outside -128 to 127 wrap around.
            return new SubTileSlot()
            {
                offsetX = (sbyte)offsetX,
                offsetY = (sbyte)offsetY,
                isRestrictionOnly = isRestrictionOnly,
                state = new SubTileState()
                {
                    type = type,
                    rotation = (byte)quarter,
                    wallType = this.wallTypeFlags,
                    wallTier = this.wallTier,
                    room = room,
                    special = special
                }
            };
        }
    }

    /// <summary>
    /// Describes a dependency of a certain slot on all slots
    /// within the FromX/FromY area, casted relative to the slot position.
    /// </summary>
    /// <example>
    /// With a dependency of 1/-1, the slot would only be put if there is also a slot at 0/-1 from its position.
    /// </example>
    [Serializable]
    public class SubTileDepEditable
    {
        public int fromX, fromY;
        public int onX, onY;
        public string depends;

        public SubTileDepEditable()
        {

        }

        public SubTileDep AsValueType()
        {
            return new SubTileDep()
            {
                fromX = (sbyte)fromX,
                fromY = (sbyte)fromY,
                onX = (sbyte)onX,
                onY = (sbyte)onY,
                depends = depends
            };
        }
    }

    /// <summary>
    /// An offer is dependence applied the other way round - it indicates that a slot at offset x|y will put a slot
    /// at FromX/FromY cast casted by offset x|y, optionally multiplied by ToX/ToY.
    /// </summary>
    [Serializable]
    public class SubTileOfferEditable
    {
        public int fromX, fromY;
        public int toX, toY;
        public string offers;

        public SubTileOfferEditable()
        {

        }

        public SubTileOffer AsValueType()
        {
            return new SubTileOffer()
            {
                fromX = (sbyte)fromX,
                fromY = (sbyte)fromY,
                toX = (sbyte)toX,
                toY = (sbyte)toY,
                offers = offers
            };
        }
    }

    /// <summary>
    /// Groups together multiple sub tile slots at predefined offsets into what is called a pattern in generation.
    /// </summary>
    /// <seealso cref="SubTileSlotEditable"/>
    public class SubTilePatternAsset : ScriptableObject
    {
        public const string AUTOPATTERNS_DIRECTORY = "Assets/Terrain/Dungeon/Patterns/auto/";

        public string patternName;
        public float defaultWeight = 1.0f;
        public Vector3 rotationCenter = Vector3.zero;
        public List<SubTileSlotEditable> multiTypes = new List<SubTileSlotEditable>();
        public List<SubTileDepEditable> deps = new List<SubTileDepEditable>();
        public List<SubTileOfferEditable> offers = new List<SubTileOfferEditable>();

        public bool randomRotation;

        [NonSerialized]
        public SubTilePattern asyncPattern;

        [HideInInspector, SerializeField]
        bool wasUpgraded = false;

        void OnValidate()
        {
            // Falls back to the asset name so each pattern has a name.
            if (string.IsNullOrEmpty(patternName))
            {
                patternName = name;
            }

            Upgrade();
        }

        void Upgrade()
        {
            // Converts the obsolete wallType into flags only once. After wasUpgraded is set, edits
            // to wallType are ignored.
            if (!wasUpgraded)
            {
                for (var i = 0; i < multiTypes.Count; i++)
                {
#pragma warning disable 0618
                    multiTypes[i].wallTypeFlags = multiTypes[i].wallType.ToFlags();
#pragma warning restore 0618
                }
                wasUpgraded = true;
            }
        }

        public void OnDefinitionChanged()
        {
            Prepare();
        }

        /// <summary>
        /// Rebuilds the immutable value-type pattern from the editable lists. asyncPattern is not
        /// serialized, so this must run after loading and after each edit.
        /// </summary>
        public void Prepare()
        {
            Upgrade();

            var sts = multiTypes.Select(e => e.AsValueType()).ToList();
            var ds = deps.Select(e => e.AsValueType()).ToList();
            var os = offers.Select(e => e.AsValueType()).ToList();
            asyncPattern = new SubTilePattern(sts, ds, os);
            asyncPattern.randomRotation = randomRotation;
            asyncPattern.rotationCenter = rotationCenter.ToPos();
        }
    }
}
