/*
 * Broadcasts a change of owner for one terrain sector. The Entity and IComponent overloads reduce
 * their argument to the entity id and forward it to the private overload. That overload writes id,
 * sector index and new OwnerEn in that order after the header and sends to all clients; the sector
 * number is not range checked.
 */
using Seltalia;
using Seltalia.Shared;
using Seltalia.Internal.Server;


/// DO NOT MODIFY! Auto-generated file.

namespace Seltalia.Server
{
	[RemoteStubFor("TerrainSectors")]
	public class RTerrainSectors
	{
		public RTerrainSectors()
		{
		}

		public static void ChangeOwner(Entity entity, int sector, OwnerEn newOwner)
		{
			ChangeOwner(entity.Id, sector, newOwner);
		}


		public static void ChangeOwner(IComponent comp, int sector, OwnerEn newOwner)
		{
			ChangeOwner(comp.Entity.Id, sector, newOwner);
		}


		private static void ChangeOwner(int entityID, int sector, OwnerEn newOwner)
		{
			LoggingBase<IComponent>.RpcDebug(entityID, "Send TerrainSectors.ChangeOwner({0}, {1})", sector, newOwner);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(6349);
			Factory<int>.Instance.SerializeComplete(entityID, writer, null);
			Factory<int>.Instance.SerializeComplete(sector, writer, null);
			Factory<OwnerEn>.Instance.SerializeComplete(newOwner, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}


	}
}
