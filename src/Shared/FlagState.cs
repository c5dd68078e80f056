/*
 * Flag state in one byte: owned (0) or being stolen (1).
 */
namespace Seltalia.Shared
{
    
	public enum FlagState : byte
	{
		 Owned		= 0,
		 Stealing	= 1,
	}
}
