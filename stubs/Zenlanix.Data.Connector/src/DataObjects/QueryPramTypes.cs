// Stand-in (see the project file): the type tags of query parameters.
namespace Zenlanix.Data.Connector.DataObjects
{
    public enum QueryPramTypes
    {
        String,
        Int32,
        Double,
        DateTime
    }
}
