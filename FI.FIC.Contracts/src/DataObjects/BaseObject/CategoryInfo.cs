/*
 * Holds a category's name and IID, without its description.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class CategoryInfo : FICDataTransferObject
    {
        public string CategoryName { get; set; }
        public string IID { get; set; }
    }
}
