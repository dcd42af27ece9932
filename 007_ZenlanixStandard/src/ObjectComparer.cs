/*
 * Orders instances of T by one public instance member named at construction: each Compare call
 * finds a property or field of that name, reads both values through reflection as IComparable, and
 * negates the result when descending order was requested.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zenlanix.Standard
    {
    /// <summary>
    /// a comparer that can sort based on any object via reflection
    /// 
    /// </summary>
    public class ObjectComparer<T> : IComparer<T>
        {
        /// <summary>
        /// Public instance properties are preferred; a field is used only when no property has that
        /// name, and null comes back when neither exists.
        /// </summary>
        private static object GetFieldOrPerprotyInfo(Type tp, string fieldorpropertyname)
            {
            PropertyInfo pif = tp.GetProperty(fieldorpropertyname, BindingFlags.Instance | BindingFlags.Public);
            if (pif != null) return pif;

            return tp.GetField(fieldorpropertyname, BindingFlags.Instance | BindingFlags.Public);
            }
        private static int Compare(object fieldorproperty, object a, object b)
            {
            IComparable ifca;
            IComparable ifcb;
            if (fieldorproperty is FieldInfo)
                {
                FieldInfo fif = (fieldorproperty as FieldInfo);
                ifca = (IComparable)fif.GetValue(a);
                ifcb = (IComparable)fif.GetValue(b);
                }
            else
                {
                PropertyInfo pif = (fieldorproperty as PropertyInfo);
                ifca = (IComparable)pif.GetValue(a, null);
                ifcb = (IComparable)pif.GetValue(b, null);
                }
            // A null value sorts before any non-null one, and two nulls compare equal.
            if (ifca == null && ifcb == null) return 0;
            if (ifca == null) return -1;
            if (ifcb == null) return 1;
            return ifca.CompareTo(ifcb);
            }
        private bool _isascend = true;
        private string _fieldname = string.Empty;
        public ObjectComparer(string fieldname, bool isascend)
            {
            _isascend = isascend;
            _fieldname = fieldname;
            }
        public int Compare(T x, T y)
            {
            // A blank name, or a member not found on T, makes every pair compare equal.
            if (string.IsNullOrWhiteSpace(_fieldname)) return 0;
            object fld = GetFieldOrPerprotyInfo(typeof(T), _fieldname);
            if (fld == null) return 0;
            int answer = Compare(fld, x, y);
            if (!_isascend) return -1 * answer;
            return answer;
            }
        }
    }
