/*
 * Tracks how much mana a crystal has left and hands out mana on extraction, with -1 marking a
 * crystal that is never drained.
 */
using Seltalia.Shared;

namespace Seltalia.Server {
    public class ManaCrystal : IComponent, IValidatableObject {
        #region construction

        public Entity Entity { get; private set; }

        #endregion

        #region core

        [Persist]
        [Synch]
        float remainingMana = -1.0f;

        public float RemainingMana {
            get {
                return remainingMana;
            }
            set {
                ServerUtils.Set(this, 32862, ref remainingMana, value);
            }
        }

        public bool IsEmpty {
            get {
                return RemainingMana == 0;
            }
        }

        #endregion

        #region extract

        /// <summary>
        /// Clamps the request to what remains and subtracts it. With 5 left, asking for 8 returns 5
        /// and leaves 0, so IsEmpty becomes true. At -1, the full amount is returned and nothing
        /// changes. When the owner of the crystal's region is human, the returned amount is added
        /// to that owner's stat.
        /// </summary>
        public float Extract(float amount) {
            if(remainingMana != -1.0f) {
                if(amount > RemainingMana) {
                    amount = RemainingMana;
                }
                RemainingMana -= amount;
            }


            OwnerEn owner = Entity.Region.Entity.Owner;
            if(owner.IsHuman()) {
                RGlobalPlatformManager.AddStat(owner, SteamStat.STAT_manacollector, amount);
            }
            return amount;
        }

        #endregion
    }
}
