using Seltalia.Shared;

namespace Seltalia.Client
{
	/// <summary>Validation of the client's objects (see ValidateObjectExtension).</summary>
	public static class ValidateObjectClient
	{
		/// <summary>
		/// A Unity object is valid until it is destroyed; null for objects this does not know.
		/// </summary>
		public static bool? IsValid(IValidatableObject obj)
		{
			var unityObject = obj as UnityEngine.Object;
			if (!ReferenceEquals(unityObject, null))
				return unityObject != null;
			return null;
		}
	}
}
