/*
 * Serves as the base for fog-of-war sources. Subclasses supply the texture and uncover-all, and
 * the default visibility test casts a ray down through uncover colliders.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	public abstract class FogOfWar : EvilBehaviour
	{
		public EvilBounds bounds;
		
		public abstract Texture Texture { get; }
		
		public abstract void UncoverAll ();

		public virtual bool IsPointVisible (Vector3 position)
		{
			if (EvilSettings.DisableFogOfWar)
			{
				return true;
			}

			// The ray starts 100 units above the point and reaches 1000 units down. The point is
			// visible if any hit belongs to a fog-of-war mine, or always when fog of war is
			// disabled in settings.
			var hits = Physics.RaycastAll (position + 100 * Vector3.up, Vector3.down, 1000f, ConstantsExtensions.Mask (ConstantsClient.Layers.FogOfWarUncover));
			var count = hits != null ? hits.Length : 0;
			for (int i = 0; i < count; i++)
			{
				if (FogOfWarMine.IsFogOfWarMine (hits[i].collider.gameObject))
				{
					return true;
				}
			}
			return false;
		}
	}
}
