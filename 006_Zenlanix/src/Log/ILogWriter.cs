/*
 * Declares a sink that records one log entry made of five text fields.
 */
namespace Zenlanix.Log
{
    public interface ILogWriter
    {
        void Write(string logtype, string category, string source, string message, string detail);
    }
}
