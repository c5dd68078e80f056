/*
 * Shows a TerrainCollider's surface by casting a grid of downward rays against it every five
 * seconds of real time and drawing a short debug line at each hit, in edit mode too. minPosition
 * and maxPosition pick a normalized sub-rectangle of the terrain. randomize shifts the grid start
 * by up to one cell.
 */
using UnityEngine;
using Seltalia.Evil;

[ExecuteInEditMode]
public class VisualizeTerrainCollider: MonoBehaviour {
	const float INTERVAL = 5f;
	public Color color;

	public int samplesX = 64;
	public int samplesY = 64;

	public Vector2 minPosition = Vector2.zero;
	public Vector2 maxPosition = Vector2.one;

	public bool randomize;

	float nextUpdate;

	void Update()
	{
		// realtimeSinceStartup keeps advancing in edit mode, and each line's 5 s duration matches
		// INTERVAL, so the drawing stays on screen continuously.
		if (nextUpdate < Time.realtimeSinceStartup)
		{
			Draw();
			nextUpdate = Time.realtimeSinceStartup + INTERVAL;
		}
	}

	void Draw()
	{
		var tc = GetComponent<TerrainCollider>();
		if (tc == null)
			return;

		var prev = tc.enabled;
		// The collider is enabled temporarily because raycasts against a disabled collider hit
		// nothing; its previous state is restored at the end.
		tc.enabled = true;

		color.a = 0.5f; // we dont need that much alpha..

		Vector2 size = new Vector2(tc.terrainData.size.x, tc.terrainData.size.z);
		Vector2 offsetToMinBounds = new Vector2(transform.position.x, transform.position.z);
		// For example, a 1000×600 terrain at the origin with min (0.25, 0.5) and max (0.75, 1)
		// starts at (250, 300) and spans 500×300.
		offsetToMinBounds += minPosition.CmpMultiply2(size);
		size = size.CmpMultiply2(maxPosition - minPosition);

		float minY = transform.position.y;
		float maxY = minY + tc.terrainData.size.y;
		// With 64 samples over 500 units the spacing is about 7.8, and the grid stops one spacing
		// short of the far edge.
		float spaceBetweenRaysX = size.x / samplesX;
		float spaceBetweenRaysY = size.y / samplesY;
	
		if (randomize)
		{
			offsetToMinBounds.x += Random.value * spaceBetweenRaysX;
			offsetToMinBounds.y += Random.value * spaceBetweenRaysY;
		}

		for (int i = 0; i < samplesY; ++i)
		{
			for (int j = 0; j < samplesX; ++j)
			{
				var sample = offsetToMinBounds;
				sample.x += j * spaceBetweenRaysX;
				sample.y += i * spaceBetweenRaysY;

				var r = new Ray(new Vector3(sample.x, maxY, sample.y), Vector3.down);
				RaycastHit hit;
				// Each ray starts at the terrain's top height and reaches 1 unit below its base.
				if (tc.Raycast(r, out hit, maxY - minY + 1f))
				{
					Debug.DrawLine(hit.point + Vector3.up*1f, hit.point + Vector3.left*0.1f, color, 5f);
				}
			}
		}
		tc.enabled = prev;
	}
}
