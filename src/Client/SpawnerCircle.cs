/*
 * After each property sync, claims a fresh pooled circle effect when isAlive is set and releases
 * it when not.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class SpawnerCircle : EvilBehaviour, ISynchDataUpdate
	{
		public GameObject spawnerCirclePrefab;

		GameObject circle;

		[SynchFrom(57683)]
		bool isAlive;

		[SynchFrom(5804)]
		ArcSliceClient arc;

		[SynchFrom(28431)]
		Pos offset;

        public float scaleAdjustFactor = 2.167f;

        public void OnAfterPropertySynch()
        {
            if (isAlive)
            {
                if (circle)
                    Globals.ReleaseEffect(circle);

                // An existing circle is always released and reclaimed, even if nothing changed. It
                // is attached at offset and scaled by arc.MaxDistance times scaleAdjustFactor, for
                // example 3 × 2.167 = 6.501.
                circle = Globals.EffectPool.Claim(spawnerCirclePrefab, EffectPool.Placement.AttachedLS(transform, offset.ToVector3Zero()));

                //scale correction for rings
                circle.transform.localScale = new Vector3(arc.MaxDistance, arc.MaxDistance, arc.MaxDistance) * scaleAdjustFactor;
            }
            else
            {
                if (circle)
                {
                    Globals.ReleaseEffect(circle);
                    // Clearing the field stops a later sync from releasing the same effect twice.
                    circle = null;
                }
            }
        }
	}
}
