// Stand-in for the maker's API messages (ApiMsg) of the server list.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace ApiMsg
{
    public class GetServerClientRequest
    {
        public UserEntity user { get; set; }
        public int clientId { get; set; }
        public string packageIds { get; set; }
        public int ifIncludeProxy { get; set; }
        public int ifIncludeOnlyPackageInstalledMachines { get; set; }
    }

    public class InstalledPackage
    {
        public int packageId { get; set; }
        public string packageName { get; set; }
    }

    public class ServerClient
    {
        public ClientEntity client { get; set; }
        public bool isProxy { get; set; }
        public List<InstalledPackage> installedPackages { get; set; }
    }

    public class GetServerClientResponse
    {
        public List<ServerClient> serverList { get; set; } = new List<ServerClient>();
    }
}
