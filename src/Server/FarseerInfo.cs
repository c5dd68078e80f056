/*
 * Attached as body and fixture UserData so physics code can map a body back to its entity,
 * FarseerBody and main body.
 */
using FarseerPhysics.Dynamics;
using Seltalia.Shared;

namespace Seltalia.Server
{
	internal class FarseerInfo
	{
		public readonly Entity Entity;
		public readonly Body MainBody;
		public readonly FarseerBody FarseerBody;

		public FarseerInfo(Entity entity, FarseerBody farseerBody, Body mainBody)
		{
			Entity = entity;
			MainBody = mainBody;
			FarseerBody = farseerBody;
		}
	}
}
