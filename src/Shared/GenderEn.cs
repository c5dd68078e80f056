/*
 * Gender value; Male is 0, so default(GenderEn) is Male.
 */
namespace Seltalia.Shared{
	public enum GenderEn{
		Male,
		Female
	}
}
