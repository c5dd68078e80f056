/*
 * Holds a source target id and animation prop for a coming currency change.
 */
namespace Seltalia.Shared
{
    public class UpcomingCurrencyVariationInfo
    {
        public int FromTargetId;
        public AnimationPropsEn AnimationProp;
    }
}
