/*
 * Exercises FormulaParser: tokenizing formulas and splitting references into column letters and
 * row digits. It also covers converting between letters and column indexes, where columns past Z
 * repeat one letter, and renumbering references when a row or column is inserted or deleted. The
 * remaining cases cover formula validity, evaluating token lists, and expanding a formula into
 * weighted single-cell terms.
 */
using System.Linq;
using FI.FIC.Models.FRPT;
using Xunit;

namespace Tests.FIModels
{
    public class FormulaParserTests
    {
        [Theory]
        [InlineData("A1 + (B2*3)", "A1|+|(|B2|*|3|)")]
        [InlineData("", "")]
        [InlineData("1+3-5", "1|+|3|-|5")]
        public void SplitFormula_KeepsOperatorsAsTokens(string formula, string expected)
        {
            // Spaces are dropped, and each operator and parenthesis becomes its own token. An
            // empty formula yields no tokens.
            Assert.Equal(expected, string.Join("|", FormulaParser.SplitFormula(formula)));
        }

        [Fact]
        public void SplitFormulaForBudget_KeepsASignedConstantWhole()
        {
            // The budget split keeps a bracketed signed constant as one token. SplitFormula2 also
            // treats "," and "~" as separators.
            Assert.Equal(new[] { "1", "+", "[-12.5]", "*", "2" }, FormulaParser.SplitFormulaForBudget("1 + [-12.5]*2"));
            Assert.Equal(new[] { "A", ",", "B", "~", "C" }, FormulaParser.SplitFormula2("A,B~C"));
        }

        [Theory]
        [InlineData("AB12", "AB", "12")]
        [InlineData("c", "c", "")]
        [InlineData("12", "", "")]
        [InlineData(" ", "", "")]
        public void ExtractFormulaItemColAndRowItem_SplitsLettersFromTheRest(string term, string col, string row)
        {
            // "AB12" splits into "AB" and "12", and a lone letter has no row. Text that does not
            // start with a letter gives two empty strings.
            string c, r;
            FormulaParser.ExtractFormulaItemColAndRowItem(term, out c, out r);
            Assert.Equal(col, c);
            Assert.Equal(row, r);
        }

        [Theory]
        [InlineData(1, "A")]
        [InlineData(26, "Z")]
        [InlineData(27, "AA")]
        [InlineData(28, "BB")]
        public void Letters_AreRepeatedForColumnsPastZ_AndMapBack(int index, string letters)
        {
            // Index 27 repeats "A" twice and index 28 repeats "B" twice. The letters do not follow
            // a base-26 spreadsheet count, and lower case maps back to the same index.
            Assert.Equal(letters, FormulaParser.IndexToLetter(index));
            Assert.Equal(index, FormulaParser.LetterToIndex(letters.ToLower()));
        }

        [Theory]
        [InlineData("AB")]
        [InlineData("")]
        [InlineData("1")]
        public void LetterToIndex_RejectsMixedOrMissingLetters(string letters)
        {
            // Mixed letters ("AB"), no letters, or digits all give -1.
            Assert.Equal(-1, FormulaParser.LetterToIndex(letters));
        }

        [Fact]
        public void ExtractColFormulaParam_TellsCellsFromConstants()
        {
            int col, row;
            decimal value;
            // "bb7" is column 28, row 7, with no constant. "12.5" is a constant, so column and row
            // are -1. A bare column "C" has row -1.
            FormulaParser.ExtractColFormulaParam("bb7", out col, out row, out value);
            Assert.Equal(new[] { 28, 7 }, new[] { col, row });
            Assert.Equal(0m, value);
            FormulaParser.ExtractColFormulaParam("12.5", out col, out row, out value);
            Assert.Equal(new[] { -1, -1 }, new[] { col, row });
            Assert.Equal(12.5m, value);
            FormulaParser.ExtractColFormulaParam("C", out col, out row, out value);
            Assert.Equal(new[] { 3, -1 }, new[] { col, row });
        }

        [Theory]
        [InlineData(3, true, "1+3-5", "1+4-6")]
        [InlineData(3, false, "1+3-5", "1+0-4")]
        [InlineData(0, true, "1+3", "1+3")]
        public void ReConstructRowRormula_RenumbersRows(int row, bool insert, string formula, string expected)
        {
            // Inserting at row 3 shifts references of 3 or above up by one (3→4, 5→6). Deleting
            // row 3 turns a reference to 3 into 0 and moves 5 to 4. Index 0 leaves the formula
            // unchanged.
            Assert.Equal(expected, FormulaParser.ReConstructRowRormula(row, insert, formula));
        }

        [Theory]
        [InlineData(2, true, true, "A1+B5+Z1", "A1+C5+AA1")]
        [InlineData(2, false, true, "A1+B5*C2", "A1+0*B2")]
        [InlineData(5, true, false, "A4+B5+C6", "A4+B6+C7")]
        [InlineData(5, false, false, "B5+C6", "0+C5")]
        public void ReConstructColRormula_ShiftsColumnsOrRows(int index, bool insert, bool isCol, string formula, string expected)
        {
            // Inserting column 2 moves B to C and Z to AA. Deleting column 2 zeroes B5 and moves
            // C2 to B2. The row cases (isCol false) shift or zero row numbers of 5 or above in the
            // same way.
            Assert.Equal(expected, FormulaParser.ReConstructColRormula(index, insert, isCol, formula));
        }

        [Theory]
        [InlineData("A1+(B2*3)", true)]
        [InlineData("", true)]
        [InlineData("A1+(B2", false)]
        [InlineData("A1;B2", false)]
        [InlineData("A1++", false)]
        public void FormulaIsValid_ChecksCharactersAndStructure(string formula, bool valid)
        {
            // An empty formula is valid. An open parenthesis, a ";" or a trailing operator is not.
            Assert.Equal(valid, FormulaParser.FormulaIsValid(formula));
        }

        [Fact]
        public void GetFormulaValue_ComputesAndGivesZeroOnError()
        {
            // Multiplication binds first: 1 + 2*3 = 7. A malformed or empty token list gives 0
            // instead of throwing.
            Assert.Equal(7m, FormulaParser.GetFormulaValue(new[] { "1", "+", "2", "*", "3" }));
            Assert.Equal(0m, FormulaParser.GetFormulaValue(new[] { "1", "/", "(" }));
            Assert.Equal(0m, FormulaParser.GetFormulaValue(new string[0]));
        }

        [Fact]
        public void GetRatioColIndex_FindsTheFirstColumnReference()
        {
            // The column of the first cell reference is returned (B → 2). A formula with no cell
            // reference gives 0.
            Assert.Equal(2, FormulaParser.GetRatioColIndex("100*B3/C1"));
            Assert.Equal(0, FormulaParser.GetRatioColIndex("100*3"));
        }

        [Theory]
        [InlineData("A-(B-C)", "A-B+C")]
        [InlineData("A+(B-C)", "A+B-C")]
        [InlineData("G2+(G3+(S12+G4))", "G2+G3+S12+G4")]
        public void ConvertAddDecFormula_RemovesBrackets(string formula, string expected)
        {
            // Brackets are removed, and signs inside are flipped after a minus: A-(B-C) becomes
            // A-B+C.
            Assert.Equal(expected, FormulaParser.ConvertAddDecFormula(formula));
        }

        [Fact]
        public void ConvertFormula_ExpandsIntoWeightedCellTerms()
        {
            // A1 keeps weight with OprType.None. B2 becomes a Multiple term with weight -1/4 =
            // -0.25, and 2*C3 gets weight 2.
            var terms = FormulaParser.ConvertFormula("A1 - (B2/4) + 2*C3");
            Assert.Equal(3, terms.Count);
            Assert.Equal(new[] { 1, 1 }, new[] { terms[0].ColumnIndex, terms[0].RowIndex });
            Assert.Equal(OprType.None, terms[0].Opr);
            Assert.Equal(new[] { 2, 2 }, new[] { terms[1].ColumnIndex, terms[1].RowIndex });
            Assert.Equal(-0.25m, terms[1].Value);
            Assert.Equal(OprType.Multiple, terms[1].Opr);
            Assert.Equal(new[] { 3, 3 }, new[] { terms[2].ColumnIndex, terms[2].RowIndex });
            Assert.Equal(2m, terms[2].Value);
        }

        [Fact]
        public void ConvertFormula_RejectsProductsOfCellsAndDivisionByCells()
        {
            // A product of cell sums or a division by a cell yields no terms. Division by a
            // constant zero throws instead.
            Assert.Empty(FormulaParser.ConvertFormula("(A1+B1)*(C1+D1)"));
            Assert.Empty(FormulaParser.ConvertFormula("A1/B1"));
            Assert.Throws<System.DivideByZeroException>(() => FormulaParser.ConvertFormula("A1/0"));
        }
    }
}
