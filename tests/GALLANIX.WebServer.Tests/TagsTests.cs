/*
 * Covers tags, custom properties, custom property definitions and records on drive files and
 * folders, and how they survive a new version and behave through a share. Most requests go through
 * Send, which sends as alice and turns a refused request into an object with only its status code;
 * a few go out as bob or anonymous to check refusals. Upload writes a file whose content is its
 * own name and answers only its fileId, which later calls use in routes or bodies. Each test works
 * in its own folder, since all share one server and its stored data.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GALLANIX.WebServer.Tests
{
    [Collection("Server")]
    public class TagsTests
    {
        private readonly HttpClient alice;
        private readonly HttpClient bob;
        private readonly HttpClient anonymous;

        public TagsTests(ServerFixture server)
        {
            alice = server.Client(ServerFixture.Alice);
            bob = server.Client(ServerFixture.Bob);
            anonymous = server.Client(null);
        }

        /// <summary>
        /// Sends as alice with the body as JSON; a refused request answers an object with only
        /// status.
        /// </summary>
        private Task<JToken> Send(HttpMethod method, string route, object body = null)
        {
            return ServerFixture.Send(alice, method, route, body);
        }

        /// <summary>
        /// The content is the name's UTF-8 bytes; only the fileId is kept.
        /// </summary>
        private async Task<string> Upload(string name, string parentPath)
        {
            return (string)(await ServerFixture.Upload(alice, "/drive/file/action/upload", name, parentPath, Encoding.UTF8.GetBytes(name)))["fileId"];
        }

        [Fact]
        public async Task Tags_AddedToFile_ReadBackAndInMetadata()
        {
            string fileId = await Upload("tagged.txt", "/tags-one");

            // One comma-separated JSON string becomes two tags, trimmed and in the order given.
            await Send(HttpMethod.Post, $"/drive/file/{fileId}/tags", "plans, 2026");

            Assert.Equal(new[] { "plans", "2026" }, (await Send(HttpMethod.Get, $"/drive/file/{fileId}/tags")).Select(t => (string)t).ToArray());
            // File metadata carries the same two tags.
            Assert.Equal(2, (await Send(HttpMethod.Get, $"/drive/file/{fileId}"))["tags"].Count());
        }

        [Fact]
        public async Task Tags_TwoFiles_CommonSuggestionRemoved()
        {
            string first = await Upload("one.txt", "/tags-two");
            string second = await Upload("two.txt", "/tags-two");
            await Send(HttpMethod.Post, "/drive/tags", new { fileIds = new[] { first, second }, tags = new[] { "shared-tag" } });
            await Send(HttpMethod.Post, $"/drive/file/{first}/tags", "only-first");

            // Common tags are those on every listed file, so only-first, set on one file, is left
            // out.
            JToken common = await Send(HttpMethod.Post, "/drive/tags/common", new { fileIds = new[] { first, second } });
            // Suggestions match on the prefix "shar".
            JToken suggested = await Send(HttpMethod.Get, "/drive/tags/searchsuggestion/shar");
            // The tag is removed in upper case and still matches, so only only-first stays on the
            // first file.
            await Send(HttpMethod.Post, "/drive/tags/remove", new { fileIds = new[] { first }, tags = new[] { "SHARED-TAG" } });

            Assert.Equal(new[] { "shared-tag" }, common.Select(t => (string)t).ToArray());
            Assert.Contains("shared-tag", suggested.Select(t => (string)t));
            Assert.Equal(new[] { "only-first" }, (await Send(HttpMethod.Get, $"/drive/file/{first}/tags")).Select(t => (string)t).ToArray());
        }

        [Fact]
        public async Task Properties_SetFilteredRemoved_ListedWithIncludeOnlyCustomProperty()
        {
            string fileId = await Upload("props.txt", "/props");
            await Upload("plain.txt", "/props");

            await Send(HttpMethod.Post, $"/drive/file/{fileId}/properties", new { properties = new[] { new { name = "status", value = "draft" }, new { name = "owner", value = "alice" } } });
            // The wildcard "stat*" keeps only the status property.
            JToken filtered = await Send(HttpMethod.Get, $"/drive/file/{fileId}/properties?propertyFilter=stat*");
            // includeOnlyCustomProperty lists only files that have custom properties, so plain.txt
            // is left out; the path names the Drive store by its first segment.
            JToken listed = await Send(HttpMethod.Post, "/contentstore/action/list?path=/Drive/props&includeOnlyCustomProperty=true", new { });
            // Properties are removed by name alone.
            await Send(HttpMethod.Delete, "/drive/properties", new { fileIds = new[] { fileId }, properties = new[] { new { name = "status" } } });

            Assert.Equal("draft", (string)filtered["properties"].Single()["value"]);
            Assert.Equal("props.txt", (string)listed["items"].Single()["name"]);
            Assert.Equal("owner", (string)(await Send(HttpMethod.Get, $"/drive/file/{fileId}/properties"))["properties"].Single()["name"]);
        }

        [Fact]
        public async Task Properties_BulkSet_ReadForSeveralFiles()
        {
            string first = await Upload("bulk1.txt", "/bulk");
            string second = await Upload("bulk2.txt", "/bulk");

            // Each request sets its own values on its own files.
            await Send(HttpMethod.Post, "/drive/v2/properties/add", new
            {
                requests = new[]
                {
                    new { fileIds = new[] { first }, properties = new[] { new { name = "n", value = "1" } } },
                    new { fileIds = new[] { second }, properties = new[] { new { name = "n", value = "2" } } }
                }
            });
            // The answer is keyed by file id.
            JToken read = await Send(HttpMethod.Post, "/drive/file/getProperties", new { fileIds = new[] { first, second } });

            Assert.Equal("1", (string)read[first]["properties"][0]["value"]);
            Assert.Equal("2", (string)read[second]["properties"][0]["value"]);
        }

        [Fact]
        public async Task PropertyDefinition_CreatedListedUpdatedDeleted()
        {
            // Creation answers an array of new ids; the first is the one created here.
            int id = (int)(await Send(HttpMethod.Post, "/customproperty", new { properties = new[] { new { name = "Department", type = "string", fileExtensions = new[] { "docx" } } } }))[0];

            // The extension filter matches with or without a leading dot; docx matches the
            // definition and pdf does not.
            JToken forDocx = await Send(HttpMethod.Get, "/customproperty?fileExtension=.docx");
            JToken forPdf = await Send(HttpMethod.Get, "/customproperty?fileExtension=pdf");
            await Send(HttpMethod.Put, $"/customproperty/{id}", new { name = "Team" });
            JToken updated = await Send(HttpMethod.Get, $"/customproperty?propertyId={id}");
            // Changing or deleting a definition without a token answers 401.
            JToken anonymousUpdate = await ServerFixture.Send(anonymous, HttpMethod.Put, $"/customproperty/{id}", new { name = "Anyone" });
            JToken anonymousDelete = await ServerFixture.Send(anonymous, HttpMethod.Delete, $"/customproperty/{id}");
            await Send(HttpMethod.Delete, $"/customproperty/{id}");

            Assert.Contains(id, forDocx.Select(d => (int)d["propertyId"]));
            Assert.DoesNotContain(id, forPdf.Select(d => (int)d["propertyId"]));
            Assert.Equal("Team", (string)updated[0]["name"]);
            Assert.Equal(401, (int)anonymousUpdate["status"]);
            Assert.Equal(401, (int)anonymousDelete["status"]);
            // After deletion the definition's lookup answers 404.
            Assert.Equal(404, (int)(await Send(HttpMethod.Get, $"/customproperty?propertyId={id}"))["status"]);
        }

        [Fact]
        public async Task Record_CreatedOnFolderReadRenamedDeleted()
        {
            await Upload("r.txt", "/recorded");

            // The record is attached to a folder by path.
            JToken created = await Send(HttpMethod.Post, "/record", new { record = new { recordName = "Taxes" }, folders = new[] { new { path = "/recorded" } } });
            int id = (int)created["record"]["recordId"];
            await Send(HttpMethod.Put, $"/record/{id}", new { record = new { recordName = "Taxes 2026" } });
            // Reading one record answers an array holding it with its folders.
            JToken read = await Send(HttpMethod.Get, $"/record/{id}");
            await Send(HttpMethod.Delete, $"/record/{id}");

            Assert.Equal("/recorded", (string)read[0]["folders"][0]["path"]);
            Assert.Equal("Taxes 2026", (string)read[0]["record"]["recordName"]);
            Assert.Equal(404, (int)(await Send(HttpMethod.Get, $"/record/{id}"))["status"]);
        }

        [Fact]
        public async Task Rules_NewVersionKeepsTags_ViewShareRefused_UnknownIds404()
        {
            string fileId = await Upload("kept.txt", "/tag-rules");
            await Send(HttpMethod.Post, $"/drive/file/{fileId}/tags", "kept");
            await Send(HttpMethod.Post, $"/drive/file/{fileId}/properties", new { properties = new[] { new { name = "k", value = "v" } } });
            // A second upload of the same name makes version 2, which keeps the tags and
            // properties of version 1.
            await Upload("kept.txt", "/tag-rules");
            JToken share = await Send(HttpMethod.Put, "/ShareFolder", new { shareInfo = new { browseInfo = new { path = "/tag-rules" }, users = new[] { new { user = new { userName = "bob" }, permission = "view" } } } });
            int shareId = (int)share["shareInfo"]["shareFolder"]["syncWebFolderId"];

            JToken latest = await Send(HttpMethod.Get, $"/drive/file/{fileId}");
            Assert.Equal(2, (int)latest["version"]);
            Assert.Equal("kept", (string)latest["tags"][0]);
            Assert.Equal("v", (string)latest["customProperties"]["k"]);
            // With view permission, bob can read tags through the share but adding tags answers
            // 403.
            Assert.Equal("kept", (string)(await ServerFixture.Send(bob, HttpMethod.Get, $"/drive/share/{shareId}/file/{fileId}/tags"))[0]);
            Assert.Equal(403, (int)(await ServerFixture.Send(bob, HttpMethod.Post, $"/drive/share/{shareId}/file/{fileId}/tags", "bobs"))["status"]);
            // Unknown record and property definition ids answer 404.
            Assert.Equal(404, (int)(await Send(HttpMethod.Delete, "/record/99999"))["status"]);
            Assert.Equal(404, (int)(await Send(HttpMethod.Put, "/customproperty/99999", new { name = "x" }))["status"]);
        }
    }
}
