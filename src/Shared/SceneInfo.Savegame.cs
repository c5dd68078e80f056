using System;
using System.IO;
using Seltalia.Evil;

namespace Seltalia.Shared
{
	public partial struct SceneInfo
	{
		/// <summary>
		/// Reads the SceneInfo of the save fileName (a name in the savegame folder, without
		/// extension) from the save's Header block. The SavedClientData block that follows it, with
		/// the screenshot, is read only when readClientData is set. False when the file is missing
		/// or has no header.
		/// </summary>
		public static bool GetSavegameSceneInfo(string fileName, out SceneInfo sceneInfo, bool readClientData = false)
		{
			sceneInfo = default(SceneInfo);
			string path = Utils.GetSavegamePath(fileName);
			if (path == null || !File.Exists(path))
				return false;

			Block header = Block.Invalid;
			Block clientData = Block.Empty;
			try
			{
				using (StreamReader sr = new StreamReader(Utils.GetSavegameStream(path, false)))
				{
					BlockParser blockParser = new BlockParser(sr);
					foreach (Block block in blockParser.ParseChildren())
					{
						if (block.Name == "Header")
						{
							header = block;
							if (!readClientData)
								break;
						}
						else if (block.Name == "SavedClientData")
						{
							clientData = block;
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				return false;
			}

			if (!header.IsValid)
				return false;
			sceneInfo = new SceneInfo(header, clientData, fileName);
			return true;
		}
	}
}
