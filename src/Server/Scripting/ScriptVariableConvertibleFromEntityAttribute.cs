namespace Seltalia.Server.Scripting
{
	using System;

	/// <summary>
	/// Marks a ScriptVariable to be Converible from an entity in the ScriptModeSwitch Condition Activity
	/// </summary>
	public class ScriptVariableConvertibleFromEntityAttribute : Attribute
	{
		/// <summary>
		/// This is ture for some ScriptVariables, which need a valid Location to convert from the provided Entity. e.g. Position and Tile
		/// In these cases, the ScriptModeSwitch Condition Activity will allow any entity as a parameter. But if the script is located on the entity of another region, it won't work
		/// So, theses variables can only be converted from regions, which have a location themselft
		/// </summary>
		public Boolean OnlyIfScriptHasLocation = false;

	}
}
