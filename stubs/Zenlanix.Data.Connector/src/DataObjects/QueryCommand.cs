// Stand-in (see the project file): a query sent to a connector agent.
using System.Collections.Generic;

namespace Zenlanix.Data.Connector.DataObjects
{
    public class QueryCommand
    {
        public QueryCommand()
        {
            Parameters = new List<QueryParam>();
        }

        public string AgentID { get; set; }

        public string DbConnectionID { get; set; }

        public string AccessToken { get; set; }

        public string Command { get; set; }

        /// <summary>Largest number of rows to return; -1 for no limit.</summary>
        public int MaxRows { get; set; }

        public bool TwoPhaseExecute { get; set; }

        public bool AllowCache { get; set; }

        /// <summary>Extra request XML (the spreadsheet and sheet of an Excel agent); empty for a database query.</summary>
        public string Reserve { get; set; }

        public List<QueryParam> Parameters { get; private set; }
    }
}
