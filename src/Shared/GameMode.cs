/*
 * Game modes: single player, king of the hill, plus domination and deathmatch variants.
 */
namespace Seltalia.Shared {
	public enum GameMode
		{
			SinglePlayer,
			Domination,
			KingOfTheHill,
			Deathmatch,
			TeamDomination,
			TeamDeathmatch
		}
}
