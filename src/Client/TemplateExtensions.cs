/*
 * Checks whether a template can be built, returning a translation that is Valid when it holds an
 * error and Null when building is allowed. The location overloads first run the cost check from
 * BuildCostClient, then, for a non-zero location, ask GimmickClient about placement and report any
 * blocking object.
 */
using UnityEngine;
using Seltalia.Shared;
using Seltalia.Client;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    static public class TemplateExtensions
    {
        static public LocaManager.Translation CanBuild(this Template template)
        {

            LocaManager.Translation can = BuildCostClient.CanBuild(template);
            // A Valid result carries the failure text; anything else means the check passed.
            if (can.Valid)
            {
                return can;
            }

            return LocaManager.Translation.Null;
        }

        static public LocaManager.Translation CanBuild(this Template template, ref PosHead location)
        {
            GameObject tmp;
            // The blocking object is discarded here.
            return template.CanBuild(ref location, out tmp);
        }

        static public LocaManager.Translation CanBuild(this Template template, ref PosHead location, out GameObject blockingGimmick)
        {
            blockingGimmick = null;

            LocaManager.Translation can = template.CanBuild();
            if (can.Valid)
            {
                return can;
            }

            // A zero location skips the placement check, so only costs are tested.
            if (location != PosHead.Zero)
            {
                can = GimmickClient.CanBuild(template, ref location, out blockingGimmick);
                if (can.Valid)
                {
                    return can;
                }
            }

            return LocaManager.Translation.Null;
        }
    }
}
