/*
 * Keeps every created job in a list. Each Update steps the jobs whose MayExecute is set, then
 * drops the jobs that are done.
 */
using System.Collections.Generic;

namespace GalsaNia.JobSystem
{
    public class MainThreadJobSystem : IJobSystem
    {
        private List<AbstarctJob> _jobs = new List<AbstarctJob>();

        public T CreateMainThreadJob<T>(string name) where T : AbstarctJob, new()
        {
            var job = new T();
            job.Name = name;
            _jobs.Add(job);
            return job;
        }

        public void Update()
        {
            // The loop runs over a copy of the list, so a job created during a Step can be added
            // safely. Such a job is first stepped on the next Update.
            foreach (var job in _jobs.ToArray())
            {
                if (job.MayExecute)
                    job.Step();
            }

            _jobs.RemoveAll(j => j.IsDone);
        }
    }
}
