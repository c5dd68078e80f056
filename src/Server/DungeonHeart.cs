/*
 * Tracks attacks on a player's dungeon heart. Damage from the entity's Combat reaches
 * HeartUnderAttack, which records the time, sets underAttack and raises a DungeonHeartAttacked
 * notification for the owner. If InitTheLord has supplied a skill and a lord, it also starts that
 * skill on the lord. Update clears the flag and deletes the notification after 30 seconds without
 * a visualized hit. On creation the heart kills itself when its owner's player slot has no unique
 * ID, and in multiplayer it stops regenerating outside combat.
 */
using System.Linq;
using Seltalia;
using Seltalia.Internal.Server;
using Seltalia.Server;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    [RequireValidOwner]
    public class DungeonHeart : IComponent, IComponentCreationCallback, IComponentUpdate
    {
        [Hidden]
        [Persist]
        private float lastAttack;

        public Entity Entity { get; private set; }

        public Pos AttackSpot
        {
            get
            {
                // The local offset (0, 4) is carried into world space by the heart's location, the
                // same way EvilShrine converts its respawn point.
                return this.Entity.Location.location * new Pos(0f, 4f);
            }
        }

        [Hidden]
        [Persist]
        private Skill transferDamageToLordSkill = null;
        
        [Hidden]
        [Persist]
        private Entity theLord = null;

        /// <summary>
        /// Returns the first dungeon heart listed for the owner, or null when the owner has none.
        /// </summary>
        public static DungeonHeart GetInstance(OwnerEn owner)
        {
            return World.CmpList<DungeonHeart>(owner).FirstOrDefault();
        }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                this.Entity.Combat.DamageReceived.Register(this.HeartUnderAttack);

                if (NetworkServer.Instance != null)
                {
                    var ps = NetworkServer.Instance.PlayerSlots;
                    // Owners map to the slot one below their number, so owner 1 uses slot 0. Owner
                    // 0 gives -1, which the range check rejects.
                    int index = (byte)this.Entity.Owner - 1;

                    if (ps != null && index >= 0 && index < ps.Length && ps[index].UniqueID == 0)
                    {
                        this.Entity.Combat.Kill();
                    }
                }
            }

            // NOTE: Notice at interaction_instructions_main_d.
            if (ServerUtils.CurrentSceneInfo.IsMultiplayer())
            {
                this.Entity.Combat.RegenerationRateOutsideCombat = 0f;
            }
        }

        // NOTE: For giving back damage to the lord.
        // SEE: DungeonLord and ShadowDemon skills.
        public void InitTheLord(Entity theLord)
        {
            // The skill is looked up as a child of the heart by name. If there is none, the field
            // stays null and HeartUnderAttack passes nothing on to the lord.
            transferDamageToLordSkill = this.Entity.Child<Skill>("TransferDamageToLord");
            this.theLord = theLord;
        }

#pragma warning disable CS0612,CS0618
        private void HeartUnderAttack(Combat dummy, float damage)
#pragma warning restore CS0612,CS0618
        {
            if (damage <= 0f)
            {
                return;
            }
            // Hits without damage visualization still hurt, but they leave the timer, the
            // notification and the transfer to the lord untouched.
            if (!this.Entity.Combat.NoDamageVisualization)
            {
                this.lastAttack = AI.Time;
                this.underAttack = true;
                NotificationManager instance = ManagerComponent<NotificationManager>.GetInstance(this.Entity.Owner, false);
                if (instance != null)
                {
                    instance.Notify(NotificationType.DungeonHeartAttacked, this.Entity, null, 0f);
                }

                // NOTE: Give a part back to the lord.
                if (transferDamageToLordSkill != null && theLord != null)
                {
                    transferDamageToLordSkill.StartSkill(Skill.SkillData.FromTarget(theLord), false, false);
                }
            }
        }

        public void Update()
        {
            // Each visualized hit moves lastAttack forward. With the last hit at time 100, the
            // flag clears at the first Update at or after 130.
            if (underAttack && AI.Time - lastAttack >= 30f)
            {
                HeartNoLongerUnderAttack();
            }
        }

        [Hidden]
        [Persist]
        private bool underAttack;

        private void HeartNoLongerUnderAttack()
        {
            this.underAttack = false;
            NotificationManager instance = ManagerComponent<NotificationManager>.GetInstance(this.Entity.Owner, false);
            if (instance != null)
            {
                instance.DeleteSingletonNotification(NotificationType.DungeonHeartAttacked);
            }
        }
    }
}
