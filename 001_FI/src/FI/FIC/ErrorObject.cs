/*
 * Carries a numeric error code with its message as properties.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Models;

namespace FI.FIC
{
    public class ErrorObject
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
