// Stand-in (see the project file): a named query parameter, its value sent as text.
namespace Zenlanix.Data.Connector.DataObjects
{
    public class QueryParam
    {
        public QueryParam(string name, string value, QueryPramTypes type)
        {
            Name = name;
            Value = value;
            Type = type;
        }

        public string Name { get; set; }

        public string Value { get; set; }

        public QueryPramTypes Type { get; set; }
    }
}
