using System.Collections.Generic;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// The names of the objects that use a data table or a data connection.
    /// </summary>
    public class DTDependencys : FICDataTransferObject
    {
        public List<string> DataTables { get; set; } = new List<string>();
        public List<string> Charts { get; set; } = new List<string>();
        public List<string> MessageTypes { get; set; } = new List<string>();
    }
}
