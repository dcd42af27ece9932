/*
 * Holds how a monthly schedule recurs: an EnumMonthlyOccursType choice and a day number, with no
 * range check on DayNum.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class MonthlyFrequencyProperties : FICDataTransferObject
    {
        public EnumMonthlyOccursType SubOccursType { get; set; }
        public int DayNum { get; set; }
    }
}
