/*
 * Script action that writes the world tile manager's last digger into a non-constant entity
 * variable, or writes null when the world has no TileManager.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Room")]
    public class GetLastTileDigger : ScriptActionImmediate
    {
        [NoAllowNull, EvilRequireComponent(typeof(TileArea)), Persist]
        EntityVariable targetVariable;

        public override void Perform(ScriptActivity parent)
        {
            if (targetVariable == null) {
                parent.ScriptWarn("GetLastTileDigger variable is null");
                return;
            }
            // A constant variable cannot receive the result, so the action warns and writes
            // nothing.
            if (targetVariable.IsConstant) {
                parent.ScriptWarn("GetLastTileDigger variable must not be constant.");
                return;
            }

            var tileManager = World.Cmp<TileManager>();
            // Writing null, instead of leaving the variable as it was, keeps an earlier value from
            // being read as the current digger.
            if (tileManager == null) {
                // set the value to null
                targetVariable.SetValue(parent, null);
                return;
            }

            targetVariable.SetValue(parent, tileManager.LastDigger);
        }

    }
}
