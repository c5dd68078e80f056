/*
 * Fades the sibling Image in and out every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlphaPulse : MonoBehaviour {
	private Image image;


    void Start () {
		image = GetComponent<Image> ();

		if (image == null) {
			Destroy(this);
		}
    }
    
    void Update ()
    {
		// Ramps 0 to 1 in about 0.71 s, then back; squaring keeps it dim longer.
		var alpha = Mathf.PingPong(Time.time * 1.4f, 1);
		image.color = new UnityEngine.Color(image.color.r, image.color.g, image.color.b, alpha * alpha);
    }
}
