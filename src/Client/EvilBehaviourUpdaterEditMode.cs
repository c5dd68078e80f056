using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// The updater of the [ExecuteInEditMode] behaviours while the editor is not playing; it runs
	/// in edit mode as well.
	/// </summary>
	[ExecuteInEditMode]
	public class EvilBehaviourUpdaterEditMode : EvilBehaviourUpdater
	{
	}
}
