/*
 * Holds one language's content for an alert, keyed by LanguageCode. It does not derive from
 * FICDataTransferObject.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class AlertLanguages
    {
        public string LanguageCode { get; set; }
        public string Content { get; set; }
    }
}
