using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// A general ledger data source of the financial reports (table GLDataSource).
    /// </summary>
    [Serializable]
    public class GLDataSource
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Tablename { get; set; }
        public string Filter { get; set; }
        public string AssemblyName { get; set; }
        public string TypeName { get; set; }
    }
}
