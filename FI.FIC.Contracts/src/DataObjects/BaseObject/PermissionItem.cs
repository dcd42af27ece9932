/*
 * Holds one permission entry with its selected and disabled state. SubData nests further items of
 * the same type, so the entries form a tree of any depth.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class PermissionItem : FICDataTransferObject
    {
        public string ID { get; set; }
        public string Description { get; set; }
        public bool Selected { get; set; }
        public bool Disabled { get; set; }
        public PermissionItem[] SubData { get; set; }
        public string RptLevel { get; set; }
    }
}
