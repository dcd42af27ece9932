/*
 * Holds one data table class row with its DTClassName, IID and description, each property tagged
 * with a column of the same name.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class DataTableClass : FICDataTransferObject
    {
        [FIDatatableColumnMapping("DTClassName")]
        public string DTClassName { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("Description")]
        public string Description { get; set; }
    }
}
