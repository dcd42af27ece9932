using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using Xunit;
using Zenlanix.Fleet.Services.Inspection;
using Fleet = Zenlanix.Fleet.Services.User;
using static Tests.WeltaVexContractorSite.Pages.PageTests;

namespace Tests.WeltaVexContractorSite.Pages
{
    // A question's static pictures are the pictures their uploads (UploadStaticPicture) answered.
    [Collection("WeltaVexContractor Fleet")]
    public class StaticPicturePageTests
    {
        public StaticPicturePageTests(ContractorFleetFixture fx) { }

        static readonly string Sid = SignIn("sp-admin", Fleet.UserTypes.Admin);

        static string Insp(string method, object data, Action<OtherPageTests.InspectionPage> before = null) =>
            Run<OtherPageTests.InspectionPage>(p => { before?.Invoke(p); p.Load(); }, Sid, "MethodName=" + method, "ClientData", data as string ?? JsonConvert.SerializeObject(data)).body;

        // The page reads the file posted with the request (Request.Files[0]), put there as Mono's form reading does
        // (its internal HttpPostedFile constructor and HttpFileCollection.AddFile).
        static string Upload(string name, byte[] bytes) => (string)JObject.Parse(Insp("UploadStaticPicture", "false", p =>
        {
            var file = (HttpPostedFile)typeof(HttpPostedFile).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).Single()
                .Invoke(new object[] { name, "image/png", new MemoryStream(bytes), 0L, (long)bytes.Length });
            typeof(HttpFileCollection).GetMethod("AddFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(p.Request.Files, new object[] { "file", file });
        }))["Item1"];

        // Two uploaded pictures saved with a template's question read back by their ids, in the template and in a
        // report that flags the question; the picture's content is had by such an id.
        [Fact]
        public void QuestionsStaticPicturesKeepTheIdsTheirUploadsAnswered()
        {
            byte[] first = { 1, 2, 3 }, second = { 4, 5, 6, 7 };
            string[] ids = { Upload("sp-a.png", first), Upload("sp-b.png", second) };
            var question = new { Id = "q", QuestionType = QuestionTypes.Numbertext, StaticPictures = ids.Select(i => new { Id = i }) };
            var template = new { Id = -1, Name = "sp daily", Editable = true, Pages = new[] { new { Id = "p", Sections = new[] { new { Id = "s", Questions = new[] { question } } } } } };
            MaintenancePageTests.Grant("sp-admin", 1100, Fleet.Permissions.Manage);   // SaveTemplate: an Admin edits templates with 1100 at Manage
            string id = (string)JArray.Parse(Insp("SaveTemplate", new[] { "false", JsonConvert.SerializeObject(template) }))[0];
            var saved = JObject.Parse(Insp("GetTemplate", new[] { "false", id }));
            Assert.Equal(ids, saved.SelectToken("Pages[0].Sections[0].Questions[0].StaticPictures").Select(x => (string)x["Id"]));

            Insp("UpdateInspectionReport", new { Id = "sp-insp", Target = 0, Template = saved, Answers = new[] { new { Id = "a1", QuestionId = "q", Result = "bent", SeverityLevel = 2 } } });
            var flagged = JObject.Parse(Insp("GetInspectionReport", new[] { "0", "sp-insp" }))["IdentifiedQuestions"].Single();
            Assert.Equal(ids, flagged["StaticPictures"].Select(x => (string)x["Id"]));
            Assert.Equal(Convert.ToBase64String(second), JsonConvert.DeserializeObject<string>(Insp("GetStaticPictureContent", new[] { "false", (string)flagged["StaticPictures"][1]["Id"] })));
        }
    }
}
