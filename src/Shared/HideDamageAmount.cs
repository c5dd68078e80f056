/*
 * A marker attribute with no members, so only its presence on a target matters.
 */
namespace Seltalia.Shared {

	public class HideDamageAmount : System.Attribute {
		public HideDamageAmount() { }
	}
}
