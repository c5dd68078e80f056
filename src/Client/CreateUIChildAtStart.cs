/*
 * At start, instantiates a prefab as a child of this object's transform and can force the clone's
 * active state.
 */
namespace Seltalia.Client
{
	public class CreateUIChildAtStart : EvilBehaviour
	{
		public UnityEngine.GameObject prefab;
		
		[UnityEngine.SerializeField]
		private CreateUIChildAtStart.StartActiveSetting startActiveSetting = CreateUIChildAtStart.StartActiveSetting.KeepFromPrefab;
		
		protected override void EvilStart()
		{
			base.EvilStart();
			var clone = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.prefab);
			// Passing false keeps the prefab's local layout values instead of preserving its world
			// position.
			clone.transform.SetParent(transform, false);
			if (this.startActiveSetting == StartActiveSetting.Active)
			{
				clone.SetActive(true);
			}
			else if (this.startActiveSetting == StartActiveSetting.Inactive)
			{
				clone.SetActive(false);
			}
		}
		
		private enum StartActiveSetting
		{
			KeepFromPrefab = 0,
			Active = 1,
			Inactive = 2,
		}
	}
}
