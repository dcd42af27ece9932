/*
 * Serialises FRPT report and external-app data objects with DataContractSerializer and reads them
 * back. It checks that nested lists, arrays, enums, decimals and dates survive. It also checks
 * that members left unset come back as null or, for ErrorMessage, as an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using FI.FRPT;
using Xunit;

namespace Tests.FRPT
{
    /// <summary>The FRPT data objects cross the service wire by the DataContractSerializer.</summary>
    public class FRPTDataContractTests
    {
        /// <summary>
        /// Writes value to a memory stream and reads it back with the same serializer. The stream
        /// is rewound in between, since otherwise ReadObject would start at the end.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            var s = new DataContractSerializer(typeof(T));
            using (var ms = new MemoryStream())
            {
                s.WriteObject(ms, value);
                ms.Position = 0;
                return (T)s.ReadObject(ms);
            }
        }

        [Fact]
        public void ReportDisplayData_CrossesTheWire()
        {
            var sent = new EReportDisplayData
            {
                Title = "P&L", ColWidths = new[] { 120, 60 }, LastRefreshDataDatetime = new DateTime(2023, 12, 31, 23, 0, 0),
                DisplayRows = new List<ERowDisplayData> { new ERowDisplayData { Combination = true, DisplayCells = new List<ECellDisplayData> {
                    new ECellDisplayData { DisplayType = ECellDisplayType.Description, Value = "Sales", Indent = 2 },
                    new ECellDisplayData { DisplayType = ECellDisplayType.Percent, Value = 12.5m, Alignment = ECellAlignment.Right, UnderLine = ECellUnderLine.Double, Digits = 1 } } } }
            };

            // The asserts pick one value of each kind: a date, an int array, strings, an int, a
            // decimal and three enums.
            var got = RoundTrip(sent);

            Assert.Equal(sent.LastRefreshDataDatetime, got.LastRefreshDataDatetime);
            Assert.Equal(new[] { 120, 60 }, got.ColWidths);
            var cells = Assert.Single(got.DisplayRows).DisplayCells;
            Assert.Equal("Sales", cells[0].Value);
            Assert.Equal(2, cells[0].Indent);
            Assert.Equal(12.5m, cells[1].Value);
            Assert.Equal(ECellUnderLine.Double, cells[1].UnderLine);
            Assert.Equal(ECellAlignment.Right, cells[1].Alignment);
            Assert.Equal(1, cells[1].Digits);
        }

        [Fact]
        public void ExtAppData_CrossesTheWire_MissingArraysStayNull()
        {
            // An array is passed directly, so the root contract is the array type rather than a
            // single object.
            var gl = RoundTrip(new[] { new ExtAppGLDataForYear { LedgerID = 3, Year = 2024, OpenBalance = 10m, Amount12 = -4.25m, Account = "4000" } });
            Assert.Equal(-4.25m, gl[0].Amount12);
            Assert.Equal("4000", gl[0].Account);

            var constant = RoundTrip(new ExtAppConstData { Name = "Heads", ConstValue = 7m, Detail = new[] { new ExtAppConstDataDetail { Department = "D1", ConstValue = 3m } } });
            Assert.Equal(3m, Assert.Single(constant.Detail).ConstValue);

            var nodes = RoundTrip(new ExtNodeDataResult { Result = true });
            Assert.True(nodes.Result);
            // Nodes was never set and comes back null, not as an empty collection.
            Assert.Null(nodes.Nodes);
            // An unset ErrorMessage reads back as an empty string rather than null.
            Assert.Equal("", RoundTrip(new ExtAppResult { Result = true }).ErrorMessage);
        }
    }
}
