/*
 * Holds the gold, workshop point and mana cost of a buildable item, and checks, charges and
 * refunds that cost against the owner's currency managers. CanBuild and Pay each have an instance
 * form, which reads this component's fields, and a static form, which reads a template's default
 * values for a given owner. Refund scales the amounts by a configured percentage and passes them
 * to a zero-delay timed event, which turns them into loot at a position. GetAsStruct connects the
 * instance fields to the struct-based Refund and static Pay.
 */
using System;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Handles Buildcost through out all components like gimmicks and ui
    /// </summary>
    [RPCTarget()]
    public class BuildCost : IComponent
    {
        [Synch]
        [Persist]
        [Constant]
        public float Gold;
        [Synch]
        [Persist]
        [Constant]
        public int WorkshopPoints;
        [Persist]
        [Constant]
        [Synch]
        [Description("The amount of mana (mined in libraries) to build/research this item.")]
        public float Mana;
        public Entity Entity { get; private set; }

        /// <summary>
        /// return a localized error message, or an empty label when the gimmick can be build properly
        /// </summary>
        public LocaContext CanBuild()
        {
            // Checks run in the order gold, workshop points, mana, and the first shortfall found
            // is returned; a cost of zero or less is never checked.
            if (Gold > 0f && Gold > Entity.GetManager<TreasureManager>().Current)
                return Loca.not_enough_gold;
            if (WorkshopPoints > 0 && WorkshopPoints > Entity.GetManager<WorkshopManager>().Toolboxes)
            {
                // The wording depends on the owner's faction; for example, an Undead owner gets
                // the pottery message.
                switch (ManagerComponent<PlayerStats>.GetInstance(Entity.Owner).CurrentFaction)
                {
                    case PlayerFaction.Demon:
                        return Loca.not_enough_spidereggs;
                    case PlayerFaction.Horde:
                        return Loca.not_enough_workshop_points;
                    case PlayerFaction.Undead:
                        return Loca.not_enough_pottery;
                }
                // A faction with no case logs a failure and then continues to the mana check
                // instead of returning.
                Logging.Fail("Missing faction case '{0}'", ManagerComponent<PlayerStats>.GetInstance(Entity.Owner).CurrentFaction);   
            }
            if (Mana > 0f && Mana > Entity.GetManager<SpellManager>().Mana)
                return Loca.not_enough_mana;
            // A Null context means everything is affordable; otherwise the result carries the
            // message for the first currency that is short.
            return LocaContext.Null;
        }
        public static LocaContext CanBuild(OwnerEn owner, EntityTemplate template)
        {
            // A null template, an invalid owner or a template without BuildCost all count as
            // buildable.
            if (template == null || owner == OwnerEn.Invalid)
                return LocaContext.Null;
            IComponentTemplate cost = template.Cmp<BuildCost>();
            if (cost == null)
                return LocaContext.Null;
            // Values are looked up by field name as strings, so these literals must match the
            // field names Gold, WorkshopPoints and Mana.
            float gold = cost.GetDefaultValue<float>("Gold");
            if (gold > 0f && gold > CurrencyManager<TreasureManager, Treasury>.GetInstance(owner).Current)
                return Loca.not_enough_gold;
            int workshopPoints = cost.GetDefaultValue<int>("WorkshopPoints");
            Logging.Assert(workshopPoints == 0 || owner != OwnerEn.Invalid, "Only valid owners can build something with WorkshopPoint cost");
            if (workshopPoints > 0 && workshopPoints > CurrencyManager<WorkshopManager, Workshop>.GetInstance(owner).Toolboxes)
            {
                switch (ManagerComponent<PlayerStats>.GetInstance(owner).CurrentFaction)
                {
                    case PlayerFaction.Demon:
                        return Loca.not_enough_spidereggs;
                    case PlayerFaction.Horde:
                        return Loca.not_enough_workshop_points;
                    case PlayerFaction.Undead:
                        return Loca.not_enough_pottery;
                    default:
                        Logging.Fail("Missing faction case '{0}'", ManagerComponent<PlayerStats>.GetInstance(owner).CurrentFaction);
                        return LocaContext.Null;
                }
            }
            float mana = cost.GetDefaultValue<float>("Mana");
            if (mana > 0f && mana > CurrencyManager<SpellManager, Library>.GetInstance(owner).Mana)
                return Loca.not_enough_mana;
            return LocaContext.Null;
        }

        /// <summary>
        /// Convert the build cost into a plain struct
        /// </summary>
        /// <returns></returns>
        public ResearchItemBuff.LevelBuildCost GetAsStruct()
        {
            return new ResearchItemBuff.LevelBuildCost
            {
                Gold = Gold,
                Mana = Mana,
                WorkshopPoints = WorkshopPoints
            };
        }

        /// <summary>
        /// Refund build cost
        /// </summary>
        /// <param name="showFloatingNumber">If true will show the build cost as floating number on the item</param>
        /// <param name="position">Drop the loot at a certain position</param>
        public void Refund(bool showFloatingNumber = true, bool fullRefund = false, Pos position = new Pos())
        {
            // Refunds this component's own cost.
            Refund(GetAsStruct(), showFloatingNumber, fullRefund, position);
        }

        /// <summary>
        /// Refund build cost
        /// </summary>
        /// <param name="showFloatingNumber">If true will show the build cost as floating number on the item</param>
        /// <param name="position">Drop the loot at a certain position</param>
        public void Refund(ResearchItemBuff.LevelBuildCost cost, bool showFloatingNumber = true, bool fullRefund = false, Pos position = new Pos())
        {
            // Returns early when all three amounts are zero, so no event is queued and no numbers
            // are shown.
            if (cost.Gold == 0f && cost.Mana == 0f && cost.WorkshopPoints == 0f)
                return;
            // For example, a Refund constant of 50 gives a factor of 0.5, so a gold cost of 100
            // refunds 50; a full refund uses factor 1.
            float refundFactor = !fullRefund ? (Constants.Instance.Refund/100f) : 1f;
            // Workshop points are refunded only on a full refund; otherwise they are zero and
            // WorkshopManager stays null, which RefundNextFrame never touches when the points are
            // zero. An explicit position is used unless it equals Pos.Zero; otherwise the entity's
            // location is used, and Pos.Zero when the entity has no location.
            var info = new RefundInfo
            {
                Gold = refundFactor*cost.Gold,
                Mana = refundFactor*cost.Mana,
                WorkshopPoints = fullRefund ? cost.WorkshopPoints : 0,
                TreasureManager = Entity.GetManager<TreasureManager>(),
                SpellManager = Entity.GetManager<SpellManager>(),
                WorkshopManager = fullRefund ? Entity.GetManager<WorkshopManager>() : null,
                Position = position != Pos.Zero ? position : (Entity.Location == null ? Pos.Zero : Entity.Location.Position)
            };
            // The managers are captured now and the info travels as the event's Cookie, so the
            // delayed callback does not need this component.
            AI.Updater.AddTimedEvent(RefundNextFrame, 0.0f, info.TreasureManager).Cookie = info;
            // The floating numbers appear immediately, while the loot is only added when the timed
            // event runs.
            if (showFloatingNumber)
            {
                if (info.Gold > 0)
                    RPopup.FloatingNumberOn(Entity, info.Gold, FloatingNumber.Gold);
                if (info.Mana > 0)
                    RPopup.FloatingNumberOn(Entity, info.Mana, FloatingNumber.Mana);
                if (info.WorkshopPoints > 0)
                    RPopup.FloatingNumberOn(Entity, info.WorkshopPoints, FloatingNumber.WorkshopPoints);
            }
        }

        /// <summary>
        /// Snapshot of the refund amounts, target managers and drop position, passed to
        /// RefundNextFrame.
        /// </summary>
        private struct RefundInfo
        {
            public float Gold;
            public float Mana;
            public float WorkshopPoints;

            public CurrencyManagerBase TreasureManager;
            public CurrencyManagerBase SpellManager;
            public CurrencyManagerBase WorkshopManager;

            public Pos Position;
        }
        /// <summary>
        /// Static callback that unboxes the RefundInfo from the Cookie and drops each positive
        /// amount as loot through its manager.
        /// </summary>
        private static void RefundNextFrame(float timeLeft, Updater.TimedEvent timedEvent)
        {
            var info = (RefundInfo) timedEvent.Cookie;
            if (info.Gold > 0.0f)
                info.TreasureManager.AddOrCreateLootGlobal(info.Gold, info.Position);
            if (info.Mana > 0.0f)
                info.SpellManager.AddOrCreateLootGlobal(info.Mana, info.Position);
            if (info.WorkshopPoints > 0.0f)
                info.WorkshopManager.AddOrCreateLootGlobal(info.WorkshopPoints, info.Position);
        }

        /// <summary>
        /// Pay the cost of build of this gimmick
        /// </summary>
        public void Pay(Room preferRoom, Gimmick gimmickToBuild)
        {
            // Does not call CanBuild, and the result of TryPay is not read.
            if (Gold > 0)
            {
                Entity.GetManager<TreasureManager>().TryPay(Gold);
                if (gimmickToBuild != null)
                    RPopup.FloatingNumberOn(gimmickToBuild.Entity, -Gold, FloatingNumber.Gold);
            }
            if (WorkshopPoints > 0)
            {
                // When a gimmick is given, the workshop points are only shown as a negative number
                // and no toolboxes are charged here; only without a gimmick are toolboxes paid,
                // preferring preferRoom.
                if (gimmickToBuild != null)
                    RPopup.FloatingNumberOn(gimmickToBuild.Entity, -WorkshopPoints, FloatingNumber.WorkshopPoints);
                else
                    Entity.GetManager<WorkshopManager>().PayToolboxes(WorkshopPoints, preferRoom);
            }
            if (Mana > 0)
            {
                Entity.GetManager<SpellManager>().TryPay(Mana);
                if (gimmickToBuild != null)
                    RPopup.FloatingNumberOn(gimmickToBuild.Entity, -Mana, FloatingNumber.Mana);
            }

        }
        public static void Pay(OwnerEn owner, EntityTemplate template)
        {
            // Returns as soon as CanBuild reports a message, so nothing is charged unless all
            // three currencies are affordable.
            if (CanBuild(owner, template).Valid)
                return;
            IComponentTemplate cost = template.Cmp<BuildCost>();
            if (cost == null)
                return;
            Pay(owner, new ResearchItemBuff.LevelBuildCost
            {
                Gold = cost.GetDefaultValue<float>("Gold"),
                Mana = cost.GetDefaultValue<float>("Mana"),
                WorkshopPoints = cost.GetDefaultValue<int>("WorkshopPoints")
            });
        }
        /// <summary>
        /// Charges each positive amount through the owner's per-type currency manager; workshop
        /// points are rounded to a whole number and paid with no preferred room.
        /// </summary>
        public static void Pay(OwnerEn owner, ResearchItemBuff.LevelBuildCost cost)
        {
            if (cost.Gold > 0)
                CurrencyManager<TreasureManager, Treasury>.GetInstance(owner).TryPay(cost.Gold);
            if (cost.Mana > 0)
                CurrencyManager<SpellManager, Library>.GetInstance(owner).TryPay(cost.Mana);
            if (cost.WorkshopPoints > 0)
                CurrencyManager<WorkshopManager, Workshop>.GetInstance(owner).PayToolboxes(MathEx.RoundToInt(cost.WorkshopPoints), null);
  
        }
    }
}
