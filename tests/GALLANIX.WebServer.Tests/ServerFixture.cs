using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ContentStoreStub;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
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

        public const long QuotaBytes = 1000000;
        public const string WebPackageText = "web package";

        /// <summary>
        /// The CommServe's starting data, when not the stand-in's own.
        /// </summary>
        public string DataFile { get; set; }

        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseSetting("ContentStore:Folder", Path.Combine(dataFolder, "contentstore"));
            builder.UseSetting("RestoreFolder", Path.Combine(dataFolder, "restore"));
            builder.UseSetting("Drive:QuotaBytes", QuotaBytes.ToString());
            Directory.CreateDirectory(dataFolder);
            File.WriteAllText(Path.Combine(dataFolder, "package.zip"), WebPackageText);
            builder.UseSetting("ServiceCommcell:WebPackageFile", Path.Combine(dataFolder, "package.zip"));
            if (DataFile != null)
            {
                builder.UseSetting("CommServe:DataFile", DataFile);
            }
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

        /// <summary>
        /// Sends a simple upload: the file's name and parent path in base64 headers, the bytes as the
        /// body with the form content type, as curl's --data-binary sends them.
        /// </summary>
        public static async Task<JToken> Upload(HttpClient client, string route, string name, string parentPath, byte[] bytes, params (string, string)[] headers)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, route) { Content = new ByteArrayContent(bytes) };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            if (name != null)
            {
                request.Headers.Add("FileName", Convert.ToBase64String(Encoding.UTF8.GetBytes(name)));
            }
            request.Headers.Add("ParentFolderPath", Convert.ToBase64String(Encoding.UTF8.GetBytes(parentPath)));
            foreach ((string header, string value) in headers)
            {
                request.Headers.Add(header, value);
            }
            HttpResponseMessage response = await client.SendAsync(request);
            JToken body = await Read(response);
            return response.IsSuccessStatusCode ? body : new JObject { ["status"] = (int)response.StatusCode, ["body"] = body };
        }

        /// <summary>
        /// The bytes that the program's content store holds for the version.
        /// </summary>
        public string StoredText(JToken uploaded)
        {
            return Encoding.UTF8.GetString(Services.GetRequiredService<ContentStore>().Get((string)uploaded["versionId"]));
        }

        /// <summary>
        /// Sends the request with the body as JSON; answers the body, or {status} when refused.
        /// </summary>
        public static async Task<JToken> Send(HttpClient client, HttpMethod method, string route, object body = null)
        {
            HttpResponseMessage response = await client.SendAsync(new HttpRequestMessage(method, route) { Content = body == null ? null : Json(body) });
            return response.IsSuccessStatusCode ? await Read(response) : new JObject { ["status"] = (int)response.StatusCode };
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
