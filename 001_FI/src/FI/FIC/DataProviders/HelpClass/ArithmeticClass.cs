/*
 * Evaluates the text by recursive descent over one shared cursor, _pos. ExpValue starts ParseSum,
 * which handles + and - between products; ParseProduct handles * and / between factors;
 * ParseFactor reads a sign, a parenthesized sum or a number. Take and SkipSpaces are the only
 * steps that move the cursor, so precedence comes from how the calls nest, e.g. "1+2*3" is 7.
 */
using System;
using System.Globalization;

namespace FI.FIC.DataProviders.HelpClass
{
    /// <summary>
    /// Evaluates an arithmetic expression of decimal numbers with + - * /, parentheses and a unary
    /// sign (e.g. "(1+2)*-3/4"). An expression that is not well formed (e.g. "1+*1", "(1") throws a
    /// FormatException; division by zero throws DivideByZeroException.
    /// </summary>
    public class ArithmeticClass
    {
        private readonly string _expression;
        private int _pos;

        public ArithmeticClass(string expression)
        {
            _expression = expression ?? string.Empty;
        }

        /// <summary>The value of the expression.</summary>
        public decimal ExpValue()
        {
            // Resetting the cursor lets ExpValue be called more than once on the same instance.
            _pos = 0;
            decimal value = ParseSum();
            SkipSpaces();
            // Text left after the top-level sum is an error: for "1 2" the sum stops after 1 at
            // position 2, short of the length 3.
            if (_pos != _expression.Length)
            {
                throw Error();
            }
            return value;
        }

        private decimal ParseSum()
        {
            decimal value = ParseProduct();
            // The loop folds terms from the left, so "8-2-1" is (8-2)-1 = 5.
            while (true)
            {
                SkipSpaces();
                if (Take('+'))
                {
                    value += ParseProduct();
                }
                else if (Take('-'))
                {
                    value -= ParseProduct();
                }
                else
                {
                    return value;
                }
            }
        }

        private decimal ParseProduct()
        {
            decimal value = ParseFactor();
            while (true)
            {
                SkipSpaces();
                if (Take('*'))
                {
                    value *= ParseFactor();
                }
                else if (Take('/'))
                {
                    value /= ParseFactor();
                }
                else
                {
                    return value;
                }
            }
        }

        private decimal ParseFactor()
        {
            SkipSpaces();
            // A sign applies to the next factor only and may repeat: "--3" is 3 and "-2*3" is
            // (-2)*3.
            if (Take('-'))
            {
                return -ParseFactor();
            }
            if (Take('+'))
            {
                return ParseFactor();
            }
            if (Take('('))
            {
                decimal value = ParseSum();
                SkipSpaces();
                if (!Take(')'))
                {
                    throw Error();
                }
                return value;
            }
            int start = _pos;
            // Only digits and dots are gathered, so "1.2.3" is taken whole and then fails to
            // parse; signs, exponents and group separators are never part of a number here.
            while (_pos < _expression.Length && (char.IsDigit(_expression[_pos]) || _expression[_pos] == '.'))
            {
                _pos++;
            }
            decimal number;
            if (_pos == start || !decimal.TryParse(_expression.Substring(start, _pos - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
            {
                throw Error();
            }
            return number;
        }

        private bool Take(char c)
        {
            if (_pos < _expression.Length && _expression[_pos] == c)
            {
                _pos++;
                return true;
            }
            return false;
        }

        private void SkipSpaces()
        {
            while (_pos < _expression.Length && char.IsWhiteSpace(_expression[_pos]))
            {
                _pos++;
            }
        }

        private FormatException Error()
        {
            return new FormatException(string.Format("The expression \"{0}\" is not valid at position {1}.", _expression, _pos));
        }
    }
}
