using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Shows or hides all renderers below this object together: they are shown while
	/// EvaluateVisibility says so (not while the evil hand hides the object it carries).
	/// </summary>
	public class RendererController : EvilBehaviour
	{
		bool evilHandHidden;

		/// <summary>Whether the renderers are shown.</summary>
		public bool RendererStatus { get; private set; }

		public bool EvilHandHidden
		{
			get { return evilHandHidden; }
			set
			{
				evilHandHidden = value;
				Init();
			}
		}

		bool fogOfWarHidden;
		bool cloakHidden;

		/// <summary>Hidden because the fog of war covers the object (FogOfWarHide).</summary>
		public bool FogOfWarHidden
		{
			get { return fogOfWarHidden; }
			set
			{
				if (fogOfWarHidden == value)
					return;
				fogOfWarHidden = value;
				Init();
			}
		}

		/// <summary>Hidden by a dungeon cloak (DungeonCloakHide).</summary>
		public bool CloakHidden
		{
			get { return cloakHidden; }
			set
			{
				if (cloakHidden == value)
					return;
				cloakHidden = value;
				Init();
			}
		}

		protected override void EvilAwake()
		{
			base.EvilAwake();
			Init();
		}

		protected virtual bool EvaluateVisibility()
		{
			return !evilHandHidden && !fogOfWarHidden && !cloakHidden;
		}

		/// <summary>Evaluates the visibility and applies it to all renderers below.</summary>
		public void Init()
		{
			RendererStatus = EvaluateVisibility();
			ApplyVisibility(gameObject);
		}

		/// <summary>Applies the visibility to the renderers below the object, e.g. a newly attached one.</summary>
		public void ApplyVisibility(GameObject go)
		{
			foreach (var r in go.GetComponentsInChildren<Renderer>(true))
				r.enabled = RendererStatus;
		}
	}
}
