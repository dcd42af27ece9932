/*
 * Reports an execution: whether it succeeded, whether to wait, and a sign for that wait. The three
 * properties are independent.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ExecuteResult : FICDataTransferObject
    {
        public bool IsSucceed { get; set; }
        public bool NeedWaiting { get; set; }
        public string WaitingSign { get; set; }
    }
}
