/*
 * Declares a string-keyed cache of byte buffers with get, set, remove and clear.
 */
namespace Zenlanix.Cache
{
    public interface IFICache
    {
        byte[] GetData(string key, bool ignoreExpired);
        void SetData(string key, byte[] buffer, int expirminutes);
        void Remove(string key);
        void Clear();
    }
}
