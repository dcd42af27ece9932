/*
 * Wraps a ChartY and, in the constructor, collects each distinct name written in square brackets
 * in its cell expression into RefFields. Most members read straight through to the ChartY. Unit
 * turns the stored unit code into a multiplier. FieldName gives calculation fields a random GUID
 * string made once per instance in place of the ChartY's field name.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using System;
using System.Collections.Generic;

namespace FI.FIC.DataProviders.ChartItems
{
    public class calcuY
    {
        private readonly ChartY y;
        private readonly List<string> _refFields;
        private readonly string _fieldName;
        public calcuY(ChartY chartY)
        {
            _refFields = new List<string>();
            // Made per instance, so two wrappers of the same ChartY report different FieldName
            // values for a calculation field.
            Guid newGuid = Guid.NewGuid();
            _fieldName = newGuid.ToString();
            if (chartY == null)
            {
                throw FIError.Exception(1694662679u);
            }
            y = chartY;
            string cellExpression = y.CellExpression;
            // With no "[" there are no references and RefFields stays empty.
            if (string.IsNullOrEmpty(cellExpression) || cellExpression.IndexOf("[") < 0)
            {
                return;
            }
            string str = cellExpression;
            char[] separator = "[".ToCharArray();
            // For "[A]+[B]*[A]" the pieces are "", "A]+", "B]*", "A]". The text before each first
            // "]" gives A, B, A, and the repeated A is skipped, so RefFields is [A, B].
            foreach (string text in str.Split(separator))
            {
                if (!string.IsNullOrEmpty(text))
                {
                    int num = text.IndexOf("]");
                    // Skips pieces with no "]" (index -1) and empty brackets "[]" (index 0).
                    if (num >= 1)
                    {
                        string text2 = text.Substring(0, num);
                        if (!_refFields.Contains(text2))
                        {
                            _refFields.Add(text2);
                        }
                    }
                }
            }
        }

        public string IID => y.IID;

        public string Express => y.CellExpression;

        public FI.FIC.Contracts.DataObjects.Enumeration.ChartYType YType => y.YType;

        public int Unit
        {
            get
            {
                int result = 0;
                // Codes 0 and 1 return themselves, 2 gives 1000, 3 gives 1000000 and 4 gives
                // 1000000000. Any other code returns 0.
                switch (y.Unit)
                {
                    case 0:
                    case 1:
                        result = y.Unit;
                        break;
                    case 2:
                        result = 1000;
                        break;
                    case 3:
                        result = 1000000;
                        break;
                    case 4:
                        result = 1000000000;
                        break;
                }
                return result;
            }
        }

        public string FieldName
        {
            get
            {
                if (y.YType == FI.FIC.Contracts.DataObjects.Enumeration.ChartYType.CalculationField)
                {
                    return _fieldName;
                }
                return y.FieldName;
            }
        }

        public string Caption => y.Caption;

        public List<string> RefFields => _refFields;

        public ChartY Y => y;
    }
}
