using NGUI;

namespace Seltalia.Client {
	/// <summary>
	/// Script to attach to a logging entry prefab in the instantiated error log widget
	/// </summary>
	public class ErrorLogEntry : UIBehaviour {
	}
}
