using System.Runtime.Serialization;

namespace FI.FIC.DataProviders.DataTableProvider.DataService
{
    /// <summary>The answer of the FIC data service: the copy's table name, or the error.</summary>
    [DataContract]
    public class FICDataServiceResult
    {
        /// <summary>Empty when the refresh worked.</summary>
        [DataMember]
        public string ErrorMessage { get; set; }

        /// <summary>The table of the destination database that holds the copy.</summary>
        [DataMember]
        public string ResultTableName { get; set; }
    }
}
