/*
 * Client-side RPC target that converts wrapped parameters and invokes the target method by
 * reflection. Parameters classified IntWrapped arrive as integer entity IDs and are replaced in
 * place with the matching GameObject or component before the call.
 */
using System;
using System.Reflection;
using UnityEngine;
using Seltalia.Client;
using Seltalia.Shared;
using Seltalia.Internal.Shared;

namespace Seltalia.Internal.Client {

	public class RPCTargetInfoClient : RPCTargetInfo {
		public RPCTargetInfoClient( ushort rpcID, string rpcName, string className, string methodName )
			: base(rpcID, rpcName, className, methodName)
		{}

		/// <summary>
		/// Player and its subclasses get the Player kind; GameObject, Component and any Component
		/// subclass travel as an int ID.
		/// </summary>
		protected override SpecialParamType GetSpecialParamType( Type type )
		{
			if( type == typeof(Player) || typeof(Player).IsAssignableFrom(type) )
				return SpecialParamType.Player;
			if( type == typeof(GameObject) || type == typeof(Component) || typeof(Component).IsAssignableFrom(type) )
				return SpecialParamType.IntWrapped;
			return SpecialParamType.Normal;
		}

		public override void Handle( int entityID, object[] parameters )
		{
			for( int i = 0; ParameterTypes != null && i < ParameterTypes.Length; i++ )
			{
				if( SpecialParams[i] == SpecialParamType.IntWrapped )
				{
					// A null lookup result passes through as null for both GameObject and
					// component parameters.
					GameObject obj = NOMClient.Instance.GetClientGameObject( (int)parameters[i] );
					if( ParameterTypes[i] == typeof(GameObject) )
						parameters[i] = obj;
					else
						parameters[i] = obj == null ? null : obj.GetComponent( ParameterTypes[i] );
				}
			}
			if( MethodInfo.IsStatic )
			{
				MethodInfo.Invoke(null, parameters);
			}
			else
			{
				// Instance methods are called on the ClassType component of the entity's
				// GameObject; if either is missing, the call is dropped silently.
				DebugUtils.Assert( entityID != 0 );
				GameObject go = NOMClient.Instance.GetClientGameObject(entityID);
				if(go != null)
				{
					Component comp = go.GetComponent(ClassType);
					if(comp != null)
						MethodInfo.Invoke(comp, parameters);
				}
			}
		}
	}

}
