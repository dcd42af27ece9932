/*
 * Pairs an item's IID with a URL, sent by property name through FICDataTransferObject.
 */
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects
{
    public class GeneratorUrl : FICDataTransferObject
    {
        public string IID { get; set; }
        public string URL { get; set; }
    }
}
