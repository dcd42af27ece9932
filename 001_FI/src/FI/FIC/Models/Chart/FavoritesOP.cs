/*
 * Keeps the FavoriteItem rows of a favorites chart in step with the chart. Each override runs the
 * base chart step first, then writes, replaces or removes the items on the caller's transaction.
 */
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using Zenlanix.Data;

namespace FI.FIC.Models.Chart
{
    /// <summary>
    /// Favorites charts list their items in FavoriteItem (keyed by ChartIID); each item's
    /// contents (FavoriteContent, keyed by the item IID) go with it.
    /// </summary>
    public class FavoritesOP : CustomizedChartOP
    {
        public override void OtherInformationAdd(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationAdd(tran, entity);
            AddItems(tran, (Favorites)entity);
        }

        public override void OtherInformationModify(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationModify(tran, entity);
            // Modify rewrites the item list rather than comparing it: the old items and their
            // contents are deleted, then the current list is inserted.
            DeleteItems(tran, entity.IID);
            AddItems(tran, (Favorites)entity);
        }

        public override void OtherInformationDelete(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationDelete(tran, entity);
            DeleteItems(tran, entity.IID);
        }

        public override void OtherInformationDelete(FIDbTransaction tran, string key)
        {
            base.OtherInformationDelete(tran, key);
            DeleteItems(tran, key);
        }

        public override void OtherInformationGet(ChartItem entity)
        {
            base.OtherInformationGet(entity);
            ((Favorites)entity).FavoriteItems = FICDbAccess.GetObjectsBySQL<FavoriteItem>("select * from FavoriteItem where ChartIID={0} order by OrderIndex", entity.IID).ToList();
        }

        private static void AddItems(FIDbTransaction tran, Favorites chart)
        {
            if (chart.FavoriteItems == null)
            {
                return;
            }
            int index = 0;
            foreach (FavoriteItem item in chart.FavoriteItems)
            {
                // OrderIndex is the item's position in the list (0, 1, 2 and so on), which
                // OtherInformationGet sorts by. Only FavoriteItem rows are written here.
                EntityStore.Insert(tran, "FavoriteItem", item,
                    EntityStore.Column("ChartIID", chart.IID),
                    EntityStore.Column("OrderIndex", index++));
            }
        }

        private static void DeleteItems(FIDbTransaction tran, string chartIID)
        {
            // Contents are deleted first because they are found through the FavoriteItem rows of
            // the chart. Once the items are gone, the subquery would match nothing.
            tran.ExecSQL("delete from FavoriteContent where FavoritesTypeIID in (select IID from FavoriteItem where ChartIID={0});\r\ndelete from FavoriteItem where ChartIID={0}", chartIID);
        }
    }
}
