/*
 * A pollable operation that reports whether it has finished and how far along it is.
 */
namespace GalsaNia.JobSystem
{
    public interface IAsyncOp
    {
        bool IsDone { get; }
        float Progress { get; }
    }
}
