/*
 * Keeps at most one 3D subtitle per speaking Dialog3D, each cloned from an inactive prototype
 * under this panel. While enabled, it listens for dialog starts and config reloads. Subtitles
 * appear only when the config enables them and there is no native-language speech, and turning
 * them off clears all current ones. Each subtitle is removed when its dialog stops or its own
 * timeout fires, and both handlers are unsubscribed on removal so the dictionary and the events
 * stay in step.
 */
using System.Collections.Generic;
using UnityEngine;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class Subtitle3DPanel : EvilBehaviour
    {
        Dictionary<Dialog3D, Subtitle3D> subtitles = new Dictionary<Dialog3D, Subtitle3D>();
        
        [SerializeField]
        Subtitle3D subtitle3DPrototype;

        bool show = true;
        
        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            // The prototype is hidden so only the clones ever appear.
            subtitle3DPrototype.gameObject.SetActive(false);
            Seltalia.Shared.Config.OnAfterConfigReloadClient += OnAfterConfigReload;
            OnAfterConfigReload();
            subtitles.Clear();
            Dialog3D.OnDialog3DStarted += CreateSubtitle;
        }

        protected override void OnEvilDisable()
        {
            base.OnEvilDisable();
            Seltalia.Shared.Config.OnAfterConfigReloadClient -= OnAfterConfigReload;
            Dialog3D.OnDialog3DStarted -= CreateSubtitle;
            Clear();
        }

        void OnAfterConfigReload()
        {
	        show = Seltalia.Shared.Config.Subtitles && !LocaManager.HasNativeLanguageSpeech;
	        if(!show) Clear();
        }

        void Clear()
        {
            foreach(var subtitle in subtitles) {
                // Keys or values may already be destroyed Unity objects, so each one is checked
                // before it is used.
                if(subtitle.Key != null) {
                    subtitle.Key.OnDialog3DStopped -= DestroySubtitle;
                }
                if(subtitle.Value != null) {
                    Destroy(subtitle.Value.gameObject);
                }
            }
            subtitles.Clear();
        }

        void CreateSubtitle(Dialog3D provider, Seltalia.Shared.Loca.Entry loca)
        {
            if(!show) return;
            // Replacing any existing subtitle for the same speaker keeps the key unique, which
            // Dictionary.Add needs.
            DestroySubtitle(provider);

            Subtitle3D subtitle3D = Instantiate<Subtitle3D>(subtitle3DPrototype);
            subtitle3D.name = provider.name + "_Subtitle";
            subtitle3D.transform.SetParent(transform, false);
            subtitle3D.gameObject.SetActive(true);
            subtitle3D.Init(provider, loca);
            subtitles.Add(provider, subtitle3D);
            provider.OnDialog3DStopped += DestroySubtitle;

            // The speaker's stop event and the subtitle's timeout both route to DestroySubtitle,
            // and whichever comes first removes the entry.
            subtitle3D.OnFinished += DestroySubtitle;
        }

        void DestroySubtitle(Dialog3D provider)
        {
            if(provider == null) return;

            Subtitle3D subtitle3D;
            // A second call for the same speaker finds no entry and does nothing, so the double
            // subscription above is harmless.
            if(subtitles.TryGetValue(provider, out subtitle3D)) {
                provider.OnDialog3DStopped -= DestroySubtitle;
                if(subtitle3D != null) {
                    subtitle3D.OnFinished -= DestroySubtitle;
                    Destroy(subtitle3D.gameObject);
                }
                subtitles.Remove(provider);
            }
        }
    }
}
