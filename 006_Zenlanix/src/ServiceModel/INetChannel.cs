/*
 * Declares a channel that takes a request byte buffer and returns a byte buffer.
 */
namespace Zenlanix.ServiceModel
{
    public interface INetChannel
    {
        byte[] Invoke(byte[] buffer);
    }
}
