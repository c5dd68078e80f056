/*
 * Component that researches one ProducedResearchItem at a time. StartResearch links the item,
 * AddPoints advances it until its Points are met and then finishes the item or its current buff
 * level, and CancelResearch unlinks it with an optional refund. Progress resets on start and on
 * cancel unless the item's template is in the owner's ArmoryManager.freeResearch. Disposing a busy
 * station cancels with refund.
 */
using System;
using System.Linq;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class ResearchStation : IDisposable, IComponent, Seltalia.Shared.IValidatableObject
    {
        [SynchAttribute, Hidden, PersistAttribute]
        private ProducedResearchItem currentlyResearching;

        public ResearchStation()
        {
        }

        public Entity Entity { get; private set; }

        public ProducedResearchItem CurrentlyResearching
        {
            get { return currentlyResearching; }
            set { ServerUtils.Set(this, 26550, ref currentlyResearching, value); }
        }

        public void StartResearch(ProducedResearchItem item)
        {
            // Any research already on this station is cancelled with refund before the new item is
            // linked.
            this.CancelResearch(true);

            ArmoryManager manager = Entity.GetManager<ArmoryManager>(false);
            // Templates listed as free research keep their Current progress instead of restarting
            // from zero.
            if (manager == null || !manager.freeResearch.Contains(item.Entity.TemplateNonScene))
            {
                item.Current = 0;
            }
            item.CurrentResearchStation = this;

            this.CurrentlyResearching = item;
        }

        public void CancelResearch(bool refund)
        {
            if (CurrentlyResearching == null) return;
            // A refund happens only when the item has a BuildCost component. The amount is the
            // buff's next-level cost if there is a buff, otherwise the full BuildCost. It is paid
            // out at the workstation's currency pile, or else at the entity's position.
            if (refund)
            {
                BuildCost cost = CurrentlyResearching.Entity.Cmp<BuildCost>();
                if (cost != null)
                {
                    ResearchItemBuff buff = CurrentlyResearching.Entity.Cmp<ResearchItemBuff>();
                    ResearchItemBuff.LevelBuildCost amount;
                    if(buff != null)
                    {
                        amount = buff.GetBuildCost();
                    }
                    else
                    {
                        amount = cost.GetAsStruct();
                    }

                    Workstation collection = Entity.Cmp<Workstation>();
                    Pos pos = (collection != null && collection.HasCurrencyPile)
                        ? collection.CurrencyPilePosition
                        : Entity.Location.Position;

                    cost.Refund(amount, false, true, pos);
                }
            }

            ArmoryManager manager = Entity.GetManager<ArmoryManager>(false);
            if (manager == null || !manager.freeResearch.Contains(CurrentlyResearching.Entity.TemplateNonScene))
            {
                CurrentlyResearching.Current = 0;
            }
            // Both links are cleared and InResearch is reset, so the item can be clicked again.
            CurrentlyResearching.CurrentResearchStation = null;
            CurrentlyResearching.InResearch = false;

            CurrentlyResearching = null;
        }

        /// <summary>
        /// Example: Points 10, Current 7 and amount 2 in a fast non-campaign game. The amount
        /// doubles to 4, and 7 + 4 = 11 reaches 10, so the item finishes. Current is not raised
        /// here; the cancel that follows resets it unless the research is free.
        /// </summary>
        public void AddPoints(float amount)
        {
            if (CurrentlyResearching == null) return;

            SceneInfo sceneInfo = ServerUtils.CurrentSceneInfo;
            if (!sceneInfo.IsCampaign())
            {
                GameSettings gameSettings = ServerUtils.CurrentGameSettings;
                if (gameSettings.FastGame) amount *= 2f;
            }

            if (CurrentlyResearching.Current + amount >= CurrentlyResearching.Points)
            {
                ResearchItemBuff buff = CurrentlyResearching.Entity.Cmp<ResearchItemBuff>();
                if (buff != null)
                {
                    buff.FinishResearchLevel();
                    // A level finished but the item is not fully researched, so a stage
                    // notification carries the new level.
                    if (!CurrentlyResearching.IsResearched)
                    {
                        NotificationManager manager = ManagerComponent<NotificationManager>.GetInstance(Entity.Owner, false);
                        if (manager != null)
                        {
                            LocaName item = CurrentlyResearching.Entity.Cmp<LocaName>();
                            ResearchItemBuff currentBuff = CurrentlyResearching.Entity.Cmp<ResearchItemBuff>();

                            manager.Notify(NotificationType.ResearchStageFinished, Entity, item != null ? item.Title.id : null, (currentBuff != null) ? currentBuff.Level : 1);
                        }
                    }
                }
                else
                {
                    CurrentlyResearching.IsResearched = true;
                }
                // The finish is written before this cancel, so ResearchItem.ResearchFinished still
                // finds this station. Passing false means no refund.
                CancelResearch(false);
            }
            else
            {
                CurrentlyResearching.Current += amount;
            }
        }

        /// <summary>
        /// Moves the item reference from o to n; the item's own CurrentResearchStation is left
        /// unchanged. Null stations or an idle o do nothing.
        /// </summary>
        public static void CopyResearch(ResearchStation o, ResearchStation n)
        {
            if (o == null || n == null) return;
            if (o.CurrentlyResearching == null) return;

            n.CurrentlyResearching = o.CurrentlyResearching;
            o.CurrentlyResearching = null;
        }

        public void Dispose()
        {
            CancelResearch(true);
        }
    }
}
