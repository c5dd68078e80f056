/*
 * Combines an entity's cast checks into one ISkillCouldPerform, following a persisted tree of And,
 * Or, Single and Remaining testers. OnEndCreate calls Construct to turn that tree into runtime
 * AndTester and OrTester objects. The leaves of those testers are the entity's own
 * ISkillCouldPerform components, and CouldPerform forwards to the root that was built. A Remaining
 * node stands for every such component whose type no Single node in the whole tree names, leaving
 * out any instances of this class. A Valid context carries a cast error, and a null context means
 * the skill may be performed.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public partial class SkillEvaluateCouldPerform : ISkillCouldPerform
    {
        /// <summary>
        /// Runtime tester that OnEndCreate builds from evaluator. It is not serialized, so it
        /// exists only after OnEndCreate has run.
        /// </summary>
        [NonSerialized]
        private ISkillCouldPerform evaluatorInstance;
        /// <summary>
        /// Persisted test tree. The default, Remaining, ANDs together all the entity's other cast
        /// checks.
        /// </summary>
        [Persist]
        private Tester evaluator = new Remaining();

        /// <summary>
        /// Fails with the first operand error in list order, and passes when no operand reports an
        /// error.
        /// </summary>
        public class And : Tester
        {
            [Persist]
            public List<Tester> operands;
        }
        /// <summary>
        /// Passes as soon as one operand passes; if none passes, it yields the error of the last
        /// operand.
        /// </summary>
        public class Or : Tester
        {
            [Persist]
            public List<Tester> operands;
        }
        /// <summary>
        /// Leaf that names one ISkillCouldPerform component type on the same entity.
        /// </summary>
        public class Single : Tester
        {
            [Shared.NeedsInterfaceOrBase(typeof (ISkillCouldPerform))]
            [Shared.OwnComponent]
            [Persist]
            public Type component;
        }
        public class Remaining : Tester
        {
        }
        /// <summary>
        /// Operand list shared by both runtime testers; Construct fills it.
        /// </summary>
        private abstract class ListTester
        {
            public List<ISkillCouldPerform> operands;
        }
        private class AndTester : ListTester, ISkillCouldPerform
        {
            public LocaContext CouldPerform(Skill.SkillData data)
            {
                // Returns as soon as one operand gives a Valid context, which is an error. An
                // empty list falls through to LocaContext.Null, so an empty And passes.
                foreach (ISkillCouldPerform tester in operands)
                {
                    LocaContext context = tester.CouldPerform(data);
                    if (context.Valid)
                        return context;
                }
                return LocaContext.Null;
            }
        }
        private class OrTester : ListTester, ISkillCouldPerform
        {
            public LocaContext CouldPerform(Skill.SkillData data)
            {
                // An empty Or passes instead of failing.
                if (operands == null || operands.Count == 0)
                    return LocaContext.Null;
                // The guard above keeps the loop from being empty, and each pass overwrites this
                // value. Example: operands giving err1 then err2 return err2; operands giving err1
                // then null return null.
                LocaContext context = Loca.internal_error;
                foreach (ISkillCouldPerform tester in operands)
                {
                    context = tester.CouldPerform(data);
                    if (context.IsNull)
                        return context;
                }
                return context;
            }
        }
        private static string GetDynamicTypeName(Type t)
        {
            return t.Name;
        }

        public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            evaluatorInstance = Construct(evaluator);
        }

        /// <summary>
        /// Recursively yields the component type of each Single leaf under t, depth first. And or
        /// Or nodes with null operands, and Remaining nodes, add nothing. Example: And(Single A,
        /// Or(Single B)) yields A, then B.
        /// </summary>
        public static IEnumerable<Type> FindAllUsedTypes(Tester t)
        {
            // At most one of the two casts can succeed, so children is the operand list of
            // whichever composite t is, or null.
            List<Tester> children = (t as And)?.operands ?? (t as Or)?.operands;
            if (children != null)
                foreach (var c in children)
                    foreach (var type in FindAllUsedTypes(c))
                        yield return type;
            if (t is Single)
                yield return ((Single) t).component;
        }

        private ISkillCouldPerform Construct(Tester evaluator)
        {
            if (evaluator is Remaining)
            {
                AndTester andTester = new AndTester();
                // The types come from the whole persisted tree, not just this subtree, so a type
                // named anywhere is left out of every Remaining node.
                HashSet<Type> dynamicTypesUsed = new HashSet<Type>(FindAllUsedTypes(this.evaluator));
                // Starts from every ISkillCouldPerform on the entity. In the removal loop, i--
                // checks index i again after a removal, so the element that now sits there is not
                // skipped.
                andTester.operands = Entity.CmpList<ISkillCouldPerform>().ToList<ISkillCouldPerform>();
                // remove all tester that are already in use
                for (int i = 0; i < andTester.operands.Count; i++)
                    if (andTester.operands[i] is SkillEvaluateCouldPerform || dynamicTypesUsed.Contains(andTester.operands[i].GetType()))
                        andTester.operands.RemoveAtUnsorted<ISkillCouldPerform>(i--);

                return andTester;
            }
            else
            {
                ListTester result = null;
                ISkillCouldPerform save = null;
                List<Tester> operands = null;
                // The new tester is kept twice: as the interface that is returned, and as a
                // ListTester so its operands can be filled.
                if (evaluator is And)
                {
                    save = new AndTester();
                    result = (ListTester)save;
                    operands = ((And) evaluator).operands;
                }
                else if (evaluator is Or)
                {
                    save = new OrTester();
                    result = (ListTester)save;
                    operands = ((Or) evaluator).operands;
                }

                if (result != null)
                {
                    // A null operand list builds an empty tester, and an empty And and an empty Or
                    // both pass.
                    int n = operands != null ? operands.Count : 0;
                    result.operands = new List<ISkillCouldPerform>(n);
                    for (int i = 0; i < n; i++)
                        result.operands.Add(Construct(operands[i]));
                    return save;
                }

                Single single = evaluator as Single;
                if (single == null)
                {
                    return null;
                }
                else
                {
                    // Looks up the named component on this entity. The as cast yields null if the
                    // component does not implement ISkillCouldPerform.
                    return this.Entity.Cmp(single.component) as ISkillCouldPerform;
                }
            }
        }

        public LocaContext CouldPerform(Skill.SkillData data)
        {
            // Delegates to the tree that OnEndCreate built.
            return evaluatorInstance.CouldPerform(data);
        }
    }
}
