using System.Collections.Generic;
using System.Xml.Linq;
using Zenlanix.ServiceModel;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A user's own settings of a workspace, stored as XML per user and workspace: whether the
    /// workspace is checked and the user's selection on each of its pivots.
    /// </summary>
    public class WorkspacePersonalData : FICDataTransferObject
    {
        private const string IS_CHECKED = "IsChecked";
        private const string PIVOT_INFOS = "WorkspacePivotPonseralInfos";
        private const string PIVOT_INFO = "WorkspacePivotPonseralInfo";

        public bool IsChecked { get; set; }
        public List<WorkspacePivotPonseralInfo> WorkspacePivotPonseralInfos { get; set; }

        protected override void OnXmlSerialize(XElement node)
        {
            // Its own XML form (stored as written here), not the base's; the binary form is the base's.
            WriteString(node, IS_CHECKED, IsChecked.ToString());
            XElement infos = new XElement(PIVOT_INFOS);
            node.Add(infos);
            if (WorkspacePivotPonseralInfos != null)
            {
                foreach (WorkspacePivotPonseralInfo info in WorkspacePivotPonseralInfos)
                {
                    XElement item = new XElement(PIVOT_INFO);
                    infos.Add(item);
                    info.ToXml(item);
                }
            }
        }

        protected override void OnXmlDeserialize(XElement node)
        {
            foreach (XElement e in node.Elements())
            {
                string name = e.Name.ToString();
                if (IsEqual(name, IS_CHECKED)) IsChecked = IsTrue(e.Value);
                else if (IsEqual(name, PIVOT_INFOS))
                {
                    WorkspacePivotPonseralInfos = new List<WorkspacePivotPonseralInfo>();
                    foreach (XElement item in e.Elements())
                    {
                        WorkspacePivotPonseralInfo info = new WorkspacePivotPonseralInfo();
                        info.FillFromXml(item);
                        WorkspacePivotPonseralInfos.Add(info);
                    }
                }
            }
        }
    }
}
