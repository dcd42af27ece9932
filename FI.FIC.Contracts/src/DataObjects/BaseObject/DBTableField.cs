/*
 * Describes one column of a database table: its name and table, its type as both a DBDataType and
 * a type name, length, nullability, precision and scale.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class DBTableField : FICDataTransferObject
    {
        public string TableName { get; set; }
        public DBDataType FieldType { get; set; }
        public string FieldTypeName { get; set; }
        public string FieldName { get; set; }
        public int Length { get; set; }
        public bool IsNullAble { get; set; }
        public int Precision { get; set; }
        public int Scale { get; set; }
    }
}
