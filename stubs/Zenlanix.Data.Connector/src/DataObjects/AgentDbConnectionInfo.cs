// Stand-in (see the project file): a database connection offered by a connector agent.
namespace Zenlanix.Data.Connector.DataObjects
{
    public class AgentDbConnectionInfo
    {
        public string ID { get; set; }

        public string Name { get; set; }

        /// <summary>Kind of the connection, numbered as in the fourth part of a connector connection string.</summary>
        public int ConnectionType { get; set; }
    }
}
