/*
 * In edit and play mode, copies occlusionStrength into the _OcclusionStrength float of every
 * shared material using the BumpedSpecOCC shader, writing only when it differs from the last value
 * read or written.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class BumpedSpecOcclusionConfig : MonoBehaviour {

	[Range(-1f,1f)]	public float occlusionStrength;
	[NonSerialized] float strength;

	// Use this for initialization
	void Start () {
		// Seeding from the material means nothing is written until the inspector value actually
		// differs; shared materials mean the change reaches every renderer using them.
		Material[] m = this.GetComponent<Renderer> ().sharedMaterials;
		for(int i=0;i<m.Length;i++)
		{
			if(m[i].shader.name == "Seltalia/Legacy/BumpedSpecOCC" )
			{
				strength = m[i].GetFloat("_OcclusionStrength");
			}
		}
	}
	
	// Update is called once per frame
	void Update () {

		if(strength != occlusionStrength)
		{
			Material[] m = this.GetComponent<Renderer> ().sharedMaterials;
			for(int i=0;i<m.Length;i++)
			{
				if(m[i].shader.name == "Seltalia/Legacy/BumpedSpecOCC" )
				{
					m[i].SetFloat("_OcclusionStrength",occlusionStrength);
				}
			}
			strength = occlusionStrength;
		}
	}
}
