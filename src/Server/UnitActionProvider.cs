/*
 * Unit ring-menu provider with a reserved attack slot at index 1. SetAttack replaces that slot and
 * pushes the list through the dirty helper. On first creation, OnEndCreate clears the first slot
 * other than index 1 whose RtsSkillItem skill is marked IsStandardAttack.
 */
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [AutoAddComponent(typeof(RUnitActionProviderClient), new string[] { })]
    public class UnitActionProvider : RingMenuProvider, IComponentCreationCallback
    {
        public const int ATTACK_SLOT = 1;

        public void SetAttack(EntityTemplate attack)
        {
            if (ringMenu == null)
            {
                return;
            }
            // Assumes ringMenu has at least two entries. The attack slot is overwritten whatever
            // it held.
            ringMenu[ATTACK_SLOT] = attack;
            Dirty_UnitActionProvider.RingMenu(this, ringMenu.ToList());
        }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                for (int i = 0; i < ringMenu.Length; i++)
                {
                    if (i == ATTACK_SLOT || ringMenu[i] == null)
                    {
                        continue;
                    }

                    IComponentTemplate cmpItem = ringMenu[i].Cmp<RtsSkillItem>();
                    if (cmpItem == null)
                    {
                        continue;
                    }

                    EntityTemplate skillTemplate = cmpItem.GetDefaultValue<EntityTemplate>("SkillTemplate");
                    if (skillTemplate == null)
                    {
                        continue;
                    }

                    IComponentTemplate cmpSkill = skillTemplate.Cmp<Skill>();
                    if (cmpSkill != null && cmpSkill.GetDefaultValue<bool>("IsStandardAttack"))
                    {
                        ringMenu[i] = null;
                        // Stops after the first match, so a second standard-attack slot would stay
                        // in place.
                        break;
                    }
                }
            }
        }
    }
}
