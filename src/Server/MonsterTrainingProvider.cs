/*
 * Ring menu provider type that adds no fields or behaviour to RingMenuProvider.
 */
namespace Seltalia.Server
{
    public class MonsterTrainingProvider : RingMenuProvider
    {
        public MonsterTrainingProvider()
        {
        }
    }
}
