/*
 * Scrolls a material's _Mask and _MainTex textures each update, with offsets growing linearly with
 * elapsed time.
 */
using UnityEngine;
using Seltalia.Client;

public class ScrollMask : EvilBehaviour, IEvilUpdate
{	
	public float scrollSpeedX = 0.5F;
	public float scrollSpeedY = 0.5F;
	public float scrollSpeedMX = 0.5F;
	public float scrollSpeedMY = 0.5F;

	void IEvilUpdate.EvilUpdate ()
	{
		float offsetX = Time.time * scrollSpeedMX;
		float offsetY = Time.time * scrollSpeedMY;
		float offsetMX = Time.time * scrollSpeedX;
		float offsetMY = Time.time * scrollSpeedY;
		// _Mask scrolls with scrollSpeedX/Y and _MainTex with scrollSpeedMX/MY. Accessing
		// .material gives this renderer its own material instance.
		GetComponent<Renderer>().material.SetTextureOffset("_Mask", new Vector2(offsetMX, offsetMY));
		GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(offsetX, offsetY));
	}

	EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
	{
		get { return _Debug_Updater; }
		set { _Debug_Updater = value; }
	}
}
