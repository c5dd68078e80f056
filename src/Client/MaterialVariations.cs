using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Client side of the server's MaterialVariation: the entity's size, and which of its named
	/// MaterialConfigs is in use. Unnamed configs always stay on.
	/// </summary>
	[RPCTarget]
	public class MaterialVariations : EvilBehaviour
	{
		Vector3 baseScale;
		bool baseScaleKnown;

		/// <summary>Sizes the object to scale times the size of its prefab.</summary>
		[RPCTarget]
		void Scale(float scale)
		{
			if (!baseScaleKnown)
			{
				baseScale = transform.localScale;
				baseScaleKnown = true;
			}
			transform.localScale = baseScale * scale;
		}

		/// <summary>Turns on the named config of that name and turns off the other named ones; an empty name turns off all of them.</summary>
		[RPCTarget]
		void SetActiveMaterialConfig(string configName)
		{
			foreach (var config in GetComponentsInChildren<MaterialConfig>(true))
			{
				if (!string.IsNullOrEmpty(config.Name))
					config.enabled = config.Name == configName;
			}
		}
	}
}
