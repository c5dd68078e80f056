/*
 * Condition that reads one resource amount of an owner and compares it with a float variable using
 * a compare operator. The first switch fetches the manager that owns the chosen resource and puts
 * its amount in left; if that manager is missing, it returns false at once. The second switch
 * applies the operator with the resource on the left. For example, Gold at 120 with op less and
 * value 200 gives true.
 */
using System.ComponentModel;
using Seltalia.Server;
using Seltalia.Shared;
using Seltalia.Server.Scripting;
using SeltaliaAsync.Evil;

namespace Seltalia.Server.Scripting.Condition
{
    [Category("Player")]
    public class ComparePlayerResources : ScriptCondition
    {
        /// <summary>
        /// Selects which manager, and which of its properties, supplies the left operand.
        /// </summary>
        public enum ResourceTypeEnum : byte {
            Gold, 
            Mana, 
            WorkShopPoints, // Toolboxes
            Beer,
            Evilness, 
            FocusPoints, 
            FocusPointsMax
        }

        [PersistAttribute, Constant]
        OwnerEn owner;

        [PersistAttribute, Constant]
        ResourceTypeEnum resourceType;

        [PersistAttribute]
        CompareOperator op;

        [PersistAttribute, NoAllowNull]
        FloatVariable value;


        public ComparePlayerResources () {
        }

        public override bool CheckCondition(ScriptVariableContainer variableContainer) {
            // Stays 0 if resourceType matches no case below, so the comparison then runs against
            // zero.
            float left = 0;
            // The variable is read before any manager lookup, even when that lookup later fails.
            float right = this.value.GetValue(variableContainer);
            switch(this.resourceType) {     
            case ResourceTypeEnum.Gold:
                TreasureManager currencyManager = CurrencyManager<TreasureManager, Treasury>.GetInstance(this.owner);
                if(currencyManager == null) {
                    // A missing manager gives false for every operator, including notEqual.
                    return false;
                }
                left = currencyManager.Current;
                break;
            case ResourceTypeEnum.Mana:
                SpellManager spellManager = CurrencyManager<SpellManager, Library>.GetInstance(this.owner);
                if(spellManager == null) {
                    return false;
                }
                left = spellManager.Mana;
                break;
            case ResourceTypeEnum.WorkShopPoints:
                WorkshopManager workshopManager = CurrencyManager<WorkshopManager, Workshop>.GetInstance(this.owner);
                if (workshopManager == null) {
                    return false;
                }
                left = workshopManager.Toolboxes;
                break;
            case ResourceTypeEnum.Beer:
                BeerManager beerManager = CurrencyManager<BeerManager, Brewery>.GetInstance(this.owner);
                if (beerManager == null) {
                    return false;
                }
                // Beer counts both the usable and the non-usable amount, so 30 + 10 compares as
                // 40.
                left = beerManager.Current + beerManager.CurrentNonUsable;
                break;
            case ResourceTypeEnum.Evilness:
                EvilnessManager evilnessManager = Seltalia.Server.ManagerComponent<EvilnessManager>.GetInstance(this.owner, true);
                if(evilnessManager == null) {
                    return false;
                }
                left = evilnessManager.Evilness;
                break;
            case ResourceTypeEnum.FocusPoints:
                ImpersonateManager focusPointsManager = Seltalia.Server.ManagerComponent<ImpersonateManager>.GetInstance(this.owner, true);
                if(focusPointsManager == null) {
                    return false;
                }
                left = focusPointsManager.FocusPoints;
                break;
            case ResourceTypeEnum.FocusPointsMax:
                // Uses the same manager as FocusPoints, but compares the maximum instead of the
                // current value.
                ImpersonateManager focusPointsMaxManager = Seltalia.Server.ManagerComponent<ImpersonateManager>.GetInstance(this.owner, true);
                if(focusPointsMaxManager == null) {
                    return false;
                }
                left = focusPointsMaxManager.FocusPointsMax;
                break;
            }
            switch(this.op) {
            case CompareOperator.equal:
                // Exact float equality, with no tolerance.
                return left == right;
            case CompareOperator.notEqual:
                return left != right;
            case CompareOperator.less:
                return left < right;
            case CompareOperator.lessEqual:
                return left <= right;
            case CompareOperator.greater:
                return left > right;
            case CompareOperator.greaterEqual:
                return left >= right;
            }
            // Reached only for an operator value outside the six handled cases.
            LoggingBase<IComponent>.Assert(false, "unknown operator: {0}", this.op.ToString());
            return false;
        }
    }
}
