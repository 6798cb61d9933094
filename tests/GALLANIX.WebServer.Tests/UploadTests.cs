/*
 * Exercises the upload routes through the shared server fixture: whole-file and chunked drive
 * uploads, client file-system uploads, newline-separated descriptor bodies, excluded extensions,
 * quota, chunk hashes and caller checks. Each test gets an HttpClient for a named user from the
 * fixture, sends through ServerFixture.Upload or a raw PostAsync, and asserts on fields of the
 * JSON reply. Uploads persist on the one server across tests; only the extension-fallback test
 * starts a second fixture from an edited data file.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GALLANIX.WebServer.Tests
{
    /// <summary>
    /// The xUnit "Server" collection injects one ServerFixture through the constructor and shares
    /// it with WopiTests, so files written here stay on the same server.
    /// </summary>
    [Collection("Server")]
    public class UploadTests
    {
        private readonly ServerFixture server;

        public UploadTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// UTF-8 keeps byte counts equal to character counts for these ASCII strings, e.g. "abc" is
        /// 3 bytes, which the chunk sizes below rely on.
        /// </summary>
        private static byte[] Bytes(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        [Fact]
        public async Task FullUpload_SecondAtSamePath_MakesVersion2()
        {
            HttpClient alice = server.Client(ServerFixture.Alice);

            // Same name and folder both times, so the second reply is expected to keep the fileId
            // and raise the version from 1 to 2 with a new versionId.
            JToken first = await ServerFixture.Upload(alice, "/drive/file/action/upload?uploadType=fullFile", "notes.txt", "/full/a", Bytes("one"));
            JToken second = await ServerFixture.Upload(alice, "/drive/file/action/upload?uploadType=fullFile", "notes.txt", "/full/a", Bytes("two"));

            Assert.Equal(1, (int)first["version"]);
            Assert.Equal(2, (int)second["version"]);
            Assert.Equal((string)first["fileId"], (string)second["fileId"]);
            Assert.NotEqual((string)first["versionId"], (string)second["versionId"]);
            Assert.Equal("/full/a/notes.txt", (string)second["path"]);
        }

        [Fact]
        public async Task ChunkedUpload_InThreeParts_Commits()
        {
            HttpClient alice = server.Client(ServerFixture.Alice);
            // Opening call sends no content and declares FileSize 9; the requestId in the reply is
            // what ties the later chunks to this session.
            JToken opened = await ServerFixture.Upload(alice, "/drive/file/action/upload?uploadType=chunkedFile", "chunks.txt", "/chunked", new byte[0], ("FileSize", "9"));
            string requestId = (string)opened["requestId"];

            // Chunks carry no name or folder, only the requestId; 3 + 3 + 3 bytes reach the
            // declared 9, so only the third reply describes a committed file.
            JToken part1 = await ServerFixture.Upload(alice, $"/drive/file/action/upload?uploadType=chunkedFile&requestId={requestId}", null, "", Bytes("abc"));
            await ServerFixture.Upload(alice, $"/drive/file/action/upload?uploadType=chunkedFile&requestId={requestId}", null, "", Bytes("def"));
            JToken done = await ServerFixture.Upload(alice, $"/drive/file/action/upload?uploadType=chunkedFile&requestId={requestId}", null, "", Bytes("ghi"));

            Assert.Null(part1["fileId"]);
            Assert.Equal("/chunked/chunks.txt", (string)done["path"]);
            Assert.Equal(1, (int)done["version"]);
        }

        [Fact]
        public async Task ClientFileSystemUpload_Lands()
        {
            JToken result = await ServerFixture.Upload(server.Client(ServerFixture.Alice), "/client/11/file/action/upload", "backup.txt", "/home", Bytes("data"));

            Assert.Equal("/home/backup.txt", (string)result["path"]);
            Assert.Equal("data", server.StoredText(result));
            // The same upload by Bob to client 11 is expected to be refused with status 403.
            Assert.Equal(403, (int)(await ServerFixture.Upload(server.Client(ServerFixture.Bob), "/client/11/file/action/upload", "backup.txt", "/home", Bytes("data")))["status"]);
        }

        [Fact]
        public async Task DescriptorBodies_DriveFileAndUploadFile_Land()
        {
            HttpClient alice = server.Client(ServerFixture.Alice);
            // Descriptor body: one JSON line giving name and folder, a newline, then the file
            // content "hello".
            byte[] driveBody = Bytes("{\"name\":\"body.txt\",\"path\":\"/bodies\"}\nhello");
            byte[] logBody = Bytes("{\"kind\":\"LM\",\"name\":\"app.log\",\"path\":\"/logs\"}\nline");

            JToken drive = await ServerFixture.Read(await alice.PostAsync("/drive/file", new ByteArrayContent(driveBody)));
            // Reposting the same descriptor to /UploadFile lands on the same path, so the version
            // becomes 2.
            JToken again = await ServerFixture.Read(await alice.PostAsync("/UploadFile", new ByteArrayContent(driveBody)));
            JToken log = await ServerFixture.Read(await alice.PostAsync("/UploadFile", new ByteArrayContent(logBody)));
            // The content-store upload under /CVFTPLogs/logs is asserted to return the same fileId
            // as the "LM" descriptor upload to /logs.
            JToken logStore = await ServerFixture.Upload(alice, "/contentstore/file/action/upload", "app.log", "/CVFTPLogs/logs", Bytes("line 2"));

            Assert.Equal("/bodies/body.txt", (string)drive["path"]);
            Assert.Equal(2, (int)again["version"]);
            Assert.Equal("/logs/app.log", (string)log["path"]);
            Assert.Equal((string)log["fileId"], (string)logStore["fileId"]);
        }

        [Fact]
        public async Task ExcludedExtension_RefusedByEdgeDriveList_NormalListOnlyForFileSystem()
        {
            HttpClient alice = server.Client(ServerFixture.Alice);

            // On the drive route dll is refused with 2003 and the extension named in brackets
            // while exe is accepted; on the client route exe is refused, matching the two lists
            // the test name describes.
            JToken dll = await ServerFixture.Upload(alice, "/drive/file/action/upload", "lib.dll", "/ext", Bytes("x"));
            JToken exeOnDrive = await ServerFixture.Upload(alice, "/drive/file/action/upload", "tool.exe", "/ext", Bytes("x"));
            JToken exeOnClient = await ServerFixture.Upload(alice, "/client/11/file/action/upload", "tool.exe", "/ext", Bytes("x"));

            Assert.Equal(2003, (int)dll["errorCode"]);
            Assert.Contains("[dll]", (string)dll["errorMessage"]);
            Assert.Equal(1, (int)exeOnDrive["version"]);
            Assert.Equal(2003, (int)exeOnClient["errorCode"]);
        }

        [Fact]
        public async Task ExcludedExtension_NoEdgeDriveList_FallsBackToNormalList()
        {
            // A GUID in "N" form (32 hex digits) gives each run its own temp data file.
            string dataFile = Path.Combine(Path.GetTempPath(), "commserve-" + Guid.NewGuid().ToString("N") + ".json");
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "CommServeData.json")));
            // Emptying the edge-drive list makes the drive route fall back to the normal list,
            // under which tool.exe is expected to be refused with 2003.
            data["globalParameters"]["EdgeDriveExcludedExtensions"] = "";
            File.WriteAllText(dataFile, data.ToString());
            // The separate fixture reads the edited file through DataFile and is disposed before
            // the file is deleted.
            using (ServerFixture other = new ServerFixture { DataFile = dataFile })
            {
                JToken exe = await ServerFixture.Upload(other.Client(ServerFixture.Alice), "/drive/file/action/upload", "tool.exe", "/ext", Bytes("x"));

                Assert.Equal(2003, (int)exe["errorCode"]);
            }
            File.Delete(dataFile);
        }

        [Fact]
        public async Task Quota_UploadPastIt_Refused()
        {
            // Bob sends QuotaBytes + 1 zero bytes, one byte past the limit, and expects errorCode
            // 413.
            JToken result = await ServerFixture.Upload(server.Client(ServerFixture.Bob), "/drive/file/action/upload", "big.bin", "/", new byte[ServerFixture.QuotaBytes + 1]);

            Assert.Equal(413, (int)result["errorCode"]);
        }

        [Fact]
        public async Task ChunkHash_Mismatch_Refused_ForceRestart_DropsReceived()
        {
            HttpClient alice = server.Client(ServerFixture.Alice);
            // FileSize 4 means two 2-byte chunks complete the file.
            JToken opened = await ServerFixture.Upload(alice, "/drive/file/action/upload?uploadType=chunkedFile", "hashed.txt", "/hash", new byte[0], ("FileSize", "4"));
            // verifyBlockLevelFileIntegrity=true turns on checking each chunk against its
            // ChunkHash header.
            string route = $"/drive/file/action/upload?uploadType=chunkedFile&requestId={opened["requestId"]}&verifyBlockLevelFileIntegrity=true";

            // "ab" sent with the hash of "xx" mismatches and is refused with status 400.
            JToken bad = await ServerFixture.Upload(alice, route, null, "", Bytes("ab"), ("ChunkHash", Hash("xx")));
            // "zz" with its own hash is accepted; without a restart it would count toward the 4
            // bytes.
            await ServerFixture.Upload(alice, route, null, "", Bytes("zz"), ("ChunkHash", Hash("zz")));
            // forceRestart drops "zz", so after "ab" only 2 of 4 bytes are held and no fileId is
            // returned yet; "cd" then completes the file.
            JToken restarted = await ServerFixture.Upload(alice, route + "&forceRestart=true", null, "", Bytes("ab"), ("ChunkHash", Hash("ab")));
            JToken done = await ServerFixture.Upload(alice, route, null, "", Bytes("cd"), ("ChunkHash", Hash("cd")));

            Assert.Equal(400, (int)bad["status"]);
            Assert.Null(restarted["fileId"]);
            Assert.Equal("/hash/hashed.txt", (string)done["path"]);
        }

        [Fact]
        public async Task MissingNameHeader_Is400_AnonymousCaller_Is401()
        {
            // A missing name gives 400; a client built with null as the user gives 401.
            Assert.Equal(400, (int)(await ServerFixture.Upload(server.Client(ServerFixture.Alice), "/drive/file/action/upload", null, "/", Bytes("x")))["status"]);
            Assert.Equal(401, (int)(await ServerFixture.Upload(server.Client(null), "/drive/file/action/upload", "a.txt", "/", Bytes("x")))["status"]);
        }

        /// <summary>
        /// Uppercase hex SHA-256 of the UTF-8 bytes, 64 characters, as sent in the ChunkHash
        /// header.
        /// </summary>
        private static string Hash(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Bytes(text)));
        }
    }
}
