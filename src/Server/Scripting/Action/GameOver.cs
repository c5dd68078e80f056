/*
 * Ends the game for one player, as a win or a loss, through that player's GameOverManager, which
 * is also handed the optional extro script.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Common")]
    public class GameOver : ScriptActionImmediate
    {
        public enum Ending : byte
        {
            Wins,
            Loses
        }

        [Constant, Persist]
        OwnerEn player;

        [Constant, Persist, NoAllowNull]
        Ending ending;

        [Constant, Persist]
        [Description("Extro script to start")]
        ScriptContainer extroScript;

        public override void Perform(ScriptActivity parent)
        {
            // The manager is looked up per player; a missing manager is reported through the
            // assertion, and the guard below then skips the ending entirely.
            var gom = ManagerComponent<GameOverManager>.GetInstance(player);
            LoggingBase<IComponent>.Assert(true, LogModuleEn.Script, parent, gom != null, "Cannot find GameOverManager for player [{0}] in GameOver ScriptAction.", player);
            if (gom != null)
            {
                switch (ending)
                {
                    case Ending.Wins:
                        gom.Win(extroScript);
                        break;
                    case Ending.Loses:
                        gom.Lose(extroScript);
                        break;
                    // Reached only by a byte value outside Wins and Loses; it then warns and
                    // neither Win nor Lose is called.
                    default:
                        parent.ScriptWarn("Unhandled Ending [{0}] in GameOver ScriptAction.", ending);
                        break;
                }
            }
        }
    }
}
