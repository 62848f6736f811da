// Stand-in for Unity.Jobs (Unity engine job system): a scheduled job runs at once on the calling thread, so its handle is always complete.
using Unity.Collections;

namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    public struct JobHandle
    {
        /// <summary>The job already ran when it was scheduled.</summary>
        public void Complete()
        {
        }

        public static void CompleteAll(NativeArray<JobHandle> jobs)
        {
            for (int i = 0; i < jobs.Length; i++) jobs[i].Complete();
        }
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default(JobHandle)) where T : struct, IJob
        {
            dependsOn.Complete();
            jobData.Execute();
            return new JobHandle();
        }
    }
}
