/*
 * Waits two seconds of real time after the last inspector change, then calls
 * OnLightConstraintsChanged on every TileVisualization. This works in edit mode too.
 */
using UnityEngine;

namespace Seltalia.Client
{
	[ExecuteInEditMode]
	public class DungeonLighting : MonoBehaviour
	{
		void OnEnable ()
		{
			UpdateAlwaysCaller.Update += EditorUpdate;
		}

		void OnDisable ()
		{
			UpdateAlwaysCaller.Update -= EditorUpdate;
		}
		
		private float rebakeTimer;
		
		void OnValidate ()
		{
			// Each edit pushes the deadline back, so a burst of edits causes only one rebake.
			rebakeTimer = Time.realtimeSinceStartup + 2f;
		}
		
		void EditorUpdate ()
		{
			Profiler.BeginSample ("DungeonLighting.EditorUpdate");
			// Zero means no rebake is pending, and it is reset to zero after each rebake.
			if (rebakeTimer > 0f && rebakeTimer < Time.realtimeSinceStartup)
			{
				RebakeTileFields ();
				rebakeTimer = 0f;
			}
			Profiler.EndSample ();
		}

		[Range (0f, 10f)]
		public float maxBrightness = 2f;

		void RebakeTileFields ()
		{
			var visualizations = UnityEngine.Object.FindObjectsOfType<TileVisualization> ();
			foreach (var field in visualizations)
			{
				field.OnLightConstraintsChanged ();
			}
		}
	}
}
