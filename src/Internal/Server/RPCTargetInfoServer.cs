/*
 * Server-side RPC target that tags parameter types when it is built and, in Handle, turns incoming
 * entity IDs into live objects before invoking the reflected method. Player parameters are tagged
 * separately, while Entity and IComponent parameters arrive as int entity IDs. Static methods are
 * invoked directly; instance methods run on the ClassType component of the entity named by
 * entityID.
 */
using System;
using System.Reflection;
using Seltalia.Server;
using Seltalia.Internal;
using Seltalia.Internal.Server;
using Seltalia.Shared;
using Seltalia.Internal.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Internal.Server
{
    public class RPCTargetInfoServer : RPCTargetInfo
    {
        public RPCTargetInfoServer(ushort rpcID, string rpcName, string className, string methodName) : base(rpcID, rpcName, className, methodName) {}
        protected override SpecialParamType GetSpecialParamType(Type type)
        {
            // Player and any subtype are tagged Player, and Entity, IComponent and its
            // implementers are tagged IntWrapped, so Handle resolves them from int IDs.
            if(type == typeof(Player) || typeof(Player).IsAssignableFrom(type))
                return SpecialParamType.Player;
            if(type == typeof(Entity) || type == typeof(IComponent) || typeof(IComponent).IsAssignableFrom(type))
                return SpecialParamType.IntWrapped;
            return SpecialParamType.Normal;
        }

        public override void Handle(int entityID, object[] parameters)
        {
            for(int i = 0; ParameterTypes != null && i < ParameterTypes.Length; i++)
            {
                // The slot holds a boxed int ID and is overwritten in place: an Entity parameter
                // gets the entity, any other gets that entity's component of the declared type, or
                // null if the entity is gone.
                if(SpecialParams[i] == SpecialParamType.IntWrapped)
                {
                    Entity entity = World.Get((int)parameters[i]);
                    
                    if(ParameterTypes[i] == typeof(Entity))
                        parameters[i] = entity;
                    else
                        parameters[i] = entity != null ? entity.Cmp(ParameterTypes[i]) : null;
                }
            }

            if(MethodInfo.IsStatic)
            {
                MethodInfo.Invoke(null, parameters);
            }
            else
            {
                Log.Assert(entityID != 0, "Trying to call a non-static RPC but entityId is zero: {0}", Name);
                Entity entity = World.Get(entityID);
                // The call is dropped without error when the target entity no longer exists or
                // lacks the ClassType component.
                if(entity == null)
                    return;

                IComponent comp = entity.Cmp(ClassType);
                if(comp == null)
                    return;

                MethodInfo.Invoke(comp, parameters);
            }
        }
    }
}
