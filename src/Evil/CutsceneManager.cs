/*
 * Remembers which cutscene ids have played. On Play it stops every NavMeshAgent, shows the id as
 * text for eight seconds, and sets resumeAt. Update resumes all agents once Time.time passes
 * resumeAt. A lazily found or created singleton holds the played list.
 */
using UnityEngine;
using System.Collections.Generic;
using Seltalia.Client;
using Seltalia;

namespace Seltalia.Evil {
public class CutsceneManager : MonoBehaviour {

	public List<string> played = new List<string>();
		
	private static CutsceneManager _instance;
	private static CutsceneManager instance {
		get {
			if (_instance == null) {
				// An existing root object is reused, and the component is added only if absent.
				var go = GameObject.Find("/CutsceneManager");
				if (go == null) {
					go = new GameObject("CutsceneManager");
				}
				_instance = go.GetOrAddComponent<CutsceneManager>();
			}
			return _instance;
		}
	}

	public static bool PlayedBefore(string id) {
		return instance.played.Contains(id);
	}
	
	//display string for message, pause etc
	public static void Play(string id) {
		instance.played.Add(id);
		instance.PauseAll();
		DPM.AddText2D(id, new Vector2(0.5f, 0.9f), Color.white, 8.0f);
		resumeAt = Time.time + 8.0f;
	}
	
	private static float resumeAt;
	
	
	private void Update() {
		// This runs every frame after resumeAt, so agents are resumed repeatedly even before any
		// Play.
		if (Time.time > resumeAt) {
			ResumeAll();
		}
	}

	private void PauseAll() {		
		foreach (NavMeshAgent agent in GameObject.FindObjectsOfType(typeof(NavMeshAgent))) {
			agent.Stop();
		}		
	}
	
	private void ResumeAll() {		
		foreach (NavMeshAgent agent in GameObject.FindObjectsOfType(typeof(NavMeshAgent))) {
			agent.Resume();
		}		
	}
	
	
}
	
	
}
