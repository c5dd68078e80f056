namespace Seltalia.Shared
{
    /// <summary>
    /// One clip variation of an animation as the server knows it (made by the client's
    /// AnimationAssignment): its length, playback speed, random weight and events.
    /// </summary>
    public class ServerAnimationClipInfo
    {
        public string Clip;
        public float Length;
        public float Speed;
        public float Weight;
        public ServerAnimationEventInfo[] Events;

        /// <summary>Length in seconds at the clip's speed.</summary>
        public float EffectiveLength
        {
            get { return Speed != 0f ? Length / Speed : 0f; }
        }

        /// <summary>Time in seconds (at the clip's speed) of the first event with that function name, or -1 when the clip has none.</summary>
        public float GetEffectiveEventTime(string functionName)
        {
            if (Events != null)
            {
                foreach (var e in Events)
                {
                    if (e.FunctionName == functionName)
                        return Speed != 0f ? e.Time / Speed : e.Time;
                }
            }
            return -1f;
        }
    }
}
