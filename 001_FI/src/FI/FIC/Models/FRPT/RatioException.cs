/*
 * Exception that carries its own ErrorMsg and ErrorCode strings.
 */
using System;

namespace FI.FIC.Models.FRPT
{
    public class RatioException : Exception
    {
        public string ErrorMsg { get; set; }

        public string ErrorCode { get; set; }
    }
}
