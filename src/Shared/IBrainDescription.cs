namespace Seltalia.Shared
{
	/**
	 * Indikator, dass man diesen Activity im Editor beschreiben kann
	 */
	public interface IBrainDescription{
		/// <summary>
		/// Description shown for the activity in the editor.
		/// </summary>
		ActivityInfo ActivityInfo {get;}
	}
}
