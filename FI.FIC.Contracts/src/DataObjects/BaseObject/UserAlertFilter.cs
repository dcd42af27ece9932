/*
 * Pairs a list of chart filters with a user IID and the record's own IID. Filters stays null until
 * assigned.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class UserAlertFilter
    {
        public List<ChartFilter> Filters { get; set; }
        public string UserIID { get; set; }
        public string IID { get; set; }
    }
}
