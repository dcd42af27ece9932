/*
 * Groups FieldFormatObj arrays by data type, one array each for boolean, date, float, integer and
 * string values. Any of the arrays may be null.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class DataTypeFormats : FICDataTransferObject
    {
        public FieldFormatObj[] dtBoolean { get; set; }
        public FieldFormatObj[] dtDate { get; set; }
        public FieldFormatObj[] dtFloat { get; set; }
        public FieldFormatObj[] dtInteger { get; set; }
        public FieldFormatObj[] dtString { get; set; }
    }
}
