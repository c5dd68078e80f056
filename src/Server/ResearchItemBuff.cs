/*
 * Adds levels to a ProducedResearchItem, each with a tier, a buff strength, research points and a
 * cost. Completing a level replaces the entity's child Buff with one of that level's strength.
 * Level counts finished levels and maxLevel how many exist; the next level's tier and cost then
 * drive the item. Without withLevels or a level list, the item has a single level with strength 0.
 */
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(ProducedResearchItem))]
    public class ResearchItemBuff : IComponent, IComponentCreationCallback, Seltalia.Shared.IValidatableObject
    {
        public struct LevelInfo
        {
            public int Tier;
            public float Strength;
            public float Points;
            public LevelBuildCost Costs;
        }

        public struct LevelBuildCost
        {
            public float Gold;
            public float Mana;
            public float WorkshopPoints;
        }

        [PersistAttribute, HiddenIf("WithLevels", "False"), SynchAttribute]
        List<LevelInfo> levels;

        /// <summary>
        /// With three levels, Level runs from 0 to 3, and levels[Level] is the next level to
        /// research.
        /// </summary>
        [SynchAttribute, PersistAttribute, Hidden, DescriptionAttribute("Last level that is already researched, so =0 means 'nothing is researched yet'")]
        int level;

        /// <summary>
        /// Stays -1 until OnEndCreate sets it on new creation.
        /// </summary>
        [ConstantAttribute, PersistAttribute, Hidden, SynchAttribute]
        public int maxLevel = -1;

        [PersistAttribute]
        bool withLevels;

        public ResearchItemBuff()
        {
        }

        public Entity Entity { get; private set; }

        public int Level
        {
            get { return level; }
            set { ServerUtils.Set(this, 51223, ref level, value); }
        }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                // Example: withLevels with three entries gives 3. No list gives 1, and an empty
                // list gives 0, which is raised to 1.
                this.maxLevel = withLevels && levels != null ? levels.Count : 1;
                if (maxLevel == 0) maxLevel = 1;

                LoggingBase<IComponent>.Assert(this, Level == 0, "Cannot already start a map with higher level = {0} (not implemented). Tell Dana.", Level);

                // The first level's tier and points seed the item, so its first research matches
                // level one.
                if (withLevels && levels != null && levels.Count > 0)
                {
                    ProducedResearchItem item = Entity.Cmp<ProducedResearchItem>();
                    item.Tier = levels[0].Tier;
                    item.Points = levels[0].Points;
                }
            }
        }

        /// <summary>
        /// Returns false only when every level is done; otherwise it advances Level and applies it.
        /// </summary>
        public bool FinishResearchLevel()
        {
            if (Level >= maxLevel) return false;

            Level++;

            return SetResearchLevel(Level);
        }

        public void AutoResearchBelowTier(int tier)
        {
            if (withLevels)
            {
                // Counts the leading levels below tier. Example: tiers 1, 2, 3 with tier 3 give
                // Level 2, because the loop stops at the third level.
                int temp = 0;
                for (int i = 0; i < levels.Count; i++)
                {
                    if (levels[i].Tier >= tier) break;
                    temp = i + 1;
                }
                Level = temp;
            }
            else
            {
                Level = 1;
            }

            SetResearchLevel(Level);
        }

        /// <summary>
        /// The parameter level shadows the field, and callers pass Level. The old child Buff is
        /// destroyed and a new one is made from the template's Buff child, cast by this entity.
        /// </summary>
        public bool SetResearchLevel(int level)
        {
            Buff buff = Entity.Child<Buff>("Buff");
            if (buff != null) World.Destroy(buff);

            var ec = Entity.BeginCreateChild(Entity.Template.Child("Buff"), false);
            buff = ec.Cmp<Buff>();
            buff.Caster = Entity;

            float strength;
            // Levels are 1-based here, so level 1 reads levels[0].
            if (withLevels && levels != null && level <= levels.Count)
            {
                LevelInfo levelInfo = levels[level - 1];
                strength = levelInfo.Strength;
            }
            else
            {
                strength = 0;
            }

            buff.Strength = strength;

            World.EndCreate(buff.Entity);

            var item = Entity.Cmp<ResearchItem>();

            // Reaching maxLevel marks the item researched. Otherwise the item leaves research so
            // it can be clicked again, and its Tier becomes the next level's tier, levels[level].
            if (level == maxLevel)
            {
                item.IsResearched = true;
            }
            else
            {
                item.InResearch = false;
                if (withLevels && levels != null && level <= levels.Count)
                {
                    item.Tier = levels[level].Tier;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the next level's cost, levels[Level]. Past the list or without levels it returns
        /// the BuildCost component's values, or all zeros when there is no BuildCost.
        /// </summary>
        public LevelBuildCost GetBuildCost()
        {
            if (withLevels && levels != null && Level < levels.Count)
            {
                LevelInfo info = levels[Level];
                return info.Costs;
            }

            BuildCost cost = Entity.Cmp<BuildCost>();
            if (cost == null) return default(LevelBuildCost);
            return cost.GetAsStruct();
        }

        /// <summary>
        /// Uses the same next-level rule as GetBuildCost. Each currency is checked only when its
        /// cost is above zero, in the order gold, workshop points, mana, and the first shortfall is
        /// returned.
        /// </summary>
        public LocaContext CheckBuildCost()
        {
            if (withLevels && levels != null && Level < levels.Count)
            {
                OwnerEn owner = Entity.Owner;
                LevelBuildCost cost = levels[Level].Costs;

                if (cost.Gold > 0 && cost.Gold > CurrencyManager<TreasureManager, Treasury>.GetInstance(owner).Current) return Loca.not_enough_gold;
                if (cost.WorkshopPoints > 0 && cost.WorkshopPoints > CurrencyManager<WorkshopManager, Workshop>.GetInstance(owner).Toolboxes)
                {
                    // The workshop shortfall message depends on the owner's faction. An unlisted
                    // faction is logged and yields LocaContext.Null, which callers read as no
                    // error.
                    switch (ManagerComponent<PlayerStats>.GetInstance(owner, true).CurrentFaction)
                    {
                        case PlayerFaction.Demon: return Loca.not_enough_spidereggs;
                        case PlayerFaction.Horde: return Loca.not_enough_workshop_points;
                        case PlayerFaction.Undead: return Loca.not_enough_pottery;
                        default:
                            LoggingBase<IComponent>.Fail("Missing faction '{0}'", ManagerComponent<PlayerStats>.GetInstance(owner, true).CurrentFaction);
                            return LocaContext.Null;
                    }
                }

                if (cost.Mana > 0 && cost.Mana > CurrencyManager<SpellManager, Library>.GetInstance(owner).Mana) return Loca.not_enough_mana;
            }
            else
            {
                BuildCost cost = Entity.Cmp<BuildCost>();
                if (cost != null) return cost.CanBuild();
            }

            return LocaContext.Null;
        }
    }
}
