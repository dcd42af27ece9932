using System;
using System.Collections.Generic;
using System.Linq;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Models;
using Xunit;

namespace Tests.FIC
{
    /// <summary>
    /// FIC's values read under the column that the first commit's SQL writes them to, through
    /// /fic/FICService.ashx: a data table's connection, a board's category, an alert's subscribed
    /// messages.
    /// </summary>
    [Collection("FIC site")]
    public class FICColumnTests
    {
        private readonly FICSiteFixture Site;
        public FICColumnTests(FICSiteFixture site) { Site = site; }

        private static readonly Type Mgmt = typeof(IFICManagement), Query = typeof(IFICQuery);

        // A data connection that a saved data table uses is refused on delete (DataTable's ConnectionID).
        [Fact]
        public void DataConnection_UsedByADataTable_IsRefusedOnDelete()
        {
            Site.Result(Mgmt, "SaveDataConnection", FICSiteTests.SalesConnection("Used DC"));
            string dc = ((FDataConnectionDefines[])Site.Result(Mgmt, "GetDataConnections")).Single(c => c.ConnectionName == "Used DC").IID;
            new DataTableManager().SaveDataTable(new DataTableStructure { IID = Guid.NewGuid().ToString(), DTTypeIID = Guid.Empty.ToString(), DataTableName = "Uses DC",
                ConnectionIID = dc, Type = EMDataTableType.SQL, IsActive = true, DataTableSQL = "select Region from Sales" }, Site.UserIID, "en-us");

            Assert.NotEqual(0u, Site.Call(Mgmt, "DeleteDataConnection", dc).ErrorCode);
            Assert.Single((FDataConnectionDefines[])Site.Result(Mgmt, "GetDataConnections"), c => c.IID == dc);
        }

        // A board of a deleted category is in the default category (Board's CategoryID).
        [Fact]
        public void Board_OfADeletedCategory_IsInTheDefaultOne()
        {
            BoardStructure saved = null;
            BoardManager.SaveBoard(null, Site.UserIID, new BoardStructure { BoardName = "Categorized board", Level = 1, CategoryIID = Guid.NewGuid().ToString(), ChartList = new List<ChartContainer>() },
                ESaveFlags.Default, "en-us", Guid.Empty, ref saved);
            Site.Result(Mgmt, "DeleteFunctionalGroup", saved.CategoryIID);
            Assert.Equal("96394553-7178-4794-a807-f7a8f24ef50a", BoardManager.GetBoard(saved.IID).CategoryIID, StringComparer.OrdinalIgnoreCase);
        }

        // An alert chart reads back with the messages it subscribes to (SubscribeMessage's MessageID).
        [Fact]
        public void AlertChart_ReadsBackItsSubscribedMessages()
        {
            var message = new MessageStructure { MessageTypeName = "Alerted message", IsActive = true, IsPublic = 1 };
            new MessageTypeManager().SaveMessageType(message, Site.UserIID);
            var alert = new BaseChartStructure { IID = Guid.NewGuid().ToString(), ChartName = "Message alert", ChartClassIID = "DD84F196-0028-4E38-A36D-27C214F65C53", Level = 1,
                SubscribeMessages = new List<SubscribeMessage> { new SubscribeMessage { MessageIID = message.IID } } };
            ChartManager.SaveChart(alert, null, Site.UserIID, "FIC Admin", "en-us");

            var back = (Alert)Site.Result(Query, "GetChartStructure", alert.IID);
            Assert.Equal(message.IID + " " + alert.IID, Assert.Single(back.SubscribeMessages).MessageIID + " " + back.SubscribeMessages[0].ChartIID);
        }
    }
}
