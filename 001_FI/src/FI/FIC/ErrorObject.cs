using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Models;
using Zenlanix.Data.DAC.IO;
using Zenlanix.Data.DAC.Objects;

namespace FI.FIC
{
    public class ErrorObject
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
