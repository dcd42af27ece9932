// Stand-in for the connector client of the FI data connector library (not served by NuGet; no
// connector server can be reached here). Only the members 001_FI calls; each server call fails
// with a Zenlanix.FIException, which ConnectorManager translates into its connector error.
using System;
using System.Collections.Generic;
using System.Data;
using Zenlanix.Data.Connector.DataObjects;

namespace Zenlanix.Data.Connector.Client
{
    /// <summary>
    /// Keeps the server, company ID and token given to the constructor in read-only properties.
    /// Each public method sets any out parameter to DateTime.MinValue or null, then throws the
    /// FIException built by Unreachable, whose message names Server, so none of them returns a
    /// value.
    /// </summary>
    public class FIConnector
    {
        public FIConnector(string server, string companyID, string token)
        {
            this.Server = server;
            this.CompanyID = companyID;
            this.Token = token;
        }

        public string Server { get; private set; }

        public string CompanyID { get; private set; }

        public string Token { get; private set; }

        public AgentInfo[] GetAgents()
        {
            throw Unreachable();
        }

        public AgentDbConnectionInfo[] GetDbConnections(string agentID)
        {
            throw Unreachable();
        }

        public DataTable GetDatatable(QueryCommand command, out DateTime refreshTime)
        {
            refreshTime = DateTime.MinValue;
            throw Unreachable();
        }

        public DataTable GetDatatable(QueryCommand command, out DateTime refreshTime, out DataTable schemaTable)
        {
            refreshTime = DateTime.MinValue;
            schemaTable = null;
            throw Unreachable();
        }

        public LdapUserInfo LdapAuthenticate(string agentID, string agentToken, string userID, string password)
        {
            throw Unreachable();
        }

        public LdapUserInfo[] SearchLdapUsers(string agentID, string agentToken, string userName)
        {
            throw Unreachable();
        }

        public KeyValuePair<string, string>[] GetDatabaseObjects(string agentID, string agentToken, string dbConnectionID)
        {
            throw Unreachable();
        }

        public DataTable GetSchemaTable(string agentID, string agentToken, string dbConnectionID, string objectName)
        {
            throw Unreachable();
        }

        public DownloadFileResult DownloadFile(string agentID, string agentToken, string dbConnectionID, string fileName, bool allowCache, out DateTime refreshTime)
        {
            refreshTime = DateTime.MinValue;
            throw Unreachable();
        }

        private FIException Unreachable()
        {
            return new FIException(0, "The connector server " + Server + " can't be reached: the connector client is not available on this machine.", null);
        }
    }
}
