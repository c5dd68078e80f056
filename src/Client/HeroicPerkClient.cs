/*
 * Builds a perk's description text from its synced effect entries.
 */
using Seltalia.Shared;
using static Seltalia.Shared.Loca;
using System.Text;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class HeroicPerkClient : EvilBehaviour
    {
        [SynchFrom(7031, Synced = false)]
        private Seltalia.Shared.SkillLocaEffect[] effectsLoca;
        private LocaEffectProvider provider = new LocaEffectProvider();

        [SynchFrom(6512)]
        public Entry NameSuffix { get; private set; }

        /// <summary>
        /// Produces one line per effect. The single provider is pointed at each effect just before
        /// that effect's lookup, so all entries reuse it in turn. A null effect array gives an
        /// empty string.
        /// </summary>
        public string GetDescription()
        {
            var builder = new StringBuilder();

            if (effectsLoca != null)
            {
                for (int i = 0; i < effectsLoca.Length; i++)
                {
                    provider.effect = effectsLoca[i];
                    builder.AppendLine(LocaManager.Get<Buff>(effectsLoca[i].Loca, provider));
                }
            }

            return builder.ToString();
        }
    }
}
