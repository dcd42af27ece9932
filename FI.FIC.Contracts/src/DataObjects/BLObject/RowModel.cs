/*
 * Holds one row as a list of cell strings kept in list order. The list is null until assigned.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class RowModel : FICDataTransferObject
    {
        public List<string> CellDatas { get; set; }
    }
}
