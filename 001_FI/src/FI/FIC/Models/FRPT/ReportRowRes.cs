/*
 * Serializable row description for one language, stored in row Resources under its LGID.
 */
using System;

namespace FI.FIC.Models.FRPT
{
    [Serializable]
    public class ReportRowRes
    {
        public string LGID { get; set; }
        public string Description { get; set; }
    }
}
