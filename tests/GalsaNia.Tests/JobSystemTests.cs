/*
 * Tests MainThreadJobSystem using AssetBundleDataJob and a local two-frame job. They cover when a
 * job completes, how MayExecute holds a job back, progress reported during a coroutine, and a
 * bundle that cannot be read. The bundle files are written into the test's own temp folder.
 */
using GalsaNia.JobSystem;
using GalsaNia.ResourceSystem;
using System.Collections;
using Xunit;

namespace GalsaNia.Tests
{
    public class JobSystemTests : BundleFolder
    {
        private MainThreadJobSystem _jobs = new MainThreadJobSystem();

        [Fact]
        public void BundleJobRunsInFramesAndCompletesOnce()
        {
            var job = _jobs.CreateMainThreadJob<AssetBundleDataJob>("[AB] hero");
            job.AssetBundleFileName = WriteBundle("hero", "{'assets': [{'path': 'Assets/Characters/Hero/hero.png', 'type': 'UnityEngine.Object'}]}");
            int completed = 0;
            bool posted = false;
            job.Completed += () => completed++;
            job.AddPostAction(() => posted = true);

            Assert.False(job.IsDone);
            Assert.False(posted);
            _jobs.Update();
            _jobs.Update();

            Assert.True(job.IsDone);
            // Progress reads 1 once the job is done, whatever _progress holds.
            Assert.Equal(1f, job.Progress);
            // Completed fires on the Step that sets IsDone, and the done job is then dropped from
            // the list, so the count stays at 1.
            Assert.Equal(1, completed);
            Assert.True(posted);
            Assert.Equal("hero", job.GetAsset<UnityEngine.Object>("Assets/Characters/Hero/hero.png").name);
        }

        [Fact]
        public void JobWaitsWhileItMayNotExecute()
        {
            var job = _jobs.CreateMainThreadJob<AssetBundleDataJob>("[AB] hero");
            job.AssetBundleFileName = WriteBundle("hero", "{}");
            // While this flag is false, Update skips Step, so ExecuteJob never runs. The job stays
            // queued because it is not done.
            job.MayExecute = false;
            _jobs.Update();
            Assert.False(job.IsDone);

            job.MayExecute = true;
            _jobs.Update();
            Assert.True(job.IsDone);
        }

        [Fact]
        public void CoroutineMovesOneStepAFrame()
        {
            var job = _jobs.CreateMainThreadJob<TwoFrameJob>("two frames");
            job.MayExecute = true;
            _jobs.Update();
            _jobs.Update();
            Assert.False(job.IsDone);
            // Worked trace: Update 1 calls ExecuteJob and the first MoveNext, which sets 0.5 and
            // reaches the first yield. Update 2 reaches the second yield. Update 3 gets false from
            // MoveNext, so the job becomes done.
            Assert.Equal(0.5f, job.Progress);

            _jobs.Update();
            Assert.True(job.IsDone);
        }

        [Fact]
        public void BrokenBundleCompletesWithoutPostActions()
        {
            var broken = _jobs.CreateMainThreadJob<AssetBundleDataJob>("[AB] broken");
            broken.AssetBundleFileName = WriteBundle("broken", "not a bundle");
            bool posted = false;
            broken.AddPostAction(() => posted = true);
            _jobs.Update();
            Assert.True(broken.IsDone);
            Assert.False(posted);
            // The stub's Read catches the JsonException and gives a null bundle. The job still
            // completes, but it logs the failure and runs no post actions.
            Assert.Contains("was not loaded", _log.ToString());
        }

        private class TwoFrameJob : AbstarctJob
        {
            protected override void ExecuteJob()
            {
                SetCoroutine(Run);
            }

            private IEnumerator Run()
            {
                // The iterator body only starts at the first MoveNext, in the same Step as
                // ExecuteJob. So Progress reads 0.5 from the first frame on.
                _progress = 0.5f;
                yield return null;
                yield return null;
            }
        }
    }
}
