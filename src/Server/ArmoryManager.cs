using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// Per-player list of the research items the armory researches on its own: an idle armory
	/// workstation picks the first of them that is neither researched nor being researched.
	/// </summary>
	public class ArmoryManager : ManagerComponent<ArmoryManager>
	{
		[Persist, Synch, Description("Research items the armory researches for free, in this order. They keep their progress when interrupted.")]
		public List<EntityTemplate> freeResearch = new List<EntityTemplate>();

		public void FindFreeResearch(ResearchStation station)
		{
			foreach (EntityTemplate template in freeResearch)
			{
				ProducedResearchItem item = World.CmpList<ProducedResearchItem>(Entity.Owner).FirstOrDefault(r => r.Entity.TemplateNonScene == template);
				if (item == null || item.IsResearched || item.CurrentResearchStation.IsValid())
					continue;
				item.InResearch = true;
				station.StartResearch(item);
				return;
			}
		}
	}
}
