/*
 * Checks that every bit of flag is set in flags, comparing both as ints.
 */
using System;

public static class EnumExtensions
{
	#region "Methods"
	public static bool IsFlagSet<T>(this T flags, T flag) where T : IConvertible
	{
		int iflags = Convert.ToInt32(flags);
		int iflag = Convert.ToInt32(flag);
		return (iflags & iflag) == iflag;
	}
	#endregion
}
