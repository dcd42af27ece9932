/*
 * Holds one access right: the object by ObjectID and ObjectType, a data table type and table, and
 * the AuthenticationState granted; it does not derive from FICDataTransferObject.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class DataRight
    {
        public string ObjectID { get; set; }
        public DBObjectType ObjectType { get; set; }
        public int DataTableType { get; set; }
        public AuthenticationState RightValue { get; set; }
        public string IID { get; set; }
        public string DataTableIID { get; set; }
    }
}
