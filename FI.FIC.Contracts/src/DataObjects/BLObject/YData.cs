/*
 * Holds how a Y value is shown: its column type, expression, format string and int database type.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class YData : FICDataTransferObject
    {
        public string ColumnType { get; set; }
        public string Expression { get; set; }
        public string FieldFormat { get; set; }
        public int DBType { get; set; }
    }
}
