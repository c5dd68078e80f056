/*
 * Attaches one GameObject reference that Unity never saves with the scene.
 */
using UnityEngine;

namespace Seltalia.Client
{
public class Editor_SelectOtherGameObject : MonoBehaviour
{
	/// <summary>
	/// Hidden from the Inspector and unsaved, so only code can set it.
	/// </summary>
	[System.NonSerialized]
	public GameObject SelectThisInstead;
}
}
