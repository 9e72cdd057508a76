/*
 * A job that runs one step per frame. Its first Step calls ExecuteJob once, and ExecuteJob may
 * install a coroutine through SetCoroutine. Each later Step advances that coroutine by one
 * MoveNext. Once the coroutine ends, or if there never was one, the job sets IsDone and raises
 * Completed. Progress reads 1 once the job is done.
 */
using System;
using System.Collections;

namespace GalsaNia.JobSystem
{
    public abstract class AbstarctJob : IAsyncOp
    {
        public event Action Completed;

        public string Name { get; set; }
        public bool MayExecute { get; set; }
        public bool IsDone { get; private set; }
        public float Progress { get { return IsDone ? 1 : _progress; } }
        protected float _progress;
        private bool _started;
        private IEnumerator _coroutine;

        protected abstract void ExecuteJob();

        protected void SetCoroutine(Func<IEnumerator> coroutine)
        {
            _coroutine = coroutine();
        }

        internal void Step()
        {
            if (!_started)
            {
                _started = true;
                ExecuteJob();
            }

            // With no coroutine, the job finishes in the same Step that called ExecuteJob.
            if (_coroutine != null && _coroutine.MoveNext())
                return;

            IsDone = true;
            if (Completed != null) Completed();
        }
    }
}
