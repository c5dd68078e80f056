/*
 * Blocks combat between this entity and one entity named by a script variable. On first creation
 * it hooks both enemy-acceptance vetoes. Each check resolves the global variable anew, so a
 * changed variable takes effect without re-registering.
 */
using SeltaliaAsync.Evil;
using Seltalia.Server.Scripting;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class DisallowCombatWith : IComponent, IComponentCreationCallback
    {

        [GlobalScriptVariable(Type = typeof(Entity)), Persist]
        string disallowCombatEnemy = null;

        public Entity Entity { get; private set; }

        bool IsTheEnemy(Combat enemy)
        {
            // No variable name or no enemy means no veto.
            if (disallowCombatEnemy == null || enemy == null)
                return false;

            Entity e = World.Cmp<ScriptManager>().GetValue<Entity>(disallowCombatEnemy);
            return e == enemy.Entity;
        }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                Entity.Combat.OnIAcceptTheEnemy.Register(OnCheckEnemy);
                Entity.Combat.OnShouldEnemyAcceptMe.Register(OnCheckEnemy);
            }
        }

        void OnCheckEnemy(Combat enemy, EventManager.Veto veto)
        {
            if (IsTheEnemy(enemy))
                veto.vetoed = true;
        }

        
    }
}
