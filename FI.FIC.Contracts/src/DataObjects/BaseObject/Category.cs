/*
 * Holds a category's IID, name and description as plain strings.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class Category : FICDataTransferObject
    {
        public string IID { get; set; }
        public string CategoryName { get; set; }
        public string Description { get; set; }
    }
}
