/*
 * Describes one field format: the format string, an example, a US-English example and its display
 * text.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class FieldFormatObj : FICDataTransferObject
    {
        public string FormatX { get; set; }
        public string Example { get; set; }
        public string UsEnExample { get; set; }
        public string Display { get; set; }
    }
}
