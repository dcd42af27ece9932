/*
 * Maps only the Level and Creater columns of a workspace row. It is a narrower shape than
 * WorkSpace, which carries no column mappings.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class WorkSpaceItem
    {
        [FIDatatableColumnMapping("Level")]
        public int Level { get; set; }
        [FIDatatableColumnMapping("Creater")]
        public string Creater { get; set; }
    }
}
