using System;

namespace Seltalia.Shared
{
    public abstract partial class Player
    {
        /// <summary>
        /// Removes the control and invisible characters, trims blanks from both ends and cuts the
        /// name to PLAYER_NAME_MAX_LENGTH characters.
        /// </summary>
        public static string NameSanityCheck(string name)
        {
            string[] parts = name.Split(PLAYER_NAME_REMOVE_CHARACTERS);
            string result = string.Concat(parts).Trim(PLAYER_NAME_TRIM_CHARACTERS);
            if (result.Length > PLAYER_NAME_MAX_LENGTH)
            {
                result = result.Substring(0, PLAYER_NAME_MAX_LENGTH).TrimEnd(PLAYER_NAME_TRIM_CHARACTERS);
            }
            return result;
        }
    }
}
