using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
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
        public async Task SignIn_KnownTokenAndAnonymousPass_UnknownTokenIs401()
        {
            Assert.Equal(HttpStatusCode.OK, (await server.Client(ServerFixture.Alice).PutAsync("/Mobile/User/Notifications", null)).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await server.Client(null).PutAsync("/Mobile/User/Notifications", null)).StatusCode);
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
