/*
 * Manages toolboxes, the workshop currency, for one owner, stored in Workshop rooms. The total
 * counts stored boxes plus those carried by workers, the reserved amount counts the build cost of
 * holograms and destroyed gimmicks, and Toolboxes is what remains. Syncing both totals is deferred
 * to the next frame and coalesced, and PayToolboxes takes payment from a preferred room before
 * anywhere else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    public class WorkshopManager : CurrencyManager<WorkshopManager, Workshop>
    {
        [Hidden, Persist, Buffable, Multiplicative]
        public float GlobalProductionSpeedFactor = 1f;

        [Synch, Description("The amount of total toolboxes present. This is also the amount of boxes usable to research stuff.")]
        public float TotalToolboxes
        {
            get
            {
                // Stored boxes, usable or not, plus those in transit: build workers' loads and
                // carriers bringing boxes back for this manager.
                float result = Current + CurrentNonUsable;
                foreach (WorkerBuildGimmick c in World.CmpList<WorkerBuildGimmick>(Entity.Owner))
                {
                    result += c.CarryingAmount;
                }
                foreach (BringCurrencyBackToRoom c in World.CmpList<BringCurrencyBackToRoom>(Entity.Owner))
                {
                    // Carriers working for other managers are skipped.
                    if (c.manager == this)
                    {
                        result += c.CarriedAmount;
                    }
                }
                return result;
            }
        }

        [Synch, Description("The amount of 'reserved' toolboxes, that is: The amount of boxes that would be needed to rebuild all currently broken and hologram gimmicks.")]
        public float ReservedToolboxes
        {
            get
            {
                float result = 0;
                foreach (Gimmick g in World.CmpList<Gimmick>(Entity.Owner))
                {
                    // A gimmick counts when it is a hologram or has combat and is dead; gimmicks
                    // without BuildCost add nothing.
                    if (g.IsHologram || (g.Entity.Combat != null && !g.Entity.Combat.Alive))
                    {
                        var cost = g.Entity.Cmp<BuildCost>();
                        if (cost != null)
                        {
                            result += cost.WorkshopPoints;
                        }
                    }
                }
                return result;
            }
        }

        public float Toolboxes
        {
            get
            {
                // Never negative: 50 total with 70 reserved gives 0, and 80 with 30 gives 50.
                return Math.Max(0, TotalToolboxes - ReservedToolboxes);
            }
        }

        protected override AnimationPropsEn AnimationProp
        {
            get { return AnimationPropsEn.Toolbox; }
        }

        bool toolboxSynchSheduled = false;

        protected override void UpdateCurrentSynch()
        {
            // Several changes in one frame schedule only one send; the flag is cleared after
            // sending, so a later change schedules again.
            if (!toolboxSynchSheduled)
            {
                toolboxSynchSheduled = true;
                // Just wait one frame, to ensure current and non-usable are correct when calculating
                AI.Updater.AddNextFrame(DoUpdateCurrentSynch);
            }
        }

        void DoUpdateCurrentSynch()
        {
            Dirty_WorkshopManager.TotalToolboxes(this, TotalToolboxes);
            Dirty_WorkshopManager.ReservedToolboxes(this, ReservedToolboxes);
            toolboxSynchSheduled = false;
        }

        protected override ushort CapacitySynchId
        {
            get { return 0; }
        }

        protected override float WorkerCarryBaseCapacity
        {
            get { return Constants.Instance.WorkerCarryToolboxesCapacity; }
        }

        public override float GetMaxStorage(Tile tile)
        {
            Workshop room = Room.Get<Workshop>(tile);
            // Tiles outside a Workshop, or in one without a RoomCollection, report unlimited
            // storage.
            RoomCollection collection = (room == null) ? null : room.Entity.Cmp<RoomCollection>();
            if (collection != null)
            {
                return collection.GetCapacityAtTile(tile);
            }
            else
            {
                return float.MaxValue;
            }
        }


        [RPCTarget]
        public static void FillWorkshopsCheat(Player sendingPlayer)
        {
            WorkshopManager wm = WorkshopManager.GetInstance(sendingPlayer.Owner);
            foreach (Workshop w in World.CmpList<Workshop>(sendingPlayer.Owner))
            {
                foreach (Tile t in w.Entity.Area.Tiles)
                {
                    // Each tile is offered 100 boxes; points is reset per tile, so what one tile
                    // can't take doesn't carry over to the next.
                    float points = 100;
                    wm.TryAdd(t.Center, ref points);
                }
            }
        }

        public void PayToolboxes(int points, Room preferRoom)
        {
            // Zero or negative amounts do nothing.
            if (points <= 0)
                return;

            float toPay = points;
            if (preferRoom != null)
            {
                foreach (Tile t in preferRoom.Entity.Area.Tiles)
                {
                    // The preferred room's tiles pay first; e.g. paying 30 where that room holds
                    // 20 leaves 10 for PayAsMuchAsPossible.
                    PayFrom(t, ref toPay);
                    if (toPay <= 0)
                    {
                        return;
                    }
                }
            }
            PayAsMuchAsPossible(ref toPay);
            // Asserts when some amount could not be paid anywhere.
            LoggingBase<IComponent>.Assert(this, toPay <= 0, "Could not pay all {0} toolboxes. {1} gone missing. Tell Robin.", points, toPay);
        }

        public static void UpdateToolboxesCount(OwnerEn owner)
        {
            // Owners without a manager are ignored; otherwise a deferred resync of both totals is
            // scheduled.
            WorkshopManager wm = ManagerComponentHelper.GetInstance<WorkshopManager>(owner, false);
            if (wm != null)
            {
                wm.UpdateCurrentSynch();
            }
        }
    }
}
