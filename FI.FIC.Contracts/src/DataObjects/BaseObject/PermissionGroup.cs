/*
 * Groups permission items under a Title; Nodes is an array that stays null until assigned.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class PermissionGroup : FICDataTransferObject
    {
        public string Title { get; set; }
        public PermissionItem[] Nodes { get; set; }
    }
}
