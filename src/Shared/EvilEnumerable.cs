/*
 * Returns one shared, cached empty array per element type T.
 */
namespace Seltalia.Shared {
	public class EvilEnumerable
	{
		#region "Methods"
		public static T[] Empty<T>()
		{
			return EvilEmptyEnumerable<T>.empty;
		}
		#endregion

		#region "Nested Types"
		public class EvilEmptyEnumerable<T>
		{
			public static T[] empty = new T[] { 
			};
		}
		#endregion
	}
}
