/*
 * Carries the same SchemeIID and Scheme fields as ChartColor, but keeps its colors as bare strings
 * in a list.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ChartColorScheme : FICDataTransferObject
    {
        public string SchemeIID { get; set; }
        public string Scheme { get; set; }
        public List<string> Colors { get; set; }
    }
}
