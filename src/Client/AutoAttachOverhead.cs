/*
 * Places this object straight above its parent at distanceToHead plus the parent's selection
 * height, converted into the parent's local scale.
 */
using UnityEngine;

namespace Seltalia.Client
{
    public class AutoAttachOverhead : MonoBehaviour {

		[SerializeField]
		float distanceToHead;

		[ContextMenu("Attach Overhead")]
		void Start () {
			var magickaDist = distanceToHead;
			// scale
			var target = this.transform.parent;
			if(target != null)
			{
				var selectable = target.GetComponent<Selectable>();
				if(selectable != null) // account for height of unit
				{
					var height = selectable.SelectionCollider.bounds.size.y;
					magickaDist += height;
				}
				// Dividing by the parent's y scale keeps the world offset fixed: distance 1,
				// height 2, scale 2 gives local 1.5, which is 3 in world units.
				magickaDist /= target.localScale.y;
			}

			this.transform.localPosition = Vector3.up * magickaDist;
		}
	}
}
