// Stand-in for the Shuriken Magic effect scripts (ShurikenMagic): components that are only looked for, doing nothing.
namespace ShurikenMagic
{
	using UnityEngine;

	public class SM_destroyThisTimed : MonoBehaviour
	{
	}

	public class SM_prefabGenerator : MonoBehaviour
	{
	}
}
