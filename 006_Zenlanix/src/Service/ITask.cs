/*
 * Declares a unit of work that is run through a single DoWork call.
 */
namespace Zenlanix.Service
{
    public interface ITask
    {
        void DoWork();
    }
}
