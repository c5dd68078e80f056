/*
 * Supplies a Reward whose periodic payout is evilness: the base Reward update decides when to pay,
 * Points returns the persisted evilnessPoints (100 unless set otherwise), and GiveReward hands
 * that amount to EvilnessManager for the sector owner.
 */
using System;
using Seltalia.Shared;
using Random = System.Random;

namespace Seltalia.Server
{
    [AutoAddComponent(typeof (RRewardClient))]
    public class EvilnessReward : Reward
    {
        [Constant]
        [Persist]
        [ExpectedSceneChanged]
        [Synch]
        private float evilnessPoints = 100;

        public override float Points
        {
            get { return evilnessPoints; }
        }

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            // Chooses the overlay text that Reward.Update sends with the client popup.
            this.popupText = Loca.ui_overlay_evilness;
        }

        protected override void GiveReward(OwnerEn to)
        {
            EvilnessManager.GiveEvilness(to, Points);
        }
    }
}
