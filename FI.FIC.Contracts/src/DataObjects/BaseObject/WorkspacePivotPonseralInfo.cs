using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Zenlanix.ServiceModel;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A user's own selection on one pivot of a workspace, kept inside the workspace's personal data.
    /// </summary>
    public class WorkspacePivotPonseralInfo : FICDataTransferObject
    {
        private const string WORKSPACE_PIVOT_IID = "WorkspacePivotIID";
        private const string IS_MULT_SELECTED = "IsMultSelected";
        private const string SELECT_VALUES = "SelectValues";
        private const string VALUE = "Value";

        public string WorkspacePivotIID { get; set; }
        public List<string> SelectValues { get; set; }
        public bool IsMultSelected { get; set; }

        protected override void OnXmlSerialize(XElement node)
        {
            // Its own XML form (stored as written here), not the base's; the binary form is the base's.
            WriteString(node, WORKSPACE_PIVOT_IID, WorkspacePivotIID);
            WriteString(node, IS_MULT_SELECTED, IsMultSelected.ToString());
            XElement values = new XElement(SELECT_VALUES);
            node.Add(values);
            if (SelectValues != null)
            {
                foreach (string v in SelectValues)
                {
                    WriteString(values, VALUE, v);
                }
            }
        }

        protected override void OnXmlDeserialize(XElement node)
        {
            foreach (XElement e in node.Elements())
            {
                string name = e.Name.ToString();
                if (IsEqual(name, WORKSPACE_PIVOT_IID)) WorkspacePivotIID = e.Value;
                else if (IsEqual(name, IS_MULT_SELECTED)) IsMultSelected = IsTrue(e.Value);
                else if (IsEqual(name, SELECT_VALUES)) SelectValues = e.Elements().Select(v => v.Value).ToList();
            }
        }
    }
}
