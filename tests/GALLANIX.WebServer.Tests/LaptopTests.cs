/*
 * Covers sync web folders, client user profiles, servers and devices. Most calls use POST or PUT
 * forms that wrap ids in nested objects such as syncWebFolder and client. A private Send helper
 * attaches a JSON body under any method, and raw HttpClient calls are used where the HTTP status
 * itself is asserted. An unknown sync folder comes back as HTTP 200 with errorCode 2003 in the
 * body, while unknown or zero server and device ids are HTTP errors. The client and server ids
 * refer to data the shared fixture already holds.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GALLANIX.WebServer.Tests
{
    [Collection("Server")]
    public class LaptopTests
    {
        private readonly ServerFixture server;
        private readonly HttpClient alice;
        private readonly HttpClient admin;

        public LaptopTests(ServerFixture server)
        {
            this.server = server;
            alice = server.Client(ServerFixture.Alice);
            admin = server.Client(ServerFixture.Admin);
        }

        /// <summary>
        /// Unlike ServerFixture.Send, this takes the client as a parameter and always sets a JSON
        /// body, including on PUT operations whose body is just an empty syncWebFolder object.
        /// </summary>
        private async Task<JToken> Send(HttpClient client, HttpMethod method, string route, object body)
        {
            return await ServerFixture.Read(await client.SendAsync(new HttpRequestMessage(method, route) { Content = ServerFixture.Json(body) }));
        }

        /// <summary>
        /// Each new folder is linked to client 11, so folders made by different tests all
        /// accumulate on that client.
        /// </summary>
        private async Task<int> CreateFolder(string name)
        {
            JToken created = await Send(alice, HttpMethod.Post, "/SyncWebFolder", new { syncInfos = new[] { new { syncWebFolder = new { syncWebFolderName = name }, clients = new[] { new { clientId = 11 } } } } });
            return (int)created["syncInfos"][0]["syncWebFolder"]["syncWebFolderId"];
        }

        /// <summary>
        /// Ids keep the response order, so comparing them with an array also checks the ordering.
        /// </summary>
        private static int[] ClientIds(JToken list)
        {
            return list["laptopClients"].Select(c => (int)c["client"]["clientId"]).ToArray();
        }

        [Fact]
        public async Task SyncWebFolder_Lifecycle_ThroughRouteAndPostForms()
        {
            int id = await CreateFolder("Lifecycle");
            JToken byName = await ServerFixture.Read(await alice.GetAsync("/SyncWebFolders/Lifecycle"));
            JToken byId = await Send(alice, HttpMethod.Post, "/GetSyncWebFolders", new { syncWebFolder = new { syncWebFolderId = id } });
            // The rename goes through the id route, and the name it sets is read back after the
            // unlink.
            await Send(alice, HttpMethod.Put, $"/SyncWebFolder/{id}", new { syncInfos = new[] { new { syncWebFolder = new { syncWebFolderName = "Renamed" } } } });
            // Pause, resume and force each report a syncState, and the assertions check 1, 0 and 2
            // respectively.
            JToken paused = await Send(alice, HttpMethod.Put, $"/SyncWebFolder/{id}/Operation/Pause", new { syncWebFolder = new { } });
            JToken resumed = await Send(alice, HttpMethod.Post, "/ResumeSyncWebFolder", new { syncWebFolder = new { syncWebFolderId = id } });
            JToken forced = await Send(alice, HttpMethod.Put, $"/SyncWebFolder/{id}/Operation/Force", new { syncWebFolder = new { } });
            await Send(alice, HttpMethod.Put, $"/SyncWebFolder/{id}/Operation/Unlink", new { syncWebFolder = new { }, client = new { clientId = 11 } });
            // The unlink removed client 11, and propertyLevel 2 makes the reply include the
            // clients list, which must now be empty.
            JToken unlinked = await Send(alice, HttpMethod.Post, "/GetSyncWebFolders", new { syncWebFolder = new { syncWebFolderId = id }, propertyLevel = 2 });
            await Send(alice, HttpMethod.Post, "/DeleteSyncWebFolder", new { syncInfos = new[] { new { syncWebFolderId = id } } });
            // Once the folder is deleted, the lookup by id reports errorCode 2003.
            JToken deleted = await Send(alice, HttpMethod.Post, "/GetSyncWebFolders", new { syncWebFolder = new { syncWebFolderId = id } });

            Assert.Equal(id, (int)byName["syncInfos"][0]["syncWebFolder"]["syncWebFolderId"]);
            Assert.Equal("Lifecycle", (string)byId["syncInfos"][0]["syncWebFolder"]["syncWebFolderName"]);
            Assert.Equal(1, (int)paused["syncState"]);
            Assert.Equal(0, (int)resumed["syncState"]);
            Assert.Equal(2, (int)forced["syncState"]);
            Assert.Equal("Renamed", (string)unlinked["syncInfos"][0]["syncWebFolder"]["syncWebFolderName"]);
            Assert.Empty(unlinked["syncInfos"][0]["clients"]);
            Assert.Equal(2003, (int)deleted["errorCode"]);
        }

        [Fact]
        public async Task SyncRules_RouteIdOverridesBody_PropertyLevel_UnknownFolderInResponse()
        {
            int id = await CreateFolder("Rules");

            // The body names folder 999999, but the id in the route wins, so the pause acts on the
            // new folder and answers errorCode 0.
            JToken paused = await Send(alice, HttpMethod.Put, $"/SyncWebFolder/{id}/Operation/Pause", new { syncWebFolder = new { syncWebFolderId = 999999 } });
            JToken plain = await ServerFixture.Read(await alice.GetAsync($"/SyncWebFolders/Rules?syncWebFolderId={id}"));
            // Without propertyLevel the clients field is absent, and with propertyLevel=2 it lists
            // client 11.
            JToken detailed = await ServerFixture.Read(await alice.GetAsync($"/SyncWebFolders/Rules?syncWebFolderId={id}&propertyLevel=2"));
            // An unknown folder id still gets HTTP 200, and the failure shows only as errorCode
            // 2003 in the body.
            HttpResponseMessage unknown = await alice.PutAsync("/SyncWebFolder/999999/Operation/Resume", ServerFixture.Json(new { syncWebFolder = new { } }));

            Assert.Equal(0, (int)paused["errorCode"]);
            Assert.Null(plain["syncInfos"][0]["clients"]);
            Assert.Equal(11, (int)detailed["syncInfos"][0]["clients"][0]["clientId"]);
            Assert.Equal(HttpStatusCode.OK, unknown.StatusCode);
            Assert.Equal(2003, (int)(await ServerFixture.Read(unknown))["errorCode"]);
        }

        [Fact]
        public async Task ClientUserProfile_SetThenGet()
        {
            // A name and value pair set for client 11 must come back unchanged from
            // GetClientUserProfile.
            await Send(alice, HttpMethod.Post, "/SetClientUserProfile", new { profile = new { client = new { clientId = 11 }, properties = new { nameValues = new[] { new { name = "syncRoot", value = "C:\\Sync" } } } } });

            JToken profile = await Send(alice, HttpMethod.Post, "/GetClientUserProfile", new { client = new { clientId = 11 } });

            Assert.Equal("C:\\Sync", (string)profile["profile"]["properties"]["nameValues"][0]["value"]);
        }

        [Fact]
        public async Task SyncClientContent_ListsFoldersLinkedToClient()
        {
            int id = await CreateFolder("Content");

            JToken content = await Send(alice, HttpMethod.Post, "/GetSyncClientContent", new { client = new { clientId = 11 } });

            // Contains is used rather than equality because folders that other tests link to
            // client 11 also appear in this list.
            Assert.Contains(id, content["syncInfos"].Select(i => (int)i["syncWebFolder"]["syncWebFolderId"]));
        }

        [Fact]
        public async Task Servers_FilteredByPackage_OneById()
        {
            // getWebServer and getProxyClient each filter the server list, and the id route
            // returns a single server.
            JToken webServers = await ServerFixture.Read(await admin.GetAsync("/Server?getWebServer=true"));
            JToken proxies = await ServerFixture.Read(await admin.GetAsync("/Server?getProxyClient=1"));
            JToken one = await ServerFixture.Read(await admin.GetAsync("/Server/24"));

            Assert.Equal(new[] { 21, 22 }, webServers["serverList"].Select(s => (int)s["client"]["clientId"]));
            Assert.Equal(new[] { 23 }, proxies["serverList"].Select(s => (int)s["client"]["clientId"]));
            Assert.Equal("idx01", (string)one["serverList"][0]["client"]["clientName"]);
        }

        [Fact]
        public async Task IdRules_UnknownServer404_ServerZeroAndDeviceZero400()
        {
            // An unknown server id answers 404, while id 0 is refused with 400 for both servers
            // and devices.
            Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("/Server/999")).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await admin.GetAsync("/Server/0")).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await admin.GetAsync("/Device/0")).StatusCode);
        }

        [Fact]
        public async Task NonAdmin_OthersServerAndScheduleRemovalRefused_OthersClientSummaryEmpty()
        {
            // alice asking for another client's summary gets an empty list rather than an error.
            JToken summary = await Send(alice, HttpMethod.Post, "/Files/ClientDetials", new { clientId = 12 });

            // Reading another server and removing schedules are both refused to a non-admin with
            // 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await alice.GetAsync("/Server/24")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await alice.GetAsync("/Commcell/2/Task/WebReport")).StatusCode);
            Assert.Empty(summary["laptopClients"]);
        }

        [Fact]
        public async Task MetricsSchedules_RemovedForCommcell()
        {
            // The GET removes the commcell's web report schedules and lists the removed ones, so a
            // second call finds none and this test changes fixture state.
            JToken removed = await ServerFixture.Read(await admin.GetAsync("/Commcell/2/Task/WebReport"));
            JToken again = await ServerFixture.Read(await admin.GetAsync("/Commcell/2/Task/WebReport"));

            Assert.Equal(new[] { 1, 2 }, removed["removedSchedules"].Select(s => (int)s["scheduleId"]));
            Assert.Empty(again["removedSchedules"]);
        }

        [Fact]
        public async Task FileSystemClientSummary_CarriesContentAndSchedules()
        {
            // Client 12's summary carries its content path and two schedules, while client 26
            // yields no entries.
            JToken fileServer = await Send(admin, HttpMethod.Post, "/Files/ClientDetials", new { clientId = 12 });
            JToken mailbox = await Send(admin, HttpMethod.Post, "/Files/ClientDetials", new { clientId = 26 });

            Assert.Equal("/srv/files", (string)fileServer["laptopClients"][0]["content"][0]);
            Assert.Equal(2, fileServer["laptopClients"][0]["schedules"].Count());
            Assert.Empty(mailbox["laptopClients"]);
        }

        [Fact]
        public async Task Devices_FilteredByTypeAndUser_OwnOnlyForNonAdmin()
        {
            JToken laptops = await ServerFixture.Read(await admin.GetAsync("/Device?deviceTypes=LAPTOPS"));
            JToken bobs = await ServerFixture.Read(await admin.GetAsync("/Device?filterUserID=3"));
            JToken alices = await ServerFixture.Read(await alice.GetAsync("/Device"));
            // With sort=-clientName and limit=2, the admin gets clients 12 then 13. alice, as a
            // non-admin, sees only her own client 11.
            JToken sorted = await ServerFixture.Read(await admin.GetAsync("/Device?sort=-clientName&limit=2"));

            Assert.Equal(new[] { 11, 14 }, ClientIds(laptops));
            Assert.Equal(new[] { 13, 14 }, ClientIds(bobs));
            Assert.Equal(new[] { 11 }, ClientIds(alices));
            Assert.Equal(new[] { 12, 13 }, ClientIds(sorted));
        }

        [Fact]
        public async Task DeviceProperties_WithCloudBackupInfo()
        {
            // Three bytes are uploaded through the per-client route for client 11, so the
            // refreshed cloud backup size must be at least 3.
            await ServerFixture.Upload(alice, "/client/11/file/action/upload", "props.txt", "/device", new byte[] { 1, 2, 3 });

            JToken device = await ServerFixture.Read(await alice.GetAsync("/Device/11?refreshCloudBackupInfo=true"));

            Assert.Equal("alice-laptop.example.com", (string)device["laptopClients"][0]["client"]["hostName"]);
            Assert.True((long)device["laptopClients"][0]["backupSize"] >= 3);
        }

        [Fact]
        public async Task ActivatedLaptops_ByUserAndByUserGroup()
        {
            // Activated laptops can be looked up by user id or by user group id, and the reply
            // uses the same laptopClients shape as the device list.
            JToken byUser = await Send(admin, HttpMethod.Post, "/Device/Activated", new { user = new { userId = 2 } });
            JToken byGroup = await Send(admin, HttpMethod.Post, "/Device/Activated", new { userGroup = new { userGroupId = 1 } });

            Assert.Equal(new[] { 11 }, ClientIds(byUser));
            Assert.Equal(new[] { 14 }, ClientIds(byGroup));
        }
    }
}
