/*
 * Holds the description of a URL generator: its ID, name and description, a DLL and full class
 * name, a version, an order index and string parameters. None of its properties carry column
 * mapping attributes.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class UrlGenerator
    {
        public string UrlGeneratorID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string RunDLL { get; set; }
        public string FullClassName { get; set; }
        public string Version { get; set; }
        public int OrderIndex { get; set; }
        /// <summary>
        /// Params has no initializer, so it stays null until a caller assigns a list.
        /// </summary>
        public List<string> Params { get; set; }
    }
}
