/*
 * Collects the CheapObjectLayer children of this object that match the target category and drives
 * their evilification updates for one terrain sector. Init resolves the parent CheapObjectManager,
 * the sector by id and the region Evilification, then builds the layer array; DeInit drops the
 * sector and the layers. Enable and disable pair Init with DeInit, EvilUpdate retries Init while
 * not initialized, and changes to data or layers rebuild both. Subclasses supply the per-layer
 * work through PrepareLayer and UpdateEvilificationOnLayer.
 */
using System.Collections.Generic;
using UnityEngine;
using Seltalia.Client;
using Seltalia.Shared;


namespace Seltalia.Client
{
[AddComponentMenu("Cheap Object/Evilificator")]
[ExecuteInEditMode]
public class CheapObjectEvilificator : EvilBehaviour, IEvilUpdate
{
	[System.NonSerialized]
	CheapObjectManager manager;
	[SerializeField]
	TerrainSectors sectors;
	[SerializeField]
	int sectorId;
	[SerializeField]
	string targetCategory;

	
	
	[System.NonSerialized]
	protected Evilification regionEvilificator;
	
	[System.NonSerialized]
	ClientSector sector;
	[System.NonSerialized]
	bool wasInitialized;


	[System.NonSerialized]
	CheapObjectLayer[] objectLayers;

	void IEvilUpdate.EvilUpdate()
	{
		if (!wasInitialized)
			Init();
	}
	
	public CheapObjectManager Manager { get { return manager; } }
	
	public string TargetCategory { get { return targetCategory; } }
	
	public ClientSector Sector { get { return sector; } }
	
	public int ObjectLayerCount { get { return objectLayers != null ? objectLayers.Length : 0;  } }
	
	public void SetData(TerrainSectors sectors, int id, string targetCategory)
	{
		// Reinitializes only if the component was initialized before, so data set on an
		// uninitialized component waits for the next Init.
		bool wasInit = wasInitialized;
		if (wasInitialized)
			DeInit();
		this.sectors = sectors;
		this.sectorId = id;
		this.targetCategory = targetCategory;
		if (wasInit)
			Init();
	}
	
	protected override void OnEvilEnable()
	{
		base.OnEvilEnable();
		Init ();
	}

	protected override void OnEvilDisable()
	{
		DeInit();
		base.OnEvilDisable();
	}


	void OnLayersChanged()
	{
		if (wasInitialized)
		{
			DeInit();
			Init();
		}
	}


	public bool UpdateEvilification(FrustumCullCamera cullCam)
	{
		bool ret = true;
		
		// A null sector means Init has not run, no sectors were assigned, or no sector carries
		// sectorId. While sector is set, objectLayers is set too, since Init assigns both and
		// DeInit clears both.
		if (sector == null)
			return false;

		bool anyVisibilityWasChanged = false;
		for (int iObjectLayer = 0; iObjectLayer < objectLayers.Length; iObjectLayer ++)
		{
			CheapObjectLayer objectLayer = objectLayers[iObjectLayer];
			
			Profiler.BeginSample("NeedsEvilificationUpdate");
			bool updateEvilification = objectLayer.NeedsEvilificationUpdate(sector, cullCam);
			Profiler.EndSample();
			if (updateEvilification)
			{
				Profiler.BeginSample("UpdateEvilificationOnLayer");
				UpdateEvilificationOnLayer(objectLayer, cullCam);
				Profiler.EndSample();
				// ret stays true, so any layer that gets updated counts as a visibility change.
				anyVisibilityWasChanged |= ret;
			}
			anyVisibilityWasChanged |= objectLayer.EvilificationVisibilityChanged(sector, cullCam);
		}

		return anyVisibilityWasChanged;
	}
	
	protected virtual void UpdateEvilificationOnLayer(CheapObjectLayer layer, FrustumCullCamera cullCam) {}
	
	protected virtual bool PrepareLayer(CheapObjectLayer layer) { return true; }
	
	protected virtual void Init()
	{
		if (wasInitialized)
			return;
		wasInitialized = true;
		
		CacheObjects();
		
		CheapObjectLayer[] allLayers = GetComponentsInChildren<CheapObjectLayer>();
		
		List<CheapObjectLayer> layers = new List<CheapObjectLayer>(allLayers.Length);
		foreach (var layer in allLayers)
		{
			// An empty targetCategory accepts every layer, and PrepareLayer can still reject any
			// one of them.
			if (string.IsNullOrEmpty(targetCategory) || layer.category == targetCategory)
			{
				if (PrepareLayer(layer))
					layers.Add(layer);
			}
		}
		
		objectLayers = layers.ToArray();
	}
	
	protected virtual void DeInit()
	{
		if (!wasInitialized)
			return;
		wasInitialized = false;

		sector = null;
		
		objectLayers = null;
	}


	
	void CacheObjects()
	{
		manager = GetComponentInParent<CheapObjectManager>();
		sector = null;
		if (sectors != null)
		{
			for (int i = 0; i < sectors.Count; i ++)
			{
				if (sectors[i].uniqueId == sectorId)
				{
					sector = sectors[i];
					break;
				}
			}
			OutsideTerrain outsideTerrain = sectors.GetComponent<OutsideTerrain>();
			regionEvilificator = outsideTerrain.Evilification;
		}
	}
}

}
