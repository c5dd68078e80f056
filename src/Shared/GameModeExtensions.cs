/*
 * Maps each GameMode value to the localization entry used to show that mode's name.
 */
namespace Seltalia.Shared
{
    public static class GameModeExtensions
    {
        public static Loca.Entry ToLoca(this GameMode self)
        {
            switch (self) // @formatter:off
            {
                case GameMode.Deathmatch:      return Loca.game_mode_deathmatch;
                case GameMode.KingOfTheHill:   return Loca.game_mode_king_of_the_hill;
                case GameMode.Domination:      return Loca.game_mode_domination;
                case GameMode.TeamDeathmatch:  return Loca.game_mode_teamdeathmatch;
                case GameMode.TeamDomination:  return Loca.game_mode_teamdomination;
                // Any value without a case, such as an integer cast to GameMode, lands here and
                // yields Loca.Null rather than throwing.
                default:                       return Loca.Null;
            } // @formatter:on
        }        
    }
}
