/*
 * Extension helpers on Unity objects for destroying them in or out of play mode, keeping them
 * across scene loads, and setting hide flags from GoodHideFlags.
 */
using System;
using UnityEngine;

namespace Seltalia.Client
{
	public static class ObjectExtensions
	{
		public static void DestroyCorrectly(
			this UnityEngine.Object self
		)
		{
			// Destroy is deferred and is used only in play mode; edit mode needs DestroyImmediate.
			if (Application.isPlaying)
				UnityEngine.Object.Destroy(self);
			else
				UnityEngine.Object.DestroyImmediate(self);
		}

		public static void DontDestroyOnLoadAndSetHideFlag(
			this UnityEngine.Object self
		)
		{
			if (object.ReferenceEquals(self, null))
				return;
			UnityEngine.Object.DontDestroyOnLoad(self);
			self.hideFlags |= HideFlags.DontSaveInBuild;
		}
		
		public static void SetHideFlags(
			this UnityEngine.Object self,
			GoodHideFlags flags
		)
		{
			self.hideFlags = flags.ToUnity();
		}
	}
}
