/*
 * Workshop production activity for a monster: Workshop rooms are its hand-drop target, and its
 * activity description is chosen from the player's current faction.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server {
    public class MonsterWorkshop : MonsterProduction ,
        Seltalia.Shared.IBrainDescription
        {
        public override Type RoomTypeForEvilInterest {
            get {
                return typeof (Workshop);
            }
        }

        /// <summary>
        /// Horde, Demon and Undead each get their own description. Any other faction logs a failure
        /// and falls back to the unknown-activity text.
        /// </summary>
        public ActivityInfo ActivityInfo {
            get {
                Loca.Entry description;
                var faction = this.Entity.GetManager<PlayerStats>().CurrentFaction;
                switch (faction) {
                    case PlayerFaction.Horde:
                        description = Loca.activity_workshop;
                        break;
                    case PlayerFaction.Demon:
                        description = Loca.activity_produce_egg;
                        break;
                    case PlayerFaction.Undead:
                        description = Loca.activity_produce_pottery;
                        break;
                    default:
                        LoggingBase<IComponent>.Fail("Missing case '{0}", faction);
                        description = Loca.activity_unknown;
                        break;
                }
                return new ActivityInfo {
                    ActivityDescription = description,
                    ActivityType = ActivityTypeEn.Workshop
                };
            }
        }
    }
}
