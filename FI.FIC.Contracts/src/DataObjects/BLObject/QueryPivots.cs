/*
 * Wraps an array of Chart.Pivot so that a set of pivots travels as one object. The array is null
 * until assigned.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class QueryPivots : FICDataTransferObject
    {
        public Chart.Pivot[] Pivots { get; set; }
    }
}
