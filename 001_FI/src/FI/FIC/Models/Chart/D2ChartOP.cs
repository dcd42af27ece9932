/*
 * Adds X-axis storage to a dimension chart, with its X fields kept in ChartXYZ under flag 0. Add
 * and Modify run the base step first and then write chart.XS. Modify removes the old X rows before
 * writing, so the saved list is replaced rather than appended. CreateXStructure builds the field
 * list from the X fields followed by the pivot fields.
 */
namespace FI.FIC.Models.Chart
{
    using FI.FIC.Contracts.DataObjects.BaseObject;
    using FI.FIC.Contracts.DataObjects.BLObject;
    using FI.FIC.Contracts.DataObjects.Enumeration;
    using Zenlanix.Data;
    using System.Collections.Generic;
    using System.Linq;

    public class D2ChartOP : DimChartOP
    {
        public override void OtherInformationAdd(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationAdd(tran, entity);
            D2Chart chart = (D2Chart)entity;
            UniversalDataOP.AddX(tran, chart.IID, chart.XS);
        }

        public override void OtherInformationDelete(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationDelete(tran, entity);
            this.DeleteChartByIID(tran, entity.IID.ToString());
        }

        public override void OtherInformationDelete(FIDbTransaction tran, string key)
        {
            base.OtherInformationDelete(tran, key);
            this.DeleteChartByIID(tran, key);
        }

        public override void OtherInformationGet(ChartItem entity)
        {
            base.OtherInformationGet(entity);
            D2Chart chart = (D2Chart)entity;
            // Reads the X rows in OrderIndex order; the flag is passed as the string "0", the same
            // value DeleteChartByIID passes as an integer.
            chart.XS = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartX>("select * from ChartXYZ where ChartIID={0} and XYZFlag={1} order by OrderIndex", new object[] { chart.IID.ToString(), 0.ToString() }).ToList<ChartX>();
        }

        public override void OtherInformationModify(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationModify(tran, entity);
            D2Chart chart = (D2Chart)entity;
            this.DeleteChartByIID(tran, entity.IID.ToString());
            UniversalDataOP.AddX(tran, chart.IID, chart.XS);
        }

        private void DeleteChartByIID(FIDbTransaction tran, string IID)
        {
            // Deletes only the X rows (flag 0); ChartXYZ rows with any other flag are untouched
            // here.
            tran.ExecSQL("delete from ChartXYZ where ChartIID={0} and XYZFlag={1}", new object[] { IID, 0 });
        }

        protected override string CreateXStructure(ChartItem entity)
        {
            List<string> target = new List<string>();
            D2Chart chart = (D2Chart)entity;
            if (chart.XS != null)
            {
                foreach (ChartX tx in chart.XS)
                {
                    base.AddInListWhetherNotIn(target, tx.FieldName, false);
                }
            }
            if (chart.Pivots != null)
            {
                foreach (ChartPivotStructure pivotStructure in chart.Pivots)
                {
                    // Pivot fields follow the X fields, using FieldName when IsFieldPivot is 0 and
                    // TargetFieldName otherwise.
                    base.AddInListWhetherNotIn(target, (pivotStructure.IsFieldPivot == 0) ? pivotStructure.FieldName : pivotStructure.TargetFieldName, false);
                }
            }
            return base.CreateXStructureWithList(target);
        }
    }
}
