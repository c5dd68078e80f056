using Seltalia;
using Seltalia.Shared;
using Seltalia.Internal.Server;


/// DO NOT MODIFY! Auto-generated file.

namespace Seltalia.Server
{
	/// <summary>
	/// Stub class for "RtsSkillItemClient"; it declares no calls.
	/// </summary>
	[RemoteStubFor("RtsSkillItemClient")]
	public class RRtsSkillItemClient
	{
		public RRtsSkillItemClient()
		{
		}
	}
}
