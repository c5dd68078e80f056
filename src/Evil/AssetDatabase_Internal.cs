using System.IO;

namespace Seltalia.Evil
{
	/// <summary>
	/// Editor asset helpers.
	/// </summary>
	public static class AssetDatabase_Internal
	{
		/// <summary>
		/// Creates the asset folder and any missing parent folders.
		/// </summary>
		public static void CreateAssetFolderRecursive(string path)
		{
			Directory.CreateDirectory(path);
		}
	}
}
