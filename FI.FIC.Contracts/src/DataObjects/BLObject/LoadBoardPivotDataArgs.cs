/*
 * Arguments for loading a board pivot's data: the pivot, an IsData flag, search conditions and the
 * user IID.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class LoadBoardPivotDataArgs
    {
        public BoardPivot item { get; set; }
        public bool IsData { get; set; }
        public List<SearchValues> SearchCondition { get; set; }
        public string UserIID { get; set; }
    }
}
