/*
 * Tests of downloads, versions, zipped sets, retrieves, previews, thumbnails and content-store
 * streaming on the shared server. Alice uploads through the local Upload helpers, and Share shares
 * one of her folders with Bob under a given status and permission. Bob and an anonymous client are
 * used to check refusals and public access. Some refusals are asserted as HTTP statuses and others
 * as the status field of a JSON body, depending on the route.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

namespace GALLANIX.WebServer.Tests
{
    [Collection("Server")]
    public class DownloadTests
    {
        private readonly ServerFixture server;
        private readonly HttpClient alice;

        public DownloadTests(ServerFixture server)
        {
            this.server = server;
            alice = server.Client(ServerFixture.Alice);
        }

        /// <summary>
        /// Each header pair is sent with the upload; FileSystemDownload_LatestVersionWithinWindow
        /// uses one to set a file's modification time.
        /// </summary>
        private Task<JToken> Upload(string name, string parentPath, byte[] bytes, string route = "/drive/file/action/upload", params (string, string)[] headers)
        {
            return ServerFixture.Upload(alice, route, name, parentPath, bytes, headers);
        }

        private Task<JToken> Upload(string name, string parentPath, string text)
        {
            return Upload(name, parentPath, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// The status is passed through unchanged.
        /// Rules_OtherUsersFile_PublicNoLogin_StreamContentStore passes 6 and then reads the share
        /// through /drive/publicshare with no login.
        /// </summary>
        private async Task<int> Share(string path, int status, string bobPermission)
        {
            object users = new[] { new { user = new { userName = "bob" }, permission = bobPermission } };
            JToken share = await ServerFixture.Send(alice, HttpMethod.Put, "/ShareFolder", new { shareInfo = new { browseInfo = new { path }, status, users } });
            return (int)share["shareInfo"]["shareFolder"]["syncWebFolderId"];
        }

        [Fact]
        public async Task Download_ById_AndOneVersion()
        {
            JToken first = await Upload("résumé.txt", "/dl", "first");
            // A second upload of the same name into the same folder adds a version to the same
            // file rather than creating a new one.
            await Upload("résumé.txt", "/dl", "second");

            // Downloading by the first upload's fileId gives the latest content, "second".
            // Downloading by the first upload's versionId gives "first".
            HttpResponseMessage latest = await alice.GetAsync($"/drive/file/{first["fileId"]}/action/download");
            string version = await alice.GetStringAsync($"/drive/file/version/{first["versionId"]}/action/download");

            Assert.Equal("second", await latest.Content.ReadAsStringAsync());
            // The non-ASCII name is expected in the extended filename* parameter of
            // Content-Disposition.
            Assert.Equal("résumé.txt", latest.Content.Headers.ContentDisposition.FileNameStar);
            Assert.Equal("text/plain", latest.Content.Headers.ContentType.MediaType);
            Assert.Equal("first", version);
        }

        [Fact]
        public async Task Download_FromShareByPath()
        {
            await Upload("shared.txt", "/dl-share", "shared");
            int shareId = await Share("/dl-share", 0, "view");

            // The path is taken relative to the shared folder, so Bob asks for /shared.txt, not
            // /dl-share/shared.txt.
            Assert.Equal("shared", await server.Client(ServerFixture.Bob).GetStringAsync($"/drive/share/{shareId}/action/download?path=/shared.txt"));
        }

        [Fact]
        public async Task FileSystemDownload_LatestVersionWithinWindow()
        {
            // The two versions get modification times 1000 and 2000 through the FileModifiedtime
            // header.
            await Upload("r.txt", "/window", Encoding.UTF8.GetBytes("old"), "/client/11/file/action/upload", ("FileModifiedtime", "1000"));
            await Upload("r.txt", "/window", Encoding.UTF8.GetBytes("new"), "/client/11/file/action/upload", ("FileModifiedtime", "2000"));

            // toTime=1500 leaves only the version modified at 1000, so "old" comes back.
            // fromTime=1500 leaves only the version at 2000, so "new" comes back.
            Assert.Equal("old", await alice.GetStringAsync("/action/download?path=/window/r.txt&appid=211&toTime=1500"));
            Assert.Equal("new", await alice.GetStringAsync("/action/download?path=/window/r.txt&appid=211&fromTime=1500"));
        }

        [Fact]
        public async Task DownloadItem_ByAidAndCid_OwnerOnly()
        {
            JToken file = await Upload("item.txt", "/items", Encoding.UTF8.GetBytes("item"), "/client/11/file/action/upload");

            Assert.Equal("item", await alice.GetStringAsync($"/downloadItem?aid=211&cid={file["fileId"]}"));
            // This route refuses another user with a plain HTTP 403 rather than a JSON body.
            Assert.Equal(HttpStatusCode.Forbidden, (await server.Client(ServerFixture.Bob).GetAsync($"/downloadItem?aid=211&cid={file["fileId"]}")).StatusCode);
        }

        [Fact]
        public async Task ManyItems_ZippedPolledFetched()
        {
            await Upload("a.txt", "/zipped", "a");
            await Upload("b.txt", "/zipped/sub", "b");
            JToken folder = await ServerFixture.Send(alice, HttpMethod.Get, "/drive/action/metadata?path=/zipped");

            // The set is built from the folder's fileId, so the zip includes every file under it,
            // subfolders too.
            JToken added = await ServerFixture.Send(alice, HttpMethod.Post, "/addDownLoadItems", new { fileIds = new[] { folder["fileId"] } });
            JToken status = await ServerFixture.Send(alice, HttpMethod.Get, $"/Download/{added["downloadId"]}/CompleteStatus");
            // The zip is fetched by posting to the download id with Type=zip.
            HttpResponseMessage zip = await alice.PostAsync($"/Download/{added["downloadId"]}?Type=zip", null);
            JToken cached = await ServerFixture.Send(alice, HttpMethod.Get, "/contentstore/action/download/cache?path=/Drive/zipped/a.txt");

            Assert.True((bool)status["isComplete"]);
            Assert.True((bool)cached["isComplete"]);
            using (ZipArchive archive = new ZipArchive(await zip.Content.ReadAsStreamAsync()))
            {
                // Entry names start at the folder's own name and keep the subfolder path. They are
                // sorted before comparing, so the test does not rely on archive order.
                Assert.Equal(new[] { "zipped/a.txt", "zipped/sub/b.txt" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray());
            }
            // An unknown download id answers 404 in the body's status field.
            Assert.Equal(404, (int)(await ServerFixture.Send(alice, HttpMethod.Post, "/isDownloadComplete/unknown"))["status"]);
        }

        [Fact]
        public async Task Retrieve_StartedAndRecalled()
        {
            JToken file = await Upload("kept.txt", "/retrieved", "kept");

            // Recording the items answers a retrieveId. Starting the retrieve with it answers a
            // jobId, which /recall takes as si.
            JToken set = await ServerFixture.Send(alice, HttpMethod.Post, "/addRetrieveItems", new { fileIds = new[] { file["fileId"] } });
            JToken job = await ServerFixture.Send(alice, HttpMethod.Post, "/startRetrieveProcess", new { retrieveId = set["retrieveId"] });
            // preview=1 asks for the file to be shown rather than saved; the expected
            // Content-Disposition is inline.
            HttpResponseMessage recalled = await alice.GetAsync($"/recall?si={job["jobId"]}&preview=1");

            Assert.Equal("kept", await recalled.Content.ReadAsStringAsync());
            Assert.Equal("inline", recalled.Content.Headers.ContentDisposition.DispositionType);
            // Bob gets 404 rather than 403 for Alice's retrieve job.
            Assert.Equal(HttpStatusCode.NotFound, (await server.Client(ServerFixture.Bob).GetAsync($"/recall?si={job["jobId"]}")).StatusCode);
        }

        [Fact]
        public async Task WebPackage_Streamed()
        {
            Assert.Equal(ServerFixture.WebPackageText, await alice.GetStringAsync("/ServiceCommcell/WebPackage"));
        }

        [Fact]
        public async Task Preview_TextFileAsHtml()
        {
            // The text contains markup so the test can check that it is escaped, not rendered.
            await Upload("page.txt", "/previewed", "<b>bold</b>");

            HttpResponseMessage preview = await alice.GetAsync("/drive/action/preview?path=/previewed/page.txt");

            Assert.Equal("text/html", preview.Content.Headers.ContentType.MediaType);
            // The text preview is expected as HTML with the content escaped inside a pre element.
            Assert.Contains("<pre>&lt;b&gt;bold&lt;/b&gt;</pre>", await preview.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Thumbnail_OfImage_Smaller()
        {
            byte[] png;
            // A blank 400 by 300 bitmap encoded as PNG is enough to test scaling; its pixels don't
            // matter.
            using (SKBitmap bitmap = new SKBitmap(400, 300))
            using (SKData data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100))
            {
                png = data.ToArray();
            }
            JToken file = await Upload("big.png", "/thumbs", png);

            byte[] thumbnail = await alice.GetByteArrayAsync($"/GetDocThumbnail?docid={file["fileId"]}&returnMimeType=image/png");

            using (SKBitmap decoded = SKBitmap.Decode(thumbnail))
            {
                // The expected size keeps the aspect ratio with a width of 128. The scale is 128 /
                // 400 = 0.32, and 300 × 0.32 gives the height of 96.
                Assert.Equal(128, decoded.Width);
                Assert.Equal(96, decoded.Height);
            }
        }

        [Fact]
        public async Task SearchPreview_KeywordMarked()
        {
            JToken file = await Upload("hay.txt", "/searched-preview", "a <needle> in hay");
            JToken notes = await Upload("notes.txt", "/searched-preview", "Bob's 39 notes");

            // The keyword is given in upper case, so the match is expected to ignore case while
            // the mark keeps the file's own casing.
            string html = await alice.GetStringAsync($"/GetSearchDocPreview?docid={file["fileId"]}&keyword=NEEDLE&returnType=1");
            string number = await alice.GetStringAsync($"/GetSearchDocPreview?docid={notes["fileId"]}&keyword=39&returnType=1");

            // The text is HTML-escaped first, and the mark then wraps the matched word inside the
            // escaped text.
            Assert.Equal("a &lt;<mark>needle</mark>&gt; in hay", html);
            // The apostrophe becomes &#39;, and only the literal 39 is marked, not the digits of
            // that escape.
            Assert.Equal("Bob&#39;s <mark>39</mark> notes", number);
        }

        [Fact]
        public async Task PreviewErrors_KeepTheirStatus_NoPreviewKind415()
        {
            JToken file = await Upload("data.bin", "/no-preview", "x");

            // A .bin file has no preview kind, so 415 is expected. An unknown file id gives 404,
            // answered as JSON rather than as a preview.
            HttpResponseMessage unsupported = await alice.GetAsync($"/drive/file/{file["fileId"]}/action/preview");
            HttpResponseMessage missing = await alice.GetAsync("/drive/file/unknown/action/preview");

            Assert.Equal(HttpStatusCode.UnsupportedMediaType, unsupported.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Equal("application/json", missing.Content.Headers.ContentType.MediaType);
        }

        [Fact]
        public async Task Rules_OtherUsersFile_PublicNoLogin_StreamContentStore()
        {
            JToken file = await Upload("mine.txt", "/rules-dl", "mine");
            int shareId = await Share("/rules-dl", 6, "view");
            // The upload body is one JSON line giving kind, name and path, then a newline, then
            // the content. The content is later read back from /CVFTPLogs/stream/s.log.
            await alice.PostAsync("/UploadFile", new ByteArrayContent(Encoding.UTF8.GetBytes("{\"kind\":\"LM\",\"name\":\"s.log\",\"path\":\"/stream\"}\nstored")));

            // Downloading another user's file by id on /drive answers 404, not 403.
            Assert.Equal(HttpStatusCode.NotFound, (await server.Client(ServerFixture.Bob).GetAsync($"/drive/file/{file["fileId"]}/action/download")).StatusCode);
            // Client(null) sends no login, yet the public share's file is still served.
            Assert.Equal("mine", await server.Client(null).GetStringAsync($"/drive/publicshare/{shareId}/action/download?path=/mine.txt"));
            Assert.Equal("stored", await alice.GetStringAsync("/stream/contentstore/action/download?path=/CVFTPLogs/stream/s.log"));
        }
    }
}
