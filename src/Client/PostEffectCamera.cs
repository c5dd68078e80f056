/*
 * Adds a second camera to this object that renders only the PostEffect layer into the main
 * camera's target, and keeps its projection in step with the god camera. EvilStart creates and
 * configures it. Each EvilUpdate copies aspect, field of view and clip planes from the main
 * camera, and EvilDestroy removes the added camera.
 */
using Seltalia;

using UnityEngine;

namespace Seltalia.Client
{
    public class PostEffectCamera : EvilBehaviour, IEvilUpdate
    {
        public PostEffectCamera()
            : base()
        {
        }

        Camera mainCamera;
        Camera myCamera;

        void IEvilUpdate.EvilUpdate()
        {
            if (myCamera == null || mainCamera == null)
                return;

            myCamera.aspect = mainCamera.aspect;
            myCamera.farClipPlane = mainCamera.farClipPlane;
            myCamera.fieldOfView = mainCamera.fieldOfView;
            myCamera.nearClipPlane = mainCamera.nearClipPlane;
        }

        protected override void EvilStart()
        {
            base.EvilStart();

            mainCamera = GodsCamera.instance.GetComponent<Camera>();
            myCamera = gameObject.AddComponent<Camera>();
            myCamera.renderingPath = RenderingPath.Forward;
            myCamera.clearFlags = CameraClearFlags.Nothing;
            // Depth -1 orders it before cameras of higher depth, and the clear flag Nothing leaves
            // what is already in the target untouched.
            myCamera.depth = -1;
            myCamera.cullingMask = ConstantsClient.Layers.PostEffect.Mask();
            myCamera.targetTexture = mainCamera.targetTexture;
        }

        protected override void EvilDestroy()
        {
            base.EvilDestroy();
            myCamera.DestroyCorrectly();
        }

        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }
    }

}
