/*
 * Fires its script with the entity and its tile when a gimmick of the configured template and a
 * matching owner appears. Every created entity passes through EntityCreated. Traps and doors do
 * not fire at creation; their Gimmick's build event is subscribed and recorded in
 * registeredGimmicks, and they fire later from TrapBuilt. DeInit unsubscribes from entity creation
 * and from every recorded gimmick, then empties the list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Gimmick")]
    public class GimmickBuilt : ScriptTrigger
    {
        [Persist, Constant, NoSceneTemplates, EvilRequireComponent(typeof(Gimmick)), NoAllowNull]
        EntityTemplate gimmick;

        [Persist, Constant]
        OwnerEn owner;

        [Persist, HiddenCompletely, AllowNull]
        List<Gimmick> registeredGimmicks = new List<Gimmick>();

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            // Replaces any persisted list, so DeInit only unregisters gimmicks that were
            // subscribed during this run.
            registeredGimmicks = new List<Gimmick>();

            World.OnEntityCreated.Register(EntityCreated);
        }

        public override void DeInit()
        {
            World.OnEntityCreated.Unregister(EntityCreated);
            if (registeredGimmicks != null)
            {
                registeredGimmicks.ForEach(
                    g =>
                    {
                        if (g != null)
                        {
                            g.OnBuild.Unregister(TrapBuilt);
                        }
                    });
                registeredGimmicks.Clear();
            }
            base.DeInit();
        }

        void EntityCreated(Entity entity)
        {
            // Compares against the entity's non-scene template, so only entities built from that
            // exact template pass.
            if (entity.TemplateNonScene != gimmick)
            {
                return;
            }

            // An entity owned by Everyone always passes. Any other entity's owner must equal the
            // configured owner.
            if ((entity.Owner != OwnerEn.Everyone) && (entity.Owner != this.owner))
            {
                return;
            }

            // Traps and doors are deferred until their build completes. Every other matching
            // gimmick fires right away with its current tile.
            if (entity.Has<Trap>() || entity.Has<Door>())
            {
                var g = entity.Cmp<Gimmick>();
                g.OnBuild.Register(TrapBuilt);
                this.registeredGimmicks.Add(g);
                return;
            }

            var gimmickEntity = new TriggeringEntity(entity);
            var triggeringTile = new TriggeringTile(entity.Location.Position.ToTile());
            this.DoTrigger(gimmickEntity, triggeringTile);
        }

        /// <summary>
        /// Fires with the built gimmick's entity and the tile of its position at build time.
        /// </summary>
        void TrapBuilt(Gimmick trap)
        {
            var gimmickEntity = new TriggeringEntity(trap.Entity);
            var triggeringTile = new TriggeringTile(trap.Entity.Location.Position.ToTile());
            this.DoTrigger(gimmickEntity, triggeringTile);
        }
    }
}
