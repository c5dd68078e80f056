/*
 * On each enable, picks a random sprite from the list and shows it at native size on an Image,
 * adding one if needed. An empty list changes nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
	public class RandomSprite : EvilBehaviour
	{
		[SerializeField] List<Sprite> sprites = new List<Sprite>();

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			if (sprites.Count > 0)
			{
				Sprite backgroundSprite = RandomUtil.RandomItem(sprites);

				var image = this.GetOrAddComponent<Image>();
				image.sprite = backgroundSprite;
				image.SetNativeSize();
			}
		}
	}
}
