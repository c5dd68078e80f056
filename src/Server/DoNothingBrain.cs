/*
 * A hidden brain activity that adds no behaviour of its own.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	[Hidden]
	class DoNothingBrain : Activity
	{
	
	}
}
