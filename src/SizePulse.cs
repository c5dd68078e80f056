/*
 * Pulses the uniform scale between 1 and 1.2, about every 1.43 seconds.
 */
using UnityEngine;

class SizePulse : MonoBehaviour
{
	void Update()
	{
		float scale = 1 + Mathf.PingPong(Time.time * 1.4f, 1) * 0.2f;
		transform.localScale = Vector3.one * scale;
	}
}
