/*
 * Runs a worker's current job as an activity and keeps the job's stage and responsible worker in
 * step with it. The job is read from the worker brain's Data on every access, so OnPop clears that
 * field only after all its checks. On push, the job moves to Preparing and a periodic check
 * watches for another worker taking it. On pop, an unfinished job held by this entity is marked
 * Aborted, reported to the JobManager and released, and the worker is rejected from it for 3 time
 * units.
 */
using System;

namespace Seltalia.Server
{
    public class JobActivity<T> : Activity
        where T : Job
    {
        /// <summary>
        /// Not serialized; OnEndCreate fetches it again from the entity.
        /// </summary>
        [NonSerialized]
        private WorkerBrain worker;

        public WorkerBrain Worker
        {
            get { return this.worker; }
        }

        /// <summary>
        /// Null when the worker has no job or its job is not a T.
        /// </summary>
        public T Data
        {
            get { return this.Worker.Data as T; }
        }

        #region Lifecycle

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);

            this.worker = this.Entity.Cmp<WorkerBrain>();
        }

        public override void OnPush()
        {
            base.OnPush();

            #region Job State magic
            // Checks SomeoneTookMyJob every 0.1 and, as the chain reads, stops once it returns
            // true.
            Thought.Every(0.1f)
                .When(SomeoneTookMyJob)
                .Stop();

            if (this.Data != null)
            {
                this.Data.Stage = Job.Progress.Preparing;
            }
            #endregion
        }

        public override void OnPop()
        {
            base.OnPop();
            #region Job State magic
            // Finished and Partial are kept; any other stage on a job this entity holds counts as
            // abandoned.
            if (this.Data != null
                && this.Data.Stage != Job.Progress.Finished
                && this.Data.Stage != Job.Progress.Partial
                && this.Data.ResponsibleWorker == this.Entity)
            {
                Log("Abort unfinished {0}-Job: {1}", this.Data.Stage, this.Data);
                this.Data.Stage = Job.Progress.Aborted;
            }

            if (this.Data != null)
            {
                this.Entity.GetManager<JobManager>().WorkerStoppedDoingJob(this.Data);
            }

            // Only a worker that still holds the job gets here, so a worker whose job was taken is
            // neither released nor rejected.
            if (this.Data != null && this.Data.ResponsibleWorker == this.Entity)
            {
                this.Data.ResponsibleWorker = null;

                if (this.Data.Stage == Job.Progress.Aborted && !GameLogicServer.BeforeSave)
                {
                    Log("Rejecting aborted job: {0}", this.Data);
                    this.Data.RejectedWorker.Add(this.Worker);
                    this.Data.RejectedWorkerTimeouts.Add(AI.Time + 3f);
                }
            }

            this.Worker.Data = null;
            #endregion
        }
        #endregion

        #region Job State magic

        /// <summary>
        /// Also true when there is no job any more, so the check ends the activity in that case
        /// too.
        /// </summary>
        private bool SomeoneTookMyJob()
        {
            if (this.Data != null && this.Data.ResponsibleWorker != this.Entity)
            {
                Log("{0} took my job.", this.Data.ResponsibleWorker);
            }
            return this.Data == null || this.Data.ResponsibleWorker != this.Entity;
        }
        #endregion
    }
}
