/*
 * Skeleton game controller whose drawn-weapon value is 1.0 with a bow, 0.5 with other weapons and
 * 0 when sheathed.
 */
namespace Seltalia.Client
{
	public class SkeletonSage_GameController : MonsterSage_GameController
	{
		[SynchFrom(43918)]
		private bool useBow;

		protected override void SetWeaponDrawn(bool weaponDrawn)
		{
			if(weaponDrawn){
				weapon_drawn.Value = useBow ? 1.0f : 0.5f;
			}else{
				weapon_drawn.Value = 0.0f;
			}
		}
	}
}
