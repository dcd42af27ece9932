using System;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.CustomAttribute
{
    /// <summary>
    /// Marks a chart property that is saved as one ChartPropertyValue row per chart, under ChartPropertyName,
    /// in the column named after its DataType (NotConfigured: taken from the property's own type).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ChartPropertyAttribute : Attribute
    {
        public ChartPropertyAttribute(string chartPropertyName)
            : this(chartPropertyName, ChartPropertyDataType.NotConfigured)
        {
        }

        public ChartPropertyAttribute(string chartPropertyName, ChartPropertyDataType dataType)
        {
            ChartPropertyName = chartPropertyName;
            DataType = dataType;
        }

        /// <summary>
        /// Name the value is saved under (ChartPropertyValue.PropertyName).
        /// </summary>
        public string ChartPropertyName { get; private set; }

        /// <summary>
        /// Column the value is saved in.
        /// </summary>
        public ChartPropertyDataType DataType { get; private set; }
    }
}
