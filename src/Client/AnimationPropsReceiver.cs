/*
 * Takes a prop name from an animation event, parses it into AnimationPropsEn and passes it to the
 * linked manager's SetProps; an unknown name is reported and ignored.
 */
using System;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client {
    class AnimationPropsReceiver : MonoBehaviour {
        [SerializeField]
        public AnimationPropsManager receiver;
        void SetProp(string prop) {
			AnimationPropsEn parsed;
			if (!Enum<AnimationPropsEn>.TryParse(prop, out parsed)) {
				LoggingBase<UnityEngine.Object>.Fail(this, "Unknown Prop '{0}' in Animation Event of {1}", prop, (receiver != null) ? receiver.name : this.name);
				return;
			}
			receiver.SetProps(parsed);
		}
	}
}
