/*
 * Names one database table and its kind as a DBTableType; DBTableField repeats TableName for each
 * column of such a table.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class DBTableInfo : FICDataTransferObject
    {
        public string TableName { get; set; }
        public DBTableType TableType { get; set; }
    }
}
