/*
 * Checks that pages which copy a list and refill it from the source list each item once. Insp
 * posts to the inspection page under one SuperAdmin session that the whole class shares. Report
 * builds a report with a single question on one page and section, the answers given, and two fixed
 * medias. Each test saves through a page and reads back through the page's get methods. It
 * compares the ids in order, so a doubled list would show up as repeated ids.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using WeltaVex.Contractor;
using Xunit;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using Fleet = Zenlanix.Fleet.Services.User;
using static Tests.WeltaVexContractorSite.Pages.MaintenancePageTests;
using static Tests.WeltaVexContractorSite.Pages.PageTests;

namespace Tests.WeltaVexContractorSite.Pages
{
    // Lists that the pages copy (Helper.CloneProperty) and then fill with the source's items: each item is listed once.
    [Collection("WeltaVexContractor Fleet")]
    public class CopiedListPageTests
    {
        public CopiedListPageTests(ContractorFleetFixture fx) { }

        /// <summary>
        /// Static, so the sign-in runs once for the class and all three tests share the session.
        /// </summary>
        static readonly string Sid = SignIn("cl-admin", Fleet.UserTypes.SuperAdmin);

        /// <summary>
        /// A string is sent unchanged, which lets a page's own answer be posted back as it came;
        /// any other object is serialized to JSON.
        /// </summary>
        static string Insp(string method, object data) =>
            Run<OtherPageTests.InspectionPage>(p => p.Load(), Sid, "MethodName=" + method, "ClientData", data as string ?? JsonConvert.SerializeObject(data)).body;

        /// <summary>
        /// The medias are always m1 and m2, tied to answers a1 and a2, whatever answers the caller
        /// passes.
        /// </summary>
        static object Report(string id, object question, params object[] answers) => new
        {
            Id = id, Target = 0, Answers = answers, Medias = new[] { new { Id = "m1", AnswerId = "a1" }, new { Id = "m2", AnswerId = "a2" } },
            Template = new { Id = 7, Name = "cl daily", Pages = new[] { new { Id = "p", Sections = new[] { new { Id = "s", Questions = new[] { question } } } } } }
        };

        // An inspection report lists each answer and media once, for view and for edit, and after the edit is saved back.
        [Fact]
        public void InspectionReportListsEachAnswerAndMediaOnce()
        {
            Insp("UpdateInspectionReport", Report("cl-insp", new { Id = "q" }, new { Id = "a1", QuestionId = "x" }, new { Id = "a2", QuestionId = "y" }));
            // ClientData is ["0", report id]; the answer ids come first, then the media ids,
            // giving "a1,a2,m1,m2" when each is listed once and, for example, "a1,a2,a1,a2,m1,m2"
            // if the answers were doubled.
            Func<string, string> lists = m => { var r = JObject.Parse(Insp(m, new[] { "0", "cl-insp" })); return string.Join(",", r["Answers"].Concat(r["Medias"]).Select(x => (string)x["Id"])); };
            Assert.Equal("a1,a2,m1,m2", lists("GetInspectionReport"));
            Assert.Equal("a1,a2,m1,m2", lists("GetInspectionReportForEdit"));
            // The edit view's answer is saved back as it stands, then read again to show that
            // saving did not double the lists.
            Insp("UpdateInspectionReport", Insp("GetInspectionReportForEdit", new[] { "0", "cl-insp" }));
            Assert.Equal("a1,a2,m1,m2", lists("GetInspectionReportForEdit"));
        }

        // A flagged answer to a question with static pictures opens the report, the question listing its pictures once.
        [Fact]
        public void FlaggedQuestionListsItsStaticPicturesOnce()
        {
            // Answer a1 targets question q with a result and SeverityLevel 2, which puts q under
            // IdentifiedQuestions; the question carries two empty static pictures.
            Insp("UpdateInspectionReport", Report("cl-pics", new { Id = "q", QuestionType = Zenlanix.Fleet.Services.Inspection.QuestionTypes.Numbertext, StaticPictures = new[] { new { }, new { } } },
                new { Id = "a1", QuestionId = "q", Result = "bent", SeverityLevel = 2 }));
            var flagged = JObject.Parse(Insp("GetInspectionReport", new[] { "0", "cl-pics" }))["IdentifiedQuestions"].Single();
            // Two pictures are expected here; a copied list filled a second time would hold four.
            Assert.Equal(2, flagged["StaticPictures"].Count());
        }

        // A work order's text messages list each participant once.
        [Fact]
        public void TextMessagesListEachParticipantOnce()
        {
            // The work order can only be saved after Write is granted under 210.
            Grant("cl-admin", 210, Fleet.Permissions.Write);
            string wo = (string)JArray.Parse(Run<WorkOrderPage>(p => p.Load(), Sid, "MethodName=SaveWorkOrder", "ClientData", "{\"Id\":-1,\"AssetID\":7,\"Description\":\"cl-text\"}\u00aa[]").body)[0];
            FleetServiceClientHelper.CreateClient<WorkOrderProvider>().SendTextMessage(ContractorFleetFixture.Company, long.Parse(wo), "", new[] { "5550101", "5550102" }, "cl hello", false, null, null);
            var msg = JArray.Parse(Run<WorkOrderPage>(p => p.Load(), Sid, "MethodName=GETCOMMUNICATIONS", "ClientData", wo).body).Single();
            // Each number is expected exactly once and in the order sent.
            Assert.Equal(new[] { "5550101", "5550102" }, msg["Participator"].Select(x => (string)x["CustomerNumber"]));
        }
    }
}
