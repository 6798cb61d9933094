// Stand-in for the maker's web library settings (CVWebLibStandard.AppConf): reads the web
// server's folders and URLs from the program's configuration.
using Microsoft.Extensions.Configuration;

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
            return configuration["RestoreFolder"];
        }

        public static string getMasterWebserverUrl()
        {
            return configuration["MasterWebserverUrl"];
        }
    }
}
