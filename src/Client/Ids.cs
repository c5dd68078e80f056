namespace Seltalia.Client
{
	/// <summary>Fixed entity ids.</summary>
	public static class Ids
	{
		/// <summary>The world entity: the server makes the template with this id the world.</summary>
		public const int ENTITY_ID_DEFAULT = 1;
	}
}
