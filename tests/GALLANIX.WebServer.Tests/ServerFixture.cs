using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GALLANIX.WebServer.Tests
{
    /// <summary>
    /// One running program for all tests, its content store in a folder of its own.
    /// </summary>
    public class ServerFixture : WebApplicationFactory<Program>
    {
        public const string Admin = "admin-token";
        public const string Alice = "alice-token";
        public const string Bob = "bob-token";

        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseSetting("ContentStore:Folder", Path.Combine(dataFolder, "contentstore"));
            builder.UseSetting("RestoreFolder", Path.Combine(dataFolder, "restore"));
        }

        /// <summary>
        /// A client signed in with the token, or anonymous when it is null.
        /// </summary>
        public HttpClient Client(string token)
        {
            HttpClient client = CreateClient();
            if (token != null)
            {
                client.DefaultRequestHeaders.Add("Authtoken", token);
            }
            return client;
        }

        public static StringContent Json(object body)
        {
            return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        public static async Task<JToken> Read(HttpResponseMessage response)
        {
            string text = await response.Content.ReadAsStringAsync();
            return string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (Directory.Exists(dataFolder))
            {
                Directory.Delete(dataFolder, true);
            }
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
