using System;
using System.Collections.Generic;

namespace FI.FIC.Contracts
{
    /// <summary>
    /// Marks the properties that form the primary key of a package data table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class FIDatatablePrimaryKey : Attribute
    {
    }
}
