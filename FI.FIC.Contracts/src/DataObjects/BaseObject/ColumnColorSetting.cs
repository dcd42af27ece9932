/*
 * Pairs a decimal value with a colour string, one entry of a value-to-colour setting.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ColumnColorSetting : FICDataTransferObject
    {
        public decimal Value { get; set; }
        public string Color { get; set; }
    }
}
