/*
 * Drives the share routes end to end: creating, listing, updating, re-sharing, excluding and
 * deleting folder shares, password tokens, access requests, single-file share links, content-store
 * shares, uploads into shares, expiry and the public flags. CreateShare is the common setup: alice
 * uploads a.txt into the folder and shares it with an optional permission for bob, flags, password
 * and expiry, and each test acts on the returned id. UploadInto always sends upload.txt into /sub,
 * so repeated uploads through one share become new versions of one file in the owner's drive.
 * Refused uploads come back from the fixture's Upload as objects holding status.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GALLANIX.WebServer.Tests
{
    [Collection("Server")]
    public class ShareTests
    {
        /// <summary>
        /// Share status flags combine with bitwise OR, so Public | PublicNoLogin is 6.
        /// </summary>
        private const int Public = 2;
        private const int PublicNoLogin = 4;

        /// <summary>
        /// Kept to build further clients, such as admin and anonymous ones, and to read bytes
        /// straight from the content store.
        /// </summary>
        private readonly ServerFixture server;
        private readonly HttpClient alice;
        private readonly HttpClient bob;

        public ShareTests(ServerFixture server)
        {
            this.server = server;
            alice = server.Client(ServerFixture.Alice);
            bob = server.Client(ServerFixture.Bob);
        }

        /// <summary>
        /// Alice uploads a file into a folder of her drive and shares the folder; answers the share's id.
        /// </summary>
        private async Task<int> CreateShare(string folder, string bobPermission, int status = 0, string password = null, long expiryTime = 0)
        {
            await ServerFixture.Upload(alice, "/drive/file/action/upload", "a.txt", folder, Encoding.UTF8.GetBytes("a"));
            // A null permission sends an empty users array, so the share has no named users.
            object users = bobPermission == null ? new object[0] : new object[] { new { user = new { userName = "bob" }, permission = bobPermission } };
            // publicPermission is always "edit", which lets public-share tests upload.
            HttpResponseMessage response = await alice.PutAsync("/ShareFolder", ServerFixture.Json(new
            {
                shareInfo = new { browseInfo = new { path = folder }, users, status, password, expiryTime, publicPermission = "edit" }
            }));
            return (int)(await ServerFixture.Read(response))["shareInfo"]["shareFolder"]["syncWebFolderId"];
        }

        private static async Task<int[]> ListedShareIds(HttpClient client)
        {
            // An empty JSON object as the body lists every share the client can see.
            JToken listed = await ServerFixture.Read(await client.PostAsync("/GetSharedFolders", ServerFixture.Json(new { })));
            return listed["shares"].Select(s => (int)s["shareFolder"]["syncWebFolderId"]).ToArray();
        }

        /// <summary>
        /// Extra headers, such as Sharetoken, are passed through to the upload request.
        /// </summary>
        private static Task<JToken> UploadInto(HttpClient client, string route, params (string, string)[] headers)
        {
            return ServerFixture.Upload(client, route, "upload.txt", "/sub", Encoding.UTF8.GetBytes("b"), headers);
        }

        [Fact]
        public async Task ShareLifecycle_CreateListUpdateExcludeDelete()
        {
            int shareId = await CreateShare("/lifecycle", "view");
            Assert.Contains(shareId, await ListedShareIds(alice));
            Assert.Contains(shareId, await ListedShareIds(bob));

            // Updating users by userId 3 sets that user's permission to edit.
            await alice.PutAsync($"/ShareFolder/{shareId}", ServerFixture.Json(new { shareInfo = new { users = new[] { new { user = new { userId = 3 }, permission = "edit" } } } }));
            // listPropTypeAll makes the detail answer carry users, while the lookup by folder name
            // below leaves them null.
            JToken detail = await ServerFixture.Read(await bob.GetAsync($"/ShareFolder?shareId={shareId}&propertyLevel=listPropTypeAll"));
            JToken byName = await ServerFixture.Read(await bob.GetAsync($"/ShareFolder/lifecycle?shareFolderId={shareId}"));
            Assert.Equal("edit", (string)detail["shares"][0]["users"][0]["permission"]);
            Assert.Null(byName["shares"][0]["users"]);

            // Bob re-shares the folder to admin with view permission, after which it appears in
            // admin's list.
            await bob.PostAsync($"/ShareFolder/{shareId}/ReShare", ServerFixture.Json(new { users = new[] { new { user = new { userName = "admin" }, permission = "view" } } }));
            Assert.Contains(shareId, await ListedShareIds(server.Client(ServerFixture.Admin)));

            // Excluding user id 3 takes the share out of bob's list while it still exists for
            // alice.
            await bob.PutAsync($"/ShareFolder/{shareId}/ExcludeUsers", ServerFixture.Json(new { users = new[] { new { userId = 3 } } }));
            Assert.DoesNotContain(shareId, await ListedShareIds(bob));

            await alice.DeleteAsync($"/ShareFolder/{shareId}");
            Assert.DoesNotContain(shareId, await ListedShareIds(alice));
        }

        [Fact]
        public async Task PasswordShare_WrongPasswordRefused_TokenOpensIt()
        {
            // A password share with both public flags and no named users, so anonymous access
            // hinges on the token.
            int shareId = await CreateShare("/secret", null, Public | PublicNoLogin, "s3cret");
            HttpClient anonymous = server.Client(null);

            // The password is sent as a JSON string; a wrong one answers 403.
            HttpResponseMessage wrong = await anonymous.PostAsync($"/ShareFolder/{shareId}/Token", ServerFixture.Json("guess"));
            string token = (string)(await ServerFixture.Read(await anonymous.PostAsync($"/ShareFolder/{shareId}/Token", ServerFixture.Json("s3cret"))))["token"];
            JToken withoutToken = await UploadInto(anonymous, $"/drive/publicshare/{shareId}/file/action/upload");
            // The token from the right password goes in the Sharetoken header; the same upload
            // without it is refused with 403.
            JToken withToken = await UploadInto(anonymous, $"/drive/publicshare/{shareId}/file/action/upload", ("Sharetoken", token));

            Assert.Equal(HttpStatusCode.Forbidden, wrong.StatusCode);
            Assert.Equal(403, (int)withoutToken["status"]);
            // The answered path is relative to the shared folder.
            Assert.Equal("/sub/upload.txt", (string)withToken["path"]);
        }

        [Fact]
        public async Task AccessRequest_Granted_LetsUserUpload()
        {
            int shareId = await CreateShare("/invited", null);
            // The share names no users, so bob is refused until access is granted.
            Assert.Equal(403, (int)(await UploadInto(bob, $"/drive/share/{shareId}/file/action/upload"))["status"]);

            // Bob asks for access; the request then shows in the owner's invite list.
            await bob.PostAsync($"/share/{shareId}/invite", null);
            JToken invites = await ServerFixture.Read(await alice.GetAsync($"/share/{shareId}/invites"));
            // Granting with sharePermission=edit lets bob upload through the share.
            await alice.PostAsync($"/share/{shareId}/invite/user/3?operation=grant&sharePermission=edit", null);

            Assert.Equal("bob", (string)invites["users"][0]["userName"]);
            Assert.Equal("/sub/upload.txt", (string)(await UploadInto(bob, $"/drive/share/{shareId}/file/action/upload"))["path"]);
        }

        [Fact]
        public async Task ShareFile_ByIdAndByPath_LinkResolvesToLongUrl()
        {
            JToken file = await ServerFixture.Upload(alice, "/drive/file/action/upload", "single.txt", "/single", Encoding.UTF8.GetBytes("s"));

            // An empty JSON body shares the single file by its id.
            JToken byId = await ServerFixture.Read(await alice.PostAsync($"/drive/file/{file["fileId"]}/action/share", ServerFixture.Json(new { })));
            JToken byPath = await ServerFixture.Read(await alice.PostAsync("/drive/action/share", ServerFixture.Json(new { browseInfo = new { path = "/single/single.txt" } })));
            // The short URL resolves to a long URL that equals the share link and ends in /share/
            // plus the share id.
            JToken longUrl = await ServerFixture.Read(await alice.GetAsync($"/CommServ/LongUrl/{byId["shareInfo"]["shortUrl"]}"));
            // The same file id also works on the content-store share route.
            HttpResponseMessage onContentStore = await alice.PostAsync($"/contentstore/file/{file["fileId"]}/action/share", ServerFixture.Json(new { }));

            Assert.Equal("/single/single.txt", (string)byId["shareInfo"]["browseInfo"]["path"]);
            Assert.Equal("single.txt", (string)byPath["shareInfo"]["shareFolder"]["syncWebFolderName"]);
            Assert.Equal((string)byId["shareInfo"]["shareLink"], (string)longUrl["longUrl"]);
            Assert.EndsWith("/share/" + byId["shareInfo"]["shareFolder"]["syncWebFolderId"], (string)longUrl["longUrl"]);
            Assert.Equal("/single/single.txt", (string)(await ServerFixture.Read(onContentStore))["shareInfo"]["browseInfo"]["path"]);
        }

        [Fact]
        public async Task SharesOnContentStore_ListOnlyThatStoresShares()
        {
            // The body is a one-line JSON descriptor, a newline, then the content.
            await alice.PostAsync("/UploadFile", new ByteArrayContent(Encoding.UTF8.GetBytes("{\"kind\":\"LM\",\"name\":\"s.log\",\"path\":\"/shared-logs\"}\nx")));
            JToken storeShare = await ServerFixture.Read(await alice.PostAsync("/contentstore/action/share", ServerFixture.Json(new { browseInfo = new { path = "/CVFTPLogs/shared-logs" } })));
            int driveShareId = await CreateShare("/not-a-store", null);

            // Filtering by contentStoreType lists only that store's shares, so the drive share
            // made below is absent.
            JToken listed = await ServerFixture.Read(await alice.GetAsync("/contentstore/share?contentStoreType=CVFTPLogs"));
            int[] ids = listed["shares"].Select(s => (int)s["shareFolder"]["syncWebFolderId"]).ToArray();

            Assert.Contains((int)storeShare["shareInfo"]["shareFolder"]["syncWebFolderId"], ids);
            Assert.DoesNotContain(driveShareId, ids);
        }

        [Fact]
        public async Task UploadIntoShare_EditUserLandsInOwnersStore_ViewUserRefused()
        {
            int editShare = await CreateShare("/team", "edit");
            int viewShare = await CreateShare("/readers", "view");

            // Bob's upload through the edit share lands in alice's /team/sub as version 1 holding
            // "b".
            JToken byBob = await UploadInto(bob, $"/drive/share/{editShare}/file/action/upload");
            // Alice uploads the same name into the same folder directly, which gives the same
            // fileId as version 2.
            JToken byAlice = await ServerFixture.Upload(alice, "/drive/file/action/upload", "upload.txt", "/team/sub", Encoding.UTF8.GetBytes("c"));
            // The descriptor line names the share, file name and relative path, followed by a
            // newline and the content "d"; this makes version 3.
            JToken descriptorBody = await ServerFixture.Read(await bob.PostAsync("/drive/share/file", new ByteArrayContent(Encoding.UTF8.GetBytes($"{{\"shareId\":{editShare},\"name\":\"upload.txt\",\"path\":\"/sub\"}}\nd"))));

            Assert.Equal((string)byBob["fileId"], (string)byAlice["fileId"]);
            Assert.Equal("b", server.StoredText(byBob));
            Assert.Equal(2, (int)byAlice["version"]);
            Assert.Equal(3, (int)descriptorBody["version"]);
            Assert.Equal(403, (int)(await UploadInto(bob, $"/drive/share/{viewShare}/file/action/upload"))["status"]);
        }

        [Fact]
        public async Task NonOwner_UpdateAndDelete_Refused()
        {
            int shareId = await CreateShare("/guarded", "edit");

            // Bob holds edit permission but is not the owner, so updating the share is refused.
            Assert.Equal(HttpStatusCode.Forbidden, (await bob.PutAsync($"/ShareFolder/{shareId}", ServerFixture.Json(new { shareInfo = new { status = Public } }))).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await bob.PostAsync("/DeleteSharedFolder", ServerFixture.Json(new { shareFolder = new { syncWebFolderId = shareId } }))).StatusCode);
            // The refused delete leaves the share in bob's list.
            Assert.Contains(shareId, await ListedShareIds(bob));
        }

        [Fact]
        public async Task ExpiredShare_AnswersExpired_RefusesAllButOwner()
        {
            // An expiry time of 1, which the test expects the server to treat as already passed.
            int shareId = await CreateShare("/expired", "edit", 0, null, 1);

            JToken status = await ServerFixture.Read(await alice.GetAsync($"/ShareFolder/{shareId}/Status"));

            Assert.True((bool)status["expired"]);
            // For bob the expired share's status route answers 403, and uploads are refused as
            // well.
            Assert.Equal(HttpStatusCode.Forbidden, (await bob.GetAsync($"/ShareFolderStatus/{shareId}")).StatusCode);
            Assert.Equal(403, (int)(await UploadInto(bob, $"/drive/share/{shareId}/file/action/upload"))["status"]);
        }

        [Fact]
        public async Task PublicShare_AnonymousNeedsNoLoginFlag()
        {
            // Only the Public flag is set, so anonymous uploads answer 401 while signed-in users
            // may upload.
            int shareId = await CreateShare("/public", null, Public);
            HttpClient anonymous = server.Client(null);

            JToken anonymousRefused = await UploadInto(anonymous, $"/drive/publicshare/{shareId}/file/action/upload");
            JToken signedIn = await UploadInto(bob, $"/drive/publicshare/{shareId}/file/action/upload");
            // Adding PublicNoLogin opens the share to anonymous uploads, whose upload becomes
            // version 2 of the file bob created.
            await alice.PutAsync($"/ShareFolder/{shareId}", ServerFixture.Json(new { shareInfo = new { status = Public | PublicNoLogin } }));
            JToken anonymousAllowed = await UploadInto(anonymous, $"/drive/publicshare/{shareId}/file/action/upload");

            Assert.Equal(401, (int)anonymousRefused["status"]);
            Assert.Equal(1, (int)signedIn["version"]);
            Assert.Equal(2, (int)anonymousAllowed["version"]);
        }
    }
}
