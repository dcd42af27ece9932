/*
 * Carries one cache job: source connection, query body and two-phase flag, scripts run around the
 * load, destination table, name, and expiry minutes, which default to 30.
 */
using System.Data.SqlClient;
using System.Collections.Concurrent;

namespace FI.FIC.Cache
{
    public class SQLQueryInfo
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string ConnectionId { get; set; }

        public string DestinationTableName { get; set; }

        public string SQlBody { get; set; }

        public string SQLBefore { get; set; }

        public string SQLAfter { get; set; }

        public bool IsTwoPhase { get; set; }

        public int ExpireMinutes { get; set; } = 30;

    }
}
