/*
 * When the skill reports Casting, fires the exploding chest controller on the asset instance
 * linked from the parent's AssetLink, if that controller is present; other events are ignored.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	class TrapExplodingChestSkillClient : EffectStageHandler
	{
		public override void OnEvent(SkillEvent ev)
		{
			if (ev == SkillEvent.Casting)
			{
				var asset = transform.parent.GetComponent<AssetLink>().GetAssetInstance();
				var chest = asset != null ? asset.GetComponent<TrapExplodingChest_Sage_GameController>() : null;
				if (chest != null)
				{
					chest.Trigger_boom();
				}
			}
		}
	}
}
