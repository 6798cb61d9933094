/*
 * Runs the drive HTTP API end to end against the server shared through the Server collection
 * fixture. Most calls go out as the alice client, and bob, admin and anonymous clients appear
 * where a test checks cross-user or permission rules. Each test builds a small tree under its own
 * top-level path, drives it through upload, trash, recover, move, rename, share or permission
 * calls, and then asserts on the parsed JSON replies. Error outcomes are read from a status field
 * in the returned JSON, because the helpers hand back only the parsed body. Distinct paths keep
 * the state each test leaves on the shared server from meeting another test's.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CommServeStub;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GALLANIX.WebServer.Tests
{
    /// <summary>
    /// Joining the Server collection makes xUnit hand one shared ServerFixture to every class in it
    /// and run those classes one after another rather than in parallel.
    /// </summary>
    [Collection("Server")]
    public class DriveTests
    {
        private readonly ServerFixture server;
        /// <summary>
        /// Every helper below sends through this client, so a test that must act as bob calls
        /// ServerFixture.Send with that client directly.
        /// </summary>
        private readonly HttpClient alice;
        private readonly HttpClient bob;

        public DriveTests(ServerFixture server)
        {
            this.server = server;
            alice = server.Client(ServerFixture.Alice);
            bob = server.Client(ServerFixture.Bob);
        }

        /// <summary>
        /// Returns the parsed response body only, so a failed call is detected through its status
        /// field rather than through an HTTP status code.
        /// </summary>
        private Task<JToken> Send(HttpMethod method, string route, object body = null)
        {
            return ServerFixture.Send(alice, method, route, body);
        }

        /// <summary>
        /// The default one-byte content is enough where only the file's existence matters. Missing
        /// parent folders come into being with the upload, as
        /// ItemInfo_Recursive_ListsEverythingUnder shows for /info and /info/a.
        /// </summary>
        private Task<JToken> Upload(string name, string parentPath, string text = "x")
        {
            return ServerFixture.Upload(alice, "/drive/file/action/upload", name, parentPath, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// The path is appended to the query as given. An empty path resolves to the drive root, as
        /// the first test checks.
        /// </summary>
        private Task<JToken> Metadata(string path)
        {
            return Send(HttpMethod.Get, "/drive/action/metadata?path=" + path);
        }

        [Fact]
        public async Task Stores_DriveContentStoreAndQuota()
        {
            JToken drive = await Send(HttpMethod.Get, "/drive");
            // Creating a content store of type Invoices is what makes a store with that name
            // appear in the filestores listing.
            await Send(HttpMethod.Put, "/contentstore?type=Invoices");
            JToken stores = await Send(HttpMethod.Get, "/contentstore/filestores");
            // Five bytes go into a fresh file so that the used figure must reflect at least that
            // much.
            await Upload("quota.txt", "/quota", "12345");
            JToken quota = await Send(HttpMethod.Get, "/drive/quota");

            // Looking up the empty path must give the same id that the drive listing reports as
            // rootFolderId.
            Assert.Equal((string)(await Metadata(""))["fileId"], (string)drive["rootFolderId"]);
            Assert.Contains("Invoices", stores.Select(s => (string)s["name"]));
            // Used plus free must add up to the fixture's configured quota, and used must cover at
            // least the five bytes of quota.txt.
            Assert.Equal(ServerFixture.QuotaBytes, (long)quota["used"] + (long)quota["free"]);
            Assert.True((long)quota["used"] >= 5);
        }

        [Fact]
        public async Task CreateFolder_AtPath()
        {
            JToken folder = await Send(HttpMethod.Post, "/drive/action/createfolder", new { path = "/created" });

            Assert.True((bool)folder["isFolder"]);
            // The id returned by createfolder must match what a later lookup by path finds, which
            // shows the folder really sits at /created.
            Assert.Equal((string)folder["fileId"], (string)(await Metadata("/created"))["fileId"]);
        }

        [Fact]
        public async Task DeleteAndRecover_UploadToTrashedPathStartsNewFile()
        {
            JToken file = await Upload("gone.txt", "/trash-test");

            // Deleting by id moves the file to trash, and while it is there its path no longer
            // resolves (the 404 asserted below).
            await Send(HttpMethod.Delete, $"/drive/file/{file["fileId"]}");
            JToken whileTrashed = await Metadata("/trash-test/gone.txt");
            // Uploading the same name to the trashed path makes a new file with a new id rather
            // than reviving the trashed one.
            JToken replacement = await Upload("gone.txt", "/trash-test");
            // Recovery must fail with 409 while the replacement occupies the original path.
            JToken conflict = await Send(HttpMethod.Post, "/drive/trash/operation/recover", new { fileIds = new[] { file["fileId"] } });
            // Trashing the replacement frees the path, so the second recover succeeds and the
            // original id is found again at /trash-test/gone.txt.
            await Send(HttpMethod.Delete, $"/drive/file/{replacement["fileId"]}");
            await Send(HttpMethod.Post, "/drive/trash/operation/recover", new { fileIds = new[] { file["fileId"] } });

            Assert.Equal(404, (int)whileTrashed["status"]);
            Assert.NotEqual((string)file["fileId"], (string)replacement["fileId"]);
            Assert.Equal(409, (int)conflict["status"]);
            Assert.Equal((string)file["fileId"], (string)(await Metadata("/trash-test/gone.txt"))["fileId"]);
        }

        [Fact]
        public async Task Recover_TakesWhatHangsUnderTheItem_NotEarlierTrashAtItsPath()
        {
            JToken file = await Upload("f.txt", "/t");
            // Deleting /t trashes the folder with f.txt under it. Recreating /t and deleting it
            // again leaves two trashed folders at the same path.
            await Send(HttpMethod.Post, "/drive/action/delete", new { path = "/t" });
            JToken recreated = await Send(HttpMethod.Post, "/drive/action/createfolder", new { path = "/t" });
            await Send(HttpMethod.Post, "/drive/action/delete", new { path = "/t" });

            // Recovering the second folder by id must bring back only that empty folder. f.txt
            // hung under the first /t, so it stays trashed and its id still gives 404.
            await Send(HttpMethod.Post, "/drive/trash/operation/recover", new { fileIds = new[] { recreated["fileId"] } });

            Assert.Equal((string)recreated["fileId"], (string)(await Metadata("/t"))["fileId"]);
            Assert.Equal(404, (int)(await Send(HttpMethod.Get, $"/drive/file/{file["fileId"]}"))["status"]);
        }

        [Fact]
        public async Task EmptyTrash_RemovesItemsForGood()
        {
            JToken file = await Upload("emptied.txt", "/emptied");
            await Send(HttpMethod.Post, "/drive/action/delete", new { path = "/emptied/emptied.txt" });

            // Emptying the trash purges items for good: recovering by id then answers 404, and the
            // content store no longer holds the file's version.
            await Send(HttpMethod.Post, "/drive/trash/operation/empty");

            Assert.Equal(404, (int)(await Send(HttpMethod.Post, "/drive/trash/operation/recover", new { fileIds = new[] { file["fileId"] } }))["status"]);
            // The content store is read directly from the server's service provider, keyed by the
            // versionId the upload returned.
            Assert.Null(server.Services.GetRequiredService<ContentStoreStub.ContentStore>().Get((string)file["versionId"]));
        }

        [Fact]
        public async Task MoveFolder_TakesItsFileAlong()
        {
            await Upload("inside.txt", "/moving");
            await Send(HttpMethod.Post, "/drive/action/createfolder", new { path = "/target" });

            // Moving /moving into /target keeps the folder's name, so its new path is
            // /target/moving. The file inside moves with it, and the old path gives 404.
            JToken moved = await Send(HttpMethod.Post, "/drive/action/move", new { path = "/moving", destinationPath = "/target" });

            Assert.Equal("/target/moving", (string)moved["path"]);
            Assert.Equal("inside.txt", (string)(await Metadata("/target/moving/inside.txt"))["name"]);
            Assert.Equal(404, (int)(await Metadata("/moving"))["status"]);
        }

        [Fact]
        public async Task RenameFile_ById_KeepsItsVersions()
        {
            JToken file = await Upload("draft.txt", "/renaming");
            await Upload("draft.txt", "/renaming");

            // The rename targets the file id, not a path, and the versions listed afterwards must
            // all carry the new name.
            JToken renamed = await Send(HttpMethod.Put, $"/drive/file/{file["fileId"]}/action/rename", new { name = "final.txt" });

            Assert.Equal("/renaming/final.txt", (string)renamed["path"]);
            Assert.All(await Send(HttpMethod.Get, $"/drive/file/{file["fileId"]}/versions"), v => Assert.Equal("final.txt", (string)v["name"]));
        }

        [Fact]
        public async Task ItemInfo_Recursive_ListsEverythingUnder()
        {
            await Upload("deep.txt", "/info/a");
            string folderId = (string)(await Metadata("/info"))["fileId"];

            // The plain call reports a single hit for /info. With recursive=true the call returns
            // the folder itself, a and deep.txt, which are sorted by path before comparing so the
            // response order does not matter.
            JToken flat = await Send(HttpMethod.Get, $"/drive/item/{folderId}/cloudId/2");
            JToken recursive = await Send(HttpMethod.Get, $"/drive/item/{folderId}/cloudId/2?recursive=true");

            Assert.Equal(1, (int)flat["totalHits"]);
            Assert.Equal(new[] { "/info", "/info/a", "/info/a/deep.txt" }, recursive["items"].Select(i => (string)i["path"]).OrderBy(p => p).ToArray());
        }

        [Fact]
        public async Task MaxChangeStamp_RisesAfterUpload()
        {
            await Upload("one.txt", "/stamped");
            string folderId = (string)(await Metadata("/stamped"))["fileId"];
            // The folder's highest change stamp comes back as a bare number, and a later upload
            // into the folder must raise it strictly.
            long before = (long)await Send(HttpMethod.Get, $"/drive/folder/{folderId}/maxvtag/cloudId/2");

            await Upload("two.txt", "/stamped");

            Assert.True((long)await Send(HttpMethod.Get, $"/drive/folder/{folderId}/maxvtag/cloudId/2") > before);
        }

        [Fact]
        public async Task Permissions_SetInheritedByChild_Dropped()
        {
            JToken file = await Upload("child.txt", "/permitted");
            string folderId = (string)(await Metadata("/permitted"))["fileId"];

            // Granting bob edit on the folder must show up on the child file as an inherited entry
            // naming bob.
            await Send(HttpMethod.Put, $"/drive/file/{folderId}/permissions", new { users = new[] { new { user = new { userName = "bob" }, permission = "edit" } } });
            JToken inherited = await Send(HttpMethod.Get, $"/drive/file/{file["fileId"]}/permissions");
            // After resumeinheritance is called on the folder, the child lists no users, so the
            // folder's grant no longer reaches it.
            await Send(HttpMethod.Put, $"/drive/file/{folderId}/permissions/resumeinheritance");
            JToken dropped = await Send(HttpMethod.Get, $"/drive/file/{file["fileId"]}/permissions");

            Assert.True((bool)inherited["inherited"]);
            Assert.Equal("bob", (string)inherited["users"][0]["user"]["userName"]);
            Assert.Empty(dropped["users"]);
        }

        [Fact]
        public async Task Activity_PostedAndReadBack_ShowAllAddsOthersOnOwnItems()
        {
            JToken file = await Upload("watched.txt", "/activity");
            // The same view activity is posted twice, once as bob and once as alice, on a file
            // that alice owns.
            object activity = new { activities = new[] { new { fileId = (string)file["fileId"], operation = "view" } } };
            await ServerFixture.Send(bob, HttpMethod.Post, "/drive/audit/activities", activity);
            await Send(HttpMethod.Post, "/drive/audit/activities", activity);

            // Without showAll only the caller's own entry comes back. With showAll, bob's entry is
            // added, and sortString=userName puts alice before bob.
            JToken own = await Send(HttpMethod.Get, $"/drive/audit/activities?fileId={file["fileId"]}");
            JToken all = await Send(HttpMethod.Get, $"/drive/audit/activities?fileId={file["fileId"]}&showAll=true&sortString=userName");

            Assert.Equal("alice", (string)own["activities"].Single()["userName"]);
            Assert.Equal(new[] { "alice", "bob" }, all["activities"].Select(a => (string)a["userName"]).ToArray());
        }

        [Fact]
        public async Task WopiToken_MintedForTheFile()
        {
            JToken file = await Upload("edit.docx", "/wopi");

            // The minted token must name the same file and carry an expiry later than now,
            // compared in Unix seconds.
            JToken token = await Send(HttpMethod.Get, $"/drive/file/{file["fileId"]}/wopiFileToken");

            Assert.Equal((string)file["fileId"], (string)token["fileId"]);
            Assert.True((long)token["expiryTime"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }

        [Fact]
        public async Task ShareNotification_SetAndRead_UnknownShare400()
        {
            await Upload("n.txt", "/notified");
            // The share is created with no users, and its id is read from
            // shareInfo.shareFolder.syncWebFolderId because the notification routes take that id.
            JToken share = await Send(HttpMethod.Put, "/ShareFolder", new { shareInfo = new { browseInfo = new { path = "/notified" } } });
            int shareId = (int)share["shareInfo"]["shareFolder"]["syncWebFolderId"];

            await Send(HttpMethod.Put, "/Drive/Share/Notification", new { shareId, notification = true });
            JToken read = await Send(HttpMethod.Get, $"/Drive/Share/{shareId}/Notification");

            Assert.True((bool)read["subscriptions"].Single()["notification"]);
            // bob is not among the share's users, so setting a notification on the same share
            // answers 400.
            Assert.Equal(400, (int)(await ServerFixture.Send(bob, HttpMethod.Put, "/Drive/Share/Notification", new { shareId, notification = true }))["status"]);
        }

        [Fact]
        public async Task DeletionReview_Listed_AdminMailed_ThenAllowed()
        {
            // The CommServe stub is taken from the server's services so the test can inspect the
            // mail it sent and its job list.
            CommServe commServe = server.Services.GetRequiredService<CommServe>();
            JToken listed = await Send(HttpMethod.Get, "/Drive/Review/Deletion/All");

            // Authorizing without an action only sends mail, and Single fails unless exactly one
            // mail is in the outbox.
            await Send(HttpMethod.Post, "/drive/review/deletion/action/authorize", new { transClientID = new[] { 11 } });
            CommServeMail mail = commServe.mailOutbox.Single();
            // With action Allow, the client leaves the review list, and job 301 is found in the
            // Running state.
            JToken allowed = await Send(HttpMethod.Post, "/drive/review/deletion/action/authorize", new { transClientID = new[] { 11 }, action = "Allow" });
            JToken after = await Send(HttpMethod.Get, "/Drive/Review/Deletion/All");

            JToken client = listed["browseResponses"][0]["browseResult"]["dataResultSet"].Single();
            Assert.Equal("alice-laptop", (string)client["displayName"]);
            Assert.Equal(2, (int)client["size"]);
            Assert.Equal("admin@example.com", mail.to);
            // The mail subject must start with the fixed prefix followed by the client's display
            // name in brackets.
            Assert.StartsWith("587205568 [alice-laptop]", mail.subject);
            Assert.Equal(0, (int)allowed["error"]["errorCode"]);
            Assert.Empty(after["browseResponses"][0]["browseResult"]["dataResultSet"]);
            Assert.Equal(CommServeJob.Running, commServe.jobs.Single(j => j.id == 301).status);
        }

        [Fact]
        public async Task IndexServerNodes_AndAnalyticsSetting()
        {
            // Both index server calls need the admin client. The last assertion repeats the
            // setting as alice, which must be refused with 403.
            HttpClient admin = server.Client(ServerFixture.Admin);

            JToken nodes = await ServerFixture.Send(admin, HttpMethod.Get, "/IndexServerNodes");
            JToken setting = await ServerFixture.Send(admin, HttpMethod.Post, "/ConfigureEdgeAnalytics?id=24&indexPath=/index");

            Assert.Equal(24, (int)nodes["serverList"].Single()["client"]["clientId"]);
            Assert.Equal("/index", (string)setting["indexPath"]);
            // Only client 24 is listed as an index server node, so configuring analytics on client
            // 11 answers 404.
            Assert.Equal(404, (int)(await ServerFixture.Send(admin, HttpMethod.Post, "/ConfigureEdgeAnalytics?id=11&indexPath=/index"))["status"]);
            Assert.Equal(403, (int)(await Send(HttpMethod.Post, "/ConfigureEdgeAnalytics?id=24&indexPath=/index"))["status"]);
        }

        [Fact]
        public async Task TagsForUser_CountsTheTagsOnTheCallersItems()
        {
            // An empty body asks for the tags on the caller's own items, and the finance tag must
            // be counted exactly once.
            JToken tags = await Send(HttpMethod.Post, "/getTagsForUser", new { });

            Assert.Equal(1, (int)tags.Single(t => (string)t["name"] == "finance")["count"]);
        }

        [Fact]
        public async Task ShareForms_EditCreates_ViewRefused()
        {
            await Upload("s.txt", "/drive-edit");
            await Upload("s.txt", "/drive-view");
            // Two folders are shared to bob, one with edit permission and one with view
            // permission, and the calls below act through each share.
            JToken edit = await Send(HttpMethod.Put, "/ShareFolder", new { shareInfo = new { browseInfo = new { path = "/drive-edit" }, users = new[] { new { user = new { userName = "bob" }, permission = "edit" } } } });
            JToken view = await Send(HttpMethod.Put, "/ShareFolder", new { shareInfo = new { browseInfo = new { path = "/drive-view" }, users = new[] { new { user = new { userName = "bob" }, permission = "view" } } } });

            // The path is relative to the share root, so bob's /by-bob lands at /drive-edit/by-bob
            // in alice's drive.
            JToken created = await ServerFixture.Send(bob, HttpMethod.Post, $"/Drive/Share/{edit["shareInfo"]["shareFolder"]["syncWebFolderId"]}/Action/Createfolder", new { path = "/by-bob" });
            JToken refused = await ServerFixture.Send(bob, HttpMethod.Post, $"/Drive/Share/{view["shareInfo"]["shareFolder"]["syncWebFolderId"]}/Action/Createfolder", new { path = "/by-bob" });

            Assert.Equal("/by-bob", (string)created["path"]);
            Assert.Equal("by-bob", (string)(await Metadata("/drive-edit/by-bob"))["name"]);
            // Only view permission is granted on the second share, so bob's create is refused with
            // 403.
            Assert.Equal(403, (int)refused["status"]);
        }

        [Fact]
        public async Task Rules_NameTaken_IntoItself_OtherUsersItem_Anonymous()
        {
            JToken file = await Upload("taken.txt", "/rules/sub");

            // Creating a folder where one already exists answers 409.
            Assert.Equal(409, (int)(await Send(HttpMethod.Post, "/drive/action/createfolder", new { path = "/rules/sub" }))["status"]);
            // Moving /rules into its own subfolder answers 400.
            Assert.Equal(400, (int)(await Send(HttpMethod.Post, "/drive/action/move", new { path = "/rules", destinationPath = "/rules/sub" }))["status"]);
            // bob deleting alice's file gets 404 rather than 403.
            Assert.Equal(404, (int)(await ServerFixture.Send(bob, HttpMethod.Delete, $"/drive/file/{file["fileId"]}"))["status"]);
            // A client without a token gets 401 on the quota route.
            Assert.Equal(401, (int)(await ServerFixture.Send(server.Client(null), HttpMethod.Get, "/drive/quota"))["status"]);
        }
    }
}
