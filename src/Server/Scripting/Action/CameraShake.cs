/*
 * Starts a camera shake for OwnerEn.Neutral, using the persisted force of 1.0 and duration of 0.5
 * unless they are changed.
 */
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    public class CameraShake : ScriptActionImmediate
    {
        [Persist, Constant]
        float force = 1.0f;

        [Persist, Constant]
        float duration = 0.5f;

        public override void Perform(ScriptActivity parent)
        {
            RGodsCamera.StartCameraShake(OwnerEn.Neutral, force, duration);
        }
    }
}
