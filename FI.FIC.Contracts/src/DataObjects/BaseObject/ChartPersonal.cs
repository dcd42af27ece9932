/*
 * Bundles a user's chart settings: grid column layouts and client-language texts; it does not
 * derive from FICDataTransferObject.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ChartPersonal
    {
        public ChartGridWidth[] GridWidths { get; set; }
        public ChartPersonalLanguage ClientLanguage { get; set; }
    }
}
