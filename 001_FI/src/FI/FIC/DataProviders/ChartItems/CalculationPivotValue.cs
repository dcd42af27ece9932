/*
 * Wraps a PivotValue and can lay a separate working list of values over its own PValue list. While
 * no working list exists, Count and GetValue read the wrapped PivotValue's PValue. Once AddValue
 * or AddRange creates the list, they read only from it, and ClearValue drops it so reads fall back
 * to PValue. Operator, PValue, MutiSelect, DataTableIID and CanMutiSelect read and write the
 * wrapped object directly. Pivot and PivotResult are stored here, apart from it.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using System.Collections.Generic;

namespace FI.FIC.DataProviders.ChartItems
{
    public class CalculationPivotValue
    {
        private readonly PivotValue _pivotValue;
        /// <summary>
        /// Null means no override. An empty but non-null list still overrides, so Count is then 0
        /// whatever PValue holds.
        /// </summary>
        private List<string> _values;
        public int Count => _values == null ? _pivotValue.PValue.Count : _values.Count;

        public string Operator
        {
            get
            {
                return _pivotValue.Operator;
            }
            set
            {
                _pivotValue.Operator = value;
            }
        }

        public List<string> PValue
        {
            get
            {
                return _pivotValue.PValue;
            }
            set
            {
                _pivotValue.PValue = value;
            }
        }

        public bool MutiSelect
        {
            get
            {
                return _pivotValue.MutiSelect;
            }
            set
            {
                _pivotValue.MutiSelect = value;
            }
        }

        public string DataTableIID
        {
            get
            {
                return _pivotValue.DTIID;
            }
            set
            {
                _pivotValue.DTIID = value;
            }
        }

        public bool? CanMutiSelect
        {
            get
            {
                return _pivotValue.CanMutiSelect;
            }
            set
            {
                _pivotValue.CanMutiSelect = value;
            }
        }

        /// <summary>
        /// Null until AddValue or AddRange is first called, and again after ClearValue.
        /// </summary>
        public List<string> Values => _values;

        public string GetValue(int index)
        {
            // Trailing whitespace is trimmed on every read, so a stored "abc  " comes back as
            // "abc".
            return (_values != null) ? _values[index].TrimEnd() : _pivotValue.PValue[index].TrimEnd();
        }

        public PivotValue PivotValue => _pivotValue;

        public FI.FIC.Contracts.DataObjects.BaseObject.ChartPivot Pivot
        {
            get;
            set;
        }

        public PivotValueResult PivotResult
        {
            get;
            set;
        }

        public CalculationPivotValue(PivotValue pivotValue)
        {
            _pivotValue = pivotValue;
        }

        public void AddValue(string value)
        {
            if (_values == null)
            {
                _values = new List<string>();
            }
            _values.Add(value);
        }

        /// <summary>
        /// The list is created on first use, so AddRange with an empty list still switches reads
        /// away from PValue and makes Count 0.
        /// </summary>
        public void AddRange(List<string> values)
        {
            if (_values == null)
            {
                _values = new List<string>();
            }
            _values.AddRange(values);
        }

        public void ClearValue()
        {
            if (_values != null)
            {
                _values.Clear();
                // Nulling the field, not just clearing it, restores the fallback to PValue; an
                // emptied list would leave Count at 0.
                _values = null;
            }
        }
    }
}
