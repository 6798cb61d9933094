/*
 * Checks the request pipeline underneath the controllers. A known token reaches the controller as
 * its user, a request with no token is let through and sees no devices, and an unknown token is
 * rejected with 401. A PUT to /Mobile/App with a JSON body must answer 200 with an empty body.
 * These tests read raw status codes and response text instead of parsed fields.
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
    public class FoundationTests
    {
        private readonly ServerFixture server;

        public FoundationTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public async Task SignIn_TokenReachesControllerAsUser_AnonymousPasses_UnknownTokenIs401()
        {
            JToken alicesDevices = await ServerFixture.Read(await server.Client(ServerFixture.Alice).GetAsync("/Device"));
            JToken anonymousDevices = await ServerFixture.Read(await server.Client(null).GetAsync("/Device"));

            Assert.Equal("alice", (string)alicesDevices["laptopClients"].Single()["owner"]["userName"]);
            Assert.Empty(anonymousDevices["laptopClients"]);
            Assert.Equal(HttpStatusCode.Unauthorized, (await server.Client("no-such-token").PutAsync("/Mobile/User/Notifications", null)).StatusCode);
        }

        [Fact]
        public async Task MobileApp_PutWithBody_AnswersEmpty200()
        {
            HttpResponseMessage response = await server.Client(ServerFixture.Alice).PutAsync("/Mobile/App", ServerFixture.Json(new { appType = 1 }));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(string.Empty, await response.Content.ReadAsStringAsync());
        }
    }
}
