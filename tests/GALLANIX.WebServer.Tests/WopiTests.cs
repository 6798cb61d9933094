/*
 * Plays a WOPI editor against the server: Alice uploads a file under /wopi and asks for a token
 * from wopiFileToken, then an anonymous client calls /wopi/files with that token as access_token.
 * POSTs carrying X-WOPI-Override cover LOCK, UNLOCK, PUT_RELATIVE, RENAME_FILE, DELETE and
 * PUT_USER_INFO, and content is written by POST to /contents with an X-WOPI-Lock header. Results
 * are checked both in WOPI replies and through Alice's drive routes. Further tests queue files
 * through /WebEdit, directly and through password and open shares, and check the 401, 409 and 501
 * answers.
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
    /// <summary>
    /// Shares the one ServerFixture with UploadTests through the "Server" collection.
    /// </summary>
    [Collection("Server")]
    public class WopiTests
    {
        private readonly ServerFixture server;
        private readonly HttpClient alice;
        /// <summary>
        /// Built with a null user, so the editor's requests are authorized only by the access_token
        /// in the query.
        /// </summary>
        private readonly HttpClient editor;

        public WopiTests(ServerFixture server)
        {
            this.server = server;
            alice = server.Client(ServerFixture.Alice);
            editor = server.Client(null);
        }

        /// <summary>
        /// Alice uploads a file and mints a WOPI token for it; answers the file's id and the token.
        /// </summary>
        private async Task<(string, string)> Minted(string name, string text = "v1")
        {
            JToken file = await ServerFixture.Upload(alice, "/drive/file/action/upload", name, "/wopi", Encoding.UTF8.GetBytes(text));
            // The token is minted per file; the rules test expects it to be rejected for any other
            // fileId.
            JToken token = await ServerFixture.Send(alice, HttpMethod.Get, $"/drive/file/{file["fileId"]}/wopiFileToken");
            return ((string)file["fileId"], (string)token["token"]);
        }

        /// <summary>
        /// POSTs to the file URL with X-WOPI-Override set and any extra headers; the body is empty
        /// unless given, e.g. the user info text.
        /// </summary>
        private Task<HttpResponseMessage> Override(string fileId, string token, string wopiOverride, string body = "", params (string, string)[] headers)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, $"/wopi/files/{fileId}?access_token={token}") { Content = new StringContent(body) };
            request.Headers.Add("X-WOPI-Override", wopiOverride);
            foreach ((string header, string value) in headers)
            {
                request.Headers.Add(header, value);
            }
            return editor.SendAsync(request);
        }

        /// <summary>
        /// Returns the raw response so callers can check the status: 200 when the lock matches, 409
        /// with the current lock echoed when it does not.
        /// </summary>
        private Task<HttpResponseMessage> PutFile(string fileId, string token, string text, string wopiLock)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, $"/wopi/files/{fileId}/contents?access_token={token}") { Content = new StringContent(text) };
            request.Headers.Add("X-WOPI-Lock", wopiLock);
            return editor.SendAsync(request);
        }

        [Fact]
        public async Task CheckFileInfo_AndGetFile()
        {
            (string fileId, string token) = await Minted("info.txt");

            JToken info = await ServerFixture.Read(await editor.GetAsync($"/wopi/files/{fileId}?access_token={token}"));

            Assert.Equal("info.txt", (string)info["BaseFileName"]);
            // Size 2 is the byte length of the default content "v1".
            Assert.Equal(2, (long)info["Size"]);
            Assert.Equal("v1", await editor.GetStringAsync($"/wopi/files/{fileId}/contents?access_token={token}"));
        }

        [Fact]
        public async Task Lock_PutFile_Unlock_NewVersionDownloads()
        {
            (string fileId, string token) = await Minted("locked.txt");

            // Lock with L1, write under the same lock, then unlock; the drive then serves the new
            // text as version 2.
            await Override(fileId, token, "LOCK", "", ("X-WOPI-Lock", "L1"));
            HttpResponseMessage put = await PutFile(fileId, token, "version two", "L1");
            await Override(fileId, token, "UNLOCK", "", ("X-WOPI-Lock", "L1"));

            Assert.Equal(HttpStatusCode.OK, put.StatusCode);
            Assert.Equal("version two", await alice.GetStringAsync($"/drive/file/{fileId}/action/download"));
            Assert.Equal(2, (int)(await ServerFixture.Send(alice, HttpMethod.Get, $"/drive/file/{fileId}"))["version"]);
        }

        [Fact]
        public async Task PutRelative_SuggestedExtension_NewFileWithItsOwnUrl()
        {
            (string fileId, string token) = await Minted("draft.txt");

            // A suggested target starting with a dot acts as a new extension, so draft.txt yields
            // a new file draft.md holding "copy".
            JToken created = await ServerFixture.Read(await Override(fileId, token, "PUT_RELATIVE", "copy", ("X-WOPI-SuggestedTarget", ".md")));

            System.Uri url = new System.Uri((string)created["Url"]);
            Assert.Equal("draft.md", (string)created["Name"]);
            // The returned Url points at the new file; "/contents" goes before the query so the
            // token in that Url still rides along.
            Assert.Equal("copy", await editor.GetStringAsync(url.AbsolutePath + "/contents" + url.Query));
        }

        [Fact]
        public async Task RenameAndDelete_FromTheEditor()
        {
            (string fileId, string token) = await Minted("old-name.txt");

            // The requested name has no extension, yet the drive path is expected to keep .txt,
            // giving /wopi/new-name.txt.
            JToken renamed = await ServerFixture.Read(await Override(fileId, token, "RENAME_FILE", "", ("X-WOPI-RequestedName", "new-name")));
            string path = (string)(await ServerFixture.Send(alice, HttpMethod.Get, $"/drive/file/{fileId}"))["path"];
            await Override(fileId, token, "DELETE");

            Assert.Equal("new-name", (string)renamed["Name"]);
            Assert.Equal("/wopi/new-name.txt", path);
            // After DELETE from the editor the drive route answers 404 for that fileId.
            Assert.Equal(404, (int)(await ServerFixture.Send(alice, HttpMethod.Get, $"/drive/file/{fileId}"))["status"]);
        }

        [Fact]
        public async Task UserInfo_SavedAndReadBack()
        {
            (string fileId, string token) = await Minted("user.txt");

            // The body of PUT_USER_INFO is stored and must come back both in CheckFileInfo's
            // UserInfo and from /cvwopi/userProperties.
            await Override(fileId, token, "PUT_USER_INFO", "theme=dark");

            Assert.Equal("theme=dark", (string)(await ServerFixture.Read(await editor.GetAsync($"/wopi/files/{fileId}?access_token={token}")))["UserInfo"]);
            Assert.Equal("theme=dark", (string)(await ServerFixture.Read(await editor.GetAsync($"/cvwopi/userProperties?access_token={token}")))["UserInfo"]);
        }

        [Fact]
        public async Task PendingWebEdit_OwnFileAndPasswordShare_NonRecipientRefused()
        {
            (string fileId, string token) = await Minted("queued.txt");
            HttpClient bob = server.Client(ServerFixture.Bob);
            // Password-protected share of /wopi giving bob edit rights; its id is read from
            // syncWebFolderId.
            JToken share = await ServerFixture.Send(alice, HttpMethod.Put, "/ShareFolder", new { shareInfo = new { browseInfo = new { path = "/wopi" }, password = "pw", users = new[] { new { user = new { userName = "bob" }, permission = "edit" } } } });
            int shareId = (int)share["shareInfo"]["shareFolder"]["syncWebFolderId"];
            // Bob trades the share password for a share token used in the Sharetoken header.
            string shareToken = (string)(await ServerFixture.Send(bob, HttpMethod.Post, $"/ShareFolder/{shareId}/Token", "pw"))["token"];

            // Alice queues her own file without any share.
            await ServerFixture.Send(alice, HttpMethod.Put, $"/WebEdit?fileId={fileId}");
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, $"/WebEdit?fileId={fileId}&shareIdStr={shareId}");
            request.Headers.Add("Sharetoken", shareToken);
            HttpResponseMessage byBob = await bob.SendAsync(request);
            // Same request with a bad share token, sent later and expected to fail with errorCode
            // 1000.
            HttpRequestMessage wrong = new HttpRequestMessage(HttpMethod.Put, $"/WebEdit?fileId={fileId}&shareIdStr={shareId}");
            wrong.Headers.Add("Sharetoken", "wrong");
            // A second share of /wopi to bob with view rights and no password; the admin, who is
            // not a recipient, is refused with 1000.
            JToken open = await ServerFixture.Send(alice, HttpMethod.Put, "/ShareFolder", new { shareInfo = new { browseInfo = new { path = "/wopi" }, users = new[] { new { user = new { userName = "bob" }, permission = "view" } } } });
            HttpResponseMessage byAdmin = await server.Client(ServerFixture.Admin).PutAsync($"/WebEdit?fileId={fileId}&shareIdStr={open["shareInfo"]["shareFolder"]["syncWebFolderId"]}", null);

            // filePath in the queue is Base64 of UTF-8 text, here the folder and name joined by a
            // backslash without a leading separator.
            Assert.Equal("wopi\\queued.txt", Encoding.UTF8.GetString(System.Convert.FromBase64String((string)(await ServerFixture.Send(alice, HttpMethod.Get, "/WebEdit")).Single(p => (string)p["fileId"] == fileId)["filePath"])));
            Assert.Equal(HttpStatusCode.OK, byBob.StatusCode);
            // Bob's queue entry records the share it came through, as a string.
            Assert.Equal(shareId.ToString(), (string)(await ServerFixture.Send(bob, HttpMethod.Get, "/WebEdit")).Single(p => (string)p["fileId"] == fileId)["shareId"]);
            Assert.Equal(1000, (int)(await ServerFixture.Read(await bob.SendAsync(wrong)))["errorCode"]);
            Assert.Equal(1000, (int)(await ServerFixture.Read(byAdmin))["errorCode"]);
        }

        [Fact]
        public async Task Rules_Token401_WrongLock409_UnknownOverride501()
        {
            (string fileId, string token) = await Minted("rules.txt");
            (string otherId, _) = await Minted("other.txt");
            await Override(fileId, token, "LOCK", "", ("X-WOPI-Lock", "L1"));

            // The file is locked with L1, so writing under L2 is expected to get 409 with L1 in
            // the X-WOPI-Lock reply header.
            HttpResponseMessage wrongLock = await PutFile(fileId, token, "x", "L2");

            // No token, an unknown token and a token minted for another file are each expected to
            // get 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await editor.GetAsync($"/wopi/files/{fileId}")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await editor.GetAsync($"/wopi/files/{fileId}?access_token=unknown")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await editor.GetAsync($"/wopi/files/{otherId}?access_token={token}")).StatusCode);
            Assert.Equal(HttpStatusCode.Conflict, wrongLock.StatusCode);
            Assert.Equal("L1", wrongLock.Headers.GetValues("X-WOPI-Lock").Single());
            // An override name the server does not handle is expected to get 501.
            Assert.Equal(HttpStatusCode.NotImplemented, (await Override(fileId, token, "BOGUS")).StatusCode);
        }
    }
}
