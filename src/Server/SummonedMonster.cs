/*
 * Ties a summoned entity to its master. On first creation it hooks the master's death, teleports
 * and owner changes. As a result the summon dies with its master, dies when left in another
 * region, and takes over the master's owner. It can also take the master's attack factors, and
 * FindRealAttacker can credit its attacks to the master.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class SummonedMonster : IComponent, IComponentCreationCallback
    {
        #region Persist

        [Persist, Synch, EvilRequireComponent(typeof(Location)), AllowNull, Constant, Hidden]
        public Entity Master;

        [Persist]
        private bool treatAttackAsIfDoneByMaster;

        [Persist]
        private bool suicideWhenMasterInOtherRegion = true;

        [Persist]
        private bool suicideWhenMasterDies = true;
        #endregion

        public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                if (suicideWhenMasterDies && Master != null && Master.Combat != null)
                {
                    Master.Combat.Died.Register0(Suicide);
                }

                if (suicideWhenMasterInOtherRegion && Master != null && Master.Location != null)
                {
                    // The owner-follow hook sits in this branch, so it exists only when
                    // suicideWhenMasterInOtherRegion is set.
                    Master.Location.OnTeleport.Register0(SuicideWhenInOtherRegion);
                    Master.OnOwnerChanged.Register0(OnMasterOwnerChanged);
                }

                if (treatAttackAsIfDoneByMaster && Master != null)
                {
                    Attack mastersAttack = Master.Attack;
                    Attack myAttack = Entity.Attack;

                    if (myAttack != null && mastersAttack != null)
                    {
                        // The master's attack factors are assigned once, at creation.
                        myAttack.AttackSpeedFactor = mastersAttack.AttackSpeedFactor;
                        myAttack.BonusAspects = mastersAttack.BonusAspects;
                        myAttack.CooldownFactor = mastersAttack.CooldownFactor;
                        myAttack.DamageFactor = mastersAttack.DamageFactor;
                    }
                }
            }
        }

        void OnMasterOwnerChanged()
        {
            Entity.Owner = Master.Owner;
        }

        void SuicideWhenInOtherRegion()
        {
            // Checked after each master teleport; a move within the same region keeps the summon
            // alive.
            if (Entity.Region != Master.Region)
            {
                Suicide();
            }
        }

        void Suicide()
        {
            // Entities with Combat are killed through it; others fall back to World.Destroy on
            // this component.
            if (Entity.Combat != null)
            {
                Entity.Combat.Kill();
            }
            else
            {
                World.Destroy(this);
            }
        }

        /// <summary>
        /// If the given Combat belongs to a summoned monster, returns the monster's master
        /// if and only if the monster is configured to report its attacks as if they came from the master.
        /// 
        /// Otherwise, returns the given combat.
        /// </summary>
        public static Combat FindRealAttacker(Combat c)
        {
            // The input is returned unchanged whenever the summon, its flag, its master or the
            // master's combat is missing.
            if (!c.IsValid()) return c;

            SummonedMonster sum = c.Entity.Cmp<SummonedMonster>();
            if (sum == null || !sum.treatAttackAsIfDoneByMaster)
                return c;
            if (!sum.Master.IsValid())
                return c;

            Combat comb = sum.Master.Combat;
            if (comb == null)
                return c;
            return comb;
        }
    }
}
