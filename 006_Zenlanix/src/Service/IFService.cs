/*
 * Declares a named, described service that can be started, stopped and checked.
 */
namespace Zenlanix.Service
{
    public interface IFService
    {
        string Name { get; }
        string Description { get; }
        bool IsRunning { get; }
        void Start();
        void Stop();
    }
}
