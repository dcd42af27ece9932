/*
 * Names the two transfer encodings: Binary is zero and Xml is one.
 */
namespace Zenlanix.ServiceModel
{
    public enum DataTransFormat
    {
        Binary,
        Xml,
    }
}
