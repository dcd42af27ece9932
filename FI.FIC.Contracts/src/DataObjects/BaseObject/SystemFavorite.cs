/*
 * Holds a favorite entry: a system name, a favorite name, a parameter string, a URL and an icon
 * URL, all plain strings with no column mapping.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class SystemFavorite : FICDataTransferObject
    {
        public string SystemName { get; set; }
        public string FavoriteName { get; set; }
        public string ParamString { get; set; }
        public string URL { get; set; }
        public string IcoURL { get; set; }
    }
}
