/*
 * Carries the summary of one workspace for lists: names, creator, category, creation time, access
 * level and the current user's relation to it.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.BaseObject;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Brief information of a workspace.
    /// </summary>
    [Serializable]
    public class WorkSpaceInfo : FICDataTransferObject
    {
        public string IID { get; set; }
        public string WSPName { get; set; }
        public string WSPDescription { get; set; }
        public string Creater { get; set; }
        public string UserName { get; set; }
        public string CategoryName { get; set; }
        /// <summary>
        /// CreateTimeValue and CreateTime are set separately; nothing here derives the string from
        /// the DateTime.
        /// </summary>
        public DateTime CreateTimeValue { get; set; }
        public string CreateTime { get; set; }
        /// <summary>IsPublic of the workspace.</summary>
        public string Level { get; set; }
        public int SecretType { get; set; }
        public bool IsFavorite { get; set; }
        public bool IsMyCreate { get; set; }
        /// <summary>
        /// Languages is null unless a caller fills it.
        /// </summary>
        public List<WorkSpaceLanguage> Languages { get; set; }
    }
}
