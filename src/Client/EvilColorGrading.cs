using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Image effect on the camera: maps the rendered colours through the 3D lookup texture of the
	/// grading settings.
	/// </summary>
	[ExecuteInEditMode]
	[RequireComponent(typeof(Camera))]
	public class EvilColorGrading : MonoBehaviour
	{
		public EvilColorGradingSettings settings;
		public Shader shader;

		static readonly MaterialProperty clutProperty = new MaterialProperty("_ClutTex");

		Material material;

		void OnDisable()
		{
			if (material != null)
				DestroyImmediate(material);
			material = null;
		}

		void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			if (settings == null || shader == null)
			{
				Graphics.Blit(source, destination);
				return;
			}
			if (material == null)
			{
				material = new Material(shader);
				material.SetHideFlags(GoodHideFlags.DontSave);
			}
			material.SetTexture(clutProperty.nameId, settings.GradingTexture);
			Graphics.Blit(source, destination, material);
		}
	}
}
