/*
 * Evaluates arithmetic and other DataTable expressions by passing them to one shared empty
 * DataTable.
 */
using System;
using System.Data;

namespace FI.FIC.DataProviders.ChartItems
{
    //RQC-1477
    class tempUtils
    {
        /// <summary>
        /// Shared by every Compute call; the table has no columns or rows, so expressions can use
        /// only literals and built-in functions.
        /// </summary>
        private static readonly DataTable _dt = new DataTable();

        private static string Precede(string p, string q)
        {
            switch (p)
            {
                case "+":
                case "-":
                    return "*/(".IndexOf(q) == -1 ? ">" : "<";
                case "*":
                case "/":
                    return q == "(" ? "<" : ">";
                case "(":
                    return q == ")" ? "=" : "<";
                case ")":
                    return q == "(" ? "?" : ">";
                case "#":
                    return q == "#" ? "=" : "<";
                default:
                    return "?";
            }
        }

        //运算
        private static double Operate(double a, char o, double b)
        {
            switch (o)
            {
                case '+':
                    return a + b;
                case '-':
                    return a - b;
                case '*':
                    return a * b;
                case '/':
                    return a / b;
                default:
                    return 0;
            }
        }

        public static object Compute(string expression)
        {
            // The empty filter applies no row filter. Invalid expressions throw from
            // DataTable.Compute, and for example "2*(3+4)" returns 14.
            return _dt.Compute(expression, "");
        }
    }
}
