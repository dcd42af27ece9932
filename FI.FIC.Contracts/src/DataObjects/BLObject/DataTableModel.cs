/*
 * Tabular data as a list of column names and a list of RowModel rows, with no check that the two
 * agree.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class DataTableModel : FICDataTransferObject
    {
        public List<string> ColumnNames { get; set; }
        public List<RowModel> Datas { get; set; }
    }
}
