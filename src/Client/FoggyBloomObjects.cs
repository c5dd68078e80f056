/*
 * Attaches a separate temporary renderer object to a camera, also in edit mode, and forwards the
 * camera's post-render to it. The renderer is torn down before a scene save and rebuilt after it,
 * so it is absent while the scene is written; enable and disable create and destroy it as well.
 */
using SeltaliaAsync;
using SeltaliaAsync.Evil;
using Seltalia.Shared;
using Seltalia.Client;
using UnityEngine;
using System;

namespace Seltalia.Client {
	[ExecuteInEditMode]
	public class FoggyBloomObjects : EvilBehaviour
	{
		[NonSerialized]
		FoggyBloomObjectsRenderer foggyBloomRenderer;

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			CreateRenderer();
			EditorSaveEvents.OnBeforeSceneSave += OnBeforeSceneSave;
			EditorSaveEvents.OnAfterSceneSave += OnAfterSceneSave;
		}

		protected override void OnEvilDisable()
		{
			DestroyRenderer();
			EditorSaveEvents.OnBeforeSceneSave -= OnBeforeSceneSave;
			EditorSaveEvents.OnAfterSceneSave -= OnAfterSceneSave;

			base.OnEvilDisable();
		}

		void OnBeforeSceneSave()
		{
			if (!enabled)
				return;

			DestroyRenderer();
		}

		void OnAfterSceneSave()
		{
			if (!enabled)
				return;

			CreateRenderer();
		}

		void CreateRenderer()
		{
			// Returns early if a renderer already exists or this object has no Camera, so repeated
			// calls do not stack renderers.
			if (foggyBloomRenderer != null)
				return;

			var cam = GetComponent<Camera>();
			if (cam == null)
				return;

			var renderObj = GameObjectUtil.CreateTemp("Foggy Bloom Objects " + cam.name);
			renderObj.transform.position = transform.position;
			renderObj.transform.rotation = transform.rotation;

			foggyBloomRenderer = renderObj.AddComponent<FoggyBloomObjectsRenderer>();
			foggyBloomRenderer.Init(cam);
		}

		void DestroyRenderer()
		{
			if (foggyBloomRenderer == null)
				return;

			var go = foggyBloomRenderer.gameObject;
			// Both the component and its object are destroyed immediately, since this also runs in
			// edit mode.
			DestroyImmediate(foggyBloomRenderer);
			DestroyImmediate(go);
			foggyBloomRenderer = null;
		}

		void OnPostRender()
		{
			if (foggyBloomRenderer != null)
				foggyBloomRenderer.OnPostSceneRender();
		}
	}
}
