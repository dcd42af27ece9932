/*
 * Pairs an integer ID with a GradeName; neither property has a column mapping.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class LevelInfo : FICDataTransferObject
    {
        public int ID { get; set; }
        public string GradeName { get; set; }
    }
}
