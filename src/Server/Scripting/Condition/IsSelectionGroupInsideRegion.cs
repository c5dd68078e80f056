/*
 * Checks whether every member of a selection group lies inside a region. When inside is false, it
 * checks whether every member lies outside the region instead.
 */
namespace Seltalia.Server.Scripting.Condition
{
    using System.ComponentModel;
    using Seltalia.Shared;

    [Category("Selection Group")]
    public class IsSelectionGroupInsideRegion : ScriptCondition
    {
        [Persist]
        [NoAllowNull]
        private SelectionGroup selectionGroup;

        [Persist]
        [NoAllowNull]
        private Region region;

        [Persist]
        private bool inside = true;

        public override bool CheckCondition(ScriptVariableContainer variableContainer)
        {
            // The check starts as true, so an empty group passes; each located member can only
            // turn the result to false.
            bool cond = true;
            foreach (var unit in this.selectionGroup.Members)
            {
                bool isInside;
                var location = unit.Entity.Cmp<Location>();
                if (location == null)
                {
                    // A member without a Location gets the current result, and cond & cond leaves
                    // cond unchanged, so such a member neither passes nor fails the check.
                    isInside = cond;
                }
                else
                {
                    // Example: with inside false, a member at a position that is in the region
                    // gives true ^ true = false, so the group fails.
                    isInside = !this.inside ^ this.region.IsInRegion(location.Position);
                }

                cond &= isInside;
            }

            return cond;
        }
    }
}
