/*
 * Job aimed at one Tile, whose identity and hash come only from Place.
 */
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    public abstract class JobSingleTile : Job
    {
        public Tile Place;

        public override bool IsSameJob(object obj)
        {
            return this.Place == ((JobSingleTile)obj).Place;
        }

        public override int GetTargetHashCode()
        {
            return this.Place.GetHashCode();
        }
    }
}
