/*
 * Owns a unit's list of skills. On first creation it builds one Skill per entry of skillTemplates,
 * in index order, and then adds one for each child template that carries a Skill. Because the
 * indices match, HasRunningSkill and FindSkill can map a template to its skill. Owner changes are
 * copied to every separate skill entity, and Dispose destroys those entities unless the world is
 * shutting down. When the unit's own template derives from a skill template, the unit's own Skill
 * component is used as that skill; it never gets a new owner and is never destroyed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seltalia.Server
{
    [AutoAddComponent(typeof(RSkillMasterClient))]
    public class SkillMaster : IDisposable, IComponent, IComponentCreationCallback, IComponentPriorized
    {
        /// <summary>
        /// Persisted and synchronized. The first skillTemplates.Length entries match skillTemplates
        /// by index, and the skills from child templates follow them.
        /// </summary>
        [Shared.Hidden]
        [Persist]
        [Synch]
        private List<Skill> skills;
        /// <summary>
        /// Templates to turn into skills; each must carry a Skill component.
        /// </summary>
        [Shared.Hidden]
        [Persist]
        [Shared.EvilRequireComponent(typeof(Skill))]
        private EntityTemplate[] skillTemplates = new EntityTemplate[0];
        [Persist]
        [Description("Unit is under some kind of spell that prevents all active skills from executing.")]
        private RefCountedBool preventActiveSkills = new RefCountedBool();

        public Entity Entity { get; private set; }
        public IEnumerable<Skill> Skills
        {
            get
            {
                return skills;
            }
        }
        
        [Buffable]
        public RefCountedBool PreventActiveSkills
        {
            get
            {
                return preventActiveSkills.With(this, "PreventActiveSkills", 0);
            }
        }
        /// <summary>
        /// Queries if a skill is currently running.
        /// </summary>
        public bool HasRunningSkill(EntityTemplate template)
        {
            // skill created as child?
            int index = System.Array.IndexOf(skillTemplates, template);
            // The index into skills matches skillTemplates because OnEndCreate appends in that
            // order. A skill counts as running only while it is in its Effect stage.
            if (index >= 0)
                return skills[index].Stage == Shared.SkillStage.Effect;
            // skill created as child-world?
            Entity child = Entity.AllChilds.FirstOrDefault(c => c.TemplateNonScene == template);
            // Otherwise the first child entity created from the template decides. If there is no
            // such child, or it has no Skill, the result is false.
            if (child != null)
            {
                Skill childSkill = child.Cmp<Skill>();
                if (childSkill != null)
                    return childSkill.Stage == Shared.SkillStage.Effect;
            }
            return false;
        }
        
        public void OnEndCreate(bool isNewCreated)
        {
            // Runs only on fresh creation, so a loaded entity keeps its persisted skills list and
            // its registration is not repeated.
            if (isNewCreated)
            {
                Attack attack = this.Entity.Attack;
                skills = new List<Skill>();
                for (int i = 0; i < skillTemplates.Length; ++i)
                {
                    // If the unit itself derives from this skill template and has a Skill, that
                    // component is reused instead of creating a separate entity.
                    if (Entity.TemplateNonScene.IsA(skillTemplates[i]) && Entity.Has<Skill>())
                    {
                        // skill is basetemplate of this world
                        Skill cs = Entity.Cmp<Skill>();
                        cs.Master = Entity;
                        skills.Add(cs);
                    }
                    else
                    {
                        // Creates one separate entity per template, which keeps index i aligned
                        // with skillTemplates.
                        skills.Add(CreateSkill(skillTemplates[i]));
                    }
                }
                // Skills from child templates are appended after the skillTemplates entries; child
                // templates without a Skill are skipped.
                foreach (EntityTemplate childTemplate in this.Entity.Template.Childs)
                {
                    if (!childTemplate.Has<Skill>())
                        continue;
                    // Master is set between BeginCreateChild and World.EndCreate, so it is already
                    // in place when creation completes.
                    var child = this.Entity.BeginCreateChild(childTemplate, true);
                    Skill skill = child.Cmp<Skill>();
                    skill.Master = Entity;
                    skills.Add(skill);
                    World.EndCreate(skill.Entity);
                    // Standard-attack skills are also handed to the unit's Attack component, when
                    // the unit has one.
                    if (skill.IsStandardAttack && attack != null)
                        attack.InitAttackSkill(skill);
                }
                this.Entity.OnOwnerChanged.Register0(OnOwnerChanged);
            }
        }
        
        /// <summary>
        /// Creates a separate skill entity, sets Master before creation ends, and moves the entity
        /// to the master's position when both have a Location.
        /// </summary>
        private Skill CreateSkill(EntityTemplate template)
        {
            Entity skillEntity = this.Entity.BeginCreate(template);
            Skill skill = skillEntity.Cmp<Skill>();
            skill.Master = Entity;
            if (skillEntity.Location != null && this.Entity.Location != null)
            {
                skillEntity.Location.Position = this.Entity.Location.Position;
            }
            World.EndCreate(skillEntity);
            return skill;
        }
        
        private void OnOwnerChanged()
        {
            foreach (Skill s in skills)
            {
                // Skips the skill that is the unit itself; every other skill entity takes on the
                // unit's new owner.
                if (s.Entity != Entity)
                    s.Entity.Owner = Entity.Owner;
            }
        }
        
        public ComponentCreationPriority ConstructionPriority
        {
            get { return ComponentCreationPriority.SkillMaster; }
        }

        /// <summary>
        /// Searches child skills by template first, then skillTemplates by index. Returns null when
        /// neither matches.
        /// </summary>
        public Skill FindSkill(EntityTemplate skill)
        {
            Skill s = Entity.Child<Skill>(skill);
            if (s != null)
                return s;
            for (int i = 0; i < skillTemplates.Length; ++i)
            {
                if (skillTemplates[i] == skill)
                    return skills[i];
            }
            return null;
        }

        public void Dispose()
        {
            // Nothing is destroyed while World.IsShuttingDown is set.
            if (World.IsShuttingDown)
                return;
            foreach (Skill skill in skills)
            {
                // Skips skills that are no longer valid and the skill that is the unit itself.
                if (skill.IsValid() && skill.Entity != Entity)
                    World.Destroy(skill);
            }
        }
    }
}
