using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.BaseObject;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    /// <summary>
    /// The fields and a few sample rows of data tables, by data table IID.
    /// </summary>
    public class SampleDataTableResult : FICDataTransferObject
    {
        public Dictionary<string, TableField[]> Fields { get; set; } = new Dictionary<string, TableField[]>();
        public Dictionary<string, Zenlanix.Data.FIDataTable> Data { get; set; } = new Dictionary<string, Zenlanix.Data.FIDataTable>();
    }
}
