/*
 * Per-owner registry of ring-menu items and research state. On first creation, OnEndCreate walks
 * every named template that has a RingMenuItem. It keeps those for the player's faction, for Any
 * or for a forced faction, reuses an existing item entity or creates one, hooks research
 * completion and records auto-researched items. On every creation it then builds the item list and
 * marks each template in alreadyResearched as researched. The blacklist and alreadyResearched
 * lists are persisted and synchronized, and their Modify methods push changes through the dirty
 * helpers.
 */
using System.Linq;
using System.Collections.Generic;
using Seltalia.Shared;
using System;

namespace Seltalia.Server 
{
    public class RingMenuManager : ManagerComponent<RingMenuManager>, IComponentCreationCallback, IComponentPriorized
    {
        [NonSerialized]
        [Synch]
        private List<RingMenuItem> items;

        [EvilRequireComponent(typeof(RingMenuItem))]
        [Synch]
        [Persist]
        [NoSceneTemplates]
        private List<EntityTemplate> blacklist = new List<EntityTemplate>();

        [EvilRequireComponent(typeof(ResearchItem))]
        [Synch]
        [Persist]
        [NoSceneTemplates]
        private List<EntityTemplate> alreadyResearched = new List<EntityTemplate>();

        [Hidden]
        [Persist]
        private List<PlayerFaction> forceCreateFactions = new List<PlayerFaction>();

        public IEnumerable<RingMenuItem> Items {
            get { return items; }
        }

        public EventRegistrar<Action<EntityTemplate>, EntityTemplate> OnResearchFinished {
            get { return new EventRegistrar<Action<EntityTemplate>, EntityTemplate>(this, "OnResearchFinished"); }
        }

        public EventRegistrar<Action<EntityTemplate, bool>, EntityTemplate, bool> OnItemBlacklisted {
            get { return new EventRegistrar<Action<EntityTemplate, bool>, EntityTemplate, bool>(this, "OnItemBlacklisted"); }
        }
        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                PlayerFaction playerFaction = ManagerComponent<PlayerStats>.GetInstance(Entity.Owner).CurrentFaction;
                ThroneRoom throneRoom = ThroneRoom.GetInstance(Entity.Owner);
                int throneRoomLevel = throneRoom == null ? 0 : throneRoom.Tier;

                LoggingBase<IComponent>.Assert(alreadyResearched != null);
                // Recreated if null, so the Add calls below and the researched pass further down
                // always have a list.
                if (alreadyResearched == null)
                {
                    alreadyResearched = new List<EntityTemplate>();
                }

                // Item entities this owner already has, matched by template below so that none is
                // created twice.
                var existingItems = World.CmpList<RingMenuItem>(Entity.Owner).ToArray();

                foreach(EntityTemplate template in EntityFactory.Instance.NamedTemplates)
                {
                    if(template == null || template.IsAbstract)
                    {
                        continue;
                    }

                    IComponentTemplate cmpItem = template.Cmp<RingMenuItem>();
                    if(cmpItem == null)
                    {
                        continue;
                    }

                    PlayerFaction itemFaction = cmpItem.GetDefaultValue<PlayerFaction>("Faction");
                    // A template of another faction is skipped unless that faction is in
                    // forceCreateFactions. Items for Any always pass.
                    if(itemFaction != PlayerFaction.Any && itemFaction != playerFaction && (forceCreateFactions == null || !forceCreateFactions.Contains(itemFaction)))
                    {
                        continue;
                    }

                    LoggingBase<IComponent>.Assert(this, template != null, "Contains a null-RingMenuItem");
                    RingMenuItem item = existingItems.FirstOrDefault(r => r.Entity.TemplateNonScene == template);
                    if(item == null)
                    {
                        // Created from the manager's entity with BeginCreate and finished right
                        // away with EndCreate, so its RingMenuItem can be read on the next line.
                        var entity = Entity.BeginCreate(template);
                        World.EndCreate(entity);
                        item = entity.Cmp<RingMenuItem>();
                    }

                    ResearchItem ri = item.Entity.Cmp<ResearchItem>();
                    if(ri != null)
                    {
                        ri.OnResearched.Register(ResearchFinished);
                        // Blacklisted templates are never auto-researched. Other templates are
                        // when AutoResearchBelowTier holds for the current throne-room level.
                        if(!blacklist.Contains(template) && ri.AutoResearchBelowTier(throneRoomLevel))
                        {
                            alreadyResearched.Add(template);
                        }
                    }
                }
            }

            // items is not serialized, so it is rebuilt from the world on every creation, after
            // any new item entities exist.
            if(items == null)
            {
                items = World.CmpList<RingMenuItem>(Entity.Owner).ToList();
            }

            if (alreadyResearched != null)
            {
                foreach (EntityTemplate template in alreadyResearched)
                {
                    // Templates whose item is missing or is not a ResearchItem are skipped, and
                    // items already researched are left as they are.
                    ResearchItem item = GetItem(template) as ResearchItem;
                    if (item != null && !item.IsResearched)
                    {
                        item.IsResearched = true;
                    }
                }
            }
        }

        public RingMenuItem GetItem(EntityTemplate template)
        {
            if (items == null)
            {
                return null;
            }
            // Linear search by non-scene template. Returns null when items is not built yet or
            // when no item matches.
            return items.FirstOrDefault(r=> r.Entity.TemplateNonScene == template);
        }

        public bool IsBlacklisted(EntityTemplate template)
        {
            return blacklist.Contains(template);
        }

        public bool IsTierUpgradeBlacklisted(int tier)
        {
            for(int i = 0; i < blacklist.Count; i++)
            {
                IComponentTemplate cmp = blacklist[i].Cmp<TierUpgradeItem>();
                // A tier upgrade counts as blacklisted when any blacklisted template's
                // TierUpgradeItem default UpgradeToTier equals the given tier.
                if (cmp != null && cmp.GetDefaultValue<int>("UpgradeToTier") == tier)
                {
                    return true;
                }
            }
            return false;
        }

        public void ModifyBlacklist(EntityTemplate template, bool add)
        {
            // changed is false for a duplicate add or for removing a missing template, and then
            // nothing is synchronized or raised.
            bool changed = add ? blacklist.AddUniqueRef(template) : blacklist.Remove(template);
            if(changed)
            {
                Dirty_RingMenuManager.Blacklist(this, blacklist);
                OnItemBlacklisted.Raise(template, add);
            }
        }

        public void ModifyAlreadyResearched(EntityTemplate template, bool add)
        {
            bool changed = add ? alreadyResearched.AddUniqueRef(template) : alreadyResearched.Remove(template);
            // The research flag is set even when the list did not change, which requires the
            // template to have an item with a ResearchItem.
            GetItem(template).Entity.Cmp<ResearchItem>().IsResearched = add;

            if (changed)
            {
                Dirty_RingMenuManager.AlreadyResearched(this, alreadyResearched);
            }
        }

        private void ResearchFinished(EntityTemplate template)
        {
            OnResearchFinished.Raise(template);
        }

        public static bool IsResearched(OwnerEn owner, EntityTemplate t)
        {
            if (t == null)
            {
                return false;
            }

            RingMenuManager rmm = RingMenuManager.GetInstance(owner, false);
            // Returns false instead of failing when the owner has no manager or its items are not
            // built yet.
            if(rmm == null || rmm.items == null)
            {
                return false;
            }

            ResearchItem item = rmm.GetItem(t) as ResearchItem;
            if(item == null)
            {
                return false;
            }
            return item.IsResearched;
        }

        public ComponentCreationPriority ConstructionPriority {
            get { return ComponentCreationPriority.RingMenuManager; }
        }
    }
}
