/*
 * Colors an object by the owner of the terrain area it stands in. When enabled, UpdateSector picks
 * a world point and, if the closest terrain is an InsideTerrain, uses that terrain's owner.
 * Otherwise it looks up the sector at that point and may subscribe to its owner changes so the
 * color follows them.
 */
using System;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	[ExecuteInEditMode]
	public class SectorColored : GameObjectColorizer
	{
		public bool applyOwnerChange;

		[NonSerialized]
		bool ownerChangedRegistered;
		[NonSerialized]
		Sector sector;

		protected override void EvilStart()
		{
			base.EvilStart();

			// Covers the case where the dependency was enabled before Start ran.
			if(wasDepEnabled)
			{
				UpdateSector();
			}
		}

		public override void OnDepEnabled()
		{
			base.OnDepEnabled();
			UpdateSector();
		}

		public override void OnDepDisabled()
		{
			UnregisterOwnerChanged();
			base.OnDepDisabled();
		}

		void UpdateSector()
		{
			// Unsubscribing has to come before clearing sector, because UnregisterOwnerChanged
			// detaches from that field.
			UnregisterOwnerChanged();
			sector = null;
			Vector3 checkPos;
			EvilificationTarget evilificationTarget = GetComponent<EvilificationTarget>();
			if(evilificationTarget != null)
			{
				// The trigger point is local to the object, so it is turned into a world position
				// first.
				checkPos = transform.TransformPoint(evilificationTarget.triggerPosition);
			}
			else
			{
				checkPos = transform.position;
			}
			EvilTerrain terrain = EvilTerrain.GetClosestTerrain(checkPos);
			if(terrain is InsideTerrain)
			{
				SetOwner(OwnerClient.Get(terrain));
			}
			else
			{
				sector = TerrainSectors.GetSector(checkPos.ToPos(), this, false);
				// When no sector is found the color is left as it was.
				if(sector != null)
				{
					if(applyOwnerChange)
					{
						RegisterOwnerChanged();
					}
					SetOwner(sector.owner);
				}
			}
		}

		void OwnerChanged(Sector sector, OwnerEn newOwner)
		{
			SetOwner(newOwner);
		}

		void SetOwner(OwnerEn newOwner)
		{
			SetColor(GetOwnerColor(this, newOwner));
		}

		void RegisterOwnerChanged()
		{
			if(ownerChangedRegistered || sector == null)
			{
				return;
			}
			// The flag guards against subscribing twice to the same sector.
			ownerChangedRegistered = true;
			sector.OwnerChanged += OwnerChanged;
		}

		void UnregisterOwnerChanged()
		{
			if(!ownerChangedRegistered)
			{
				return;
			}
			ownerChangedRegistered = false;
			sector.OwnerChanged -= OwnerChanged;
		}
	}
}
