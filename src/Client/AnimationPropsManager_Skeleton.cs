/*
 * Swaps a skeleton's sword and crossbow attachments once a configured research is researched.
 * EvilStart resolves four attachment indices and, in play mode, subscribes OnAfterPropertySynch to
 * the research's StateChanged, which EvilDestroy undoes. SetProps records the prop and sets the
 * four attachments itself for Weapon and None when the bow is available.
 */
using UnityEngine;

using Seltalia.Shared;



namespace Seltalia.Client
{
	public class AnimationPropsManager_Skeleton : AnimationPropsManager, ISynchDataUpdate
	{
		public Template bowResearch;
		ResearchItemClient research;
		[SynchFrom(43918)]
		bool useBow = false;
		public string swordHand;
		public string swordHip;
		public string crossbowHand;
		public string crossbowBack;

		AnimationPropsEn currentProp;

        int swordHandId;
        int swordHipId;
        int crossbowHandId;
        int crossbowBackId;

		bool hasBow { get {return research != null && research.IsResearched; } }

		protected override void EvilStart()
		{
			base.EvilStart();

			swordHandId = assetLinkAttachments.GetIndexOfBase(swordHand);
			swordHipId = assetLinkAttachments.GetIndexOfBase(swordHip);
			crossbowHandId = assetLinkAttachments.GetIndexOfBase(crossbowHand);
			crossbowBackId = assetLinkAttachments.GetIndexOfBase(crossbowBack);

			if(Application.isPlaying)
			{
				research = Seltalia.Client.RingMenuManagerClient.Instance.GetResearch(bowResearch);
				if(research!=null)
					research.StateChanged += OnAfterPropertySynch;
			}
		}

		protected override void EvilDestroy()
		{
			base.EvilDestroy();
			if(Application.isPlaying && research!=null)
			{
				research.StateChanged -= OnAfterPropertySynch;
			}
		}

		public override void SetProps(AnimationPropsEn props)
		{
			// Recorded before any early return so OnAfterPropertySynch can replay the latest
			// request.
			currentProp = props;

			// Without the research, or for any prop other than Weapon and None, the base class
			// handles everything.
			if(!hasBow || (props != Seltalia.Shared.AnimationPropsEn.Weapon && props != Seltalia.Shared.AnimationPropsEn.None))
			{
				base.SetProps(props);
				return;
			}

			// Before attachments exist only startProp is set; base.SetProps is not called.
			if(assetLinkAttachments == null)
			{
				startProp = props;
				return;
			}
			base.SetProps(props);
			if( props == AnimationPropsEn.Weapon)
			{
				// Weapon with useBow activates crossbowHand and swordHip, and Weapon without it
				// activates swordHand and crossbowBack. None activates crossbowBack and swordHip,
				// and each branch deactivates the other two.
				if(useBow)
				{
					assetLinkAttachments.Activate(crossbowHandId);
					assetLinkAttachments.Deactivate(swordHandId);
					assetLinkAttachments.Activate(swordHipId);
					assetLinkAttachments.Deactivate(crossbowBackId);
				}
				else
				{
					assetLinkAttachments.Activate(swordHandId);
					assetLinkAttachments.Deactivate(crossbowHandId);
					assetLinkAttachments.Activate(crossbowBackId);
					assetLinkAttachments.Deactivate(swordHipId);
				}

			}
			else
			{
				assetLinkAttachments.Deactivate(swordHandId);
				assetLinkAttachments.Deactivate(crossbowHandId);
				assetLinkAttachments.Activate(crossbowBackId);
				assetLinkAttachments.Activate(swordHipId);
			}
		}

		public void OnAfterPropertySynch()
		{
			if( currentProp == AnimationPropsEn.Weapon || currentProp == AnimationPropsEn.None)
			{
                SetProps(currentProp);
			}
		}
	}
}
