/*
 * Tests of file and share discussions, run over HTTP against one shared server as Alice, Bob and
 * Admin. Most tests call StartDiscussion, which uploads a file as Alice and opens its discussion,
 * then build comment routes from the file and discussion ids. The same discussion is reached under
 * several route prefixes: /drive, /ShareFolder/{id}, /SubClient/211 and the bare /Discussion.
 * Refusals are checked in the JSON body, under status on the prefixed routes and under
 * error.errorCode on the bare ones. The one exception is the case with no discussion yet, which is
 * checked through the raw HTTP status.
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
    /// The class implements no IClassFixture, so xUnit supplies ServerFixture as the fixture of the
    /// Server collection. Every test class in that collection therefore shares one server and its
    /// stored data, and xUnit runs the collection's tests one at a time.
    /// </summary>
    [Collection("Server")]
    public class DiscussionTests
    {
        private readonly ServerFixture server;
        private readonly HttpClient alice;
        private readonly HttpClient bob;

        /// <summary>
        /// xUnit builds a new instance for each test, so the alice and bob clients are created
        /// afresh per test.
        /// </summary>
        public DiscussionTests(ServerFixture server)
        {
            this.server = server;
            alice = server.Client(ServerFixture.Alice);
            bob = server.Client(ServerFixture.Bob);
        }

        /// <summary>
        /// A thin wrapper, so the tests below can omit the ServerFixture prefix.
        /// </summary>
        private static Task<JToken> Send(HttpClient client, HttpMethod method, string route, object body = null)
        {
            return ServerFixture.Send(client, method, route, body);
        }

        /// <summary>
        /// Alice uploads a file and starts its discussion; answers the file's and the discussion's ids.
        /// </summary>
        private async Task<(string, int)> StartDiscussion(string folder, string route = "/drive/file/action/upload")
        {
            JToken file = await ServerFixture.Upload(alice, route, "talk.txt", folder, Encoding.UTF8.GetBytes("t"));
            // A file uploaded through a /client route has its discussion under the fixed
            // /SubClient/211 prefix; any other upload has it under /drive.
            string prefix = route.StartsWith("/client") ? "/SubClient/211" : "/drive";
            // Posting with an empty body starts the discussion.
            // Discussion_OnDriveFile_ReadWithComments shows that a second post answers the same
            // discussion rather than a new one.
            JToken started = await Send(alice, HttpMethod.Post, $"{prefix}/file/{file["fileId"]}/Discussion", new { });
            return ((string)file["fileId"], (int)started["discussion"]["discussionId"]);
        }

        /// <summary>
        /// A parent of 0 makes a top-level comment; any other value replies to the comment with
        /// that id.
        /// </summary>
        private Task<JToken> Comment(HttpClient client, string discussionRoute, string content, int parent = 0)
        {
            return Send(client, HttpMethod.Post, discussionRoute + "/Comment", new { content, parentCommentId = parent });
        }

        [Fact]
        public async Task Discussion_OnDriveFile_ReadWithComments()
        {
            (string fileId, int discussionId) = await StartDiscussion("/talk");
            await Comment(alice, $"/drive/file/{fileId}/Discussion/{discussionId}", "first");

            // depth=1 makes the read include the discussion's comments alongside the discussion
            // itself.
            JToken read = await Send(alice, HttpMethod.Get, $"/drive/file/{fileId}/Discussion?depth=1");
            JToken again = await Send(alice, HttpMethod.Post, $"/drive/file/{fileId}/Discussion", new { });

            Assert.Equal(discussionId, (int)read["discussion"]["discussionId"]);
            Assert.Equal("first", (string)read["discussion"]["comments"].Single()["content"]);
            // The repeated start must return the id already made, not a second discussion for the
            // same file.
            Assert.Equal(discussionId, (int)again["discussion"]["discussionId"]);
        }

        [Fact]
        public async Task Comment_Reply_RepliesFlatWithoutDepth_TreeWithDepth()
        {
            (string fileId, int discussionId) = await StartDiscussion("/replies");
            string route = $"/drive/file/{fileId}/Discussion/{discussionId}";
            // The ids are chained as top, then reply under top, then nested under reply, which
            // gives two levels below top.
            int top = (int)(await Comment(alice, route, "top"))["comment"]["commentId"];
            int reply = (int)(await Comment(alice, route, "reply", top))["comment"]["commentId"];
            await Comment(alice, route, "nested", reply);

            // Without depth, only the direct replies of top come back, with no replies field on
            // them. With depth=2, the grandchild "nested" appears under "reply".
            JToken flat = await Send(alice, HttpMethod.Get, $"{route}/Comment/{top}/Replies");
            JToken tree = await Send(alice, HttpMethod.Get, $"{route}/Comment/{top}/Replies?depth=2");

            Assert.Equal(new[] { "reply" }, flat["comments"].Select(c => (string)c["content"]).ToArray());
            Assert.Null(flat["comments"][0]["replies"]);
            Assert.Equal("nested", (string)tree["comments"][0]["replies"][0]["content"]);
        }

        [Fact]
        public async Task Comment_EditedByAuthorOnly_Deleted()
        {
            (string fileId, int discussionId) = await StartDiscussion("/edited");
            // Bob gets edit permission on the folder, so the refusal later comes from his not
            // being the author, not from lacking share rights. The share's id is read from
            // syncWebFolderId.
            int shareId = (int)(await Send(alice, HttpMethod.Put, "/ShareFolder", new { shareInfo = new { browseInfo = new { path = "/edited" }, users = new[] { new { user = new { userName = "bob" }, permission = "edit" } } } }))["shareInfo"]["shareFolder"]["syncWebFolderId"];
            string route = $"/drive/file/{fileId}/Discussion/{discussionId}";
            int commentId = (int)(await Comment(alice, route, "draft"))["comment"]["commentId"];

            JToken edited = await Send(alice, HttpMethod.Put, $"{route}/Comment/{commentId}", new { content = "final" });
            // Bob reaches the same comment through the share's route, because the file is his only
            // by sharing.
            JToken byBob = await Send(bob, HttpMethod.Put, $"/ShareFolder/{shareId}/file/{fileId}/Discussion/{discussionId}/Comment/{commentId}", new { content = "bob's" });
            await Send(alice, HttpMethod.Delete, $"{route}/Comment/{commentId}");

            Assert.Equal("final", (string)edited["comment"]["content"]);
            Assert.Equal(403, (int)byBob["status"]);
            // After deletion, reading the comment answers 404 in the body's status field.
            Assert.Equal(404, (int)(await Send(alice, HttpMethod.Get, $"{route}/Comment/{commentId}"))["status"]);
        }

        [Fact]
        public async Task Discussion_Deleted()
        {
            (string fileId, int discussionId) = await StartDiscussion("/deleted-talk");

            await Send(alice, HttpMethod.Delete, $"/drive/file/{fileId}/Discussion/{discussionId}");

            // Deleting the discussion makes a later read through the file answer 404.
            Assert.Equal(404, (int)(await Send(alice, HttpMethod.Get, $"/drive/file/{fileId}/Discussion?depth=1"))["status"]);
        }

        [Fact]
        public async Task ShareDiscussion_ReadByNamedUser_NoDiscussion204_OthersRefused()
        {
            await ServerFixture.Upload(alice, "/drive/file/action/upload", "s.txt", "/share-talk", Encoding.UTF8.GetBytes("s"));
            // Bob is named on the share with view permission only: he may read its discussion but
            // not comment.
            int shareId = (int)(await Send(alice, HttpMethod.Put, "/ShareFolder", new { shareInfo = new { browseInfo = new { path = "/share-talk" }, users = new[] { new { user = new { userName = "bob" }, permission = "view" } } } }))["shareInfo"]["shareFolder"]["syncWebFolderId"];

            // GetAsync is used instead of Send so the raw status can be checked. Before any
            // discussion exists, the read answers 204 No Content rather than an error.
            HttpResponseMessage none = await bob.GetAsync($"/ShareFolder/{shareId}/Discussion?depth=1");
            int discussionId = (int)(await Send(alice, HttpMethod.Post, $"/ShareFolder/{shareId}/Discussion", new { }))["discussion"]["discussionId"];
            await Comment(alice, $"/ShareFolder/{shareId}/Discussion/{discussionId}", "welcome");
            JToken read = await Send(bob, HttpMethod.Get, $"/ShareFolder/{shareId}/Discussion?depth=1");

            Assert.Equal(HttpStatusCode.NoContent, none.StatusCode);
            Assert.Equal("welcome", (string)read["discussion"]["comments"][0]["content"]);
            // Admin is not named on the share, so Admin's read is refused with 403.
            Assert.Equal(403, (int)(await Send(server.Client(ServerFixture.Admin), HttpMethod.Get, $"/ShareFolder/{shareId}/Discussion?depth=1"))["status"]);
            // View permission lets Bob read but not comment, hence 403 on his post.
            Assert.Equal(403, (int)(await Comment(bob, $"/ShareFolder/{shareId}/Discussion/{discussionId}", "bob"))["status"]);
        }

        [Fact]
        public async Task NativeRoutes_ReachTheFilesDiscussion_CheckAccessThemselves()
        {
            (string fileId, int discussionId) = await StartDiscussion("/native");

            // The bare /Discussion routes take the discussion id alone, without a file or share in
            // the path.
            JToken comment = await Send(alice, HttpMethod.Post, $"/Discussion/{discussionId}/Comment", new { content = "native" });
            // The discussion can also be found by entity type and entity GUID, here the file's id.
            JToken byEntity = await Send(alice, HttpMethod.Get, $"/Discussion?entityType=136&entityGUID={fileId}&depth=1");
            JToken refused = await Send(bob, HttpMethod.Get, $"/Discussion/{discussionId}?depth=1");

            // These routes report the outcome in error.errorCode, which is 0 on success.
            Assert.Equal(0, (int)comment["error"]["errorCode"]);
            Assert.Equal("native", (string)byEntity["discussion"]["comments"][0]["content"]);
            Assert.Equal(403, (int)refused["error"]["errorCode"]);
            // The same refusal on the /drive route shows up under status instead of
            // error.errorCode.
            Assert.Equal(403, (int)(await Send(bob, HttpMethod.Get, $"/drive/file/{fileId}/Discussion?depth=1"))["status"]);
        }

        [Fact]
        public async Task SubclientFileDiscussion_OwnerOnly()
        {
            (string fileId, int discussionId) = await StartDiscussion("/fs-talk", "/client/11/file/action/upload");
            // The discussion of a subclient file is addressed through /SubClient/211 and is
            // readable only by its owner, Alice.
            await Comment(alice, $"/SubClient/211/file/{fileId}/Discussion/{discussionId}", "on the laptop");

            JToken read = await Send(alice, HttpMethod.Get, $"/SubClient/211/file/{fileId}/Discussion?depth=1");

            Assert.Equal("on the laptop", (string)read["discussion"]["comments"][0]["content"]);
            Assert.Equal(403, (int)(await Send(bob, HttpMethod.Get, $"/SubClient/211/file/{fileId}/Discussion?depth=1"))["status"]);
        }

        [Fact]
        public async Task Comments_PagedAndSortedThroughHeaders()
        {
            (string fileId, int discussionId) = await StartDiscussion("/paged");
            string route = $"/drive/file/{fileId}/Discussion/{discussionId}";
            // Twelve comments are needed so that a second page exists.
            for (int i = 1; i <= 12; i++)
            {
                await Comment(alice, route, "c" + i);
            }
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, route + "/Comments");
            // Paging and sort order travel as request headers, not query parameters, so the
            // request is built by hand.
            request.Headers.Add("CurrentPage", "2");
            request.Headers.Add("SortDirection", "ASCENDING");

            // ServerFixture.Read parses the raw response, since Send cannot add these headers.
            JToken page = await ServerFixture.Read(await alice.SendAsync(request));

            // With twelve comments in ascending order, page 2 is expected to hold only the last
            // two, c11 and c12.
            Assert.Equal(new[] { "c11", "c12" }, page["comments"].Select(c => (string)c["content"]).ToArray());
        }
    }
}
