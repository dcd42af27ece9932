/*
 * Checks DataFormat's value formatting: composite "{0:...}" formats, bare .NET format strings,
 * text templates, boolean "true;false" pairs, periods stored as text, and null or empty values. It
 * also covers culture lookup with an English fallback and the default format strings picked by
 * field data type for charts and grids.
 */
using System;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Models;
using Xunit;

namespace Tests.FIModels
{
    public class DataFormatTests
    {
        /// <summary>
        /// Section ";" gives negatives in parentheses, and "%" scales 0.25 to 25. "#,#0.0" without
        /// braces still applies as a number format. Text with "{0}" gets the value substituted,
        /// while text with no placeholder yields only the value.
        /// </summary>
        [Theory]
        [InlineData("{0:#,#0.00}", 1234.5, "1,234.50")]
        [InlineData("{0:#,#0.00;(#,#0.00)}", -1234.5, "(1,234.50)")]
        [InlineData("{0:#,#%}", 0.25, "25%")]
        [InlineData("#,#0.0", 9876.54, "9,876.5")]
        [InlineData("", 12.5, "12.5")]
        [InlineData("customize text {0}", 7, "customize text 7")]
        [InlineData("no placeholder", 7, "7")]
        public void FormatSingleValue_AppliesCompositeOrBareFormats(string format, double value, string expected)
        {
            Assert.Equal(expected, DataFormat.FormatSingleValue(format, value, "en-us"));
        }

        [Fact]
        public void FormatSingleValue_DatesPeriodsBooleansAndEmptyValues()
        {
            var day = new DateTime(2000, 6, 27);
            Assert.Equal("6/27/2000", DataFormat.FormatSingleValue("{0:M/d/yyyy}", day, "en-us"));
            // The date format has literal dots, so the fr-fr culture does not change the
            // separators.
            Assert.Equal("27.06.2000", DataFormat.FormatSingleValue("dd.MM.yyyy", day, "fr-fr"));
            // Six-digit text is read as year and month (2024, June); ISO date text is parsed too.
            // "202413" has no month 13, so the text comes back unchanged.
            Assert.Equal("Jun-2024", DataFormat.FormatSingleValue("{0:MMM-yyyy}", "202406", "en-us"));
            Assert.Equal("15 Jun", DataFormat.FormatSingleValue("{0:dd MMM}", "2024-06-15", "en-us"));
            Assert.Equal("202413", DataFormat.FormatSingleValue("{0:MMM-yyyy}", "202413", "en-us"));
            // The first part of "Yes;No" is used for true and the second part for false.
            Assert.Equal("Yes", DataFormat.FormatSingleValue("Yes;No", true, "en-us"));
            Assert.Equal("No", DataFormat.FormatSingleValue("Yes;No", false, "en-us"));
            // Null, DBNull and empty text each format to an empty string.
            Assert.Equal("", DataFormat.FormatSingleValue("{0:#}", null, "en-us"));
            Assert.Equal("", DataFormat.FormatSingleValue("{0:#}", DBNull.Value, "en-us"));
            Assert.Equal("", DataFormat.FormatSingleValue("{0:#}", "", "en-us"));
        }

        [Fact]
        public void FormatSingleValue_ReadsTextAsTheDataTypeForPivots()
        {
            // With the bool argument true, the text is read as the given data type before
            // formatting. With it false, "1234" stays text.
            Assert.Equal("1,234.00", DataFormat.FormatSingleValue("{0:#,#0.00}", "1234", true, "en-us", "", DBDataType.Decimal));
            Assert.Equal("1234", DataFormat.FormatSingleValue("{0:#,#0.00}", "1234", false, "en-us", "", DBDataType.Decimal));
            // The bool is false here, but a trailing true with data type 0 still formats the text
            // as a number.
            Assert.Equal("1,234.00", DataFormat.FormatSingleValue("{0:#,#0.00}", "1234", false, "en-us", "", 0, true));
            Assert.Equal("03/04/2021", DataFormat.FormatSingleValue("{0:MM/dd/yyyy}", "2021-03-04", true, "en-us", "", DBDataType.DateTime));
            // Text that cannot be read as the data type comes back as it is.
            Assert.Equal("abc", DataFormat.FormatSingleValue("{0:#,#0.00}", "abc", true, "en-us", "", DBDataType.Decimal));
        }

        [Fact]
        public void Culture_FallsBackToEnglish_AndPeriodFormatsAreTheDateOnes()
        {
            // Input "fr-fr" yields the culture named "fr-FR". Blank or unknown names fall back to
            // en-US.
            Assert.Equal("fr-FR", DataFormat.GetCulture("fr-fr").Name);
            Assert.Equal("en-US", DataFormat.GetCulture(" ").Name);
            Assert.Equal("en-US", DataFormat.GetCulture("not-a-language").Name);
            // Date formats count as period formats with or without braces. Number formats,
            // templates and null do not.
            Assert.True(DataFormat.IsPeriodFormat("{0:MMM-yyyy}"));
            Assert.True(DataFormat.IsPeriodFormat("M/d"));
            Assert.False(DataFormat.IsPeriodFormat("{0:#,#0.00}"));
            Assert.False(DataFormat.IsPeriodFormat("customize text {0}"));
            Assert.False(DataFormat.IsPeriodFormat(null));
        }

        [Fact]
        public void FieldTypesAndDefaultFormats()
        {
            var fields = new[] { new TableField { FieldName = "Amount", FieldDataType = DBDataType.Decimal }, new TableField { FieldName = "Day", FieldDataType = DBDataType.DateTime } };
            // Field names match regardless of case. An unknown name falls back to String.
            Assert.Equal(DBDataType.Decimal, DataFormat.GetFieldType(fields, "AMOUNT"));
            Assert.Equal(DBDataType.String, DataFormat.GetFieldType(fields, "Other"));
            // A ChartY of type Field is typed by the field it names. A Value ChartY is Decimal
            // whatever its FieldName.
            Assert.Equal(DBDataType.DateTime, DataFormat.GetFieldType(fields, new ChartY { YType = ChartYType.Field, FieldName = "day" }));
            Assert.Equal(DBDataType.Decimal, DataFormat.GetFieldType(fields, new ChartY { YType = ChartYType.Value, FieldName = "day" }));

            // An explicit Format wins; otherwise the default follows the data type. A null owner
            // with String gives "{0}".
            Assert.Equal("{0:0.0}", DataFormat.GetCommonFormatString(new ChartX { Format = "{0:0.0}" }, DBDataType.Decimal));
            Assert.Equal("{0:M/d/yyyy}", DataFormat.GetCommonFormatString(new ChartX(), DBDataType.DateTime));
            Assert.Equal("{0:#,#0.00}", DataFormat.GetGridFormatString(new ChartY(), DBDataType.Float));
            Assert.Equal("{0:#,#}", DataFormat.GetCommonFormatString(new ChartZ(), DBDataType.Integer));
            Assert.Equal("{0}", DataFormat.GetCommonFormatString(null, DBDataType.String));
        }

        [Theory]
        [InlineData("#,##0.00", "{0:#,##0.00}")]
        [InlineData("{0:P1}", "{0:P1}")]
        [InlineData("", "")]
        [InlineData(null, "")]
        public void ChartManager_GivesAxisFormatsInCompositeForm(string format, string expected)
        {
            // A bare format is wrapped in "{0:...}", a composite one is kept, and null or empty
            // gives "".
            Assert.Equal(expected, ChartManager.GetJSValueFormatString(format));
        }
    }
}
