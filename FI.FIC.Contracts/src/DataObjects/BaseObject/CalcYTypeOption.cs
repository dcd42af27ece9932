/*
 * Lists the ways a Y value can be calculated. No values are given, so members count up from 0 in
 * declaration order: COUNTBYYVALUE is 0 and Avg is 11, and inserting a member shifts every later
 * value.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public enum CalcYTypeOption
    {
        COUNTBYYVALUE,
        NoOperation,
        CalcAvgWtihoutRepeat,
        Count,
        CountWithoutRepeat,
        CalcYTypeOption_Repeat,
        MostFrequent,
        Average,
        RunSum,
        MonthAverage,
        SpecialRowTypeOnlyOnce,
        Avg,
    }
}
