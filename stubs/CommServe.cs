// Stand-in for the CommServe (the control server behind the web server): its database tables,
// services and sign-in, kept in memory, one instance per running program. Its starting data
// comes from CommServeData.json.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace CommServeStub
{
    /// <summary>
    /// A CommServe user, with the token that signs it in.
    /// </summary>
    public class CommServeUser
    {
        public int id { get; set; }
        public string guid { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public int locale { get; set; }
        public bool isAdmin { get; set; }
        public string token { get; set; }
    }

    /// <summary>
    /// The CommServe's tables and services.
    /// </summary>
    public partial class CommServe
    {
        /// <summary>
        /// The CommServe of the running program that serves the current request, which the
        /// maker's libraries (created with new) reach.
        /// </summary>
        public static CommServe Instance
        {
            get { return new HttpContextAccessor().HttpContext.RequestServices.GetRequiredService<CommServe>(); }
        }

        public List<CommServeUser> users { get; set; } = new List<CommServeUser>();
        public Dictionary<string, string> globalParameters { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Loads the starting data.
        /// </summary>
        public static CommServe Start(string dataFile)
        {
            return JsonConvert.DeserializeObject<CommServe>(File.ReadAllText(dataFile));
        }

        /// <summary>
        /// The user that the token signs in, or null.
        /// </summary>
        public CommServeUser SignIn(string token)
        {
            lock (this)
            {
                return users.FirstOrDefault(u => u.token == token);
            }
        }

        public CommServeUser GetUser(int userId)
        {
            lock (this)
            {
                return users.FirstOrDefault(u => u.id == userId);
            }
        }
    }
}
