/*
 * Holds the settings a server boots with and fills in whatever is still null from files on disk.
 * InitMissing reads the level's map file for the world template name, the server template names
 * and the template blocks, then appends every top-level block from templates.block. Separately, it
 * loads the animation assignments from a data file. Set loadedLevelName before calling
 * InitMissing, because the map path is built from it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Seltalia.Evil;
using Debug = LoggingBase<object>;

namespace Seltalia.Shared {
	public class BootServerParameter {
		public string worldTemplateName;
		public List<Pair<int, string>> serverTemplateNames;
		public List<Block> allTemplateBlocks;
		public List<ServerAnimationAssignment> allAnimationAssignments;
		public string loadedLevelName;
		public string savefilename;
		public string audioLanguage;


		public BootServerParameter () {
		}

		public void InitMissing() {
			if(serverTemplateNames == null || allTemplateBlocks == null) {
				// Both lists are rebuilt together from the map file, so a list the caller did set
				// is overwritten here anyway.
				Debug.Assert(serverTemplateNames == null && allTemplateBlocks == null, "You should either have both (serverTemplateNames and allTemplateBlocks) set or both null. If you mix it, I don't know what to do :-(");
				Utils.GetSavegamePath();
				string mapPath = Utils.GetMapPath(loadedLevelName);
				string loadString = System.IO.File.ReadAllText(mapPath);
				Block block = Block.Parse(loadString, true);
				worldTemplateName = Factory<string>.Instance.DeserializeBlock(block.FindChild("WorldTemplateName"), null, null);
				serverTemplateNames = Factory<List<Pair<int, string>>>.Instance.DeserializeBlock(block.FindChild("ServerTemplateNames"), null, null);
				allTemplateBlocks = new List<Block>();
				foreach(Block inner in block.FindChild("AllTemplateBlocks").Children) {
					allTemplateBlocks.Add(inner);
				}

				// This is a relative path, so it resolves against the working directory, and these
				// blocks follow the map's own template blocks in the list.
				using(System.IO.StreamReader sr = new System.IO.StreamReader("templates.block")) {
					BlockParser parser = new BlockParser(sr);
					foreach(Block inner in parser.ParseChildren()) {
						allTemplateBlocks.Add(inner);
					}
				}
			}

            if (allAnimationAssignments == null)
            {
                // Prefers the copy under the data path and falls back to the Assets/Resources
                // location.
                var path = System.IO.File.Exists(Utils.ResolveDataPath("allAnimationAssignments.block", false)) ? Utils.ResolveDataPath("allAnimationAssignments.block", false) : Utils.ResolveDataPath("Assets\\Resources\\allAnimationAssignments.block", false);
                Block block = Block.Parse(System.IO.File.ReadAllText(path, System.Text.Encoding.UTF8), true);
                allAnimationAssignments = Factory<List<ServerAnimationAssignment>>.Instance.DeserializeBlock(block, null, null);
            }
		}

		public override string ToString() {
			return String.Format("[{0}] savename: '{1}'", loadedLevelName, savefilename);
		}
	}
}
