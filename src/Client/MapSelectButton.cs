/*
 * One entry in a map selection list. SetScene stores the scene and fills the title and preview
 * sprite from it. The write-only Slot, IsSelected and IsAvailable setters drive the number label
 * and the two marker images.
 */
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class MapSelectButton : EvilBehaviour
	{
		[SerializeField]
		private Object slot;

		[SerializeField]
		private Image preview;

		[SerializeField]
		private Object title;

		[SerializeField]
		private Image selected;

		[SerializeField]
		private Image available;

		public SceneInfo Scene
		{
			get;
			private set;
		}

		public bool IsSelected
		{
			set
			{
				if (selected != null) selected.gameObject.SetActive(value);
			}
		}

		public bool IsAvailable
		{
			set
			{
				if (available != null) available.gameObject.SetActive(value);
			}
		}

		public int Slot
		{
			set
			{
				// Skipped when the label is unassigned; a slot of 3 shows as "3.".
				if (slot != null) _slot.s_text(value + ".");
			}
		}

		private UpgradeToTMPro _slot
		{
			get { return new UpgradeToTMPro(slot); }
		}

		private UpgradeToTMPro _title
		{
			get { return new UpgradeToTMPro(title); }
		}

		public void SetScene(SceneInfo sceneInfo) {
			Scene = sceneInfo;
			_title.s_text(LocaManager.Get(Scene.MapTitle));
			preview.sprite = EvilUI.LoadSprite(Scene.TexturePreviewPath);
		}
	}
}
