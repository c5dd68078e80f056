/*
 * Points the inherited jump button at the SpecialCharacterIcon found in the scene. It copies that
 * icon's sprite, and when the icon's object has a UnitClient it also adds a tooltip with the
 * unit's full name and localized description.
 */
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class JumpToSpecialCharacter : JumpToObjectButton
	{
		protected override void EvilStart()
		{
			var specialCharacterIcon = FindObjectOfType<SpecialCharacterIcon>();
			if (specialCharacterIcon == null || specialCharacterIcon.specialCharacterIcon == null)
			{
				// Without an icon component or its sprite, the button hides itself and Target
				// stays unset.
				gameObject.SetActive(false);
				return;
			}

			Target = specialCharacterIcon.gameObject;

			var image = GetComponent<Image>();
			image.sprite = specialCharacterIcon.specialCharacterIcon;

			var unitClient = specialCharacterIcon.GetComponent<UnitClient>();
			if (unitClient != null)
			{
				var mouseOverProvider = UtilsClient.GetOrAddComponent<StringMouseOverProvider>(this);
				mouseOverProvider.title = unitClient.FullName;
				mouseOverProvider.description = LocaManager.Get(unitClient.Description);
			}
		}
	}
}
