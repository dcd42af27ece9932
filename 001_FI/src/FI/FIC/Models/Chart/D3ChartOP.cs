/*
 * Adds X fields and a single Z entry to a dimension chart, both stored in ChartXYZ with flag 0 for
 * X and 2 for Z. Add and Modify call the base step first; Modify then deletes the X and Z rows and
 * writes them again. Get also loads the Z entry's sorts. AlterIID gives Z a new IID and keeps the
 * default Y pointing at the same position. CreateXStructure lists the X fields, then
 * VALRITRATargetY, then the pivot fields.
 */
namespace FI.FIC.Models.Chart
{
    using FI.FIC.Contracts.DataObjects.BaseObject;
    using FI.FIC.Contracts.DataObjects.BLObject;
    using FI.FIC.Contracts.DataObjects.Enumeration;
    using Zenlanix.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    public class D3ChartOP : DimChartOP
    {
        public override void OtherInformationAdd(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationAdd(tran, entity);
            D3Chart chart = (D3Chart)entity;
            UniversalDataOP.AddX(tran, chart.IID, chart.XS);
            UniversalDataOP.AddZ(tran, chart.IID, chart.Z);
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
            D3Chart chart = (D3Chart)entity;
            chart.XS = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartX>("select * from ChartXYZ where ChartIID={0} and XYZFlag={1} order by OrderIndex", new object[] { entity.IID, 0.ToString() }).ToList<ChartX>();
            // Only the first Z row is used; if there is none, chart.Z is null and the sort query
            // below is skipped.
            chart.Z = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartZ>("select * from ChartXYZ where ChartIID={0} and XYZFlag={1} order by OrderIndex", new object[] { entity.IID, 2.ToString() }).FirstOrDefault<ChartZ>();
            if (chart.Z != null)
            {
                // Z sorts are matched by the chart IID and the Z row's own IID, in OrderIndex
                // order.
                List<ChartSort> objectsBySQL = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartSort>("select * from ChartSort where ChartIID={0} and ObjectIID={1} order by OrderIndex", new object[] { entity.IID.ToString(), chart.Z.IID.ToString() }).ToList<ChartSort>();
                chart.Z.Sorts = objectsBySQL;
            }
        }

        public override void OtherInformationModify(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationModify(tran, entity);
            D3Chart chart = (D3Chart)entity;
            this.DeleteChartByIID(tran, entity.IID.ToString());
            UniversalDataOP.AddX(tran, chart.IID, chart.XS);
            UniversalDataOP.AddZ(tran, chart.IID, chart.Z);
        }

        public override void AlterIID(ChartItem entity, string oldIID)
        {
            D3Chart chart = (D3Chart)entity;
            // Position of the default Y, read before base.AlterIID runs; if no Y matches DefaultY,
            // it stays 0 and the first Y becomes the default. For Ys a and b with default b, num
            // is 1, and DefaultY is later set to whatever IID b holds after the base call.
            int num = 0;
            if (chart.YS != null)
            {
                for (int j = 0; j < chart.YS.Count; j++)
                {
                    if (chart.YS[j].IID == chart.DefaultY)
                    {
                        num = j;
                        break;
                    }
                }
            }
            base.AlterIID(entity, oldIID);
            if (chart.Z != null)
            {
                // Z gets a fresh GUID and takes the chart's current IID as its owner.
                chart.Z.IID = Guid.NewGuid().ToString();
                chart.Z.ChartIID = chart.IID;
            }
            if ((chart.YS != null) && (chart.YS.Count > 0))
            {
                chart.DefaultY = chart.YS[num].IID;
            }
        }

        private void DeleteChartByIID(FIDbTransaction tran, string IID)
        {
            // Clears the X and Z rows together in one statement; Y rows (flag 1) are not touched
            // here.
            tran.ExecSQL("delete from ChartXYZ where ChartIID={0} and (XYZFlag={1} or XYZFlag={2})", new object[] { IID, 0, 2 });
        }

        protected override string CreateXStructure(ChartItem entity)
        {
            List<string> target = new List<string>();
            D3Chart chart = (D3Chart)entity;
            if (chart.XS != null)
            {
                foreach (ChartX tx in chart.XS)
                {
                    base.AddInListWhetherNotIn(target, tx.FieldName, false);
                }
            }
            // The fixed field VALRITRATargetY always comes after the X fields and before the pivot
            // fields.
            base.AddInListWhetherNotIn(target, "VALRITRATargetY", false);
            if (chart.Pivots != null)
            {
                foreach (ChartPivotStructure pivotStructure in chart.Pivots)
                {
                    // Pivot fields use FieldName when IsFieldPivot is 0 and TargetFieldName
                    // otherwise.
                    base.AddInListWhetherNotIn(target, (pivotStructure.IsFieldPivot == 0) ? pivotStructure.FieldName : pivotStructure.TargetFieldName, false);
                }
            }
            return base.CreateXStructureWithList(target);
        }
    }
}
