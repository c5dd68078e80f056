using Seltalia;
using Seltalia.Shared;
using Seltalia.Internal.Server;


/// DO NOT MODIFY! Auto-generated file.

namespace Seltalia.Server
{
	/// <summary>
	/// Stub class for "ProjectileClient"; it declares no calls.
	/// </summary>
	[RemoteStubFor("ProjectileClient")]
	public class RProjectileClient
	{
		public RProjectileClient()
		{
		}
	}
}
