// Stand-in for the maker's web library settings (CVWebLibStandard.AppConf): reads the web
// server's folders and URLs from the configuration of the program that serves the current
// request (outside a request: of the program that started last).
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CVWebLibStandard
{
    public static class AppConf
    {
        private static IConfiguration configuration;

        public static void Configure(IConfiguration config)
        {
            configuration = config;
        }

        public static string getRestoreFolderPath()
        {
            return Configuration["RestoreFolder"];
        }

        public static string getMasterWebserverUrl()
        {
            return Configuration["MasterWebserverUrl"];
        }

        private static IConfiguration Configuration
        {
            get { return new HttpContextAccessor().HttpContext?.RequestServices.GetService<IConfiguration>() ?? configuration; }
        }
    }
}
