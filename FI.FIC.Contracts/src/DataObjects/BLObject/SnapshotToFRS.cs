/*
 * Lists how a snapshot fills each FRS field. Every property is a ToFRSProperties pair of an
 * expression and a mapping field, while YTD and MTD use the SToFRSProperties subclass, which adds
 * AutoCalc.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class SnapshotToFRS : FICDataTransferObject
    {
        public ToFRSProperties LedgerID { get; set; }
        public ToFRSProperties Year { get; set; }
        public ToFRSProperties Month { get; set; }
        public ToFRSProperties Department { get; set; }
        public ToFRSProperties Location { get; set; }
        public ToFRSProperties Account { get; set; }
        public ToFRSProperties SubAccount { get; set; }
        /// <summary>
        /// The Ori-prefixed properties are entries separate from Department, Location, Account and
        /// SubAccount.
        /// </summary>
        public ToFRSProperties OriDepartment { get; set; }
        public ToFRSProperties OriLocation { get; set; }
        public ToFRSProperties OriAccount { get; set; }
        public ToFRSProperties OriSubAccount { get; set; }
        public SToFRSProperties YTD { get; set; }
        public SToFRSProperties MTD { get; set; }
    }
}
