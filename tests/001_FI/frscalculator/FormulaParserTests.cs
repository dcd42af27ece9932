/*
 * Exercises FormulaParser's static helpers: tokenising formulas, turning column letters into
 * indexes and back, parsing a single reference or constant, evaluating token lists and rewriting
 * formulas into factors per cell. Each test feeds literal input and compares with a literal
 * result. Together the cases pin down the parser's conventions, such as repeated letters naming
 * columns past Z and malformed input yielding zero or -1.
 */
using System.Collections.Generic;
using System.Linq;
using FI.FIC.FrsCalculator;
using Xunit;

namespace Tests.FrsCalculator
{
    /// <summary>FRS formulas: letters name columns, numbers name rows ("D12" is column 4, row 12).</summary>
    public class FormulaParserTests
    {
        [Fact]
        public void SplitFormula_GivesOperandsAndOperators_WithoutSpaces()
        {
            // Spaces are dropped and each operator or bracket becomes its own token; SplitFormula2
            // also splits on comma and tilde.
            Assert.Equal(new[] { "A1", "+", "B2", "*", "(", "3", "-", "C4", ")" }, FormulaParser.SplitFormula("A1 + B2*(3-C4)"));
            Assert.Equal(new[] { "A1", ",", "B2", "~", "3" }, FormulaParser.SplitFormula2("A1,B2~3"));
        }

        [Theory]
        [InlineData("C", 3)]
        [InlineData("aa", 27)]
        [InlineData("BBB", 54)]
        [InlineData("AB", -1)]
        [InlineData("", -1)]
        public void LetterToIndex_ReadsRepeatedLetterColumns(string letters, int index)
        {
            // Columns past Z repeat a single letter: AA is 26+1=27 and BBB is 2*26+2=54. Mixed
            // letters such as AB, and the empty string, give -1. IndexToLetter reverses the
            // mapping and returns upper case.
            Assert.Equal(index, FormulaParser.LetterToIndex(letters));
            if (index > 0)
                Assert.Equal(letters.ToUpper(), FormulaParser.IndexToLetter(index));
        }

        [Theory]
        [InlineData("d12", 4, 12, 0)]
        [InlineData("D", 4, -1, 0)]
        [InlineData("2.5", -1, -1, 2.5)]
        [InlineData("x1y", 24, -1, 0)]
        public void ExtractColFormulaParam_SplitsReferenceOrConstant(string item, int col, int row, double value)
        {
            // A letter prefix gives the column and a numeric tail gives the row. A plain number
            // becomes the value with both indexes at -1. x1y yields column 24 but no row, because
            // its tail is not a number.
            FormulaParser.ExtractColFormulaParam(item, out int c, out int r, out decimal v);
            Assert.Equal(col, c);
            Assert.Equal(row, r);
            Assert.Equal((decimal)value, v);
        }

        [Fact]
        public void GetFormulaValue_EvaluatesTokens_BracesGiveAbsoluteValue_ErrorsGiveZero()
        {
            // Parentheses group as usual, so (10)+(5)*2 is 20. Braces give the absolute value:
            // |3-8|*2+1 is 11. A malformed token list or an empty one returns 0.
            Assert.Equal(20m, FormulaParser.GetFormulaValue(new[] { "(10)", "+", "(5)", "*", "2" }));
            Assert.Equal(11m, FormulaParser.GetFormulaValue(new[] { "{3-8}", "*", "2", "+", "1" }));
            Assert.Equal(0m, FormulaParser.GetFormulaValue(new[] { "1", "+", "*" }));
            Assert.Equal(0m, FormulaParser.GetFormulaValue(new string[0]));
        }

        [Fact]
        public void ConvertFormula_BreaksSumsOfProductsIntoFactorsPerCell()
        {
            // (A1+B2)*2 distributes into a factor of 2 on A1 and on B2, and -C3/4 becomes a factor
            // of -0.25 on C3.
            List<FormulaParamInfo_1> parts = FormulaParser.ConvertFormula("(A1+B2)*2-C3/4");
            Assert.Equal(3, parts.Count);
            Assert.Equal(new[] { "1,1,2,Multiple", "2,2,2,Multiple", "3,3,-0.25,Multiple" },
                parts.Select(p => p.ColumnIndex + "," + p.RowIndex + "," + p.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + p.Opr));
            Assert.True(parts.All(p => p.IsFormula));
            // A constant divided by a cell cannot be written as a factor of that cell.
            Assert.Empty(FormulaParser.ConvertFormula("100/A1"));
        }

        [Fact]
        public void ConvertAddDecFormula_RemovesBrackets_FlippingSignsAfterMinus()
        {
            Assert.Equal("1-2-3", FormulaParser.ConvertAddDecFormula("1-(2+3)"));
            Assert.Equal("1+2-3", FormulaParser.ConvertAddDecFormula("1+(2-3)"));
        }

        [Theory]
        [InlineData("C5/C7", 3)]
        [InlineData("5/7", 0)]
        [InlineData(" ", 0)]
        public void GetRatioColIndex_IsTheColumnOfTheFirstReference(string formula, int col)
        {
            Assert.Equal(col, FormulaParser.GetRatioColIndex(formula));
        }
    }
}
