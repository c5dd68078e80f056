/*
 * Script action that gives a player an amount of evilness read from a float variable. When the
 * target variable resolves to an entity, it also shows that amount on the entity as a floating
 * number.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Resources")]
    public class GiveEvilness : ScriptActionImmediate
    {
        [Persist, NoAllowNull]
        public FloatVariable evilness;

        [Persist, NoAllowNull, Description("If you want a floating number, this is the entity where it raises")]
        public EntityVariable target;

        [Persist, Constant]
        public OwnerEn player = OwnerEn.SinglePlayer;

        public override void Perform ( ScriptActivity parent )
        {
            var evilAmount = evilness.GetValue(parent); 
            EvilnessManager.GiveEvilness(player, evilAmount);

            // A null target only skips the popup; the evilness has already been given.
            var targetEntity = target.GetValue(parent);
            if(targetEntity != null) {
                RPopup.FloatingNumberOn(targetEntity, evilAmount, FloatingNumber.Evilness);
            }
        }

    }
}
