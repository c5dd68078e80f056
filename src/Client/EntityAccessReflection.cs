/*
 * Exposes one live Entity through IEntityAccess, wrapping its components, children and parent in
 * new reflection wrappers on every request. The debug flag is passed on to those wrappers so their
 * property lists use the debug member filter. AddChild returns null, and RemoveFromParent,
 * MoveChild and the unremove calls have no effect, so the entity hierarchy cannot be edited
 * through this class.
 */
using Seltalia.Shared;
using System;
using System.Linq;
using Seltalia.Server;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Seltalia.Client
{
    public class EntityAccessReflection : IEntityAccess
    {
        public Entity entity;

        bool debug;

        public EntityAccessReflection(Entity e, bool debug = false)
        {
            LoggingBase<UnityEngine.Object>.Assert(e != null, "Cant create an EntityAccess out of nothing");
            entity = e;
            this.debug = debug;
        }

        /// <summary>
        /// Captures everything before a trailing hyphen and digits; the match is greedy, so
        /// "Door-2-15" gives "Door-2".
        /// </summary>
        private static Regex noIdRegex = new Regex("(.*)-[0-9]+$");

        /// <summary>
        /// Example: a template that prints as "Goblin-12" gives "Goblin". When the parent has more
        /// than one child with the same template, the id is appended, so an entity with Id 7 shows
        /// as "Goblin (7)" and siblings can be told apart.
        /// </summary>
        public string Name
        {
            get
            {
                string name = entity.Template.ToString();
                Match match = noIdRegex.Match(name);
                if (match.Success)
                    name = match.Groups[1].Value;
                if (entity.Parent != null &&
                    entity.Parent.AllChilds.Count(c => c.Template == entity.Template) > 1)
                    return name + " (" + entity.Id + ")";
                return name;
            }
            // Renaming is ignored; the name is always derived from the template and the siblings.
            set
            {
            }
        }

        public int EntityId
        {
            get { return entity.Id; }
        }

        public IEnumerable<IComponentAccess> Components
        {
            // Each enumeration builds fresh wrappers; ComponentAccessReflection.Equals compares
            // the wrapped component, so these still compare equal to earlier ones.
            get { return entity.CmpList().Select(c => new ComponentAccessReflection(c, debug) as IComponentAccess); }
        }

        public IEntityAccess Include { get { return Template.Find(entity.Template.Name); } }

        /// <summary>
        /// Equality and hash follow the wrapped entity, so separate wrappers of one entity can be
        /// used interchangeably, for example as dictionary keys.
        /// </summary>
        public override bool Equals(object obj)
        {
            EntityAccessReflection otherEntity = obj as EntityAccessReflection;
            return otherEntity != null && otherEntity.entity == entity;
        }

        public override int GetHashCode()
        {
            return entity.GetHashCode();
        }

        /// <summary>
        /// Adds a component only when the entity has none of that type yet, so repeated calls don't
        /// create duplicates.
        /// </summary>
        public void AddComponent(Type componentType)
        {
            if (entity.Cmp(componentType) == null)
                entity.Add(componentType);
        }

        public bool IsAbstract
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public OwnerEn Owner
        {
            get
            {
                return entity.Owner;
            }
            set
            {
                entity.Owner = value;
            }
        }

        /// <summary>
        /// Builds a new ServerAccess with debug off on each read.
        /// </summary>
        public IServerAccess Server { get { return new ServerAccess() as IServerAccess; } }
        public IEnumerable<IComponentAccess> NonInheritedComponents { get { return this.Components; } }
        public IEnumerable<string> RemovedComponents { get { return EvilEnumerable.Empty<string>(); } }
        public IEnumerable<IEntityAccess> Childs { get { return this.NonInheritedChilds; } }
        public IEnumerable<IEntityAccess> NonInheritedChilds { get { return entity.AllChilds.Select(e => new EntityAccessReflection(e, debug) as IEntityAccess); } }
        public IEnumerable<string> RemovedChilds { get { return EvilEnumerable.Empty<string>(); } }
        public IEntityAccess AddChild(string name) { return null; }
        public void RemoveFromParent()
        {
        }

        public IEntityAccess Parent
        {
            get
            {
                return entity.Parent == null ? null : new EntityAccessReflection(entity.Parent, debug);
            }
        }

        public bool IsInherited
        {
            get
            {
                return false;
            }
        }

        public void UnremoveComponent(string id)
        {
        }

        public void UnremoveChild(string id)
        {
        }

        public void MoveChild(IEntityAccess child, int delta)
        {
        }
    }
}
