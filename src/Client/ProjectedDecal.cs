using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// A decal projected along the object's forward axis onto what lies in its box; its texture
	/// and colour go to the projector renderer's material.
	/// </summary>
	[ExecuteInEditMode]
	public class ProjectedDecal : MonoBehaviour
	{
		public Texture2D mainTex;
		public Color color = Color.white;

		static readonly MaterialProperty mainTexProperty = new MaterialProperty("_MainTex");
		static readonly MaterialProperty colorProperty = new MaterialProperty("_Color");

		MaterialPropertyBlock block;

		void OnEnable()
		{
			Apply();
		}

		void OnValidate()
		{
			Apply();
		}

		void LateUpdate()
		{
			Apply();
		}

		void Apply()
		{
			var r = GetComponent<Renderer>();
			if (r == null)
				return;
			if (block == null)
				block = new MaterialPropertyBlock();
			r.GetPropertyBlock(block);
			if (mainTex != null)
				block.SetTexture(mainTexProperty.nameId, mainTex);
			block.SetColor(colorProperty.nameId, color);
			r.SetPropertyBlock(block);
		}
	}
}
