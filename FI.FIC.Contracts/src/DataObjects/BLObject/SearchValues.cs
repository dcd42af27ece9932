/*
 * Holds one search condition, made of a field, an operator and a value, as strings. Unlike most
 * types here, it does not derive from FICDataTransferObject.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class SearchValues
    {
        public string SearchField { get; set; }
        public string SearchOprator { get; set; }
        public string SValue { get; set; }
    }
}
