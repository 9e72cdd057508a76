/*
 * Creates a job of type T with the given name. T needs a parameterless constructor.
 */
namespace GalsaNia.JobSystem
{
    public interface IJobSystem
    {
        T CreateMainThreadJob<T>(string name) where T : AbstarctJob, new();
    }
}
