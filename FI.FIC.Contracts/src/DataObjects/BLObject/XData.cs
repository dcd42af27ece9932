/*
 * Holds the format string and int database type of an X value.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class XData : FICDataTransferObject
    {
        public string FieldFormat { get; set; }
        public int DBType { get; set; }
    }
}
