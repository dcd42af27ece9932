// Stand-in (see the project file): an agent registered on the connector server.
namespace Zenlanix.Data.Connector.DataObjects
{
    public class AgentInfo
    {
        public string ID { get; set; }

        public string Name { get; set; }
    }
}
