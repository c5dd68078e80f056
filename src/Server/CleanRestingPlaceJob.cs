/*
 * Turns a resting place that is not ready into a job that stores the place and its location. The
 * worker's CleanRestingPlace activity walks there, waits a fixed cleaning time and then marks the
 * place ready.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
public class CleanRestingPlaceJob : JobLocationTarget
{
    public CleanRestingPlaceJob() { }

    public RestingPlace Place;

    public override Job.CategoryEn Category
    {
        get { return Job.CategoryEn.BrewBeer; }
    }

    public override Activity GetActivity(WorkerBrain worker)
    {
        return worker.Entity.CmpOrAdd<CleanRestingPlace>();
    }

    public static CleanRestingPlaceJob Create(RestingPlace place)
    {
        // A place that is already ready yields no job, so callers must handle null.
        if (place.Ready) return null;
        CleanRestingPlaceJob job = new CleanRestingPlaceJob();
        job.Target = place.Entity.Location;
        job.Place = place;
        return job;
    }
}

public class CleanRestingPlace : JobActivity<CleanRestingPlaceJob>, IActivityPerformAll, IBrainDescription
{
    /// <summary>
    /// Synchronized flag that is true only from the start of the cleaning wait until OnPop resets
    /// it, so an interrupted clean does not leave it set.
    /// </summary>
    [Synch] private bool activelyCleaning;

    private bool ActivelyCleaning
    {
        get
        {
            return activelyCleaning;

        }
        set { this.Set(ref activelyCleaning, value); }
    }

    public ActivityInfo ActivityInfo
    {
        get
        {
            return new ActivityInfo()
            {
                ActivityDescription = Loca.activity_worker_clean_resting,
                ActivityType = ActivityTypeEn.BrewBeer
            };
        }
    }

    public System.Collections.Generic.IEnumerable<BrainInstruction> PerformAll()
    {
        yield return Move(Data.Target.Position);

        Data.Stage = Job.Progress.Working;

        ActivelyCleaning = true;

        // Ready is set only after this wait completes; if the activity is stopped earlier, the
        // place stays not ready.
        yield return Wait(Constants.Instance.RestingCleanSeconds);

		Data.Place.Ready = true;
		
		Data.Stage = Job.Progress.Finished;
    }

    public override void OnPop()
    {
        base.OnPop();
        ActivelyCleaning = false;
    }
}

}
