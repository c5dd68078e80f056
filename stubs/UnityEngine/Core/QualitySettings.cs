// Stand-in for the Unity engine: QualitySettings keeps what is set on it.
namespace UnityEngine
{
	public enum AnisotropicFiltering
	{
		Disable = 0,
		Enable = 1,
		ForceEnable = 2
	}

	/// <summary>
	/// SetQualityLevel clamps its index to the range of the name list, 0 to 5.
	/// </summary>
	public sealed class QualitySettings
	{
		static readonly string[] s_Names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int s_Level = 5;

		public static string[] names { get { return (string[])s_Names.Clone(); } }
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
		public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;

		public static void SetQualityLevel(int index)
		{
			s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
		}
	}
}
