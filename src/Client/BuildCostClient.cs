/*
 * Works out the build costs in gold, workshop points and mana for the client: it turns them into
 * coloured cost text and checks whether the local player can afford them. Costs come either from a
 * template's RBuildCost component, read by field name, or from the three synced fields on this
 * component. Player values are read from the PlayerStatsClient manager singleton. Workshop points
 * are counted against the player's Toolboxes, and the wording for them is chosen by the player's
 * CurrentFaction. Both GetLoca methods answer the same parameter names, so the nested provider can
 * fill cost texts from a template instead of a live component.
 */
using Seltalia.Shared;
using Seltalia.Server;
using Seltalia.Internal.Client;
namespace Seltalia.Client
{
    [EvilRequireComponent(typeof(BuildCost))]
    public class BuildCostClient : EvilBehaviour, ILocaProviderGeneric, ILocaProvider<Loca.Gimmick>, ILocaProvider<Loca.Cost>
    {
        /// <summary>
        /// Answers the same parameter names as the outer GetLoca, but reads the values through the
        /// wrapped IComponentAccess rather than through synced fields.
        /// </summary>
        public class BuildCostTemplateLocaProvider : ILocaProviderGeneric, ILocaProvider<Loca.Gimmick>, ILocaProvider<Loca.Cost>
        {
            /// <summary>
            /// Stored as given and dereferenced without a check, so it must be non-null whenever
            /// GetLoca gets one of the known parameter names.
            /// </summary>
            private IComponentAccess m_bcComponent;
            public BuildCostTemplateLocaProvider(IComponentAccess component)
            {
                m_bcComponent = component;
            }
            public string GetLoca(string param)
            {
                // The three workshop-style names all read "WorkshopPoints", so the Demon, Horde
                // and Undead texts show the same number. Any other name falls through to null.
                switch (param)
                {
                    case "GoldCost":
                        // float.ToString uses the current culture, so 2.5 may print as "2,5" on
                        // some systems.
                        return m_bcComponent.GetValue<float>("Gold").ToString();
                    case "WorkshopCost":
                        return m_bcComponent.GetValue<float>("WorkshopPoints").ToString();
                    case "SpiderEggsCost":
                        return m_bcComponent.GetValue<float>("WorkshopPoints").ToString();
                    case "PotteryCost":
                        return m_bcComponent.GetValue<float>("WorkshopPoints").ToString();
                    case "ManaCost":
                        return m_bcComponent.GetValue<float>("Mana").ToString();
                }
                return null;
            }
        }
        /// <summary>
        /// NonSerialized keeps these fields out of serialization; SynchFrom marks them as filled
        /// from synchronised state.
        /// </summary>
        [SynchFrom(55123)]
        [System.NonSerialized]
        public float Gold;
        [SynchFrom(64637)]
        [System.NonSerialized]
        public int WorkshopPoints;
        [SynchFrom(23866)]
        [System.NonSerialized]
        public float Mana;
        /// <summary>
        /// Adds one line for each cost: gold when it is above 0, workshop when it is above 0
        /// (worded by faction), and mana only when it is above 0 and also above the player's
        /// current mana. Returns an empty string for a null template or a missing RBuildCost.
        /// Example: gold 100, workshop 0, mana 50, player mana 80 gives just the gold line.
        /// </summary>
        public static string GetBuildCostString(Template template)
        {
            string loca = string.Empty;
            if (template == null)
            {
                return loca;
            }
            IComponentAccess bc = template.Cmp<RBuildCost>();
            if (bc == null)
            {
                return loca;
            }
            float gold = bc.GetValue<float>("Gold");
            if (gold > 0)
            {
                // Each line passes its parameter name together with the value wrapped in a white
                // colour tag, and ends with "\n" as a separator.
                loca += LocaManager.GetDirect(Loca.buildcost_gold, "GoldCost", string.Format("<color=#FFFFFF>{0}</color>", gold)) + "\n";
            }
            float workshop = bc.GetValue<float>("WorkshopPoints");
            if (workshop > 0)
            {
                switch (ManagerBehaviour<PlayerStatsClient>.Instance.CurrentFaction)
                {
                case PlayerFaction.Demon:
                    loca += LocaManager.GetDirect(Loca.buildcost_spidereggs, "SpiderEggsCost", string.Format("<color=#FFFFFF>{0}</color>", workshop)) + "\n";
                    break;
                case PlayerFaction.Horde:
                    loca += LocaManager.GetDirect(Loca.buildcost_workshop_points, "WorkshopCost", string.Format("<color=#FFFFFF>{0}</color>", workshop)) + "\n";
                    break;
                case PlayerFaction.Undead:
                    // Undead uses the pottery text with its PotteryCost parameter.
                    loca += LocaManager.GetDirect(Loca.buildcost_pottery, "PotteryCost", string.Format("<color=#FFFFFF>{0}</color>", workshop)) + "\n";
                    break;
                // An unknown faction is logged and adds no workshop line.
                default:
                    MyLogger.Fail("Missing faction '{0}'", ManagerBehaviour<PlayerStatsClient>.Instance.CurrentFaction);
                    break;
                }
            }
            float mana = bc.GetValue<float>("Mana");
            if (mana > 0 && mana > ManagerBehaviour<PlayerStatsClient>.Instance.Mana)
            {
                loca += LocaManager.GetDirect(Loca.buildcost_mana, "ManaCost", string.Format("<color=#FFFFFF>{0}</color>", mana)) + "\n";
            }
            // Strips the trailing separator or separators, so the result never ends in a newline.
            return loca.TrimEnd('\n');
        }
        /// <summary>
        /// Returns the message for the first cost that cannot be met, checked in the order gold,
        /// workshop, mana. Translation.Null means the template can be built, and it is also
        /// returned when the template has no RBuildCost. Example: gold 50 against player gold 30
        /// returns not_enough_gold even if mana is short too.
        /// </summary>
        public static LocaManager.Translation CanBuild(Template template)
        {
            if (template == null)
            {
                return Loca.internal_error;
            }
            IComponentAccess bc = template.Cmp<RBuildCost>();
            if (bc == null)
            {
                return LocaManager.Translation.Null;
            }
            float gold = bc.GetValue<float>("Gold");
            if (gold > 0 && gold > ManagerBehaviour<PlayerStatsClient>.Instance.Gold)
            {
                return Loca.not_enough_gold;
            }
            float workshop = bc.GetValue<float>("WorkshopPoints");
            if (workshop > 0 && workshop > ManagerBehaviour<PlayerStatsClient>.Instance.Toolboxes)
            {
                switch (ManagerBehaviour<PlayerStatsClient>.Instance.CurrentFaction)
                {
                case PlayerFaction.Demon:
                    return Loca.not_enough_spidereggs;
                case PlayerFaction.Horde:
                    return Loca.not_enough_workshop_points;
                case PlayerFaction.Undead:
                    return Loca.not_enough_pottery;
                // After logging, falls back to the workshop-points message so the check still
                // reports a shortfall.
                default:
                    MyLogger.Fail("Missig faction case for '{0}'", ManagerBehaviour<PlayerStatsClient>.Instance.CurrentFaction);
                    return Loca.not_enough_workshop_points;
                }
            }
            float mana = bc.GetValue<float>("Mana");
            if (mana > 0 && mana > ManagerBehaviour<PlayerStatsClient>.Instance.Mana)
            {
                return Loca.not_enough_mana;
            }
            return LocaManager.Translation.Null;
        }
        /// <summary>
        /// Uses the synced fields and checks in the order gold, mana, workshop. There are no &gt; 0
        /// guards, so a zero cost passes whenever the player's value is zero or more. Unlike the
        /// static version, an unknown faction logs and returns Translation.Null.
        /// </summary>
        public LocaManager.Translation CanBuild()
        {
            if (Gold > ManagerBehaviour<PlayerStatsClient>.Instance.Gold)
            {
                return Loca.not_enough_gold;
            }
            if (Mana > ManagerBehaviour<PlayerStatsClient>.Instance.Mana)
            {
                return Loca.not_enough_mana;
            }
            if (WorkshopPoints > ManagerBehaviour<PlayerStatsClient>.Instance.Toolboxes)
            {
                switch (ManagerBehaviour<PlayerStatsClient>.Instance.CurrentFaction)
                {
                case PlayerFaction.Demon:
                    return Loca.not_enough_spidereggs;
                case PlayerFaction.Horde:
                    return Loca.not_enough_workshop_points;
                case PlayerFaction.Undead:
                    return Loca.not_enough_pottery;
                default:
                    MyLogger.Fail("Missig faction case for '{0}'", ManagerBehaviour<PlayerStatsClient>.Instance.CurrentFaction);
                    return LocaManager.Translation.Null;
                }
            }
            return LocaManager.Translation.Null;
        }
        /// <summary>
        /// Fills cost texts from the synced fields, and all three workshop-style names print the
        /// integer WorkshopPoints.
        /// </summary>
        public string GetLoca(string param)
        {
            switch (param)
            {
            case "GoldCost":
                return Gold.ToString();
            case "WorkshopCost":
                return WorkshopPoints.ToString();
            case "SpiderEggsCost":
                return WorkshopPoints.ToString();
            case "PotteryCost":
                return WorkshopPoints.ToString();
            case "ManaCost":
                return Mana.ToString();
            }
            return null;
        }
    }
}
