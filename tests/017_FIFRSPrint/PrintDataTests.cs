using System;
using FI.FRS.Print;
using FI.FRPT;
using Xunit;

namespace Tests.FIFRSPrint
{
    public class PrintDataTests
    {
        /// <summary>The print cell kinds mirror the report display cells (and the flex side) by name and number.</summary>
        [Theory]
        [InlineData(typeof(ECellDisplayType), typeof(CellPrintType))]
        [InlineData(typeof(ECellAlignment), typeof(CellAlignment))]
        [InlineData(typeof(ECellUnderLine), typeof(CellUnderLine))]
        public void PrintEnums_MirrorTheDisplayEnums(Type display, Type print)
        {
            Assert.Equal(Enum.GetNames(display), Enum.GetNames(print));
            foreach (string name in Enum.GetNames(display))
                Assert.Equal(Convert.ToInt32(Enum.Parse(display, name)), Convert.ToInt32(Enum.Parse(print, name)));
        }
    }
}
