/*
 * Fires its script, with no triggering values, when the owner's ring menu manager reports finished
 * research whose template equals the configured research template. The manager is fetched by owner
 * in both Init and DeInit and is expected to exist for that owner.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Player")]
    public class ResearchFinished : ScriptTrigger
    {
        [Persist, Constant]
        OwnerEn owner;

        [Persist, Constant, NoAllowNull, NoAllowAbstract, EvilRequireComponent(typeof(ProducedResearchItem))]
        EntityTemplate research;

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            var rm = RingMenuManager.GetInstance(owner, true);

            rm.OnResearchFinished.Register(OnResearchFinished);
        }

        public override void DeInit()
        {
            var rm = RingMenuManager.GetInstance(owner, true);

            rm.OnResearchFinished.Unregister(OnResearchFinished);
            base.DeInit();
        }

        public void OnResearchFinished(EntityTemplate template)
        {
            if (template == research)
            DoTrigger();
        }
    }
}
