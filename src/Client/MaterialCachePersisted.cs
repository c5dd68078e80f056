using System;
using System.Collections.Generic;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine.Rendering;

namespace Seltalia.Client
{
  /// <summary>
  /// Reference-counts keyword variants of a material and saves them inside this object's asset;
  /// only usable outside play mode.
  /// </summary>
  [ExecuteInEditMode]
  public class MaterialCachePersisted : UnityEngine.MonoBehaviour
  {
    [SerializeField]
    private List<MaterialEntry> cache = new List<MaterialEntry>();

    public UnityEngine.Material GetMaterial(UnityEngine.Material assigned, string[] keywords, bool nonShared)
    {
      if (Application.isPlaying)
      {
	return null;
      }
      var instances = this.GetInstances(assigned);
      if (!nonShared)
      {
	for (int i = 0;i < instances.Count; i++)
	{
	  var instance = instances[i];
	  if (instance.nonShared)
	    continue;
	  try
	  {
	    if (MaterialConfig.CheckKeywords(instance.material.shaderKeywords, keywords))
	    {
	      instance.useCount ++;
	      return instance.material;
	    }
	  }
	  finally
	  {
	    // Instances are structs, so the copy must be written back even on early return or the
	    // incremented count is lost.
	    instances[i] = instance;
	  }
	}
      }
      var mat = this.CreateMaterial(assigned, keywords);
      instances.Add(new MaterialInstance
      {
	material = mat,
	useCount = 1,
	nonShared = nonShared,
      });
      return mat;
    }

    public bool Return(UnityEngine.Material material)
    {
      for (int e = 0; e < cache.Count; e++)
      {
      var instances = cache[e].instances;
      for (int i = 0; i < instances.Count; i++)
      {
	var instance = instances[i];
	if (instance.material == material)
	{
	  // Saved variants are never released during play, so assets stay intact.
	  if (Application.isPlaying)
	  {
	    return true;
	  }
	  instance.useCount --;
	  // Last user gone: the sub-asset is deleted and its slot removed.
	  if (instance.useCount == 0)
	  {
	    this.DestroyMaterial(instance.material);
	    instances.RemoveAt(i);
	  }
	  else
	  {
	    instances[i] = instance;
	  }
	  return true;
	}
      }
      }
      return false;
    }

    private List<MaterialInstance> GetInstances(UnityEngine.Material material)
    {
      for (int i = 0;i < cache.Count; i++)
      {
	var entry = cache[i];
	// Unknown originals get a new empty entry.
	if (entry.original == material)
	{ return cache[i].instances; }
      }
      var instances = new List<MaterialInstance>();
      cache.Add(new MaterialEntry
      {
	original = material,
	instances = instances,
      });
      return instances;
    }

    private UnityEngine.Material CreateMaterial(UnityEngine.Material assigned, string[] keywords)
    {
      var mat = assigned.Clone();
      mat.shaderKeywords = keywords;
      if (Application.isPlaying)
      {
	mat.SetHideFlags(GoodHideFlags.DontSave);
      }
      else
      {
#if UNITY_EDITOR
	var assetPath = AssetDatabase.GetAssetPath(this.gameObject);
	AssetDatabase.AddObjectToAsset(mat, assetPath);
#endif
      }
      return mat;
    }

    private void DestroyMaterial(UnityEngine.Material material)
    {
      if (!Application.isPlaying)
      {
	DestroyImmediate(material, true);
      }
    }

    [Serializable]
    private struct MaterialEntry
    {
      public UnityEngine.Material original;
      public List<MaterialInstance> instances;
    }

    [Serializable]
    private struct MaterialInstance
    {
      //nonShared materials cannot be reused.
      public bool nonShared;
      public UnityEngine.Material material;
      public int useCount;
    }

    /// <summary>
    /// Only meant to live on an asset; any instance enabled in a scene logs an error and removes
    /// itself.
    /// </summary>
    protected void OnEnable()
    {
      UnityEngine.Debug.LogError("Don't drag me into a scene! (Angry MaterialCachePersisted)");
      ObjectExtensions.DestroyCorrectly(this);
    }
  }
}
