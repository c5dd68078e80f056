// Stand-in for TextMesh Pro's UI text (TMPro): a UI graphic that keeps its text and layout values and renders nothing.
namespace TMPro
{
	using UnityEngine.UI;

	public class TextMeshProUGUI : MaskableGraphic
	{
		public string text;
		public float fontSize = 36;

		public float minWidth { get; set; }
		public float preferredWidth { get; set; }
		public float flexibleWidth { get; set; } = -1;
		public float minHeight { get; set; }
		public float preferredHeight { get; set; }
		public float flexibleHeight { get; set; } = -1;
		public int layoutPriority { get; set; }
	}
}
