/*
 * In edit and play mode, writes playerColor into the player-color property of every shared
 * material that has it, but only on frames when the color changed since the last frame.
 */
using UnityEngine;
using Seltalia.Client;

[ExecuteInEditMode]
public class PlayerColorConfig : MonoBehaviour {

	public Color playerColor;
	[System.NonSerialized]
	private Color color;

	// Use this for initialization
	void Start () {
		// Seeding from the material avoids a write on the first frame unless the color differs.
		// The last matching material wins.
		Material[] m = this.GetComponent<Renderer> ().sharedMaterials;
		for(int i=0;i<m.Length;i++)
		{
			if(m[i].HasProperty(MaterialProperties.playerColor.nameId) )
			{
				color = m[i].GetColor(MaterialProperties.playerColor.nameId);
			}
		}
	}
	
	// Update is called once per frame
	void Update () {

		if(color != playerColor)
		{
			Material[] m = this.GetComponent<Renderer> ().sharedMaterials;
			for(int i=0;i<m.Length;i++)
			{
				if(m[i].HasProperty(MaterialProperties.playerColor.nameId) )
				{
					m[i].SetColor(MaterialProperties.playerColor.nameId, playerColor);
				}
			}
		}
		// Updated every frame, whether or not anything was written.
		color = playerColor;
	}
}
