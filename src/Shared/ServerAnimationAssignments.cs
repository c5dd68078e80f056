/*
 * Server-side animation data: an assignment id maps to per-animation entries, each listing clip
 * variations; event info names a function and its time.
 */
using System; 

namespace Seltalia.Shared
{
    public struct ServerAnimationAssignment
    {
        public string AssignmentId;
        public ServerAssignmentInfo[] Assignments;
    }
    public struct ServerAnimationEventInfo
    {
        public String FunctionName;
        public float Time;
    }
    public struct ServerAssignmentInfo
    {
        public string AnimationId;
        public ServerAnimationClipInfo[] Variations;
    }
}
