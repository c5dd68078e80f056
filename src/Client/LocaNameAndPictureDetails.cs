/*
 * Details panel that fills a title, a description and a portrait from the given object's
 * UnitClient. It mirrors the title and description into a tooltip on the portrait.
 */
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class LocaNameAndPictureDetails : DetailsContainer 
	{
		[SerializeField]
		private Image portrait;

		[SerializeField]
		private Object title;

		[SerializeField]
		private Object description;

		private UpgradeToTMPro _title
		{
			get { return new UpgradeToTMPro(title); }
		}

		private UpgradeToTMPro _description
		{
			get { return new UpgradeToTMPro(description); }
		}

		private UnitClient unit;

		public override void Init(GameObject go)
		{
			unit = go.GetComponent<UnitClient>();
			if (unit != null)
			{
				// Units without a name show their localized type name; named units show their full
				// name.
				_title.s_text(!unit.HasName ? LocaManager.Get<Loca.ResearchLevel>(unit.TypeName, unit.gameObject) : unit.FullName);
				_description.s_text(LocaManager.Get(unit.Description));
				portrait.sprite = unit.icon;

				var stringMouseOverProvider = UtilsClient.GetOrAddComponent<StringMouseOverProvider>(portrait);
				// Read back from the text components, so the tooltip matches exactly what the
				// labels show.
				stringMouseOverProvider.title = _title.text;
				stringMouseOverProvider.description = _description.text;
			}
		}

		public override void Close()
		{
			GameObject.Destroy(this.gameObject);
		}
	}

}
