/*
 * Groups a chart's target Y settings: a list of ChartDYPStructure proportions, and the match
 * fields held in one string.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ChartTargetYStructure : FICDataTransferObject
    {
        public List<ChartDYPStructure> TargetYProportions { get; set; }
        public string TargetYMatchFields { get; set; }
    }
}
