/*
 * Turns the assignment data into a lookup from assignment id to animation id to clip variations.
 * The lookup is built once in OnEndCreate and used by ServerAnimation through GetVariations.
 */
using System;
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class ServerAnimationData : IComponent, IComponentCreationCallback
	{
		[NonSerialized]
		public ServerAnimationAssignment[] data;

		[NonSerialized]
		private Dictionary<string, Dictionary<string, ServerAnimationClipInfo[]>> byId = new Dictionary<string, Dictionary<string, ServerAnimationClipInfo[]>>();

		public Entity Entity { get; private set; }
		public void OnEndCreate(bool isNewCreated)
		{
			// A later assignment with a repeated id replaces the earlier one. An assignment
			// without Assignments is asserted and left as an empty inner map.
			foreach (var assignment in data)
			{
				var dic = new Dictionary<string, ServerAnimationClipInfo[]>();
				byId[assignment.AssignmentId] = dic;

				LoggingBase<IComponent>.Assert(assignment.Assignments != null, "{0} needs its animation assignments recreated. (Right-click in Server-inspector title)", assignment.AssignmentId);

				if (assignment.Assignments == null)
					continue;

				foreach (var variations in assignment.Assignments)
				{
					// Incomplete entries are logged but still stored, so a null variation array
					// can be returned later.
					if (variations.Variations == null || variations.AnimationId == null)
						LoggingBase<IComponent>.Info(variations.AnimationId + " - " + variations.Variations);

					dic[variations.AnimationId] = variations.Variations;
				}
			}
		}

        /// <summary>
        /// Returns null if either the assignment id or the animation id is unknown.
        /// </summary>
        public ServerAnimationClipInfo[] GetVariations(string assignmentId, string animationId)
        {
			Dictionary<string, ServerAnimationClipInfo[]> dic;

            if (!byId.TryGetValue(assignmentId, out dic))
                return null;

            ServerAnimationClipInfo[] infos;

            if (!dic.TryGetValue(animationId, out infos))
                return null;

            return infos;
        }
    }
}
