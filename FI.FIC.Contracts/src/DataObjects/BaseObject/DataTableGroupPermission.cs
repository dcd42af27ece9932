/*
 * Holds one data table group with its name and description and two flags, Accessible and Enabled,
 * the same pair DataTablePermission carries for single tables.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class DataTableGroupPermission : FICDataTransferObject
    {
        public bool Accessible { get; set; }
        public bool Enabled { get; set; }
        public string IID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
