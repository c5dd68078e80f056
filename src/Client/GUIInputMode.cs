/*
 * Makes the GUI take mouse input whenever the pointer is over an EventSystem UI object. Mouse up
 * and mouse move are claimed only if no tile range, RTS or camera drag is running and no skill
 * cast is active, so those modes keep receiving the pointer while their action lasts. It also
 * tracks the left button on the sage controller's clicking flag and passes the viewport position
 * to the hand on every move.
 */
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Seltalia.Client
{
    public class GUIInputMode : InputMode
    {
        public override InputResult MouseButtonDown(MouseEventArgs e)
        {
            // The clicking flag is set on every left press, even when the pointer is not over the
            // UI.
            if (e.Left)
                EvilHand.MyHand.sageController.clicking = true;
            return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject() ? InputResult.Completed : InputResult.Nothing;
        }

        public override InputResult MouseButton(MouseEventArgs e)
        {
            return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject() ? InputResult.Completed : InputResult.Nothing;
        }

        public override InputResult MouseButtonUp(MouseEventArgs e)
        {
            if (e.Left)
                EvilHand.MyHand.sageController.clicking = false;

            // The checks short-circuit in order. A mode the manager does not return counts as not
            // dragging or inactive. If the manager instance is null, only the pointer test and the
            // tile drag decide.
            bool ret = EventSystem.current != null
                       && EventSystem.current.IsPointerOverGameObject()
                       && !TileRangeSelectionInputMode.IsDragging;
            var evilInputManager = EvilInputManager.instance;
            if (ret && evilInputManager != null)
            {
                var rtsMode = evilInputManager.Get<RTSInputMode>();
                ret &= rtsMode == null || !rtsMode.IsDragging;
                if (ret)
                {
                    var cameraMode = evilInputManager.Get<CameraInputMode>();
                    ret &= cameraMode == null || !cameraMode.IsDragging;
                    if (ret)
                    {
                        var skillCastMode = evilInputManager.Get<SkillCastMode>();
                        ret &= skillCastMode == null || !skillCastMode.isActive;
                    }
                }
            }
            return ret ? InputResult.Completed : InputResult.Nothing;
        }

        public override InputResult MouseMove(MouseEventArgs e)
        {
            // The position is forwarded before any check, so the hand follows the pointer even
            // while it is over the UI.
            EvilHand.MyHand.SetInputPosition(e.positionVP);

            // This is the same rule as in MouseButtonUp, and the two copies must stay in step.
            bool ret = EventSystem.current != null
                       && EventSystem.current.IsPointerOverGameObject()
                       && !TileRangeSelectionInputMode.IsDragging;
            var evilInputManager = EvilInputManager.instance;
            if (ret && evilInputManager != null)
            {
                var rtsMode = evilInputManager.Get<RTSInputMode>();
                ret &= rtsMode == null || !rtsMode.IsDragging;
                if (ret)
                {
                    var cameraMode = evilInputManager.Get<CameraInputMode>();
                    ret &= cameraMode == null || !cameraMode.IsDragging;
                    if (ret)
                    {
                        var skillCastMode = evilInputManager.Get<SkillCastMode>();
                        ret &= skillCastMode == null || !skillCastMode.isActive;
                    }
                }
            }
            return ret ? InputResult.Completed : InputResult.Nothing;
        }
    }
}
