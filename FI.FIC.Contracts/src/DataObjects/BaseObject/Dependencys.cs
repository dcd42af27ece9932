/*
 * Lists dependent items in two groups, data tables and custom filter types, each as an array of
 * DependencysItem.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class Dependencys : FICDataTransferObject
    {
        public DependencysItem[] DataTables { get; set; }
        public DependencysItem[] CustomFilterTypes { get; set; }
    }
}
