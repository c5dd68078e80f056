/*
 * Settings for one game: start gold, starting dungeon tier, fast-game and endless flags, victory
 * points and difficulty.
 */
using Seltalia.Shared;

namespace Seltalia.Shared
{
	public struct GameSettings
	{
		public int StartGold;
                public int StartingDungeonTier;
		public bool FastGame;
                public bool EndlessMode;
                public int VictoryPoints;
	        public Difficulty Difficulty;

	}
}
