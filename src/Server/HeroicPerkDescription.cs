/*
 * Fills synced description data for an entity that is either a heroic perk orb (SkillBuff) or a
 * heroic perk itself. It takes the orb's buff template, or else the perk's own template, and
 * builds the effect description from it. It also reads the default NameSuffix from that template's
 * HeroicPerk. A newly created entity inside a region then takes the region's owner on the next
 * frame.
 */
using Seltalia.Util;
using Dbg = System.Diagnostics.Debug;
using Seltalia.Shared;
using System.Collections.Generic;

namespace Seltalia.Server
{
	public class HeroicPerkDescription : IComponent, IComponentCreationCallback, IValidatableObject
	{
		[Synch]
		private Loca.Entry nameSuffix;
		[Synch]
		private List<SkillLocaEffect> effectDescription = new List<SkillLocaEffect>();

		public Entity Entity { get; private set; }

		public void OnEndCreate( bool isNewCreated )
		{
			var buff = Entity.Cmp<SkillBuff>();
			var perk = Entity.Cmp<HeroicPerk>();
			LoggingBase<IComponent>.AssertC( Entity, buff != null || perk != null,
				"HeroicPerkDescription is added to an entity that is not a HeroicPerk Orb or a HeriocPerk?" );
			if( buff != null )
			{
				LoggingBase<IComponent>.AssertC( Entity, buff.Entity.Template.Child( "Buff" ) == null,
					"Heroic Perks Orbs shall not have their buff as childs. (Or else the buff will be destroyed when the perk is picked up)" );
			}

			// The orb wins when both components are present; with neither, no description is
			// built.
			var buffTemplate = buff != null
				? buff.GetBuffTemplate()
				: perk == null
					? null
					: perk.Entity.Template;
			if( buffTemplate != null )
			{
				effectDescription = RtsSkillItem.BuildLoca( buffTemplate );
				var heroicPerkTemplate = buffTemplate.Cmp<HeroicPerk>();
				if( heroicPerkTemplate != null )
				{
					nameSuffix = heroicPerkTemplate.GetDefaultValue<Loca.Entry>("NameSuffix");
				}
				else
				{
					LoggingBase<IComponent>.Fail(buff, "The buff of Heroic Orb needs a component HeroicPerk");
				}
			}
			if( isNewCreated && Entity.Region != null )
			{
				// Goes through the Brain when there is one, otherwise through a deferred call.
				if( Entity.Brain != null )
					Entity.Brain.SetOwnerNextFrame( Entity.Region.Entity.Owner );
				else
					AI.Updater.AddNextFrame( SetOwnerToRegionOwner );
			}
		}

		private void SetOwnerToRegionOwner()
		{
			Entity.Owner = Entity.Region.Entity.Owner;
		}
	}
}
