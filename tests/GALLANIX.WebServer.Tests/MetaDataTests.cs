/*
 * Exercises the server's file metadata routes over HTTP: lookups by id, path and version, version
 * history, paged and sorted folder listing, search below a folder, reads through user and public
 * shares, and the content-store routes. All tests share the one server of the "Server" collection,
 * so files from earlier tests stay in the store, and each test works in a top-level folder of its
 * own. Files are uploaded as alice, then read back through Get and Post, which turn a refused
 * request into an object holding only its status code, so an assertion can check either the body
 * or that code.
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
    /// Joining the "Server" collection hands the constructor the shared ServerFixture and keeps
    /// these tests from running in parallel with the other classes of that collection.
    /// </summary>
    [Collection("Server")]
    public class MetaDataTests
    {
        private readonly HttpClient alice;
        private readonly HttpClient bob;
        /// <summary>
        /// Built with a null token, so its requests carry no Authtoken header.
        /// </summary>
        private readonly HttpClient anonymous;

        public MetaDataTests(ServerFixture server)
        {
            alice = server.Client(ServerFixture.Alice);
            bob = server.Client(ServerFixture.Bob);
            anonymous = server.Client(null);
        }

        /// <summary>
        /// Always uploads as alice to the drive upload route, sending the text as UTF-8 bytes; a
        /// refused upload comes back as an object with status and body instead of the upload's
        /// JSON.
        /// </summary>
        private Task<JToken> Upload(string name, string parentPath, string text)
        {
            return ServerFixture.Upload(alice, "/drive/file/action/upload", name, parentPath, Encoding.UTF8.GetBytes(text));
        }

        private static Task<JToken> Get(HttpClient client, string route)
        {
            return ServerFixture.Send(client, HttpMethod.Get, route);
        }

        private static Task<JToken> Post(HttpClient client, string route, object body)
        {
            return ServerFixture.Send(client, HttpMethod.Post, route, body);
        }

        /// <summary>
        /// Shares the folder as alice and answers the new share's numeric syncWebFolderId; an empty
        /// users array shares with no named users, and status is sent unchanged as the share's
        /// flags.
        /// </summary>
        private async Task<int> Share(string path, object users, int status = 0)
        {
            HttpResponseMessage response = await alice.PutAsync("/ShareFolder", ServerFixture.Json(new { shareInfo = new { browseInfo = new { path }, users, status } }));
            return (int)(await ServerFixture.Read(response))["shareInfo"]["shareFolder"]["syncWebFolderId"];
        }

        [Fact]
        public async Task Metadata_ByIdAndByPath()
        {
            // "hello" is 5 UTF-8 bytes, the size asserted below.
            JToken uploaded = await Upload("meta.txt", "/meta", "hello");

            JToken byId = await Get(alice, $"/drive/file/{uploaded["fileId"]}");
            JToken byPath = await Get(alice, "/drive/action/metadata?path=/meta/meta.txt");

            Assert.Equal("/meta/meta.txt", (string)byId["path"]);
            Assert.Equal(5, (long)byId["size"]);
            Assert.False((bool)byId["isFolder"]);
            Assert.Equal((string)uploaded["versionId"], (string)byPath["versionId"]);
        }

        [Fact]
        public async Task VersionMetadata_AnswersThatVersion()
        {
            // "one" is 3 bytes and "second" is 6, so a size of 3 shows the version route answers
            // the first version, not the newest.
            JToken first = await Upload("v.txt", "/versioned", "one");
            await Upload("v.txt", "/versioned", "second");

            JToken version = await Get(alice, $"/drive/file/version/{first["versionId"]}");

            Assert.Equal(1, (int)version["version"]);
            Assert.Equal(3, (long)version["size"]);
        }

        [Fact]
        public async Task Versions_OfFileUploadedTwice_NewestFirst()
        {
            JToken first = await Upload("twice.txt", "/twice", "one");
            await Upload("twice.txt", "/twice", "two");

            JToken versions = await Get(alice, $"/drive/file/{first["fileId"]}/versions");

            // The second upload of the same name into the same folder becomes version 2 of the
            // same file, and the list puts it before version 1.
            Assert.Equal(new[] { 2, 1 }, versions.Select(v => (int)v["version"]).ToArray());
        }

        [Fact]
        public async Task ListFolder_SortedBySizeAsNumbers_Paged()
        {
            // The sizes are 2, 10 and 9 bytes; sorted by size descending as numbers they give ten,
            // nine, two, and a page size of 2 keeps ten and nine, whereas sorting them as text
            // would put nine before two before ten.
            await Upload("two.txt", "/listed", "22");
            await Upload("ten.txt", "/listed", "1234567890");
            await Upload("nine.txt", "/listed", "123456789");
            JToken folder = await Get(alice, "/drive/action/metadata?path=/listed");

            JToken listed = await Post(alice, $"/drive/folder/{folder["fileId"]}/action/list", new
            {
                searchProcessingInfo = new { pageSize = 2, sortParams = new[] { new { sortField = "SIZE", ascending = false } } }
            });

            // totalHits counts all three files even though the page holds only two.
            Assert.Equal(3, (int)listed["totalHits"]);
            Assert.Equal(new[] { "ten.txt", "nine.txt" }, listed["items"].Select(i => (string)i["name"]).ToArray());
        }

        [Fact]
        public async Task Search_BelowFolder_FindsNestedFile()
        {
            await Upload("deep.txt", "/searched/a/b", "deep");
            // A file with the same name outside /searched must not appear, so the path limits the
            // search to that subtree while "deep*" matches the name.
            await Upload("deep.txt", "/elsewhere", "deep");

            JToken found = await Post(alice, "/drive/action/search?path=/searched", new
            {
                advSearchGrp = new { commonFilter = new[] { new { filter = new { filters = new[] { new { field = "FILE_NAME", fieldValues = new { values = new[] { "deep*" } } } } } } } }
            });

            Assert.Equal(new[] { "/searched/a/b/deep.txt" }, found["items"].Select(i => (string)i["path"]).ToArray());
        }

        [Fact]
        public async Task Share_ViewUserReadsThroughShareOnly_PathsRelativeToIt()
        {
            JToken uploaded = await Upload("shared.txt", "/meta-share/in", "s");
            JToken outside = await Upload("outside.txt", "/not-shared", "o");
            // Bob gets view permission on /meta-share only; outside.txt lies outside the shared
            // folder.
            int shareId = await Share("/meta-share", new[] { new { user = new { userName = "bob" }, permission = "view" } });

            JToken viaShare = await Get(bob, $"/drive/share/{shareId}/file/{uploaded["fileId"]}");
            JToken listed = await Post(bob, $"/drive/share/{shareId}/action/list?path=/in", null);

            // Through a share, paths are relative to the shared folder, so
            // /meta-share/in/shared.txt reads as /in/shared.txt.
            Assert.Equal("/in/shared.txt", (string)viaShare["path"]);
            Assert.Equal("shared.txt", (string)listed["items"][0]["name"]);
            // Bob can reach the file only through the share; his own drive route answers 404.
            Assert.Equal(404, (int)(await Get(bob, $"/drive/file/{uploaded["fileId"]}"))["status"]);
            Assert.Equal(404, (int)(await Get(bob, $"/drive/share/{shareId}/file/version/{outside["versionId"]}"))["status"]);
            // Without a token the share route answers 401 instead of 404.
            Assert.Equal(401, (int)(await Get(anonymous, $"/drive/share/{shareId}/file/{uploaded["fileId"]}"))["status"]);
        }

        [Fact]
        public async Task PublicNoLoginShare_ReadAnonymously()
        {
            await Upload("open.txt", "/meta-public", "open");
            // 6 is the Public and PublicNoLogin flags that ShareTests names, 2 | 4, combined with
            // no named users.
            int shareId = await Share("/meta-public", new object[0], 6);

            JToken file = await Get(anonymous, $"/drive/publicshare/{shareId}/action/metadata?path=/open.txt");

            Assert.Equal("open.txt", (string)file["name"]);
        }

        [Fact]
        public async Task UnknownIds_NotFound()
        {
            Assert.Equal(404, (int)(await Get(alice, "/drive/file/no-such-id"))["status"]);
            Assert.Equal(404, (int)(await Get(alice, "/drive/file/version/no-such-version"))["status"]);
            // A share id that is not a number answers 404.
            Assert.Equal(404, (int)(await Get(alice, "/drive/share/not-a-number/file/x"))["status"]);
            Assert.Equal(404, (int)(await Get(anonymous, "/drive/publicshare/999999/action/metadata?path=/x"))["status"]);
        }

        [Fact]
        public async Task ContentStore_ByIdInAnyStore_ByPathNamedByFirstSegment()
        {
            // The upload body is a one-line JSON descriptor, a newline, then the content "x".
            JToken log = await ServerFixture.Read(await alice.PostAsync("/UploadFile", new ByteArrayContent(Encoding.UTF8.GetBytes("{\"kind\":\"LM\",\"name\":\"m.log\",\"path\":\"/meta-logs\"}\nx"))));

            JToken byId = await Get(alice, $"/contentstore/file/{log["fileId"]}");
            // The path route names the store by its first segment, CVFTPLogs, followed by the
            // descriptor's path; the id route needs no store name.
            JToken byPath = await Get(alice, "/contentstore/action/metadata?path=/CVFTPLogs/meta-logs/m.log");

            Assert.Equal("/meta-logs/m.log", (string)byId["path"]);
            Assert.Equal((string)log["fileId"], (string)byPath["fileId"]);
            // The file lives in the content store, not the drive, so the drive route answers 404.
            Assert.Equal(404, (int)(await Get(alice, $"/drive/file/{log["fileId"]}"))["status"]);
        }

        [Fact]
        public async Task ListFolder_EmptyJsonBody_ListsAll()
        {
            await Upload("only.txt", "/empty-body", "x");

            // PostAsync is called directly because Post sends no content at all for a null body,
            // while this case needs a JSON content type with an empty body.
            HttpResponseMessage response = await alice.PostAsync("/drive/action/list?path=/empty-body", new StringContent("", Encoding.UTF8, "application/json"));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("only.txt", (string)(await ServerFixture.Read(response))["items"][0]["name"]);
        }
    }
}
