/*
 * Drives animation on an entity for all clients: it sets a special animation immediately, triggers
 * an attack animation by name, or triggers a cast stage. Each call has Entity and IComponent
 * overloads that reduce their argument to the entity id and forward it to a private int overload.
 * That overload logs the call, writes a header number unique within this class, then the id and
 * then its arguments, and broadcasts the message.
 */
using Seltalia;
using Seltalia.Shared;
using Seltalia.Internal.Server;


/// DO NOT MODIFY! Auto-generated file.

namespace Seltalia.Server
{
	[RemoteStubFor("SageControllerHelper")]
	public class RSageControllerHelper
	{
		public RSageControllerHelper()
		{
		}

		public static void SetSpecialAnimationImmediate(Entity entity, string specialAnimation)
		{
			SetSpecialAnimationImmediate(entity.Id, specialAnimation);
		}


		public static void SetSpecialAnimationImmediate(IComponent comp, string specialAnimation)
		{
			SetSpecialAnimationImmediate(comp.Entity.Id, specialAnimation);
		}


		/// <summary>
		/// The animation name is written as a string with no check here, so a null or empty value
		/// reaches the serializer unchanged.
		/// </summary>
		private static void SetSpecialAnimationImmediate(int entityID, string specialAnimation)
		{
			LoggingBase<IComponent>.RpcDebug(entityID, "Send SageControllerHelper.SetSpecialAnimationImmediate({0})", specialAnimation);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(6044);
			Factory<int>.Instance.SerializeComplete(entityID, writer, null);
			Factory<string>.Instance.SerializeComplete(specialAnimation, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}



		/// <summary>
		/// A null entity, or a component whose Entity is null, throws on reading Id before anything
		/// is logged.
		/// </summary>
		public static void TriggerAttack(Entity entity, string attackAnimation)
		{
			TriggerAttack(entity.Id, attackAnimation);
		}


		public static void TriggerAttack(IComponent comp, string attackAnimation)
		{
			TriggerAttack(comp.Entity.Id, attackAnimation);
		}


		private static void TriggerAttack(int entityID, string attackAnimation)
		{
			LoggingBase<IComponent>.RpcDebug(entityID, "Send SageControllerHelper.TriggerAttack({0})", attackAnimation);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(7272);
			Factory<int>.Instance.SerializeComplete(entityID, writer, null);
			Factory<string>.Instance.SerializeComplete(attackAnimation, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}



		public static void TriggerCast(Entity entity, bool effectStage, int castState)
		{
			TriggerCast(entity.Id, effectStage, castState);
		}


		public static void TriggerCast(IComponent comp, bool effectStage, int castState)
		{
			TriggerCast(comp.Entity.Id, effectStage, castState);
		}


		/// <summary>
		/// The payload is entity id, then effectStage as a bool, then castState as an int;
		/// castState is sent as given with no range check.
		/// </summary>
		private static void TriggerCast(int entityID, bool effectStage, int castState)
		{
			LoggingBase<IComponent>.RpcDebug(entityID, "Send SageControllerHelper.TriggerCast({0}, {1})", effectStage, castState);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(4447);
			Factory<int>.Instance.SerializeComplete(entityID, writer, null);
			Factory<bool>.Instance.SerializeComplete(effectStage, writer, null);
			Factory<int>.Instance.SerializeComplete(castState, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}


	}
}
