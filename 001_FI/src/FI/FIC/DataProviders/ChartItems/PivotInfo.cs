/*
 * Bundles a pivot's structure, its calculation value and its result, checking at construction that
 * the value belongs to that structure. One constructor takes a ready CalculationPivotValue and
 * matches on field name through its Pivot property. The other wraps a raw PivotValue and matches
 * on IID. Both throw the same error on a null argument or a mismatch. The properties are set only
 * there.
 */
using FI.FIC.Contracts.DataObjects.BLObject;

namespace FI.FIC.DataProviders.ChartItems
{
    public class PivotInfo
    {
        public ChartPivotStructure Pivot
        {
            get;
            private set;
        }

        public CalculationPivotValue PivotValue
        {
            get;
            private set;
        }

        public PivotValueResult PivotResult
        {
            get;
            private set;
        }

        public string PivotName => Pivot.FieldName;

        public string PivotCaption => Pivot.Caption;

        public PivotInfo(ChartPivotStructure pivotStruc, CalculationPivotValue pivotValue, PivotValueResult pivotResult)
        {
            if (pivotStruc == null || pivotValue == null || pivotResult == null)
            {
                throw FIError.Exception(1694662675u);
            }
            // Ordinal, case-sensitive comparison, unlike the IID check in the other constructor.
            if (pivotValue.Pivot.FieldName != pivotStruc.FieldName)
            {
                throw FIError.Exception(1694662675u);
            }
            Pivot = pivotStruc;
            PivotValue = pivotValue;
            PivotResult = pivotResult;
        }

        public PivotInfo(ChartPivotStructure pivotStruc, PivotValue pivotValue, PivotValueResult pivotResult)
        {
            if (pivotStruc == null || pivotValue == null || pivotResult == null)
            {
                throw FIError.Exception(1694662675u);
            }
            // Both IIDs are turned into lowercase strings, so "ABC" and "abc" match. The value is
            // wrapped only after this check passes.
            if (pivotValue.PivotIID.ToString().ToLower() != pivotStruc.IID.ToString().ToLower())
            {
                throw FIError.Exception(1694662675u);
            }
            Pivot = pivotStruc;
            PivotResult = pivotResult;
            PivotValue = new CalculationPivotValue(pivotValue);
        }
    }
}
