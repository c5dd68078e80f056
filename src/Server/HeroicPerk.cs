/*
 * Buff part that, on apply, plays a sound, destroys the other heroic-perk buffs on the target so
 * only this one remains, and sets the target's name suffix by gender.
 */
using Seltalia.Util;
using Dbg = System.Diagnostics.Debug;
using Seltalia.Shared;
using System.Linq;

namespace Seltalia.Server
{
	[RPCTarget]
	public class HeroicPerk : Buff.Part, IComponent, IValidatableObject
	{
		[Persist]
		private Loca.Entry nameSuffix;
		[Persist]
		private Loca.Entry nameSuffixFemale;

		public Entity Entity { get; private set; }

		public override void Apply( Entity e )
		{
			RSoundManager.PlaySound(e.Owner, e, "ui_perk_received", false);

			var buffManager = e.Cmp<BuffManager>();
			if( buffManager != null )
			{
				var buffList = buffManager.CurrentAppliedBuffs.ToArray(); //if someone is picking up multiple perks in one frame we need to copy as colection will adapt while iterating
				for( int i = 0; i < buffList.Length; i++ )
				{
					Buff b = buffList[i];
					// Skips this perk's own buff entity; every other buff whose entity has
					// HeroicPerk is destroyed.
					if( b.Entity != Entity && b.Entity.Has<HeroicPerk>() )
						World.Destroy(b);
				}
			}
			HordeName hordeName = e.Cmp<HordeName>();
			if( hordeName != null )
			{
				hordeName.HeroicPerk = this;
				hordeName.NameSuffix = hordeName.Gender == GenderEn.Female ? nameSuffixFemale : nameSuffix;
			}
		}

		/// <summary>
		/// Does nothing, so the suffix stays after removal.
		/// </summary>
		public override void UnApply( Entity e ) { }
	}
}
