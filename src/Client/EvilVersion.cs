using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	///	Component enabling upgrades to prefabs already placed in Scenes. When a prefab changes, a simple increment on the new version number automatically propagates on the Scene that doesn't get reloaded.
	///
	/// Copie the following code and paste in the 'Start' or the 'Awake' method of the component. Other alternative: if EvilVersion is one of the first component of an object, the gameobject will get disabled if the version doesn't match and Start will get called again at next OnEnable. Modify the code like bellow.
	/// 
	///int currentVersion = 3; @KEEP
    ///var evilVer = (Seltalia.Client.EvilVersion)GetComponent(typeof(Seltalia.Client.EvilVersion));
    ///if(evilVer && evilVer.versionV2 != currentVersion) @REPLACE {Seltalia.Client.EvilHelpers.UpgradeGameObjectToVersion(gameObject, evilVer.versionV2, currentVersion);return;}
	///
	///	</summary>
	public class EvilVersion : MonoBehaviour {

		public bool doNotUpdateThisScene = false;
		public int versionV2;

		[ContextMenu("Redo last version")]
		void RedoLastVersion()
		{
			// Lowering versionV2 makes the next version check mismatch again, so the upgrade
			// reruns.
			versionV2--;
		}
	}
}
