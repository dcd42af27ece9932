using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    /// <summary>
    /// Holds the values chosen for one pivot, with its caption, default, data table IID and
    /// operator.
    /// </summary>
    public class PivotValue : FICDataTransferObject
    {
        public string PivotIID { get; set; }
        /// <summary>
        /// PValue has no initializer, so it is null rather than empty until something assigns it.
        /// </summary>
        public List<string> PValue { get; set; }
        public string DefaultValue { get; set; }
        public string PivotCaption { get; set; }
        public string DTIID { get; set; }
        public bool MutiSelect { get; set; }
        /// <summary>
        /// CanMutiSelect is nullable, unlike MutiSelect, so null is a third state beside true and
        /// false.
        /// </summary>
        public bool? CanMutiSelect { get; set; }
        public string Operator { get; set; }
    }
}
