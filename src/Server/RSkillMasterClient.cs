using Seltalia;
using Seltalia.Shared;
using Seltalia.Internal.Server;


/// DO NOT MODIFY! Auto-generated file.

namespace Seltalia.Server
{
	/// <summary>
	/// Stub class for "SkillMasterClient"; it declares no calls.
	/// </summary>
	[RemoteStubFor("SkillMasterClient")]
	public class RSkillMasterClient
	{
		public RSkillMasterClient()
		{
		}
	}
}
