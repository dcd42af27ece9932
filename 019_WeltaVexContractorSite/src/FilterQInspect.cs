/*
 * Adds display members to inspection package types: a local creation time formatted as text, blank
 * for DateTime.MinValue, and a list of global sections created empty.
 */
using Zenlanix.Fleet.Services.Inspection.Package;
using System;
using System.Collections.Generic;
using System.Web;

namespace WeltaVex.Contractor.Site
{
    internal class InspectPackageInfo : InspectPackageItem
    {
        public string CreatedOnLocalStr
        {
            get
            {
                return (CreatedOnLocal == DateTime.MinValue ? "" : CreatedOnLocal.ToString("M/d/yyyy h:mm tt"));
            }
        }
    }
    internal class InspectPackageData : InspectPackage
    {
        public List<Pkg_TemplateItem> GlobalSections { get; set; } = new List<Pkg_TemplateItem>();
    }
}
