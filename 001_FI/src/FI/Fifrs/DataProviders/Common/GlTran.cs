using System;

namespace FI.Fifrs.DataProviders.Common
{
    /// <summary>
    /// One ledger transaction of a drill-down, as a data provider returns it.
    /// </summary>
    [Serializable]
    public class GlTran
    {
        /// <summary>
        /// Amount of the transaction; the report flips its sign for negative rows and divides it
        /// by the report's value unit.
        /// </summary>
        public decimal Amount { get; set; }
    }
}
