/*
 * Switches a fixed visual representation to a version number that is read from an integer variable
 * each time the action runs.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Common")]
    public class ChangeVisualRepresentation : ScriptActionImmediate
    {
        [Persist, Constant, NoAllowNull]
        VisualRepresentationServer visual;

        [Persist, NoAllowNull]
        IntVariable version;

        public override void Perform(ScriptActivity parent)
        {
            visual.SetRepresentation(version.GetValue(parent));
        }
    }
}
