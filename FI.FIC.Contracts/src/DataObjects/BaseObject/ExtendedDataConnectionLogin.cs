/*
 * Holds login details for an extended connection. KVValue, EDCIID, IID and URL map to columns.
 * ClientKVValues, an array of FICDictionaryEntry, has no mapping and stays null unless assigned.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ExtendedDataConnectionLogin : FICDataTransferObject
    {
        public FICDictionaryEntry[] ClientKVValues { get; set; }
        [FIDatatableColumnMapping("KVValue")]
        public string KVValue { get; set; }
        [FIDatatableColumnMapping("EDCIID")]
        public string EDCIID { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("URL")]
        public string URL { get; set; }
    }
}
