/*
 * On fresh creation, picks the buff template whose slot matches the current game difficulty and
 * creates that buff on this entity. There are four slots, labelled by Difficulty, with fixed order
 * and size.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Server
{
    class WorldDifficultyBuffManager : IComponent, IComponentCreationCallback
    {
        [Persist, ConstantAttribute, EvilRequireComponent(typeof (Buff)), LabelFrom(Enum = typeof(Difficulty)), NoReorder, NoListAddRemove]
        EntityTemplate[] difficultyBuffs = new EntityTemplate[4];

      	public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated && difficultyBuffs != null)
            {
                Difficulty difficulty = ServerUtils.CurrentGameSettings.Difficulty;
                // The enum value is the slot index; for example, a difficulty with value 2 uses
                // slot 2, and an index out of range or an empty slot creates nothing.
                int index = (int)difficulty;
                if(index >=0 && index < difficultyBuffs.Length && difficultyBuffs[index] != null)
                    Buff.Create(Entity, difficultyBuffs[index]);
            }
        }
    }
}
