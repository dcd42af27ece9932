/*
 * Holds the name and description of one dependent object, each as a Chart.DisplayData value.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class Dependency : FICDataTransferObject
    {
        public Chart.DisplayData Name { get; set; }
        public Chart.DisplayData Description { get; set; }
    }
}
